// Stand-in for Unity's UnityEngine.GradientAlphaKey: an alpha at a time 0..1 of a Gradient, real math, only the members the game calls.
namespace UnityEngine
{
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}
}
