namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// The game's skeleton data asset: the package a character's or an effect's skeleton is loaded
	/// from (the asset loader finds it by package name; a muzzle-flash package that has one plays as
	/// a spine effect). It holds the skeleton data and mix times as SkeletonDataAsset does.
	/// </summary>
	public class HHSkeletonDataAsset : SkeletonDataAsset
	{
	}
}
