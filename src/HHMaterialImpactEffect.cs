/*
 * Describes an impact effect as two lists of package names, one for particle emitters and one for
 * sounds. GatherResources trims those names and adds the non-empty ones to the caller's preload
 * lists. The array setters keep the matching counts equal to each array's length. The count values
 * then let P_ImpactEffect take a randomly chosen emitter from the shared pool, and let ImpactSound
 * load a randomly chosen clip.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Newtonsoft.Json;

using Telnolor.Core;
using Telnolor.Pool;

using Telnolor.AssetBundleHelper;
using Telnolor.Helper;

using Telnolor.Engine.Effects;

namespace Telnolor.HiddenHeart
{	
	[System.Serializable]
	public class HHMaterialImpactEffect : cgt_ImpactEffect
	{
		public HHMaterialImpactEffect()
		{
		}
				
		/// <summary>
		/// Copies only the fields inherited from the base type; both package arrays and their
		/// counts keep their current values.
		/// </summary>
		public void CopyFrom( cgt_ImpactEffect from )
		{
			Idx = from.Idx;
			human_Readable_name = from.human_Readable_name;
			Name = from.Name;
			ParticleTemplatePackage = from.ParticleTemplatePackage;
			ImpactSoundPackage = from.ImpactSoundPackage;
			Description = from.Description;
		}
		
		/// <summary>
		/// Each name is trimmed and written back into the stored array. Non-empty effect names are
		/// passed to AddUnique on both the preload list and the emitter list. Non-empty sound names
		/// go only to the sound list, and a null array adds nothing.
		/// </summary>
		public void GatherResources( ref List<string> outPreloadPackages, ref List<string> outPreloadSoundPackages, ref List<string> EmitterPackages )
		{
			int loopCounter;

			for( loopCounter = 0; loopCounter < ( ( ImpactEffectPackages != null ) ? ImpactEffectPackages.Length : 0 ); ++loopCounter )
			{
				ImpactEffectPackages[ loopCounter ] = ImpactEffectPackages[ loopCounter ].Trim();
				if( !string.IsNullOrEmpty( ImpactEffectPackages[ loopCounter ] ) )
				{
					outPreloadPackages.AddUnique<string>( ImpactEffectPackages[ loopCounter ] );
					EmitterPackages.AddUnique<string>( ImpactEffectPackages[ loopCounter ] );
				}
			}

			for( loopCounter = 0; loopCounter < ( ( ImpactSoundPackages != null ) ? ImpactSoundPackages.Length : 0 ); ++loopCounter )
			{
				ImpactSoundPackages[ loopCounter ] = ImpactSoundPackages[ loopCounter ].Trim();
				if( !string.IsNullOrEmpty( ImpactSoundPackages[ loopCounter ] ) )
				{
					outPreloadSoundPackages.AddUnique<string>( ImpactSoundPackages[ loopCounter ] );
				}
			}
		}

		private string[] _ImpactEffectPackages;
		public string[] ImpactEffectPackages 
		{ 
			get { return _ImpactEffectPackages; } 
			// Setting the array also sets ImpactEffectPackageCount to its length, or to 0 for
			// null; changing elements inside an existing array leaves the count as it was.
			set 
			{ 
				_ImpactEffectPackages = value;
				if( _ImpactEffectPackages != null )
				{ ImpactEffectPackageCount = _ImpactEffectPackages.Length; }
				else
				{ ImpactEffectPackageCount = 0;	}
			} 
		}
		public int ImpactEffectPackageCount { get; private set; }
		/// <summary>
		/// Starts at 0 because it is never initialized, so the first pick also avoids index 0 when
		/// there are two or more packages.
		/// </summary>
		private int LastImpactEffectPackageIdx{ get; set; }
		
		[Description( "Effects to be played." )]
		public NxEmitterBase P_ImpactEffect
		{
			get
			{
				if( ImpactEffectPackageCount > 0 )
				{
					// The int overload of Random.Range excludes its upper bound, so the roll lies
					// in 0..count-1.
					int randomNumber = UnityEngine.Random.Range( 0, ImpactEffectPackageCount );
					//prevent repeat spawning effect
					if( randomNumber == LastImpactEffectPackageIdx )
					{ randomNumber = ( randomNumber + 1 ) % ImpactEffectPackageCount; }
					LastImpactEffectPackageIdx = randomNumber;

					// Every read of this property takes a new emitter from the pool and updates
					// the remembered index.
					return NxSingleton<NxEmitterPool>.instance.GetEmitter( ImpactEffectPackages[ LastImpactEffectPackageIdx ] );
				}
				return null;
			}
		}
		
		private string[] _ImpactSoundPackages;
		public string[] ImpactSoundPackages 
		{ 
			get { return _ImpactSoundPackages; } 
			set 
			{
				_ImpactSoundPackages = value;
				if( _ImpactSoundPackages != null )
				{ ImpactSoundPackageCount = _ImpactSoundPackages.Length; }
				else
				{ ImpactSoundPackageCount = 0; }
			} 
		}
		public int ImpactSoundPackageCount { get; private set; }
		
		[JsonIgnore]
		[Description( "Sounds to be played." )]
		public UnityEngine.AudioClip ImpactSound
		{
			get
			{	
				// Unlike the effect picker, this choice does not avoid repeats, so the same sound
				// can play twice in a row.
				if( ImpactSoundPackageCount > 0 )
				{ return NxSingleton<NxSoundAssetManager>.instance.asset(ImpactSoundPackages[ UnityEngine.Random.Range( 0, ImpactSoundPackageCount ) ]); }

				return null;
			}
		}
	}

}// End of namespace Telnolor.HiddenHeart
