/*
 * Spawns an AI summon pawn for a character archetype ID near a requested location and stores it in
 * SpawnedGamePawn. SpawnGamePawn needs the current game to be an HHTeamGame, a known character and
 * a free spot from FindBestSpot, and it returns null on any failure. The pawn is given the
 * action's stats, team, immunity rates, scale and inventory. The game then applies its player
 * defaults and a teleport effect plays.
 */
using UnityEngine;
using HutongGames.PlayMaker;

using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.PlayMaker.Actions
{
	[ActionCategory("HiddenHeart.Level")]
	public class playMaker_SpawnGamePawn : FsmStateAction
	{
		[UIHint(UIHint.FsmInt)]
		[RequiredField]
		public FsmInt CID;
		
		[UIHint(UIHint.FsmBool)]
		public FsmBool IsBoss;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt PlayerLevel;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt TeamNumber;

		[UIHint(UIHint.FsmInt)]
		public FsmInt overwriteHP;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt overwriteATK;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt overwritePDEF;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt overwriteMDEF;

		[UIHint(UIHint.FsmString)]
		public FsmString DefaultInventory;

		[UIHint(UIHint.FsmInt)]
		public FsmInt ImmuneKnockdownRate;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt ImmuneKnockbackRate;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt ImmuneStunRate;
		
		[UIHint(UIHint.FsmInt)]
		public FsmInt ImmunePowerdownRate;
		
		[UIHint(UIHint.FsmVector2)]
		public FsmVector2 Scale2D;
		
		[UIHint(UIHint.FsmVector3)]
		[RequiredField]
		public FsmVector3 SpawnLocation;

		[UIHint(UIHint.FsmEvent)]
		public FsmEvent finishedEvent;

		[UIHint(UIHint.Variable)]
		public FsmObject SpawnedGamePawn;
		
		public override void Reset()
		{
			CID = 0;
			IsBoss = false;
			PlayerLevel = 1;
			TeamNumber = 11;
			overwriteHP = 0;
			overwriteATK = 0;
			overwritePDEF = 0;
			overwriteMDEF = 0;
			DefaultInventory = string.Empty; 
			ImmuneKnockdownRate = 0;
			ImmuneKnockbackRate = 0;
			ImmuneStunRate = 0;
			ImmunePowerdownRate = 0;
			Scale2D = Vector2.one;
			SpawnLocation = Vector3.zero;
			finishedEvent = null;
			SpawnedGamePawn = null;
		}

		public override void OnEnter()
		{
			Finish();
			// SpawnedGamePawn becomes null on any failure, and finishedEvent is sent either way,
			// so the event alone does not tell success from failure.
			SpawnedGamePawn.Value = SpawnGamePawn();
			Fsm.Event( finishedEvent );
		}

		HHGamePawn SpawnGamePawn()
		{
			HHTeamGame game = NxSingleton<NxWorldInfo>.instance.GameInfo as HHTeamGame;
			if(game == null)
				return null;

			int cid = CID.Value;
			var characterInfoArchetype = NxSingleton<HHArchetypeDataManager>.instance.GetCharacterInfoArchetype(cid);
			if(characterInfoArchetype == null) {
				LogWarning("SpawnGamePawn  - " + cid + " - unknown character ");
				return null;
			}

			// preload
			var assetLoader = NxSingleton<Telnolor.AssetBundleHelper.NxAssetLoader>.instance;
			// The character's Spine model is requested from the loader only when the loader holds
			// no asset under that name yet.
			var prefabPackageName = characterInfoArchetype.FamilyInfo.SpineModelName;
			var asset = assetLoader.asset<SpineExtends.HHSkeletonDataAsset>(characterInfoArchetype.FamilyInfo.SpineModelName);
			if(asset == null)
				assetLoader.LoadAsset(prefabPackageName);

			// Vector2.one becomes the Vector3 (1, 1, 0) through implicit conversion.
			Vector3 nullVec3 = Vector2.one;
			Vector3 spawnLocation = game.FindBestSpot(SpawnLocation.Value, nullVec3, 9);
			// FindBestSpot signals failure by returning NxHelper.outOfTheWay, so the result is
			// compared against that exact value.
			if(spawnLocation == Telnolor.Helper.NxHelper.outOfTheWay) {
				LogWarning("SpawnGamePawn(int " + cid + ") - Fail to find best spot for spawn.");
				return null;	
			}
			
			var gamePawn	= game.SpawnDefaultPawnFor( typeof(HHAISummonPawn), spawnLocation, Quaternion.identity ) as HHAISummonPawn;
			if(gamePawn == null) {
				LogWarning("SpawnGamePawn(int " + cid + ") - Fail to spawn a game Pawn.");
				return null;
			}
			
			gamePawn.DefaultCID					= cid;
			gamePawn.DefaultPlayerLevel			= PlayerLevel.Value;
			gamePawn.DefaultHP					= overwriteHP.Value;
			gamePawn.DefaultATK					= overwriteATK.Value;
			gamePawn.DefaultPDEF				= overwritePDEF.Value;
			gamePawn.DefaultMDEF				= overwriteMDEF.Value;
			// The cast keeps only the low byte: the default 11 stays 11, and 267 would also become
			// 11.
			gamePawn.DefaultTeamNumber			= (byte)TeamNumber.Value;
			gamePawn.DefaultImmuneKnockdownRate	= ImmuneKnockdownRate.Value;
			gamePawn.DefaultImmuneKnockbackRate	= ImmuneKnockbackRate.Value;
			gamePawn.DefaultImmuneStunRate		= ImmuneStunRate.Value;
			gamePawn.DefaultImmunePowerdownRate	= ImmunePowerdownRate.Value;
			gamePawn._DefaultControllerClass 	= game.AIControllerClass;
			
			// The scale is read, multiplied on x and y, and assigned back, with z left as is. For
			// example, (2, 2, 1) with Scale2D (0.5, 1) becomes (1, 2, 1).
			var scale3D = gamePawn.Scale3D;
			scale3D.x 		*= Scale2D.Value.x;
			scale3D.y 		*= Scale2D.Value.y;
			gamePawn.Scale3D 	= scale3D;
			
			gamePawn.SetLocation(spawnLocation);
			gamePawn.LastStartTime 		= Time.time;
			
			// Inventory comes from the game first and then from the DefaultInventory string. Only
			// after that does the game apply its player defaults to the configured pawn.
			game.AddDefaultInventory(gamePawn);
			gamePawn.AddDefaultInventory(DefaultInventory.Value);
			game.SetPlayerDefaults(gamePawn);
			gamePawn.PlayTeleportEffect( true, true );
			
			return gamePawn;
		}
	}
}
