/*
 * Manages one level zone as a Unity component that also runs in the editor: it owns child root
 * transforms for tiles, triggers, attached prefabs, player starts and navigation points, and keeps
 * registries of the points, starts and prefabs that attach themselves to it. Spawn selection scans
 * a list from a random index, scores each candidate against the positions of other player pawns,
 * and takes the first full score or else the best score. The zone also holds the PolyNav2D JSON
 * that builds the shared navigation mesh, scales actors by their height in the zone, and tests
 * whether a point is still inside the navigation collider. Two shared world sprite materials get
 * timed colour overlays, timed flashes, grayscale and a victory flash loop, and Update advances
 * the timed effects every frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.PolyNav2D;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart.Level
{
	/// <summary>
	/// Makes OnEnable and Update run in the editor as well, so the root transforms and default
	/// materials are created while the level is being edited.
	/// </summary>
	[ExecuteInEditMode]
	public class HHLevelZoneCreator : NxActorBase
	{
		/// <summary>
		/// Returns false when the world has no GameInfo; otherwise the GameInfo decides whether the
		/// two actors share a team.
		/// </summary>
		public bool OnSameTeam(NxActor A, NxActor B)
		{
			NxGameInfo S = NxWorldInfo.instance.GameInfo;
			if (S == null)
				return false;
			return S.OnSameTeam(A, B);
		}


        public string ZonePrefabName { get; set; }


		public Vector3 defaultCameraLocation { get; set; }

#region Manage ZoneData
        /// <summary>
        /// Backed by private fields that default to 3.6 and 4.05.
        /// </summary>
        public float minOrthographicSize { get { return  _minOrthographicSize; } set { _minOrthographicSize = value; } }
        public float maxOrthographicSize { get { return  _maxOrthographicSize; } set { _maxOrthographicSize = value; } }


        //to fit screen resolution by using created Orthographic size.
        public float TargetScreenWidth = 1280f;
        public float TargetMaxScreenWidth = 1440f;
        /// <summary>
        /// Rect given as x, y, width, height, so by default it spans -1 to 17.4 on x and -0.5 to
        /// 11.5 on y.
        /// </summary>
        public Rect CameraBoundary = new Rect(-1f, -0.5f, 18.4f, 12f);
        //simple camera effect
        float _minOrthographicSize = 3.6f, _maxOrthographicSize = 4.05f;

        /// <summary>
        /// Not serialized, so these go back to 1280 by 720 whenever the component is loaded,
        /// whatever was set at runtime.
        /// </summary>
        [NonSerialized] public float GameInfoTargetScreenWidth = 1280f;
        [NonSerialized] public float GameInfoTargetScreenHeight = 720f;
#endregion


        /// <summary>
        /// Reads the static current PolyNav2D instance rather than a reference held by this zone,
        /// so it can be null until a PolyNav2D exists.
        /// </summary>
        public PolyNav2D.PolyNav2D polyNav { get { return PolyNav2D.PolyNav2D.current; } }
        /// <summary>
        /// The serialized raw JSON. The parsed object below is not serialized, so OnEnable parses
        /// this string again after every load.
        /// </summary>
        public string PolyNav2DData = string.Empty;
        [NonSerialized] private PolyNav2DData _thisPolyNav2DData;
        public PolyNav2DData thisPolyNav2DData { get { return _thisPolyNav2DData; } private set { _thisPolyNav2DData = value; } }

        /// <summary>
        /// Returns true only after a successful parse. It returns false for null or empty input,
        /// for a string equal to the stored one that is already parsed, and for JSON that does not
        /// deserialize.
        /// </summary>
        public bool SetPolyNav2DData(string jsonString)
        {
            // Empty input is rejected before parsing, so it never clears data that is already
            // stored.
            if (string.IsNullOrEmpty(jsonString))
            {
                return false;
            }
            else if (thisPolyNav2DData == null || this.PolyNav2DData != jsonString)
            {
                //check if this data is an output format of PolyNav2D
                JSON jsonObject = new JSON(jsonString);
                // Both fields are assigned only when parsing succeeds, so a bad string leaves the
                // previous JSON and parsed data in place.
                PolyNav2DData newData = jsonObject.DeserializePolyNav2DData();
                if (newData != null)
                {
                    //assigned to this zone
                    this.PolyNav2DData = jsonString;
                    thisPolyNav2DData = newData;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Depends on SetPolyNav2DData having stored parsed data first, and passes that data to the
        /// current PolyNav2D. Returns false when there is no PolyNav2D or when the build fails.
        /// </summary>
        public bool GenereatePolyNav2D()
        {          
            if (polyNav != null && polyNav.JsonToPolyNav2D(thisPolyNav2DData))
            {
                //it seems like it doesn't expand by itself, so I forced it
                polyNav.masterCollider.bounds.Expand(200f * HHGame.MakePixelPerfectUnit);

                return true;
            }
            return false;
        }


        /// <summary>
        /// Zero or a negative value turns off depth scaling for actors (see AdjustActorScale).
        /// </summary>
        [SerializeField] private float _AdjustActorScaleAmount = +0.25f;

        public float AdjustActorScaleAmount
        {
            get { return _AdjustActorScaleAmount; }
            set { _AdjustActorScaleAmount = value; }
        }

        [SerializeField] private float _AdjustProjectileScaleAmount = +0.25f;

        public float AdjustProjectileScaleAmount
        {
            get { return _AdjustProjectileScaleAmount; }
            set { _AdjustProjectileScaleAmount = value; }
        }

        /// <summary>
        /// Multiplied by HHTeamGame.Unit100 and offset by the zone's y position in OnEnable to give
        /// the private height used by the scale methods. Later edits take effect only after the
        /// component is enabled again.
        /// </summary>
        [Description("Change the size of the actors on the basis of this value represents the z-depth.")]
        public float HeightOfActorScale;
        private float _HeightOfActorScale;

        /// <summary>
        /// Scale is 1 + ((H - y) / H) * amount, with H the height worked out in OnEnable. For H =
        /// 10, y = 2 and amount 0.25 this gives 1 + 0.8 * 0.25 = 1.2. Actors lower in the zone
        /// grow, y = H gives 1, and points above H shrink. H must be nonzero.
        /// </summary>
        public float AdjustActorScale(Vector3 worldPos)
        {
            if (AdjustActorScaleAmount > 0f)
            {
                float FinalScale = 1f;

                FinalScale += ((_HeightOfActorScale - worldPos.y) / _HeightOfActorScale) * AdjustActorScaleAmount;

                return FinalScale;
            }

            return 1f;
        }

        /// <summary>
        /// Same formula and same height H as AdjustActorScale, but uses the projectile amount, so
        /// projectiles can scale differently at the same y.
        /// </summary>
        public float AdjustProjectileScale(Vector3 worldPos)
        {
            if (AdjustProjectileScaleAmount > 0f)
            {
                float FinalScale = 1f;

                FinalScale += ((_HeightOfActorScale - worldPos.y) / _HeightOfActorScale) * AdjustProjectileScaleAmount;

                return FinalScale;
            }

            return 1f;
        }


        [SerializeField] private Transform _RootZoneNavigationPoints;

        /// <summary>
        /// Creates the root the first time it is read while unset. The new root is parented to the
        /// zone and placed one unit forward on local z. Assigned roots are used as they are.
        /// </summary>
        public Transform RootZoneNavigationPoints
        {
            get
            {
                if (_RootZoneNavigationPoints == null)
                {
                    _RootZoneNavigationPoints = new GameObject("RootZoneNavigationPoints").transform;
                    _RootZoneNavigationPoints.parent = transform;
                    _RootZoneNavigationPoints.localPosition = Vector3.forward;
                }

                return _RootZoneNavigationPoints;
            }
            set
            {
                _RootZoneNavigationPoints = value;
            }
        }
        public List<HHLevelZoneNavigationPoint> ZoneNavigationPoints = new List<HHLevelZoneNavigationPoint>();

        /// <summary>
        /// Ignores duplicates. Every newly added point gets this zone as its owner, and removing a
        /// point does not clear that owner reference.
        /// </summary>
        public void AddZoneNavigationPoint(HHLevelZoneNavigationPoint LevelZoneNavigationPoint)
        {
            //check if we already have that in our container then add it
            if (!ZoneNavigationPoints.Contains(LevelZoneNavigationPoint))
            {
                ZoneNavigationPoints.Add(LevelZoneNavigationPoint);
                LevelZoneNavigationPoint.attachedLevelZoneCreator = this;
            }
        }

        public void RemoveZoneNavigationPoint(HHLevelZoneNavigationPoint LevelZoneNavigationPoint)
        {
            ZoneNavigationPoints.Remove(LevelZoneNavigationPoint);
        }

        /// <summary>
        /// Compares GUIDs as strings, so the long is converted with ToString and matched against
        /// the string overload.
        /// </summary>
        public HHLevelZoneNavigationPoint FindLevelZoneNavigationPoint(long guidNavigationPoint)
        {
            return FindLevelZoneNavigationPoint(guidNavigationPoint.ToString());
        }

        public HHLevelZoneNavigationPoint FindLevelZoneNavigationPoint(string guidNavigationPoint)
        {
            // A null list or empty GUID gives null, as does a GUID that no point has. When GUIDs
            // repeat, the first point in list order wins.
            if (ZoneNavigationPoints == null || string.IsNullOrEmpty(guidNavigationPoint))
            {
                return null;
            }

            for (int i = 0, count = ZoneNavigationPoints.Count; i < count; i++)
            {
                if (ZoneNavigationPoints[i].GUID == guidNavigationPoint)
                {
                    return ZoneNavigationPoints[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Picks without any rating and returns null when no points are registered.
        /// </summary>
        public HHLevelZoneNavigationPoint PickNavigationPoint()
        {
            int N = ZoneNavigationPoints.Count;
            return (N > 0) ? ZoneNavigationPoints[NxWorldInfo.Random.Range(0, N - 1)] : null;
        }

        /// <summary>
        /// Scans in a rotated order: from StartAt to the end, then wraps from 0 to StartAt. It
        /// returns the first point rated 30, the highest possible score. Otherwise it returns the
        /// best point above zero, so points rated -10 are never picked, and it returns null if none
        /// qualify.
        /// </summary>
        public HHLevelZoneNavigationPoint ChooseNavigationPoint(NxController Player, byte TeamNum)
        {
            int N = ZoneNavigationPoints.Count;
            int StartAt = 0;

            HHLevelZoneNavigationPoint P = null;
            HHLevelZoneNavigationPoint ChosenPoint = null;
            float BestRating = 0f;
            float NewRating = 0f;

            // pick a random starting point to prevent bias towards early elements
            StartAt = bFixedPlayerStart ? 0 : NxWorldInfo.Random.Range(0, N - 1);
 
            // iterate through the list of spots
            for (int I = StartAt; I < N; I++)
            {
                P = ZoneNavigationPoints[I];
                NewRating = RateNavigationPoint(P, TeamNum, Player);
                if (NewRating >= 30f)
                {
                    //we are satisfy about this position
                    return P;
                }
                else if (NewRating > BestRating)
                {
                    BestRating = NewRating;
                    ChosenPoint = P;
                }
            }

            for (int I = 0; I < StartAt; I++)
            {
                P = ZoneNavigationPoints[I];
                NewRating = RateNavigationPoint(P, TeamNum, Player);
                if (NewRating >= 30f)
                {
                    //we are satisfy about this position
                    return P;
                }
                else if (NewRating > BestRating)
                {
                    BestRating = NewRating;
                    ChosenPoint = P;
                }
            }

            return ChosenPoint;
        }

        /// <summary>
        /// Starts at 30 and loses 15 for the last spot handed out or the player's previous start.
        /// Being crowded by any other player's pawn gives -10 at once. Each nearby enemy that the
        /// raycast hits in its direction costs 5 - 0.01 * squared distance. The result is clamped
        /// to at least 0.2, except for the -10 early return.
        /// </summary>
        private float RateNavigationPoint(HHLevelZoneNavigationPoint P, byte TeamNum, NxController Player)
        {
            float Score = 30f;

            // AI should prefer spawn points that are further away from enemies
            if (P == LastStartSpot || P == LastPlayerStartSpot)
                Score -= 15f;

            // With a null player no pawns are checked, so a point scores only 30 or 15.
            if (Player != null)
                for (NxController B = NxController.AllControllers; B != null; B = B.Next)
                    if (B != Player && B.bIsPlayer && B.Pawn != null)
                    {
                        // Compares squared 2D distances to skip a square root. The threshold is
                        // 0.75 * Unit100 plus the other pawn's collision radius, squared, so
                        // larger pawns block a wider area.
                        if (MathHelperInternal.SizeSquared2D(P.position - B.Pawn.Location) < MathHelperInternal.Squared(0.75f * HHTeamGame.Unit100 + B.Pawn.GetCollisionRadius()))
                            return -10f;

                        //look up enemy position
                        float ScoreSquared = MathHelperInternal.SizeSquared2D(B.Pawn.Location - P.position);
                        // Only enemies within a squared distance of 5 count. The raycast casts
                        // from the point toward the enemy with no distance limit, and the enemy
                        // counts only if the ray hits a collider.
                        if (ScoreSquared < 5f && !OnSameTeam(Player, B) && UnityEngine.Physics2D.Raycast(P.position, MathHelperInternal.Normal2D(B.Pawn.Location - P.position)))
                        {
                            // A closer enemy costs more. At squared distance 4 the penalty is 5 -
                            // 0.04 = 4.96, so a score of 30 falls to 25.04.
                            Score -= 5f - 0.01f * ScoreSquared;
                        }
                    }

            return Mathf.Max(Score, 0.2f);
        }

        /// <summary>
        /// Linear scan for the nearest point by squared 2D distance. Other must be non-null.
        /// </summary>
        public HHLevelZoneNavigationPoint FindClosetNavigationPoint(NxActor Other)
        {
            // based on (and improved) from Unreal Engine
            HHLevelZoneNavigationPoint P = null;
            // Starting the best distance at 10000 squared means points 100 or more units away are
            // never returned. If every point is that far, the result is null.
            float NewDistSq = 10000f;
            for (int I = 0, N = ZoneNavigationPoints.Count; I < N; I++)
            {
                float DistSquared = MathHelperInternal.SizeSquared2D(ZoneNavigationPoints[I].position - Other.Location);
                if (DistSquared < NewDistSq)
                {
                    P = ZoneNavigationPoints[I];
                    NewDistSq = DistSquared;
                }
            }
            return P;
        }


        [SerializeField] private Transform _RootZonePlayerStarts;
        public Transform RootZonePlayerStarts
        {
            get 
            {
                if (_RootZonePlayerStarts == null)
                {
                    _RootZonePlayerStarts = new GameObject("RootZonePlayerStarts").transform;
                    _RootZonePlayerStarts.parent = transform;
                    _RootZonePlayerStarts.localPosition = Vector3.forward;
                }

                return _RootZonePlayerStarts;
            }
            set 
            {
                _RootZonePlayerStarts = value;
            }
        }

        /// <summary>
        /// Shared by both scan methods: it fixes the scan start at index 0 instead of a random
        /// index.
        /// </summary>
        bool bFixedPlayerStart = false;
        public List<HHLevelZonePlayerStart> ZonePlayerStarts = new List<HHLevelZonePlayerStart>();
        /// <summary>
        /// Used only to penalize reuse in the rating methods: LastStartSpot is the start this zone
        /// last returned, and LastPlayerStartSpot is the start the requesting player already had.
        /// </summary>
        HHLevelZoneNavigationPoint LastPlayerStartSpot, LastStartSpot = null;

        /// <summary>
        /// A player start is also registered as a navigation point, so navigation-point lookups,
        /// picks and closest-point searches include player starts. AddZoneNavigationPoint does its
        /// own duplicate check.
        /// </summary>
        public void AddZonePlayerStart(HHLevelZonePlayerStart LevelZonePlayerStart)
        {
            //check if we already have that in our container then add it
            if (!ZonePlayerStarts.Contains(LevelZonePlayerStart))
            {
                ZonePlayerStarts.Add(LevelZonePlayerStart);
                LevelZonePlayerStart.attachedLevelZoneCreator = this;
            }

            AddZoneNavigationPoint(LevelZonePlayerStart);
        }

        /// <summary>
        /// Removes the start from both lists that AddZonePlayerStart filled.
        /// </summary>
        public void RemoveZonePlayerStart(HHLevelZonePlayerStart LevelZonePlayerStart)
        {
            RemoveZoneNavigationPoint(LevelZonePlayerStart);
            ZonePlayerStarts.Remove(LevelZonePlayerStart);
        }

        /// <summary>
        /// A nonzero SlotIndex is 1-based: slot 1 matches the start on the same team whose
        /// SlotIndex is 0. Slot 0, or a slot with no match, falls through to rating.
        /// </summary>
        public HHLevelZonePlayerStart FindPlayerStart(NxController Player, byte TeamNum, byte SlotIndex)
        {
            if (ZonePlayerStarts == null)
            {
                return null;
            }

            if (SlotIndex != 0)
            {
                for (int i = 0, count = ZonePlayerStarts.Count; i < count; i++)
                {
                    // The first start in list order that matches both team and slot is returned
                    // without rating, so it is used even when occupied or recently used.
                    if (ZonePlayerStarts[i].TeamNumber == TeamNum && ZonePlayerStarts[i].SlotIndex + 1 == SlotIndex)
                    {
                        return ZonePlayerStarts[i];
                    }
                }
            }

            HHLevelZonePlayerStart chosenPlayerStart = null;

            //check if the player has the start spot
            if (Player != null && Player.StartSpot != null)
                LastPlayerStartSpot = Player.StartSpot as HHLevelZoneNavigationPoint;

            chosenPlayerStart = ChoosePlayerStart(Player, TeamNum);

            //remember we used this spot for player
            if (chosenPlayerStart != null)
                LastStartSpot = chosenPlayerStart;

            return chosenPlayerStart;
        }

        /// <summary>
        /// Filters starts by team first. TeamNum 255 accepts every start regardless of team. It
        /// then rates the filtered list with the same rotated scan, the first full score wins, and
        /// the fallback is the best positive rating or null.
        /// </summary>
        private HHLevelZonePlayerStart ChoosePlayerStart(NxController Player, byte TeamNum)
        {
            int N = ZonePlayerStarts.Count;
            List<HHLevelZonePlayerStart> PotentialStarts = new List<HHLevelZonePlayerStart>();
            for (int i = 0; i < N; i++)
            {
                if (TeamNum == 255)
                {
                    PotentialStarts.Add(ZonePlayerStarts[i]);
                }
                else if (TeamNum == ZonePlayerStarts[i].TeamNumber)
                {
                    PotentialStarts.Add(ZonePlayerStarts[i]);
                }
            }

            // From here N counts the filtered candidates, so StartAt and the loops index
            // PotentialStarts and not ZonePlayerStarts.
            N = PotentialStarts.Count;
            int StartAt = 0;

            HHLevelZonePlayerStart Start = null; 
            HHLevelZonePlayerStart ChosenStart = null;
            float BestRating = 0f;
            float NewRating = 0f;

            // pick a random starting spot to prevent bias towards early elements
            StartAt = bFixedPlayerStart ? 0 : NxWorldInfo.Random.Range(0, N - 1);          

            // iterate through the list of spots
            for (int I = StartAt; I < N; I++)		
            {
                Start = PotentialStarts[I];
                NewRating = RatePlayerStart(Start, TeamNum, Player);
                if (NewRating >= 30f)
                {
                    //we are satisfy about this position
                    return Start;
                }
                else if (NewRating > BestRating)
                {
                    BestRating = NewRating;
                    ChosenStart = Start;
                }
            }

            for (int I = 0; I < StartAt; I++)
            {
                Start = PotentialStarts[I];
                NewRating = RatePlayerStart(Start, TeamNum, Player);
                if (NewRating >= 30f)
                {
                    //we are satisfy about this position
                    return Start;
                }
                else if (NewRating > BestRating)
                {
                    BestRating = NewRating;
                    ChosenStart = Start;
                }
            }

            return ChosenStart;
        }

        /// <summary>
        /// Uses the same scoring rules as RateNavigationPoint, including the -10 crowding result
        /// and the 0.2 floor, and applies them to player starts.
        /// </summary>
        private float RatePlayerStart(HHLevelZoneNavigationPoint P, byte TeamNum, NxController Player)
        {
            float Score = 30f;

            // AI should prefer spawn points that are further away from enemies
            if (P == LastStartSpot || P == LastPlayerStartSpot)
                Score -= 15f;

            if (Player != null)
                for (NxController B = NxController.AllControllers; B != null; B = B.Next)
                    if (B != Player && B.bIsPlayer && B.Pawn != null)
                    {
                        // Squared 2D distance against (0.75 * Unit100 + collision radius) squared.
                        // A pawn standing this close rules the start out.
                        if (MathHelperInternal.SizeSquared2D(P.position - B.Pawn.Location) < MathHelperInternal.Squared(0.75f * HHTeamGame.Unit100 + B.Pawn.GetCollisionRadius()))
                            return -10f;

                        //look up enemy position
                        float ScoreSquared = MathHelperInternal.SizeSquared2D(B.Pawn.Location - P.position);
                        // Enemy penalty: squared distance under 5, a different team, and a raycast
                        // from the start toward the enemy that hits a collider.
                        if (ScoreSquared < 5f && !OnSameTeam(Player, B) && UnityEngine.Physics2D.Raycast(P.position, MathHelperInternal.Normal2D(B.Pawn.Location - P.position)))
                        {
                            Score -= 5f - 0.01f * ScoreSquared;
                        }
                    }

            return Mathf.Max(Score, 0.2f);
        }

        /// <summary>
        /// Lazily creates the tile root the same way as the other roots: parented to the zone, one
        /// unit forward on local z.
        /// </summary>
        public Transform RootZoneTiles
        {
            get 
            {
                if (_RootZoneTiles == null)
                {
                    _RootZoneTiles = new GameObject("RootZoneTiles").transform;
                    _RootZoneTiles.parent = transform;
                    _RootZoneTiles.localPosition = Vector3.forward;
                }

                return _RootZoneTiles;
            }
            set 
            {
                _RootZoneTiles = value;
            }
        }

        [SerializeField] private Transform _RootZoneTiles;
		public HHLevelZoneTile[] LevelZoneTiles;


        #region Manage Zone materials
        /// <summary>
        /// Slot 0 and slot 1 are the two world sprite materials. OnEnable fills empty slots with
        /// new Additive and DiffuseFlash materials, and every colour, flash and grayscale change
        /// writes to both.
        /// </summary>
        public Material[] WorldSpriteMaterials = new Material[]{null, null};
        private Color CurrentWorldMatColor = Color.white;
        protected Color DefaultWorldMatColor = Color.white;
        private Color WorldMatColor = Color.white;
        private float WorldMatFadeDuration;
        private float RemainingWorldMatDuration;
        private bool bFadeOut = false;
        private float FadeScale;

        /// <summary>
        /// Ends a timed overlay. On the next Update the remaining time is zero or less, so the
        /// target colour returns to the default and is applied if it differs.
        /// </summary>
        public void ClearWorldMatColor()
        {
            RemainingWorldMatDuration = 0f;
            WorldMatFadeDuration = 0f;
        }

        /// <summary>
        /// Writes the colour straight to both materials and does not touch the timed-overlay state.
        /// </summary>
        public void SetWorldMatColor(Color NewWorldMatColor)
        {
            if (WorldSpriteMaterials[0] != null)
            {
                WorldSpriteMaterials[0].color = NewWorldMatColor;
            }
            if (WorldSpriteMaterials[1] != null)
            {
                WorldSpriteMaterials[1].color = NewWorldMatColor;
            }
        }

        /// <summary>
        /// Starts a timed overlay whose last half fades out. Update applies the colour, because
        /// Current is made to differ from WorldMatColor.
        /// </summary>
        public void SetWorldMatColor(Color NewWorldMatColor, float NewOverlayDuration)
        {

            RemainingWorldMatDuration = NewOverlayDuration;
            WorldMatFadeDuration = 0.5f * RemainingWorldMatDuration;

            this.WorldMatColor = NewWorldMatColor;
            CurrentWorldMatColor = WorldMatColor;
            // Raising red by one makes CurrentWorldMatColor differ from WorldMatColor, so the next
            // UpdateWorldMaterialColor sees a change and writes the new colour.
            CurrentWorldMatColor.r++;
        }

        /// <summary>
        /// Runs every frame from Update. During the overlay it applies WorldMatColor. Once less
        /// than the fade duration remains, it scales all four channels by remaining over fade
        /// duration. After the overlay ends it returns to the default colour.
        /// </summary>
        private void UpdateWorldMaterialColor(float DeltaSeconds)
        {
            bFadeOut = false;
            if (RemainingWorldMatDuration > 0f)
            {
                if (RemainingWorldMatDuration < WorldMatFadeDuration)
                {
                    if (RemainingWorldMatDuration < 0f)
                    {
                        WorldMatColor = DefaultWorldMatColor;
                    }
                    else
                    {
                        bFadeOut = true;
                        // Setting Current to the default makes the inequality check below pass on
                        // each frame of the fade, so the faded colour is worked out again each
                        // frame.
                        CurrentWorldMatColor = DefaultWorldMatColor;
                    }
                }

                // Time is subtracted before FadeScale is computed below. With fade duration 1,
                // remaining 0.5 and delta 0.1, the scale is 0.4, so alpha and each channel become
                // 40% of the overlay colour.
                RemainingWorldMatDuration -= DeltaSeconds;
            }
            else
            {
                WorldMatColor = DefaultWorldMatColor;
            }

            // Materials are written only when the colour changed, so frames with no change do no
            // material writes.
            if (CurrentWorldMatColor != WorldMatColor)
            {
                CurrentWorldMatColor = WorldMatColor;

                if (bFadeOut)
                {
                    FadeScale = RemainingWorldMatDuration / WorldMatFadeDuration;

                    CurrentWorldMatColor.r *= FadeScale;
                    CurrentWorldMatColor.g *= FadeScale;
                    CurrentWorldMatColor.b *= FadeScale;
                    CurrentWorldMatColor.a *= FadeScale;
                }

                if (WorldSpriteMaterials[0] != null)
                {
                    WorldSpriteMaterials[0].color = CurrentWorldMatColor;
                }
                if (WorldSpriteMaterials[1] != null)
                {
                    WorldSpriteMaterials[1].color = CurrentWorldMatColor;
                }
            }
        }



        /// <summary>
        /// Set to true from outside to end the WonTheMatch loop. The coroutine resets it to false
        /// when it starts.
        /// </summary>
        public bool StopWonTheMatch{ get; set; }
        bool bPlayWonTheMatch = false;
        /// <summary>
        /// Starts the victory flash loop at most once. The flag is set inside the coroutine and
        /// nothing in this class clears it, so later calls do nothing.
        /// </summary>
        public void WonTheMatch(float duration)
        {
            if (!bPlayWonTheMatch)
            {
                StartCoroutine(WonTheMatchCoroutine(duration));
            }

        }

        /// <summary>
        /// Repeats a 0.2 second full flash followed by 0.1 second of black with the flash off until
        /// StopWonTheMatch is set. It then clears the flash and sets white. Both materials are used
        /// without null checks.
        /// </summary>
        IEnumerator WonTheMatchCoroutine(float duration)
        {
            bPlayWonTheMatch = true;
            StopWonTheMatch = false;
            while (!StopWonTheMatch)
            {
                WorldSpriteMaterials[0].SetFloat("_FlashAmount", 1f);
                WorldSpriteMaterials[1].SetFloat("_FlashAmount", 1f);
                yield return new WaitForSeconds(0.2f);

                SetWorldMatColor(Color.black);
                WorldSpriteMaterials[0].SetFloat("_FlashAmount", 0f);
                WorldSpriteMaterials[1].SetFloat("_FlashAmount", 0f);
                yield return new WaitForSeconds(0.1f);
            }
            WorldSpriteMaterials[0].SetFloat("_FlashAmount", 0f);
            WorldSpriteMaterials[1].SetFloat("_FlashAmount", 0f);            
            SetWorldMatColor(Color.white);
        }


        /// <summary>
        /// Turns the flash on fully and leaves the timed-flash state unchanged, so UpdateFlash
        /// changes it only while a timed flash is still fading.
        /// </summary>
        public void SetFlash(Color flashColor)
        {
            if (WorldSpriteMaterials[0] != null)
            {
                WorldSpriteMaterials[0].SetColor("_FlashColor", flashColor);
                WorldSpriteMaterials[0].SetFloat("_FlashAmount", 1f);
            }
            if (WorldSpriteMaterials[1] != null)
            {
                WorldSpriteMaterials[1].SetColor("_FlashColor", flashColor);
                WorldSpriteMaterials[1].SetFloat("_FlashAmount", 1f);
            }
        }
        private float RemainingFlashMatDuration;
        private float FlashMatFadeDuration;
        private float CurrentFlashFadeScale;
        private bool bFlashFadeOut = false;

        /// <summary>
        /// Starts a timed flash at full strength that fades over its final third. For example, 0.9
        /// seconds gives a 0.3 second fade.
        /// </summary>
        public void SetFlash(Color flashColor, float duration)
        {
            RemainingFlashMatDuration = duration;
            FlashMatFadeDuration = 0.33f * RemainingFlashMatDuration;

            CurrentFlashFadeScale = 1f;

            if (WorldSpriteMaterials[0] != null)
            {
                WorldSpriteMaterials[0].SetColor("_FlashColor", flashColor);
                WorldSpriteMaterials[0].SetFloat("_FlashAmount", CurrentFlashFadeScale);
            }
            if (WorldSpriteMaterials[1] != null)
            {
                WorldSpriteMaterials[1].SetColor("_FlashColor", flashColor);
                WorldSpriteMaterials[1].SetFloat("_FlashAmount", CurrentFlashFadeScale);
            }
        }

        /// <summary>
        /// Runs every frame from Update. A fade scale of 0 means no timed flash is active, so it
        /// returns at once.
        /// </summary>
        public void UpdateFlash(float deltaTime)
        {
            if (CurrentFlashFadeScale == 0f)
            {
                return;
            }

            bFlashFadeOut = false;
            if (RemainingFlashMatDuration > 0f)
            {
                if (RemainingFlashMatDuration < FlashMatFadeDuration)
                {
                    if (RemainingFlashMatDuration < 0f)
                    {
                        if (WorldSpriteMaterials[0] != null)
                        {
                            WorldSpriteMaterials[0].SetFloat("_FlashAmount", 0f);
                        }
                        if (WorldSpriteMaterials[1] != null)
                        {
                            WorldSpriteMaterials[1].SetFloat("_FlashAmount", 0f);
                        }
                    }
                    else
                    {
                        bFlashFadeOut = true;
                    }
                }

                // Subtracted before the scale below. With a fade duration of 0.3, remaining 0.25
                // and delta 0.05, the flash amount becomes 0.2 / 0.3, about 0.67.
                RemainingFlashMatDuration -= deltaTime;
            }
            else
            {
                // Once the time has run out the scale drops to 0, which stops all later updates
                // until SetFlash with a duration is called again.
                CurrentFlashFadeScale = 0f;
            }

            if (bFlashFadeOut)
            {
                CurrentFlashFadeScale = RemainingFlashMatDuration / FlashMatFadeDuration;

                if (WorldSpriteMaterials[0] != null)
                {
                    WorldSpriteMaterials[0].SetFloat("_FlashAmount", CurrentFlashFadeScale);
                }
                if (WorldSpriteMaterials[1] != null)
                {
                    WorldSpriteMaterials[1].SetFloat("_FlashAmount", CurrentFlashFadeScale);
                }
            }
        }

        /// <summary>
        /// Tracks the grayscale state for both materials. ToggleGrayscaled and the three-luminance
        /// Grayscaled overload change it.
        /// </summary>
        public bool bGrayscaled { get; private set; }

        /// <summary>
        /// Flips the flag and switches the GRAYSCALE_FX_ON shader keyword on both materials to
        /// match.
        /// </summary>
        public void ToggleGrayscaled()
        {
            bGrayscaled = !bGrayscaled;

            if (WorldSpriteMaterials[0] != null)
            {
                if (bGrayscaled)
                {
                    WorldSpriteMaterials[0].EnableKeyword("GRAYSCALE_FX_ON");
                }
                else
                {
                    WorldSpriteMaterials[0].DisableKeyword("GRAYSCALE_FX_ON");
                }
            }
            if (WorldSpriteMaterials[1] != null)
            {
                if (bGrayscaled)
                {
                    WorldSpriteMaterials[1].EnableKeyword("GRAYSCALE_FX_ON");
                }
                else
                {
                    WorldSpriteMaterials[1].DisableKeyword("GRAYSCALE_FX_ON");
                }
            }
        }

        /// <summary>
        /// Enables grayscale only when it is off, so repeated calls don't toggle back.
        /// </summary>
        public void Grayscaled()
        {
            if (bGrayscaled == false)
            {
                ToggleGrayscaled();
            }
        }

        /// <summary>
        /// Disables grayscale only when it is on.
        /// </summary>
        public void FullColor()
        {
            if (bGrayscaled == true)
            {
                ToggleGrayscaled();
            }
        }

        /// <summary>
        /// Sets the flag and the luminance weights with the grayscale amount at 1, but does not
        /// enable the GRAYSCALE_FX_ON keyword. A later FullColor disables the keyword and leaves
        /// these floats as they are.
        /// </summary>
        public void Grayscaled(float redLuminance, float greenLuminance, float blueLuminance)
        {
            bGrayscaled = true;

            if (WorldSpriteMaterials[0] != null)
            {
                WorldSpriteMaterials[0].SetFloat("_rLum", redLuminance);
                WorldSpriteMaterials[0].SetFloat("_gLum", greenLuminance);
                WorldSpriteMaterials[0].SetFloat("_bLum", blueLuminance);
                WorldSpriteMaterials[0].SetFloat("_GrayScaleAmount", 1f);
            }
            if (WorldSpriteMaterials[1] != null)
            {
                WorldSpriteMaterials[1].SetFloat("_rLum", redLuminance);
                WorldSpriteMaterials[1].SetFloat("_gLum", greenLuminance);
                WorldSpriteMaterials[1].SetFloat("_bLum", blueLuminance);
                WorldSpriteMaterials[1].SetFloat("_GrayScaleAmount", 1f);
            }
        }
        #endregion


		/// <summary>
		/// Lazily creates the trigger root, parented to the zone and one unit forward on local z.
		/// </summary>
		public Transform RootZoneTriggers
		{
            get
            {
                if (_RootZoneTriggers == null)
                {
                    _RootZoneTriggers = new GameObject("RootZoneTriggers").transform;
                    _RootZoneTriggers.parent = transform;
                    _RootZoneTriggers.localPosition = Vector3.forward;
                }

                return _RootZoneTriggers;
            }
            set
            {
                _RootZoneTriggers = value;
            }
		}

		[SerializeField]
		private Transform _RootZoneTriggers;

		public HHLevelZoneTrigger[] LevelZoneTriggers;

		/// <summary>
		/// Lazily creates the root for attached prefabs, parented to the zone and one unit forward
		/// on local z.
		/// </summary>
		public Transform RootAttachedPrefab
		{
            get
            {
                if (_RootAttachedPrefab == null)
                {
                    _RootAttachedPrefab = new GameObject("RootAttachedPrefab").transform;
                    _RootAttachedPrefab.parent = transform;
                    _RootAttachedPrefab.localPosition = Vector3.forward;
                }

                return _RootAttachedPrefab;
            }
            set
            {
                _RootAttachedPrefab = value;

            }
		}

        [SerializeField]
        private Transform _RootAttachedPrefab;

        public List<HHLevelZonePrefab> AttachedPrefabPackages = new List<HHLevelZonePrefab>();

        /// <summary>
        /// Ignores duplicates and sets this zone as the prefab's owner on first add. Removal does
        /// not clear that owner reference.
        /// </summary>
        public void AddZonePrefab(HHLevelZonePrefab LevelZonePrefab)
        {
            //check if we already have that in our container then add it
            if (!AttachedPrefabPackages.Contains(LevelZonePrefab))
            {
                AttachedPrefabPackages.Add(LevelZonePrefab);
                LevelZonePrefab.attachedLevelZoneCreator = this;
            }
        }

        public void RemoveZonePrefab(HHLevelZonePrefab LevelZonePrefab)
        {
            AttachedPrefabPackages.Remove(LevelZonePrefab);
        }

		/// <summary>
		/// Runs in edit mode too. It creates any missing roots, works out the actor-scale height,
		/// creates default materials for empty slots, and parses the serialized PolyNav2D JSON
		/// again.
		/// </summary>
		private void OnEnable()
        {
            if (_RootZoneTiles == null)
            {
                _RootZoneTiles = new GameObject("RootZoneTiles").transform;
                _RootZoneTiles.parent = transform;
                _RootZoneTiles.localPosition = Vector3.forward;
            }

            if (_RootZoneTriggers == null)
            {
                _RootZoneTriggers = new GameObject("RootZoneTriggers").transform;
                _RootZoneTriggers.parent = transform;
                _RootZoneTriggers.localPosition = Vector3.forward;
            }

            if (_RootAttachedPrefab == null)
            {
                _RootAttachedPrefab = new GameObject("RootAttachedPrefab").transform;
                _RootAttachedPrefab.parent = transform;
                _RootAttachedPrefab.localPosition = Vector3.forward;
            }

            if (_RootZonePlayerStarts == null)
            {
                _RootZonePlayerStarts = new GameObject("RootZonePlayerStarts").transform;
                _RootZonePlayerStarts.parent = transform;
                _RootZonePlayerStarts.localPosition = Vector3.forward;
            }

            if (_RootZoneNavigationPoints == null)
            {
                _RootZoneNavigationPoints = new GameObject("RootZoneNavigationPoints").transform;
                _RootZoneNavigationPoints.parent = transform;
                _RootZoneNavigationPoints.localPosition = Vector3.forward;
            }


            // Unit100 converts the designer value to world units, and the zone's own y is
            // subtracted. For example, HeightOfActorScale 2 with Unit100 1 and zone y 0.5 gives a
            // height of 1.5.
            _HeightOfActorScale = HeightOfActorScale * HHTeamGame.Unit100 - transform.position.y;


            if (WorldSpriteMaterials[0] == null)
            {
                WorldSpriteMaterials[0] = new Material(Shader.Find("Sprites/Additive"));
            }
            if (WorldSpriteMaterials[1] == null)
            {
                WorldSpriteMaterials[1] = new Material(Shader.Find("Sprites/DiffuseFlash"));
            }

            // After a load the parsed data is null, so the unchanged serialized string is still
            // parsed here, and GenereatePolyNav2D then has data to use.
            SetPolyNav2DData(PolyNav2DData);
        }

		/// <summary>
		/// Advances the timed overlay and then the timed flash by the same frame delta.
		/// </summary>
		private void Update()
        {
            UpdateWorldMaterialColor(Time.deltaTime);
            UpdateFlash(Time.deltaTime);
		}

        /// <summary>
        /// Returns false when no PolyNav2D or collider exists. Otherwise it returns true if the
        /// point lies inside the collider bounds or the given bounds overlap them.
        /// </summary>
        public bool CheckStillInWorld(Vector3 testLocation, Bounds testBound)
        {
            if (polyNav == null || polyNav.masterCollider == null)
            {
                return false;
            }

            // Sets depth to zero so only x and y decide the containment test.
            testLocation.z = 0f;

            return polyNav.masterCollider.bounds.Contains(testLocation) || polyNav.masterCollider.bounds.Intersects(testBound);
        }


        /// <summary>
        /// Passes points inside the bounds, or within testBound plus the bounds' width of them.
        /// With width 20 and testBound 1, the squared limit is 441, so points up to 21 units
        /// outside still count.
        /// </summary>
        public bool CheckStillInWorld(Vector3 testLocation, float testBound)
        {
            if (polyNav == null || polyNav.masterCollider == null)
            {
                return false;
            }

            testLocation.z = 0f;

            return polyNav.masterCollider.bounds.Contains(testLocation) || polyNav.masterCollider.bounds.SqrDistance(testLocation) <= MathHelperInternal.Squared(testBound + polyNav.masterCollider.bounds.size.x);
        }
    }
}
