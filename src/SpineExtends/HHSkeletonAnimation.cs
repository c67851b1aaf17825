/*
 * Drives a Spine skeleton as a Unity component for a game actor, adding per-actor time scaling,
 * timed notify events, root-motion extraction, sockets, bone lookups, tinting and generated skins.
 * Each frame, Update() advances a colour fade and then calls Update(float). That call scales time
 * by the owner's dilation, fires notifies from AnimNotifyCollection, advances the skeleton and
 * state, samples root motion and poses the bones. Root motion is baked into a curve when an
 * animation starts on track 0, and Update(float) pushes per-frame X deltas onto a stack that
 * RootMotionDelta drains. Every play call writes the single component-wide timeScale, so it
 * affects all tracks, and child skeletons can mirror owner and playback calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Spine;
using Animation = Spine.Animation;
using AnimationState = Spine.AnimationState;

using Telnolor.Core;
using Telnolor.Engine.Effects;
using Telnolor.Helper;

namespace Telnolor.HiddenHeart.SpineExtends
{
	/// <summary>
	/// Runs in edit mode as well, so Awake, Update and the other callbacks also fire outside play
	/// mode.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Spine/HiddenHeart.SkeletonAnimation")]
	public class HHSkeletonAnimation : SkeletonAnimation
	{
		/// <summary>
		/// When set, its CustomTimeDilation multiplies every frame's delta in Update(float), before
		/// pause, notify and timeScale handling.
		/// </summary>
		public IActor				Owner { get; set; }
		/// <summary>
		/// Filled in Awake and lazily refilled by ResetAnimation, localToWorldMatrix and
		/// GetBoneWorldMatrix, so those work before Awake has run.
		/// </summary>
		[NonSerialized][HideInInspector] public Transform			cachedTransform;
		[NonSerialized][HideInInspector] public GameObject			cachedGameObject;
		/// <summary>
		/// Snapshot of SkeletalSockets.Length taken in OnEnable; every socket lookup loops to this
		/// count, so sockets assigned later are not seen until the component is enabled again.
		/// </summary>
		private int								SkeletalSocketsLength;
		[Tooltip("Spine skeletal Socket Collections")]
		public Transform[]						SkeletalSockets;
		/// <summary>
		/// Searched by FindorAddBoneFollower when effects are attached to a bone by name.
		/// </summary>
		public BoneFollower[]					BoneFollowers;
		/// <summary>
		/// Per-animation notify lists, looked up in IssueNotifies through HHHelper.TryGetValue;
		/// when null, no notifies are issued.
		/// </summary>
		[SerializeField]
		public FAnimNotifyEventCollection		AnimNotifyCollection;
		
		/// <summary>
		/// The default speed when PlayAnimation() is called without a rate or duration specified.
		/// </summary>
		[Description("When no duration is specified, speed to play anims.")]
		public float							DefaultAnimSpeed = 1.0f;
		
		#region ROOT MOTION
		/// <summary>
		/// Index of the bone that drives the RootMotion.
		/// </summary>
		private int								rootBoneIndex;
		/// <summary>
		/// The transform curve to calculate the RootMotion.
		/// </summary>
		private AnimationCurve					rootMotionCurve;
		
		/// <summary>
		/// Toggle translation Root Motion enabled.
		/// </summary>
		private bool							_bEnableRootMotionTranslation;
		/// <summary>
		/// Whenever the value changes, HandleStart is subscribed to state.Start; HandleStart checks
		/// the flag itself, so switching it off only makes the handler return early.
		/// </summary>
		public bool		bEnableRootMotionTranslation
		{
			get { return _bEnableRootMotionTranslation; }
			set 
			{
				if (_bEnableRootMotionTranslation != value)
				{ state.Start += HandleStart; }
				
				_bEnableRootMotionTranslation = value;
			}
		}
		
		/// <summary>
		/// This animation's scaled root delta position.
		/// </summary>
		private Vector3							_RootMotionDelta = Vector3.zero;
		/// <summary>
		/// Reading this drains the stack: it sums every delta pushed since the last read into x and
		/// empties the stack, so a second read in the same frame gives 0; y and z are not written
		/// here.
		/// </summary>
		public Vector3	RootMotionDelta
		{
			get 
			{
				// The x sum restarts from 0 on each read; deltas are consumed, not kept.
				_RootMotionDelta.x = 0;
				while (RootMotionDeltaQueue.Count > 0)
				{ _RootMotionDelta.x += RootMotionDeltaQueue.Pop(); }
				return _RootMotionDelta;
			}
		}
		/// <summary>
		/// Filled by ApplyRootMotion once per non-zero frame, and emptied only by reading
		/// RootMotionDelta.
		/// </summary>
		private Stack<float>					RootMotionDeltaQueue = new Stack<float>();
		
		/// <summary>
		/// Cached all the animations that have translation root motion curves.
		/// </summary>
		private Dictionary<Animation, AnimationCurve>	cachedRootMotionCurves = new Dictionary<Animation, AnimationCurve>();
		
		/// <summary>
		/// Sampling interval used to bake the root motion curve.
		/// </summary>
		private float							increment = 1f/30;		// 1s/30
		
		/// <summary>
		/// Compared with Equals on the exact runtime type, so only timelines whose type is
		/// TranslateTimeline itself are picked, not types derived from it.
		/// </summary>
		private static Type TranslateTimelineClass = typeof(TranslateTimeline);
		/// <summary>
		/// Bakes, once per Animation, an X-over-time curve from the translate timeline of bone
		/// rootBoneIndex and caches it; later starts of the same animation reuse the cached curve.
		/// </summary>
		private void HandleStart(AnimationState state, int trackIndex)
		{
			// Root motion is taken only from track 0, the same track ApplyRootMotion reads.
			if (trackIndex != 0 || !bEnableRootMotionTranslation)
			{ return; }
			
			Animation animation = state.GetCurrent(trackIndex).Animation;
			// On a miss, TryGetValue sets rootMotionCurve to null, so an animation without a
			// matching timeline leaves ApplyRootMotion doing nothing until a curve is found.
			if (cachedRootMotionCurves.TryGetValue(animation, out rootMotionCurve))
			{ return; }
			
			for (int i = 0, length = animation.Timelines.Count; i < length; i++)
			{
				// Skips all other timeline kinds, such as rotate or attachment timelines.
				if (!TranslateTimelineClass.Equals(animation.Timelines[i].GetType()))
				{ continue; }
				
				TranslateTimeline transformTimeline = (TranslateTimeline)animation.Timelines[i];
				// Only the first translate timeline on that bone index is baked, because of the
				// break below.
				if (transformTimeline.boneIndex == rootBoneIndex)
				{
					// Get the keyframes every 1/30s
					rootMotionCurve = new AnimationCurve();
					float currentTime = 0;
					
					// Gives floor(duration * 30) intervals; with the key at time 0 the curve gets
					// one more key than intervals, spaced 1/30 s apart.
					int incrementCache = Mathf.FloorToInt(animation.Duration / increment);
					for (int frameIndex = 0; frameIndex <= incrementCache; frameIndex++)
					{
						float frameX = GetXAtTime(transformTimeline, currentTime);
						rootMotionCurve.AddKey(currentTime, frameX);
						currentTime += increment;
					}
					cachedRootMotionCurves.Add(animation, rootMotionCurve);
					break;
				}
			}
		}
		
		/// <summary>
		/// Returns the root-relative X of a translate timeline at a given time. Frames are stored
		/// as [time, x, y] triples, so frames[0] is the first time and frames[1] its X.
		/// </summary>
		private float GetXAtTime(TranslateTimeline timeline, float time)
		{
			float[] frames = timeline.frames;
			// Before the first key, the raw first X is returned, without the bone offsets applied
			// in the other branches.
			if (time < frames[0]) return frames[1]; // Time is before first frame.
			
			Bone bone = skeleton.RootBone;
			
			int frameCount = frames.Length;
			// frames[frameCount - 3] is the last key's time and frames[frameCount - 2] its X.
			if (time >= frames[frameCount - 3]) // Time is after last frame.
			{ return bone.data.x + (frames[frameCount - 2]) - bone.x; }
			
			// Interpolate between the last frame and the current frame.
			int frameIndex = Animation.binarySearch(frames, time, 3);
			// binarySearch with step 3 returns the index of the first key whose time is after
			// `time`, so frameIndex - 2 is the previous key's X and frames[frameIndex] is the
			// later key's time.
			float lastFrameX = frames[frameIndex - 2];
			float lastFrameTime = frames[frameIndex];
			// Gives the fraction from the previous key to the next one. With keys at 0.2 and 0.6
			// and time 0.3: (0.3 - 0.6) / (0.2 - 0.6) = 0.75, and 1 - 0.75 = 0.25.
			float percent = 1 - (time - lastFrameTime) / (frames[frameIndex + -3/*PREV_FRAME_TIME*/] - lastFrameTime);
			// The fraction is clamped to 0..1 and eased through the timeline's curve for segment
			// frameIndex/3 - 1. The result is prevX + (nextX - prevX) * percent, offset by the
			// skeleton root bone's setup X minus its current X.
			percent = timeline.GetCurvePercent((frameIndex / 3 - 1)/*3=FRAME_ENTRIES*/,
			                                 percent < 0 ? 0 : (percent > 1 ? 1 : percent));
			                                 
			// Spine TransformTimeline.FRAME_X = 1;
			return bone.data.x + lastFrameX + (frames[frameIndex + 1/*FRAME_X*/] - lastFrameX) * percent - bone.x;
		}
		
		/// <summary>
		/// Called from Update(float) after state.Update, so the track's Time and LastTime already
		/// hold this frame's span. It turns that span into an X delta taken from the baked curve.
		/// </summary>
		private void ApplyRootMotion()
		{
			if (rootMotionCurve == null || !bEnableRootMotionTranslation)
			{ return; }
			
			TrackEntry trackEntry = state.GetCurrent(0);
			if (trackEntry == null)
			{ return; }
			
			// Do the calculations based on the animation's duration instead of the animation loop count.
			int start = (int)(trackEntry.Time / trackEntry.EndTime);
			int last = (int)(trackEntry.LastTime / trackEntry.EndTime);
			
			// LastTime can be negative before the first update, which would otherwise give a
			// negative loop count.
			if (last < 0)
			{ last = 0; }
			
			// Wraps both times into one cycle. With EndTime 1.0, LastTime 0.9 and Time 1.1: start
			// = 1, last = 0, time = 0.1, previousTime = 0.9.
			float time = trackEntry.Time - (trackEntry.EndTime * start);
			float previousTime = trackEntry.LastTime - (trackEntry.EndTime  * last);
			
			float position = 0;
			float previousPosition = rootMotionCurve.Evaluate(previousTime);
			float currentPosition = rootMotionCurve.Evaluate(time);
			
			// In that example the delta is (curve(1.0) - curve(0.9)) + (curve(0.1) - curve(0)),
			// the motion to the loop end plus the motion from the loop start.
			if (start > last) // Crossed the animation loop boundary.
			{ // only account the animation loop boundary situation
				float loopEndPosition = rootMotionCurve.Evaluate(trackEntry.EndTime);
				float loopStartPosition = rootMotionCurve.Evaluate(0);
				
				position = (loopEndPosition - previousPosition) + (currentPosition - loopStartPosition);
			}
			else
			{
				position = currentPosition - previousPosition;
			}
			
			// Mirrors the delta when the skeleton is flipped, so movement follows the facing
			// direction.
			if (skeleton.FlipX)
			{ position *= -1; }
			
			// Zero deltas are not stored, so a still frame adds nothing to the stack.
			if (position != 0)
			{ RootMotionDeltaQueue.Push(position); }
		}
		#endregion
		
		#region PUBLIC METHODS
		#region attach method
		/// <summary>
		/// Caches the socket count that all socket lookups rely on.
		/// </summary>
		void OnEnable()
		{
			SkeletalSocketsLength = SkeletalSockets != null ? SkeletalSockets.Length : 0;
		}
		
		/// <summary>
		/// When the material is kept per instance, the renderer's property block is removed and the
		/// cached block dropped, so the next tint or flash call starts from a fresh block.
		/// </summary>
		void OnDisable()
		{
			if (bPreventSharedMaterial)
			{
				renderer.SetPropertyBlock(null);
				_pBlock = null;
			}
		}
		
		/// <summary>
		/// Caches transform and gameObject before Reset, which builds the skeleton and subscribes
		/// the notify handlers.
		/// </summary>
		public override void Awake()
		{
			cachedTransform = transform;
			cachedGameObject = gameObject;
			Reset();		// spine member method
		}
		
		/// <summary>
		/// Tries Reset again at Start if Awake could not produce a valid skeleton.
		/// </summary>
		protected void Start()
		{
			if (!valid)
			{ Reset(); }
		}
		
		/// <summary>
		/// Returns the component to a neutral state: the fade is stopped, colour and tint go back
		/// to white, notify handlers are removed, tracks are cleared and the default skin is
		/// restored.
		/// </summary>
		public void ResetAnimation()
		{
			if (cachedTransform == null)
			{ cachedTransform = transform; }
			
			// With duration and progress both 0, Update no longer calls updateOverlayColor.
			_overlayDurationTime = 0f;
			_overlayProgressTime = 0.0f;
			_overlayDestColor = Color.white;
			_overlayOriColor = Color.white;
			_overlayColor = Color.white;
			
			if (skeleton != null)
			{
				skeleton.R = _overlayColor.r;
				skeleton.G = _overlayColor.g;
				skeleton.B = _overlayColor.b;
				skeleton.A = _overlayColor.a;
			}
			SetTintColor(Color.white);
			SetupAnimationDefaultNotify(true);
			ResetToDefaultSkin();
		}
		
		/// <summary>
		/// Passing true removes the start and complete handlers; passing false re-adds them. Tracks
		/// are cleared in both cases.
		/// </summary>
		public void SetupAnimationDefaultNotify(bool bRemoveToEvent)
		{
			_RootMotionDelta = Vector3.zero;
			
			if (state != null)
			{
				// Removing before adding keeps exactly one subscription per handler, however often
				// this is called.
				state.Start 	-= AnimStartNotify;
				state.Complete 	-= AnimEndNotify;
				
				if (!bRemoveToEvent)
				{
					state.Start 	+= AnimStartNotify;
					state.Complete 	+= AnimEndNotify;
				}
				// Clears every track, so any animation playing stops here.
				state.ClearTracks();
			}
		}
		
		public void SetOwner(IActor newOwner)
		{ SetOwner(newOwner, false, false); }
		
		public void SetOwner(IActor newOwner, bool bIgnoreCallback)
		{ SetOwner(newOwner, bIgnoreCallback, false); }
		
		/// <summary>
		/// With a non-null owner the notify handlers are (re)subscribed and the tracks cleared,
		/// unless bIgnoreCallback is set. A null owner triggers a full ResetAnimation. With
		/// withChildren, the same call is repeated on every non-null sub-skeleton, recursively.
		/// </summary>
		public void SetOwner(IActor newOwner, bool bIgnoreCallback, bool withChildren)
		{
			Owner = newOwner;
			if (Owner != null)
			{
				if (!bIgnoreCallback)
				{ SetupAnimationDefaultNotify(false); }
			}
			else
			{ ResetAnimation(); }
			
			if (withChildren && SubSkeletonAnimations != null)
			{
				for (int i = 0, x = SubSkeletonAnimations.Length; i < x; i++)
				{
					if (SubSkeletonAnimations[i] != null)
					{ SubSkeletonAnimations[i].SetOwner(newOwner, bIgnoreCallback, withChildren); }
				}
			}
		}
		
		/// <summary>
		/// The fade step runs only while progress has not reached its duration, and it uses the
		/// unscaled Time.deltaTime. Animation time then goes through Update(float), which applies
		/// dilation and timeScale.
		/// </summary>
		public override void Update()
		{
			if (_overlayDurationTime != _overlayProgressTime)
			{ updateOverlayColor(); }
			
			Update(Time.deltaTime);
		}
		
		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				if (cachedTransform == null)
				{ cachedTransform = transform; }
				return cachedTransform.localToWorldMatrix;
			}
		}
		#endregion
		
		/// <summary>
		/// After the base reset, the handlers are re-subscribed remove-first, so repeated resets
		/// never stack duplicate callbacks. The notify cursor is cleared so the first event can
		/// fire again.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			if (!valid)
			{ return; }
			
			// overriding spine AnimationState.Start/Complete delegation
			if (state != null)
			{
				state.Start 	-= AnimStartNotify;
				state.Complete 	-= AnimEndNotify;
				
				state.Start 	+= AnimStartNotify;
				state.Complete 	+= AnimEndNotify;
			}
			
			// -1 means no notify has been fired yet for the current pass.
			animNotifyEventIndex = -1;
		}
		
		/// <summary>
		/// Appends, without duplicates, the effect packages and sound names used by every
		/// PlayEffects or PlaySounds notify in AnimNotifyCollection. Both lists must already exist;
		/// other notify types are ignored.
		/// </summary>
		public void GetAttachedAnimNotifyAssets(ref List<string> assetPackages, ref List<string> assetSounds)
		{
			if (AnimNotifyCollection != null && AnimNotifyCollection.AnimNotifyCollection != null)
			{
				for (int x = AnimNotifyCollection.AnimNotifyCollection.Length, i = 0; i < x; i++)
				{
					FAnimNotifyEvent[] events = AnimNotifyCollection.AnimNotifyCollection[i].AnimNotifyEvents;
					if (events != null)
					{
						for (int k = 0, leng = events.Length; k < leng; k++)
						{
							if (events[k].ScriptableNotify != null)
							{
								HHSpineAnimNotifyScriptable_PlayEffects  playEffect	= events[k].ScriptableNotify as HHSpineAnimNotifyScriptable_PlayEffects;
								HHSpineAnimNotifyScriptable_PlaySounds	  playSound	= events[k].ScriptableNotify as HHSpineAnimNotifyScriptable_PlaySounds;
								
								if (playEffect != null)
								{
									if (!string.IsNullOrEmpty(playEffect.SpineEffectAssetPackage)) // prevent set to null
									{ assetPackages.AddUnique(playEffect.SpineEffectAssetPackage); }
									continue;
								}
								else if (playSound != null)
								{
									if (!string.IsNullOrEmpty(playSound.SoundPackage))
									{
										// One SoundPackage string may hold several names, which
										// HHHelper.ToStringArray splits apart.
										string[] packages = HHHelper.ToStringArray(playSound.SoundPackage);
										
										for (int m = 0, n = packages.Length; m < n; m++)
										{ assetSounds.AddUnique(packages[m]); }
									}
									continue;
								}
							}
						}
					}
				};
			}
		}
		
		#region attach component to socket
		/// <summary>
		/// Returns the first socket whose name matches, ignoring case, or null for an empty name or
		/// no match.
		/// </summary>
		public Transform GetSocketByName(string InSocketName)
		{
			if (!string.IsNullOrEmpty(InSocketName))
			{
				for (int i = 0; i < SkeletalSocketsLength; i++)
				{
					// OrdinalIgnoreCase means "Hand" and "hand" find the same socket.
					if (string.Equals(SkeletalSockets[i].name, InSocketName, StringComparison.OrdinalIgnoreCase))
					{ return SkeletalSockets[i]; }
				}
			}
			return null;
		}
		public bool HasSocketByName(string InSocketName)
		{
			if (!string.IsNullOrEmpty(InSocketName))
			{
				for (int i = 0; i < SkeletalSocketsLength; i++)
				{
					if (string.Equals(SkeletalSockets[i].name, InSocketName, StringComparison.OrdinalIgnoreCase))
					{ return true; }
				}
			}
			return false;
		}
		
		public bool GetSocketWorldLocation(string InSocketName, ref Vector3 OutLocation)
		{
			return GetSocketWorldLocation(GetSocketByName(InSocketName), ref OutLocation);
		}
		
		public bool GetSocketWorldLocation(Transform SkeletalSocket, ref Vector3 OutLocation)
		{
			// The location is the socket's world position, but its z is replaced with the parent's
			// z, or this object's own z when there is no parent, so attached objects share the
			// actor's depth.
			if (null == SkeletalSocket) { return false; }
			
			OutLocation = SkeletalSocket.position;
			OutLocation.z = (cachedTransform.parent != null ? cachedTransform.parent : cachedTransform).position.z;
			return true;
		}
		
		public bool GetSocketWorldLocationAndRotation(string InSocketName, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			return GetSocketWorldLocationAndRotation(GetSocketByName(InSocketName), ref OutLocation, ref OutRotation);
		}
		
		public bool GetSocketWorldLocationAndRotation(Transform SkeletalSocket, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (null == SkeletalSocket) { return false; }
			
			OutLocation = SkeletalSocket.position;
			OutLocation.z = (cachedTransform.parent != null ? cachedTransform.parent : cachedTransform).position.z;
			OutRotation = SkeletalSocket.rotation;
			return true;
		}
		
		public bool GetSocketWorldMatrix(string InSocketName, ref Matrix4x4 OutWorldMatrix)
		{
			return GetSocketWorldMatrix(GetSocketByName(InSocketName), ref OutWorldMatrix);
		}
		
		public bool GetSocketWorldMatrix(Transform SkeletalSocket, ref Matrix4x4 OutWorldMatrix)
		{
			if (null == SkeletalSocket) { return false; }
			
			// This matrix keeps the socket's own z, unlike the location helpers.
			OutWorldMatrix = SkeletalSocket.localToWorldMatrix;
			return true;
		}
		/// <summary>
		/// The array variants return null both when the prefix regex is null and when nothing
		/// matches; the list variant below returns an empty list when nothing matches.
		/// </summary>
		public string[] GetSocketNameByPrefix(string prefix)
		{
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetSocketNameByPrefixRegex(prefix);
			if (nameMatcher == null) { return null; }
			
			List<string> socketNames = new List<string>();
			for (int i = 0; i < SkeletalSocketsLength; i++)
			{
				if (nameMatcher.IsMatch(SkeletalSockets[i].name))
				{ socketNames.Add(SkeletalSockets[i].name); }
			}
			return socketNames.Count > 0 ? socketNames.ToArray() : null;
		}
		public Transform[] GetSocketByPrefix(string prefix)
		{
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetSocketNameByPrefixRegex(prefix);
			if (nameMatcher == null) { return null; }
			
			List<Transform> socketNames = new List<Transform>();
			for (int i = 0; i < SkeletalSocketsLength; i++)
			{
				if (nameMatcher.IsMatch(SkeletalSockets[i].name))
				{ socketNames.Add(SkeletalSockets[i]); }
			}
			return socketNames.Count > 0 ? socketNames.ToArray() : null;
		}
		
		public List<string> GetSocketNameListByPrefix(string prefix)
		{
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetSocketNameByPrefixRegex(prefix);
			if (nameMatcher == null) { return null; }
			
			List<string> socketNames = new List<string>();
			for (int i = 0; i < SkeletalSocketsLength; i++)
			{
				if (nameMatcher.IsMatch(SkeletalSockets[i].name))
				{ socketNames.Add(SkeletalSockets[i].name); }
			}
			// An empty list, not null, when the regex exists but no socket matches.
			return socketNames;
		}
		
		/// <summary>
		/// Picks one matching socket at random and returns its world location and rotation. When
		/// only one socket matches, both range bounds are 0, so that socket is used.
		/// </summary>
		public bool GetSocketWorldLocationAndRotationByPrefix(string InSocketPrefix, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			List<string> socketNames = GetSocketNameListByPrefix(InSocketPrefix);
			if (socketNames == null || socketNames.Count == 0) { return false; }
			
			int count = socketNames.Count;
			// The chosen name is looked up again by GetSocketByName, which returns the first
			// socket with that name, ignoring case.
			return GetSocketWorldLocationAndRotation(socketNames[NxWorldInfo.Random.Range(0, count - 1)], ref OutLocation, ref OutRotation);
		}
		#endregion
		
		#region attach component to bone
		// use BoneFollower
		public BoneFollower		FindorAddBoneFollower(string InBoneName)
		{
			// Returns the first non-null follower whose boneName equals the name exactly, with
			// case counting; nothing is added, so the result is null when there is no such
			// follower.
			for (int i = 0, length = BoneFollowers != null ? BoneFollowers.Length : 0; i < length; i++)
			{
				if (BoneFollowers[i] != null && BoneFollowers[i].boneName == InBoneName)
				{ return BoneFollowers[i]; }
			}
			return null;
		}
		#endregion
		
		#region set bone or socket to follow animation's component
		/// <summary>
		/// Does nothing when the component is null or no socket of that name exists.
		/// </summary>
		public void AttachComponentToSocket(NxEmitterBase attachComponent, string SocketName)
		{
			if (attachComponent != null)
			{
				Transform socket = GetSocketByName(SocketName);
				if (socket != null)
				{ attachComponent.Attach(socket); }
			}
		}
		
		/// <summary>
		/// Attaches to the matching BoneFollower's transform; without a follower for that bone the
		/// call does nothing.
		/// </summary>
		public void AttachComponentToBone(NxEmitterBase attachComponent, string BoneName)
		{
			if (attachComponent != null && !string.IsNullOrEmpty(BoneName))
			{
				BoneFollower boneFollower = FindorAddBoneFollower(BoneName);
				if (boneFollower != null)
				{ attachComponent.Attach(boneFollower.transform); }
			}
		}
		
		#endregion
		
		// get bone world location
		public bool GetBoneWorldLocation(string InBoneName, ref Vector3 OutLocation)
		{
			// The identity matrix is only a placeholder; it is overwritten when the bone exists.
			Matrix4x4 worldMatrix = Matrix4x4.identity;
			if (GetBoneWorldMatrix(InBoneName, ref worldMatrix) == false)
			{ return false; }
			
			OutLocation = worldMatrix.GetPosition();
			// As with sockets, the z comes from the parent, or from this object when it has no
			// parent, not from the bone.
			OutLocation.z = (cachedTransform.parent != null ? cachedTransform.parent : cachedTransform).position.z;
			return true;
		}
		
		public bool GetBoneWorldLocationAndRotation(string InBoneName, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			if (skeleton == null)
			{ return false; }
			return GetBoneWorldLocationAndRotation(skeleton.FindBone(InBoneName), ref OutLocation, ref OutRotation);
		}
		
		public bool GetBoneWorldLocationAndRotation(Bone InBone, ref Vector3 OutLocation, ref Quaternion OutRotation)
		{
			Matrix4x4 worldMatrix = Matrix4x4.identity;
			if (GetBoneWorldMatrix(InBone, ref worldMatrix) == false)
			{ return false; }
			
			OutLocation = worldMatrix.GetPosition();
			OutLocation.z = (cachedTransform.parent != null ? cachedTransform.parent : cachedTransform).position.z;
			OutRotation = worldMatrix.GetRotation();
			return true;
		}
		
		public Bone GetBone(string InBoneName)  { return skeleton.FindBone(InBoneName); }
		
		// calculate bone matrix
		public bool GetBoneWorldMatrix(string InBoneName, ref Matrix4x4 OutWorldMatrix)
		{
			return GetBoneWorldMatrix(skeleton.FindBone(InBoneName), ref OutWorldMatrix);
		}
		
		/// <summary>
		/// Builds the bone's world matrix as the component's localToWorld times a TRS from the
		/// bone's skeleton-space X and Y, with WorldRotation passed to Quaternion.Euler as degrees
		/// about z. Returns false only for a null bone.
		/// </summary>
		public bool GetBoneWorldMatrix(Bone spineBone, ref Matrix4x4 OutWorldMatrix)
		{
			if (spineBone == null)
			{ return false; }
			if (cachedTransform == null)
			{ cachedTransform = transform; }
			
			OutWorldMatrix = cachedTransform.localToWorldMatrix * Matrix4x4.TRS(new Vector3(spineBone.WorldX, spineBone.WorldY, 0f),
			                                           Quaternion.Euler(0, 0, spineBone.WorldRotation), Vector3.one);
			return true;
		}
		#endregion
		
		#region TIMELINE(ANIMATION)
		/// <summary>
		/// Raised from AnimEndNotify each time any track completes, with the track index and loop
		/// count passed through.
		/// </summary>
		public delegate void delegateAnimEndNotify(HHSkeletonAnimation skeletonAnimation, AnimationState state, int trackIndex, int loopCount);
		public event delegateAnimEndNotify OnSystemFinished;
		/// <summary>
		/// Subscribed to state.Start, so a new animation lets its first notify fire again.
		/// </summary>
		public void AnimStartNotify(AnimationState state, int trackIndex)
		{
			animNotifyEventIndex = -1;
		}
		
		/// <summary>
		/// Subscribed to state.Complete; it forwards to OnSystemFinished and then clears the notify
		/// cursor so the next loop's events can fire.
		/// </summary>
		public void AnimEndNotify(AnimationState state, int trackIndex, int loopCount)
		{
			if (OnSystemFinished != null)
			{ OnSystemFinished(this, state, trackIndex, loopCount); }
			
			animNotifyEventIndex = -1;
		}
		
		public void ClearCurrentAnimation()
		{
			// track index : normal 0, top 1(overlay_event)
			if (state != null)
			{ state.ClearTracks(); }
		}
		#region play animation
		public float PlayAnimation(string AnimName)
		{ return PlayAnimation(0, AnimName, false, false, false); }
		
		public float PlayAnimation(string AnimName, bool withChildren)
		{ return PlayAnimation(0, AnimName, false, withChildren, false); }
		
		public float PlayAnimation(int trackIndex, string AnimName, bool loop)
		{ return PlayAnimation(trackIndex, AnimName, loop, false, false); }
		
		public float PlayAnimation(int trackIndex, string AnimName, bool loop, bool withChildren)
		{ return PlayAnimation(trackIndex, AnimName, loop, withChildren, false); }
		
		/// <summary>
		/// Restarts the track only when bOverride is set, the track is empty, or another animation
		/// is playing on it; the same name keeps its progress and returns its EndTime. The return
		/// value is EndTime in unscaled seconds, or -1 when there is no state or anything inside
		/// throws.
		/// </summary>
		public float PlayAnimation(int trackIndex, string AnimName, bool loop, bool withChildren, bool bOverride)
		{
			if (state != null)
			{
				try
				{
					TrackEntry entry = GetAnimationTrack(trackIndex);
					if (bOverride || (entry == null || entry.Animation.Name != AnimName))
					{
						TrackEntry		trackEntry = state.SetAnimation(trackIndex, AnimName, loop);
						// timeScale belongs to the whole component, so this also changes the speed
						// of every other track.
						timeScale = DefaultAnimSpeed;
						
						// Child skeletons receive the same arguments, recursively, only when a new
						// animation was actually set here.
						if (withChildren && _SubSkeletonAnimations != null)
						{
							for (int i = 0, x = _SubSkeletonAnimations.Length; i < x; i++)
							{
								if (_SubSkeletonAnimations[i] != null)
								{ _SubSkeletonAnimations[i].PlayAnimation(trackIndex, AnimName, loop, withChildren, bOverride); }
							}
						}
						return trackEntry.EndTime;
					}
					else
					{ return entry.EndTime; }
				}
				catch { }
			}
			return -1;
		}
		
		
		/// <summary>
		/// 몇 배속으로 애니메이션을 출력할 것인가.
		/// </summary>
		public float PlayAnimation(float Rate, int trackIndex, string AnimName, bool loop)
		{
			return PlayAnimation(Rate, trackIndex, AnimName, loop, true);
		}
		
		/// <summary>
		/// Rate becomes timeScale, and the result is in real seconds: EndTime 2 at Rate 2 gives 1.
		/// The 4-argument overload passes bOverride = true, unlike the name-only PlayAnimation
		/// overloads.
		/// </summary>
		public float PlayAnimation(float Rate, int trackIndex, string AnimName, bool loop, bool bOverride)
		{
			if (state != null)
			{
				try
				{
					TrackEntry entry = GetAnimationTrack(trackIndex);
					if (bOverride || (entry == null || entry.Animation.Name != AnimName))
					{
						TrackEntry		trackEntry = state.SetAnimation(trackIndex, AnimName, loop);
						timeScale = Rate;
						return trackEntry.EndTime / timeScale;
					}
					else
					{ 
						// When the same animation keeps playing, only its speed changes; the
						// length returned is the full EndTime divided by the rate, not the time
						// left.
						if (Rate != timeScale)
						{ timeScale = Rate; }
						return entry.EndTime / timeScale;
					}
				}
				catch { }
			}
			return 0;
		}
		
		public float PlayAnimationByDuration(float duration, int trackIndex, string AnimName, bool loop)
		{
			return PlayAnimationByDuration(duration, trackIndex, AnimName, loop, true);
		}
		
		/// <summary>
		/// Chooses timeScale so that one cycle lasts `duration`: EndTime 1.5 with duration 0.5
		/// gives timeScale 3. A duration of 0 or less falls back to DefaultAnimSpeed and returns
		/// EndTime unscaled.
		/// </summary>
		public float PlayAnimationByDuration(float duration, int trackIndex, string AnimName, bool loop, bool bOverride)
		{
			if (state != null)
			{
				try
				{
					TrackEntry entry = GetAnimationTrack(trackIndex);
					if (bOverride || (entry == null || entry.Animation.Name != AnimName))
					{
						TrackEntry		trackEntry = state.SetAnimation(trackIndex, AnimName, loop);
						if (duration > 0.0f)
						{ timeScale = trackEntry.EndTime / duration; }
						else
						{
							timeScale = DefaultAnimSpeed;
							duration = trackEntry.EndTime;
						}
						return duration;
					}
					else
					{ 
						if (duration > 0.0f)
						{ timeScale = entry.EndTime / duration; }
						else
						{
							timeScale = DefaultAnimSpeed;
							duration = entry.EndTime;
						}
						// For a continuing animation it returns the time left in the current
						// cycle: EndTime 1.5, Time 2.0 gives 2.0 % 1.5 = 0.5, so 1.0 is left, and
						// at timeScale 3 that is 0.333 s.
						return (entry.EndTime - (entry.Time % entry.EndTime)) / timeScale;
					}
				}
				catch { }
			}
			return 0;
		}
		#endregion
		
		#region queue animation
		public float PlayQueueAnimation(string AnimName)
		{ return PlayQueueAnimation(0, AnimName, false, 0); }
		
		public float PlayQueueAnimation(string AnimName, bool loop)
		{ return PlayQueueAnimation(0, AnimName, loop, 0); }
		
		/// <summary>
		/// Queues the animation after whatever is on the track, with `delay`, and returns its
		/// unscaled EndTime, or 0 on failure.
		/// </summary>
		public float PlayQueueAnimation(int trackIndex, string AnimName, bool loop, float delay)
		{
			if (state != null)
			{
				try
				{
					TrackEntry		trackEntry = state.AddAnimation(trackIndex, AnimName, loop, delay);
					// The speed changes at once, so the animation already playing speeds up or
					// slows down too, not only the queued one.
					timeScale = DefaultAnimSpeed;
					return trackEntry.EndTime;
				}
				catch { }
			}
			return 0;
		}
		/// <summary>
		/// 몇 배속으로 애니메이션을 출력할 것인가.
		/// </summary>
		public float PlayQueueAnimation(float Rate, int trackIndex, string AnimName, bool loop, float delay)
		{
			// Unlike the other overloads there is no state check, so a missing state ends in the
			// catch and 0 is returned.
			try
			{
				TrackEntry		trackEntry = state.AddAnimation(trackIndex, AnimName, loop, delay);
				timeScale = Rate;
				return trackEntry.EndTime / timeScale;
			}
			catch { }
			return 0;
		}
		
		/// <summary>
		/// Same duration-to-speed rule as PlayAnimationByDuration, applied at once even though the
		/// animation only starts later.
		/// </summary>
		public float PlayQueueAnimationByDuration(float duration, int trackIndex, string AnimName, bool loop, float delay)
		{
			if (state != null)
			{
				try
				{
					TrackEntry		trackEntry = state.AddAnimation(trackIndex, AnimName, loop, delay);
					if (duration > 0.0f)
					{ timeScale = trackEntry.EndTime / duration; }
					else
					{
						timeScale = DefaultAnimSpeed;
						duration = trackEntry.EndTime;
					}
					return duration;
				}
				catch { }
			}
			return 0;
		}
		#endregion
		#region set current info
		#region string
		/// <summary>
		/// Reads track 0 only; an empty string means nothing is playing there.
		/// </summary>
		public string	currentAnimName
		{
			get
			{
				TrackEntry er = GetCurrentAnimationTrack();
				if (er != null) { return er.Animation.name; }
				return string.Empty;
			}
		}
		#endregion
		#region time
		/// <summary>
		/// The current animation's cycle length in real seconds at the present timeScale.
		/// </summary>
		public float	currentAnimDuration
		{
			get 
			{
				TrackEntry er = GetCurrentAnimationTrack();
				if (er != null) { return er.EndTime / timeScale; }
				return 0;
			}
		}
		
		public float	currentAnimLeftTime
		{
			get
			{
				TrackEntry er = GetCurrentAnimationTrack();
				// Time is wrapped into the current cycle before the remaining part is scaled to
				// real seconds.
				if (er != null)
				{ return (er.EndTime - (er.Time % er.EndTime)) / timeScale; }
				return 0;
			}
		}
		
		public float	currentAnimTime
		{
			get
			{
				TrackEntry er = GetCurrentAnimationTrack();
				if (er != null)
				{
					// Looping tracks report the position within the current cycle; non-looping
					// ones return raw Time, which can pass EndTime once the animation has
					// finished.
					if (er.Loop)
					{ return (er.Time % er.EndTime); }
					else
					{ return er.Time; }
				}
				// -1 means that track 0 is empty or there is no state.
				return -1f;
			}
		}
		#endregion
		#region speed & loop state
		/// <summary>
		/// Reads and writes the component-wide timeScale, which all tracks share.
		/// </summary>
		public float	currentAnimSpeedRate
		{
			get { return timeScale; }
			set { timeScale = value; }
		}
		
		public bool		currentPlayLoop
		{ get { TrackEntry er = GetCurrentAnimationTrack(); return er != null ? er.Loop : false; } }
		#endregion
		#endregion
		#region track
		public TrackEntry	GetCurrentAnimationTrack()
		{ return GetAnimationTrack(0); }	// state.GetCurrent(0) == state.GetCurrent() == state.Tracks[0];
		
		public TrackEntry GetAnimationTrack(int trackIndex)
		{
			if (state != null)
			{ return state.GetCurrent(trackIndex); }
			return null;
		}
		#endregion
		#region anims
		public Animation GetAnimation(string AnimName)
		{
			if (state != null && !string.IsNullOrEmpty(AnimName) &&
			    state.Data != null && state.Data.skeletonData != null)
			{ return state.Data.skeletonData.FindAnimation(AnimName); }
			return null;
		}
		public float GetAnimDuration(string AnimName)
		{
			Animation anim = GetAnimation(AnimName);
			if (anim != null)
			{ return anim.Duration; }
			return 0;
		}
		
		/// <summary>
		/// Returns a new array copied from the skeleton data's list.
		/// </summary>
		public Animation[] GetAnimations()
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null)
			{ return null; }
			return state.Data.skeletonData.Animations.ToArray();
		}
		public List<Animation> GetAnimationList()
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null)
			{ return null; }
			// This is the skeleton data's own list, not a copy, so changing it changes the data.
			return state.Data.skeletonData.Animations;
		}
		public bool GetAnimations(ref List<Animation> outAnims)
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null)
			{ return false; }
			
			// Appends to the caller's list, which must not be null; true also counts items the
			// list held beforehand.
			outAnims.AddRange(state.Data.skeletonData.Animations);
			return outAnims.Count > 0;
		}
		
		public string[] GetAnimationNames()
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null)
			{ return null; }
			
			List<Animation> anims = state.Data.skeletonData.Animations;
			if (anims == null) {return null;}
			
			int length = anims.Count;
			if (length == 0) {return null;}
			
			string[] names = new string[length];
			for (int i = 0; i < length; i++) 
			{ names[i] = anims[i].Name; }
			return names;
		}
		
		/// <summary>
		/// Null when the prefix is empty, the regex is missing, there are no animations, or nothing
		/// matches.
		/// </summary>
		public string[] GetAnimationNameByPrefix(string prefix)
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null || string.IsNullOrEmpty(prefix))
			{ return null; }
			
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetAnimationNameByPrefixRegex(prefix);
			List<Animation> anims = state.Data.skeletonData.Animations;
			if (nameMatcher == null || anims == null) {return null;}
			
			int length = anims.Count;
			if (length == 0) {return null;}
			
			List<string> animNames = new List<string>();
			for (int i = 0; i < length; i++) 
			{
				if (nameMatcher.IsMatch(anims[i].Name))
				{ animNames.Add(anims[i].Name); }
			}
			return animNames.Count > 0 ? animNames.ToArray() : null;
		}
		/// <summary>
		/// Null in the same setup cases as the array variant, but an empty list when animations
		/// exist and none match.
		/// </summary>
		public List<string> GetAnimationNameListByPrefix(string prefix)
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null || string.IsNullOrEmpty(prefix))
			{ return null; }
			
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetAnimationNameByPrefixRegex(prefix);
			List<Animation> anims = state.Data.skeletonData.Animations;
			if (nameMatcher == null || anims == null) {return null;}
			
			int length = anims.Count;
			if (length == 0) {return null;}
			
			List<string> animNames = new List<string>();
			for (int i = 0; i < length; i++) 
			{
				if (nameMatcher.IsMatch(anims[i].Name))
				{ animNames.Add(anims[i].Name); }
			}
			return animNames;
		}
		
		public Animation[] GetAnimationByPrefix(string prefix)
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null || string.IsNullOrEmpty(prefix))
			{ return null; }
			
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetAnimationNameByPrefixRegex(prefix);
			List<Animation> anims = state.Data.skeletonData.Animations;
			if (nameMatcher == null || anims == null) {return null;}
			
			int length = anims.Count;
			if (length == 0) {return null;}
			
			List<Animation> animNames = new List<Animation>();
			for (int i = 0; i < length; i++) 
			{
				if (nameMatcher.IsMatch(anims[i].Name))
				{ animNames.Add(anims[i]); }
			}
			return animNames.Count > 0 ? animNames.ToArray() : null;
		}
		public List<Animation> GetAnimationListByPrefix(string prefix)
		{
			if (state == null || state.Data == null || state.Data.skeletonData == null || string.IsNullOrEmpty(prefix))
			{ return null; }
			
			System.Text.RegularExpressions.Regex nameMatcher = HHHelper.GetAnimationNameByPrefixRegex(prefix);
			List<Animation> anims = state.Data.skeletonData.Animations;
			if (nameMatcher == null || anims == null) {return null;}
			
			int length = anims.Count;
			if (length == 0) {return null;}
			
			List<Animation> animNames = new List<Animation>();
			for (int i = 0; i < length; i++) 
			{
				if (nameMatcher.IsMatch(anims[i].Name))
				{ animNames.Add(anims[i]); }
			}
			return animNames;
		}
		#endregion
		
		#region pause animation
		/// <summary>
		/// Skeleton Pause option : skeleton update()
		/// </summary>
		public bool bPauseAnimation { get; set; }
		/// <summary>
		/// Skeleton Event suppressed
		/// </summary>
		public bool bSuppressedEvent { get; set; }
		#endregion
		
		/// <summary>
		/// Index of the last notify already fired, so IssueNotifies does not fire it twice; reset
		/// to -1 on start, complete and Reset.
		/// </summary>
		private int animNotifyEventIndex = -1;
		/// <summary>
		/// Order matters. Dilation and pause are applied first. Notifies are issued from the
		/// track's time before it advances. The state is then advanced, root motion sampled from
		/// the new Time/LastTime span, and only then applied to the bones and world transforms.
		/// </summary>
		public override void Update(float deltaTime)
		{
			if (Owner != null)
			{ deltaTime *= Owner.CustomTimeDilation; }
			
			#region update notify event right before timelines updating...
			// Pausing zeroes the delta and skips notifies, but the skeleton is still updated,
			// applied and posed with no time passing.
			if (bPauseAnimation)
			{ deltaTime = 0.0f; }
			else if (AnimNotifyCollection != null && !bSuppressedEvent)
			{ IssueNotifies(deltaTime); }
			#endregion
			
			#region valid...
			if (!valid)
			{ return; }
			
			// Notifies receive the delta before this scaling because IssueNotifies scales it by
			// timeScale on its own.
			deltaTime *= timeScale;
			skeleton.Update(deltaTime);
			state.Update(deltaTime);
			// Must run after state.Update so that the track's LastTime and Time cover this frame.
			if (bEnableRootMotionTranslation)
			{ ApplyRootMotion(); }
			
			state.Apply(skeleton);
			UpdateLocalValid();
			
			skeleton.UpdateWorldTransform();
			UpdateWorldValid();
			UpdateCompleteValid();
			#endregion
		}
		
		/// <summary>
		/// Fires the notifies of the animation on track 0 that fall inside this frame's scaled
		/// delta. Ranged notifies get a tick on each frame inside their window and an end call on
		/// the frame that reaches the window's end. Events are walked in array order, so the list
		/// has to be sorted by Time.
		/// </summary>
		private void IssueNotifies(float DeltaTime)
		{
			TrackEntry entry = GetCurrentAnimationTrack();
			if (entry == null)
			{ return; }
			
			FAnimNotifyEvent[] notifies;
			// Notifies are keyed by the track entry's string form.
			if (!HHHelper.TryGetValue(AnimNotifyCollection, entry.ToString(), out notifies))
			{ return; }
			
			int notifiesCount = notifies != null ? notifies.Length : 0;
			if (notifiesCount == 0)
			{ return; }
			
			DeltaTime *= timeScale;
			DeltaTime = MathHelper.Precision(DeltaTime);
			
			// A negative delta, such as one from a negative timeScale, fires nothing.
			if (DeltaTime < 0)
			{ return; }
			float animationTime = entry.Time;
			bool isLooping = entry.Loop;
			
			// For a looping track, the time is wrapped into one cycle of length EndTime.
			float frameOffset = entry.EndTime;
			if (isLooping)
			{ animationTime %= frameOffset; }
			float timeRemaining = DeltaTime;
			
			// Find the next frame to fire.
			int nextEventIndex = -1;
			float nextEventDifference = float.MaxValue;
			float nextEventTime = float.MaxValue;
			// Finds the nearest upcoming event. With EndTime 2, time 1.5 and events at 0.5 and
			// 1.8: 0.5 gives -1.0 + 2 = 1.0, and 1.8 gives 0.3, so index 1 at 0.3 wins.
			for (int eventIndex = 0; eventIndex < notifiesCount; ++eventIndex)
			{
				float eventTime = notifies[eventIndex].Time;
				float timeDiff = eventTime - animationTime;
				
				// Negative deltas are only valid if the animation looped.
				if (timeDiff < 0)
				{
					// Verify if looping is finished!
					// Since it may loop back, must be checked agian, don't tweak this.
					if (!isLooping)
					{ continue; }
					
					// Events already passed in this cycle are counted from the next cycle on a
					// looping track.
					timeDiff += frameOffset;
				}
				
				if (timeDiff < nextEventDifference)
				{
					nextEventDifference = timeDiff;
					nextEventIndex = eventIndex;
					nextEventTime = eventTime;
				}
			}
			
			TrackEntry initialEntry = entry;
			// Ranged notifies tick while the time is strictly between start and end. The tick
			// length is capped at the notify's Duration.
			for (int x = 0; x < notifiesCount; x++)
			{
				if (notifies[x].Duration > 0.0f)
				{
					float eventStart = notifies[x].Time;
					float eventEnd = eventStart + notifies[x].Duration;
					if (animationTime < eventEnd && animationTime > eventStart)
					{
						HHSpineAnimNotifyScriptable notifyScriptable = notifies[x].ScriptableNotify;
						if (notifyScriptable != null)
						{
							notifyScriptable.NotifyTick(this, initialEntry, animationTime, Mathf.Min(DeltaTime, notifies[x].Duration), notifies[x].Duration);
							// The end call fires on the frame whose delta reaches or passes the
							// window's end.
							if (animationTime + DeltaTime >= eventEnd)
							{ notifyScriptable.NotifyEnd(this, initialEntry, animationTime); }
							
							if (entry != initialEntry)
							{ break; }
						}
					}
				}
			}
			
			// Stops when nothing is ahead, or when the nearest event is the one fired last, so an
			// event does not repeat while the time stays near it.
			if (nextEventIndex == -1 || animNotifyEventIndex == nextEventIndex || nextEventIndex >= notifiesCount)
			{ return; }
			
			// A positive remainder means the next event lies inside this frame. With delta 0.4 and
			// difference 0.3, 0.1 remains, so the event at 1.8 fires.
			timeRemaining -= nextEventDifference;
			timeRemaining = MathHelper.Precision(timeRemaining);
			
			//anim changed by attach animnotify scriptable action
			if (!HHHelper.TryGetValue(AnimNotifyCollection, initialEntry.ToString(), out notifies))
			{ return; }
			
			// The index is recorded before Notify runs, so the same event is not fired again on
			// the next frame.
			if (timeRemaining > 0.0f)
			{ animNotifyEventIndex = nextEventIndex; }
			
			while (timeRemaining > 0.0f)
			{
				HHSpineAnimNotifyScriptable notifyScriptable = notifies[nextEventIndex].ScriptableNotify;
				if (notifyScriptable != null)
				{ notifyScriptable.Notify(this, initialEntry); }
				
				// Goes on to the following event, wrapping to index 0 after the last.
				nextEventIndex = (nextEventIndex + 1) % notifiesCount;
				// In the example, index 0 follows: 0.5 - 1.8 = -1.3, plus EndTime 2 below gives
				// 0.7, so 0.1 - 0.7 < 0 and the walk stops.
				nextEventDifference = notifies[nextEventIndex].Time - nextEventTime;
				
				// Loop if we reached the end.
				if (nextEventIndex == 0)
				{
					// A non-looping track never wraps back to the first event.
					if (!isLooping)
					{ break; }
					nextEventDifference += frameOffset;
				}
				
				timeRemaining -= nextEventDifference;
				nextEventTime = notifies[nextEventIndex].Time;
				if (timeRemaining > 0.0f)
				{ animNotifyEventIndex = nextEventIndex; }
			}
		}
		#endregion
		
		#region ACTOR COLOR HELPER
		#region color fade helper : flash, dest effect
		/// <summary>
		/// State for the timed fade: start colour, target colour, latest colour and elapsed/total
		/// seconds. Update runs the fade while elapsed differs from total.
		/// </summary>
		private Color _overlayDestColor = Color.white;
		private Color _overlayOriColor = Color.white;
		private Color _overlayColor = Color.white;
		private float _overlayDurationTime = 0f;
		private float _overlayProgressTime = 0.0f;
		
		#region Property-Block
		/// <summary>
		/// Created on first use and shared by every tint, flash, distortion and protection call.
		/// Values set by one call stay in the block and are pushed again by the next.
		/// </summary>
		private MaterialPropertyBlock  pBlock
		{ get { if (_pBlock == null) { _pBlock = new MaterialPropertyBlock(); } return _pBlock; } }
		private MaterialPropertyBlock  _pBlock;
		#endregion
		
		/// <summary>
		/// Sets the skeleton's vertex colour at once, and the material tint when materials are per
		/// instance. A fade started by the timed overload keeps running and overwrites this on
		/// later frames until it completes.
		/// </summary>
		public void	SetOverlayColor(Color destColor)
		{
			if (skeleton != null)
			{
				skeleton.R = destColor.r;
				skeleton.G = destColor.g;
				skeleton.B = destColor.b;
				skeleton.A = destColor.a;
			}
			if (bPreventSharedMaterial)
			{ SetTintColor(destColor); }
		}
		public void	SetOverlayColor(float R, float G, float B, float A)
		{
			if (skeleton != null)
			{
				skeleton.R = R;
				skeleton.G = G;
				skeleton.B = B;
				skeleton.A = A;
			}
			if (bPreventSharedMaterial)
			{ SetTintColor(new Color(R, G, B, A)); }
		}
		
		/// <summary>
		/// Starts a fade from the skeleton's current colour to destColor over durationTime seconds.
		/// A duration of 0 leaves progress equal to duration, so no fade runs and the colour stays
		/// the same.
		/// </summary>
		public void SetOverlayColor(Color destColor, float durationTime)
		{
			_overlayDestColor = destColor;
			_overlayDurationTime = durationTime;
			_overlayProgressTime = 0.0f;
			
			// Reads skeleton without a null check, so the skeleton must already exist.
			_overlayOriColor.r = skeleton.R;
			_overlayOriColor.g = skeleton.G;
			_overlayOriColor.b = skeleton.B;
			_overlayOriColor.a = skeleton.A;
		}
		
		protected void updateOverlayColor()
		{
			float progress = _overlayProgressTime + Time.deltaTime;
			// With min equal to the value, this clamp only caps progress at the duration. With
			// duration 0.5 and frames of 0.2: 0.2, 0.4, 0.5, so t = 0.4, 0.8, 1.0, and then Update
			// stops calling this.
			_overlayProgressTime = Mathf.Clamp(progress, progress, _overlayDurationTime);
			_overlayColor = Color.Lerp(_overlayOriColor, _overlayDestColor, 
				                           _overlayProgressTime / _overlayDurationTime);
			
			skeleton.R = _overlayColor.r;
			skeleton.G = _overlayColor.g;
			skeleton.B = _overlayColor.b;
			skeleton.A = _overlayColor.a;
			
			if (bPreventSharedMaterial)
			{ SetTintColor(_overlayColor); }
		}
		
		/// <summary>
		/// Writes the flash amount into the shared property block and applies the whole block to
		/// the renderer.
		/// </summary>
		public void SetFlashColor(float CurrentFlashFadeScale)
		{
			if (renderer != null)
			{
				pBlock.SetFloat("_FlashAmount", CurrentFlashFadeScale);
				renderer.SetPropertyBlock(pBlock);
			}
		}
		
		public void SetFlashColor(Color flashColor, float CurrentFlashFadeScale)
		{
			if (renderer != null)
			{
				pBlock.SetColor("_FlashColor", flashColor);
				pBlock.SetFloat("_FlashAmount", CurrentFlashFadeScale);
				renderer.SetPropertyBlock(pBlock);
			}
		}
		
		/// <summary>
		/// Also called by ResetAnimation and the overlay methods, so the tint follows the fade
		/// colour.
		/// </summary>
		public void SetTintColor(Color tintColor)
		{
			if (renderer != null)
			{
				pBlock.SetColor("_Color", tintColor);
				renderer.SetPropertyBlock(pBlock);
			}
		}
		#endregion
		
		public void SetDestroyDistortion(float _Distortion)
		{
			if (renderer != null)
			{
				pBlock.SetFloat("_Distortion", _Distortion);
				renderer.SetPropertyBlock(pBlock);
			}
		}
		
		public void SetGrayscaledColor(bool _GrayScale)
		{
		}
		
		public void ToggleSpawnProtection(bool _SpawnProtection)
		{
			if (renderer != null)
			{
				pBlock.SetFloat("_SpawnProtection", (_SpawnProtection ? 1 : 0));
				renderer.SetPropertyBlock(pBlock);
			}
		}
		#endregion
		
		#region ANIMATION
		#region set settings of animation blending
		// SET MIXING : Blends from (previous) one animation to (current)the other one.c
		public void SetAnimBlend(string fromName, string toName, float duration)
		{ if (state != null && state.Data != null) { state.Data.SetMix(fromName, toName, duration); } }
		
		/// <summary>
		/// Stores the mix on state.Data, so it applies to every state that uses that data.
		/// </summary>
		public void SetAnimBlend(Animation from, Animation to, float duration)
		{ if (state != null && state.Data != null) { state.Data.SetMix(from, to, duration); } }
		
		// animation manual mode setting
		/// <summary>
		/// 애니메이션 마무리 시 바로 시작할 것인가.
		/// 블렌딩 중에는 바로 전환되는게 부자연스러우니. 마무리 시 넣을 것인가.
		/// </summary>
		public bool		bEarlyAnimEndNotify
		{
			// Reports true when there is no state; the setter does nothing in that case.
			get { return state != null ? state.bEarlyAnimEndNotify : true; }
			set { if (state != null) { state.bEarlyAnimEndNotify = value; } }
		}

		/// <summary>
		/// 블렌딩 시간
		/// </summary>
		public float	PendingBlendOutTime
		{
			// Reports 0 when there is no state.
			get { return state != null ? state.PendingBlendOutTime : 0; }
			set { if (state != null) { state.PendingBlendOutTime = value; } }
		}
		
		/// <summary>
		/// Animation Default Blending Duration.
		/// </summary>
		public float	DefaultMix
		{
			// Reports 0 without state data.
			get { return (state != null && state.Data != null) ? state.Data.DefaultMix : 0f; }
			set { if (state != null && state.Data != null) { state.Data.DefaultMix = value; } }
		}
		#endregion
		#region skins
		/// <summary>
		/// Suffix of the replacement skin now applied; empty after ResetToDefaultSkin.
		/// </summary>
		public string 		LastAttachmentString
		{ get { return _LastAttachmentString; }	}
		string _LastAttachmentString = String.Empty;
		
		public void		SetSkin(Skin newSkin)
		{
			// Skeleton Data -> Atlas Loaded -> skeleton
			if (skeleton != null)
			{ skeleton.SetSkin(newSkin); }
		}
		
		/// <summary>
		/// Checks the replace able skin.
		/// </summary>
		/// <returns><c>true</c>, if replace able skin was generated, <c>false</c> otherwise.</returns>
		/// <param name="containAttachmentString">Contain attachment string.</param>
		public bool		HasReplaceableSkin(string containAttachmentString)
		{
			return (replaceAttachmentSkins != null && replaceAttachmentSkins.ContainsKey(containAttachmentString));
		}
		/// <summary>
		/// Skins built by GenerateReplaceableSkins, keyed by the attachment suffix they were built
		/// from; null until the first generation.
		/// </summary>
		Dictionary<string, Skin> replaceAttachmentSkins;
		
		/// <summary>
		/// Sets the replace able skin.
		/// </summary>
		/// <returns><c>true</c>, if replace able skin work well, <c>false</c> otherwise.</returns>
		/// <param name="containAttachmentString">Contain attachment string.</param>
		public bool		SetReplaceableSkin(string containAttachmentString)
		{
			// Prefers a generated skin for the suffix; otherwise it falls back to a skin in the
			// skeleton data with that exact name. Returns false, and keeps the current skin, when
			// neither exists.
			if (skeleton != null)
			{
				// Asking again for the skin already applied returns true without setting the skin
				// again.
				if (!string.IsNullOrEmpty(_LastAttachmentString) && _LastAttachmentString == containAttachmentString)
				{ return true; }
				
				Skin replaceSkin = null;
				if (replaceAttachmentSkins != null)
				{ replaceAttachmentSkins.TryGetValue(containAttachmentString, out replaceSkin); }
				
				if (replaceSkin == null && skeleton.Data != null)
				{ replaceSkin = skeleton.Data.FindSkin(containAttachmentString); }
				
				if (replaceSkin != null)
				{
					// Recorded only after a skin is actually found, so a failed request leaves the
					// last value in place.
					_LastAttachmentString = containAttachmentString;
					skeleton.SetSkin(replaceSkin);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Restores the data's default skin and clears the recorded suffix, so the next
		/// SetReplaceableSkin call applies its skin again.
		/// </summary>
		public void ResetToDefaultSkin()
		{
			if (skeleton != null && skeleton.Data != null)
			{ skeleton.SetSkin(skeleton.Data.DefaultSkin); }
			_LastAttachmentString = String.Empty;
		}
		
		/// <summary>
		/// Generates the replaceable skin.
		/// </summary>
		/// <returns>The replaceable skin.</returns>
		/// <param name="containAttachmentString">Contain attachment string.</param>
		public Skin		GenerateReplaceableSkin(string containAttachmentString)
		{
			// Builds a skin that maps default-skin attachments ending in the given string to their
			// names without it; for example, "sword_red" with "_red" is registered as "sword" in
			// the same slot. Returns null when no attachment matches.
			if (!valid)
			{ return null; }
			
			Skin generateSkin = new Skin(containAttachmentString);
			bool bGenerate = false;
			for (int slotIndex = 0, count = state.Data.skeletonData.slots.Count; slotIndex < count; slotIndex++)
			{
				List<Attachment> attachmentList = new List<Attachment>();
				// A new list is used for each slot so attachments from earlier slots are not mixed
				// in.
				state.Data.skeletonData.defaultSkin.FindAttachmentsForSlot(slotIndex, attachmentList);
				for (int attachmentIndex = 0, attCount = attachmentList.Count; attachmentIndex < attCount; attachmentIndex++)
				{
					if (attachmentList[attachmentIndex] == null)
					{ continue; }
					
					if (attachmentList[attachmentIndex].Name.EndsWith(containAttachmentString))
					{
						// Replace removes every occurrence of the string in the name, not only the
						// ending.
						generateSkin.AddAttachment(slotIndex,
						                           attachmentList[attachmentIndex].Name.Replace(containAttachmentString, string.Empty),
						                           attachmentList[attachmentIndex]);
						bGenerate = true;
					}
				}
			}
			
			// add skin element is zero, so return null
			if (!bGenerate)
			{ return null; }
			
			return generateSkin;
		}
		
		/// <summary>
		/// Generates the replaceable skins.
		/// </summary>
		/// <returns><c>true</c>, if replaceable skins was generated, <c>false</c> otherwise.</returns>
		/// <param name="containAttachmentString">Contain attachment string.</param>
		public bool		GenerateReplaceableSkins(string containAttachmentString)
		{
			if (!valid)
			{ return false; }
			
			// Generates and caches the skin under its suffix; an existing entry for that suffix is
			// replaced.
			Skin generateSkin = GenerateReplaceableSkin(containAttachmentString);
			if (generateSkin == null)
			{ return false; }
			
			if (replaceAttachmentSkins == null)
			{ replaceAttachmentSkins = new Dictionary<string, Skin>(); }
			
			if (replaceAttachmentSkins.ContainsKey(containAttachmentString))
			{ // swap if exist
				replaceAttachmentSkins[containAttachmentString] = generateSkin;
			}
			else
			{ replaceAttachmentSkins.Add(containAttachmentString, generateSkin); }
			
			return true;
		}
		#endregion
		/// <summary>
		/// Bone followers attached to this skeleton, looked up by GUID.
		/// </summary>
		private NxLinkedList<HHBoneFollower> attachedBoneFollower = null;
		/// <summary>
		/// AddUnique returns the list head, which must be stored back into the field.
		/// </summary>
		public void AttachBoneFollower(HHBoneFollower boneFollower)
		{
			if (boneFollower != null)
			{ 
				attachedBoneFollower = attachedBoneFollower.AddUnique(boneFollower);
			}
		}
		public void DetachBoneFollower(HHBoneFollower boneFollower)
		{
			if (boneFollower != null)
			{ 
				attachedBoneFollower = NxLinkedListExtensions.Remove(attachedBoneFollower, boneFollower);
			}
		}
		/// <summary>
		/// Returns the first attached follower whose GUID matches, ignoring case.
		/// </summary>
		public HHBoneFollower GetBoneFollower(string InGUID)
		{
			if (string.IsNullOrEmpty(InGUID)) { return null; }
			for (NxLinkedList<HHBoneFollower> follower = attachedBoneFollower; follower != null; follower = follower.Next)
			{
				if (follower.Node != null && string.Equals(follower.Node.GUID, InGUID, StringComparison.OrdinalIgnoreCase))
				{ return follower.Node; }
			}
			return null;
		}
		
		/// <summary>
		/// Every follower with a matching GUID is restarted, not only the first one found.
		/// </summary>
		public void BoneFollower_ActivateParticleSystem(string InGUID)
		{
			if (string.IsNullOrEmpty(InGUID)) { return; }
			for (NxLinkedList<HHBoneFollower> follower = attachedBoneFollower; follower != null; follower = follower.Next)
			{
				if (follower.Node != null && string.Equals(follower.Node.GUID, InGUID, StringComparison.OrdinalIgnoreCase))
				{
					// Switching the object off and on again restarts it before ActivateSystem is
					// called.
					follower.Node.gameObject.SetActive(false);
					follower.Node.gameObject.SetActive(true);
					follower.Node.ActivateSystem();
				}
			}
		}
		
		/// <summary>
		/// Stops the system on every follower with a matching GUID, leaving its object active.
		/// </summary>
		public void BoneFollower_DeactivateParticleSystem(string InGUID)
		{
			if (string.IsNullOrEmpty(InGUID)) { return; }
			for (NxLinkedList<HHBoneFollower> follower = attachedBoneFollower; follower != null; follower = follower.Next)
			{
				if (follower.Node != null && string.Equals(follower.Node.GUID, InGUID, StringComparison.OrdinalIgnoreCase))
				{ follower.Node.DeactivateSystem(); }
			}
		}
		#endregion
		
		#region SUB SPINE CONTROLL. IDEA
		/// <summary>
		/// Child skeletons that SetOwner and PlayAnimation update recursively when withChildren is
		/// true; null entries are skipped.
		/// </summary>
		[SerializeField]	private HHSkeletonAnimation[]	_SubSkeletonAnimations;
		public HHSkeletonAnimation[]	SubSkeletonAnimations
		{
			get { return _SubSkeletonAnimations; }
			set { _SubSkeletonAnimations = value; }
		}
		#endregion
	}
}
