/*
 * Lays out two rows of up to five arena portraits, one for the player's team and one for
 * opponents, attached in front of the player camera. Each side keeps an order list of five bytes
 * holding 1-based participant indices, with 255 marking an empty entry. A portrait's position in
 * that list picks its resting place from the positions recorded by Add and AddOpponent. Add parks
 * each portrait off screen. EnterRumblePawn appends a participant and slides its portrait in. The
 * death callback removes the participant, compacts the list, drops the dead portrait out of view
 * and slides the remaining idle portraits to their new places. The slides are coroutines, passed
 * to the HHPlayTakeHitEffectHelper singleton's AddJob when that instance exists and started on
 * this component otherwise.
 */
using Telnolor.Core;
using System.Collections;
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
    public class HHPortraitArenaHelper : HHUIHelperBase
    {
        /// <summary>
        /// Init touches indices 0 to 4, so each array needs at least five entries. Add indexes them
        /// by 0-based slot; every other method uses a 1-based participant index minus one.
        /// </summary>
        [SerializeField] private HHPortraitHelper[] Portraits;
        [SerializeField] private HHPortraitHelper[] OpponentPortraits;
        /// <summary>
        /// Layout targets: entry k is where the k-th portrait in the order list comes to rest,
        /// copied from the defaultPosition of the portrait added at slot k.
        /// </summary>
        private Vector3[] PortraitPositions = new Vector3[] {Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero};
        private Vector3[] OpponentPortraitPositions = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
        /// <summary>
        /// Order lists of 1-based participant indices in the order they entered; 255 means empty,
        /// and after TrimExcess all empty entries sit at the end.
        /// </summary>
        private byte[] PortraitIndex = new byte[] { 255, 255, 255, 255, 255 };
        private byte[] OpponentPortraitIndex = new byte[] { 255, 255, 255, 255, 255 };
        /// <summary>
        /// Scratch value shared by Add and AddOpponent.
        /// </summary>
        private Vector3 outOfCamera;
        public void Init(HHGameReplicationInfo GRI, Camera PlayerCamera)
        {
            this.GRI = GRI;
            this.PlayerCamera = PlayerCamera;

            try
            {
                Portraits[0].SetActive(false);
                Portraits[1].SetActive(false);
                Portraits[2].SetActive(false);
                Portraits[3].SetActive(false);
                Portraits[4].SetActive(false);

                OpponentPortraits[0].SetActive(false);
                OpponentPortraits[1].SetActive(false);
                OpponentPortraits[2].SetActive(false);
                OpponentPortraits[3].SetActive(false);
                OpponentPortraits[4].SetActive(false);
            }

            catch (System.Exception ex)
            {
                throw ex;
            }

            // Only an unparented helper is moved under the camera; the forward local position then
            // puts it one unit in front of the camera.
            if (cachedTransform.parent == null)
            {
                cachedTransform.parent = PlayerCamera.transform;
            }

            localPosition = Vector3.forward;
            transform.localPosition = localPosition;

            UpdateLocation();
        }

        public void Add(int slotIndex, Texture2D texPortrait, HHAIController Owner, HHSpriteAssets GradeSpriteCollections)
        {
            Portraits[slotIndex].Init(GRI, PlayerCamera, texPortrait, Owner, GradeSpriteCollections);

            PortraitPositions[slotIndex] = Portraits[slotIndex].defaultPosition;
            // The portrait reports its death back through this callback, which drives the list
            // updates and slides.
            Portraits[slotIndex].OnPawnDied = OnPawnDied;

            // Parks the portrait at x = -10 with its resting y and z, so the later slide-in comes
            // from the left; AddOpponent parks at +10 so opponents come from the right.
            outOfCamera = PortraitPositions[slotIndex];
            outOfCamera.x = -10.0f;
            Portraits[slotIndex].cachedTransform.localPosition = outOfCamera;
        }

        public void AddOpponent(int slotIndex, Texture2D texPortrait, HHAIController Owner, HHSpriteAssets GradeSpriteCollections)
        {
            OpponentPortraits[slotIndex].Init(GRI, PlayerCamera, texPortrait, Owner, GradeSpriteCollections);

            OpponentPortraitPositions[slotIndex] = OpponentPortraits[slotIndex].defaultPosition;
            OpponentPortraits[slotIndex].OnPawnDied = OnPawnDied;

            outOfCamera = OpponentPortraitPositions[slotIndex];
            outOfCamera.x = 10.0f;
            OpponentPortraits[slotIndex].cachedTransform.localPosition = outOfCamera;
        }

        void Update()
        {
            if (GRI == null)
            {
                return;
            }

            // Hides the whole display once the match has both begun and ended; the GRI check skips
            // frames before Init has run.
            if (GRI.bMatchHasBegun && GRI.bMatchIsOver)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        void OnPawnDied(byte TeamNumber, byte slotIndex)
        {
            // Team 0 is the player's side, and any other team number goes to the opponent side.
            if (TeamNumber == 0)
            {
                // Remove blanks the entry and TrimExcess closes the gap: [3, 1, 5, 255, 255]
                // losing 1 becomes [3, 5, 255, 255, 255], so participant 5 now targets
                // PortraitPositions[1].
                Remove(PortraitIndex, slotIndex);
                TrimExcess(PortraitIndex);

                if(NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                {
                    NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(SlideOut(slotIndex, 0.25f));
                }
                else
                {
                    StartCoroutine(SlideOut(slotIndex, 0.25f));
                }

                // Stops before the last entry: after a listed participant is removed, at most four
                // remain, so the fifth entry is empty.
                for (int i = 0, iend = PortraitIndex.Length -1; i < iend; i++)
                {
                    if (PortraitIndex[i] == 255)
                    {
                        break;
                    }

                    int index = IndexOf(PortraitIndex, PortraitIndex[i]);
                    // Portraits still sliding are skipped, because their running SlideIn reads its
                    // target every frame and follows the new order by itself; the rest get a fresh
                    // 0.25 s slide.
                    if (index == -1 || Portraits[PortraitIndex[i] - 1].bSliding  )
                        continue;

                    if(NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                    {
                        NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(SlideIn(PortraitIndex[i], 0.25f));
                    }
                    else
                    {
                        StartCoroutine(SlideIn(PortraitIndex[i], 0.25f));
                    }
                }
            }
            else
            {
                Remove(OpponentPortraitIndex, slotIndex);
                TrimExcess(OpponentPortraitIndex);

                if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                {
                    NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(SlideOutOpponent(slotIndex, 0.25f));
                }
                else
                {
                    StartCoroutine(SlideOutOpponent(slotIndex, 0.25f));
                }

                // Same walk as the team branch, except that opponents move to their new places
                // over 0.4 s.
                for (int i = 0, iend = OpponentPortraitIndex.Length - 1; i < iend; i++)
                {
                    if (OpponentPortraitIndex[i] == 255)
                    {
                        break;
                    }

                    int index = IndexOf(OpponentPortraitIndex, OpponentPortraitIndex[i]);
                    if (index == -1 || OpponentPortraits[OpponentPortraitIndex[i] - 1].bSliding               )
                        continue;

                    if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                    {
                        NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(SlideInOpponent(OpponentPortraitIndex[i], 0.4f));
                    }
                    else
                    {
                        StartCoroutine(SlideInOpponent(OpponentPortraitIndex[i], 0.4f));
                    }

                }
            }
        }

        public void EnterRumblePawn(byte ParticipantIndex)
        {

            // ParticipantIndex is 1-based and opens the same position on both sides; each side
            // enters only if its portrait reports IsValid.
            if (Portraits[ParticipantIndex -1 ].IsValid())
            {
                Portraits[ParticipantIndex -1].SetActive(true);
                Portraits[ParticipantIndex -1].bSliding = true;
                // The return value is ignored. If all five entries are already used, the
                // participant is not listed, and its SlideIn ends on its first pass because
                // IndexOf finds nothing.
                Add(PortraitIndex, ParticipantIndex);

                if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                {
                    NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(SlideIn(ParticipantIndex, 0.75f));
                }
                else
                {
                    StartCoroutine(SlideIn(ParticipantIndex, 0.75f));
                }
            }

            if (OpponentPortraits[ParticipantIndex - 1].IsValid())
            {
                OpponentPortraits[ParticipantIndex-1].SetActive(true);
                OpponentPortraits[ParticipantIndex-1].bSliding = true;
                Add(OpponentPortraitIndex, ParticipantIndex);

                if (NxSingleton<HHPlayTakeHitEffectHelper>.instance != null)
                {
                    NxSingleton<HHPlayTakeHitEffectHelper>.instance.AddJob(SlideInOpponent(ParticipantIndex, 0.75f));
                }
                else
                {
                    StartCoroutine(SlideInOpponent(ParticipantIndex, 0.75f));
                }
            }
        }


        /// <summary>
        /// Moves a team portrait from wherever it stands to the target of its current list entry
        /// over duration seconds, marking it as sliding meanwhile.
        /// </summary>
        IEnumerator SlideIn(byte slotIndex, float duration)
        {
            Portraits[slotIndex - 1].bSliding = true;

            Transform tr = Portraits[slotIndex - 1].cachedTransform;

            // Waits one frame before capturing the start position.
            yield return null;

            int idx = -1;
            Vector3 targetPosition = Vector3.zero;
            var localPosition = tr.localPosition;
            var deltaTime = 0.0f;

            do
            {
                // Looked up every frame, so a compaction during the slide retargets it; once the
                // participant has left the list the slide ends at once.
                idx = IndexOf(PortraitIndex, slotIndex);

                if (idx == -1)
                {
                    yield break;
                }

                targetPosition = PortraitPositions[idx];

                deltaTime += Time.deltaTime;
                // Lerp clamps t at 1, and only the target can change while the start stays fixed;
                // duration 0.25 at 60 fps runs about 15 frames.
                tr.localPosition = Vector3.Lerp(localPosition, targetPosition, deltaTime / duration);

                yield return null;

            } while (deltaTime / duration < 1.0f);

            //hmm.. seems we skipped target frame
            tr.localPosition = targetPosition;
            // Cleared only when a slide completes, which lets the next reshuffle move this
            // portrait again.
            Portraits[slotIndex - 1].bSliding = false;
            yield break;
        }

        /// <summary>
        /// Opponent counterpart of SlideIn, reading OpponentPortraitIndex and
        /// OpponentPortraitPositions.
        /// </summary>
        IEnumerator SlideInOpponent(byte slotIndex, float duration)
        {
            OpponentPortraits[slotIndex - 1].bSliding = true;

            Transform tr = OpponentPortraits[slotIndex - 1].cachedTransform;

            yield return null;

            int idx = -1;
            Vector3 targetPosition = Vector3.zero;
            var localPosition = tr.localPosition;
            var deltaTime = 0.0f;

            do
            {
                idx = IndexOf(OpponentPortraitIndex, slotIndex);

                if (idx == -1)
                {
                    yield break;
                }

                targetPosition = OpponentPortraitPositions[idx];

                deltaTime += Time.deltaTime;
                tr.localPosition = Vector3.Lerp(localPosition, targetPosition, deltaTime / duration);

                yield return null;

            } while (deltaTime / duration < 1.0f);

            //hmm.. seems we skipped target frame
            tr.localPosition = targetPosition;
            OpponentPortraits[slotIndex - 1].bSliding = false;
            yield break;
        }

        IEnumerator SlideOut(byte slotIndex, float duration)
        {
            // Cleared at once, so this portrait no longer counts as moving.
            Portraits[slotIndex - 1].bSliding = false;
            Transform tr = Portraits[slotIndex - 1].cachedTransform;

            yield return null;
            // node need to update target position every time
            var localPosition = tr.localPosition;
            var targetPosition = localPosition;
            // Drops straight down 2 units in local space from wherever the portrait is, ignoring
            // list entries, and the portrait is deactivated afterwards.
            targetPosition.y -= 2.0f;

            var deltaTime = 0.0f;

            do
            {
                deltaTime += Time.deltaTime;
                tr.localPosition = Vector3.Lerp(localPosition, targetPosition, deltaTime / duration);

                yield return null;

            } while (deltaTime / duration < 1.0f);

            //hmm.. seems we skipped target frame
            tr.localPosition = targetPosition;
            tr.gameObject.SetActive(false);
            yield break;
        }

        /// <summary>
        /// Opponent counterpart of SlideOut, with the same 2-unit drop and deactivation.
        /// </summary>
        IEnumerator SlideOutOpponent(byte slotIndex, float duration)
        {
            OpponentPortraits[slotIndex - 1].bSliding = false;
            Transform tr = OpponentPortraits[slotIndex - 1].cachedTransform;

            yield return null;
            // node need to update target position every time
            var localPosition = tr.localPosition;
            var targetPosition = localPosition;
            targetPosition.y -= 2.0f;

            var deltaTime = 0.0f;

            do
            {
                deltaTime += Time.deltaTime;
                tr.localPosition = Vector3.Lerp(localPosition, targetPosition, deltaTime / duration);

                yield return null;

            } while (deltaTime / duration < 1.0f );

            //hmm.. seems we skipped target frame
            tr.localPosition = targetPosition;
            tr.gameObject.SetActive(false);
            yield break;
        }

        /// <summary>
        /// Blanks every entry equal to the item without compacting; 255 is ignored because it
        /// already means empty, and the loop expects a five-entry array.
        /// </summary>
        void Remove(byte[] thisActor, byte ItemToRemove)
        {
            if(thisActor == null || ItemToRemove == 255)
            {
                return;
            }

            for (int i = 0; i < 5; i++)
            {
                // Delete Every Occurrences of the item from the array.
                if (thisActor[i] == ItemToRemove)
                {
                    thisActor[i] = 255;
                }
            }
        }

        /// <summary>
        /// Resets all five entries to empty.
        /// </summary>
        void Clear(byte[] thisActor)
        {
            if (thisActor == null)
            {
                return;
            }

            for (int i = 0; i < 5; i++)
            {
                thisActor[i] = 255;
            }
        }

        /// <summary>
        /// Writes into the first empty entry and returns its position, or -1 when the item is 255
        /// or all five entries are used. On a compacted list that entry is the end, so list order
        /// is entry order.
        /// </summary>
        int Add(byte[] thisActor, byte ItemToAdd)
        {
            if (thisActor == null || ItemToAdd == 255)
            {
                return -1;
            }

            for (int i = 0; i < 5; i++)
            {
                // Find First Empty Slot
                if (thisActor[i] == 255)
                {
                    thisActor[i] = ItemToAdd;

                    // return Added Index.
                    return i;
                }
            }

            // Return Fail 
            return -1;
        }

        /// <summary>
        /// Shifts entries left over each 255, so filled ones keep their order and empty entries
        /// gather at the end. For example, [3, 255, 5, 255, 255] becomes [3, 5, 255, 255, 255].
        /// </summary>
        void TrimExcess(byte[] thisActor)
        {
            if (thisActor == null)
            {
                return;
            }

            // iend shrinks as the tail fills with 255, and i-- rechecks the same position because
            // the value shifted in may also be 255. Index 4 is never tested; it only receives 255.
            for (int i = 0, iend = 4; i < iend; i++)
            {
                if (thisActor[i] == 255)
                {
                    for (int j = i; j < iend; j++)
                    {
                        thisActor[j] = thisActor[j + 1];
                    }
                    thisActor[iend] = 255;
                    iend--;
                    i--;
                }

            }
        }

        /// <summary>
        /// Returns the first position holding item, or -1; 255 is never searched for because it
        /// marks empty entries.
        /// </summary>
        int IndexOf(byte[] thisActor, byte item)
        {
            if (thisActor == null || item == 255)
            {
                return -1;
            }

            for (int i = 0; i < 5; i++)
            {
                // Compare Elements to Item
                if (thisActor[i] == item)
                {
                    // return Index.
                    return i;
                }
            }
            // return -1 if doesn't exist
            return -1;
        }

        /// <summary>
        /// Searches by each portrait's GetSlotIndex rather than by list entry, with the same -1 and
        /// 255 rules.
        /// </summary>
        int IndexOf(HHPortraitHelper[] thisActor, byte item)
        {
            if (thisActor == null || item == 255)
            {
                return -1;
            }

            for (int i = 0, iend = thisActor.Length; i < iend; i++)
            {
                // Compare Elements to Item
                if (thisActor[i].GetSlotIndex() == item)
                {
                    // return Index.
                    return i;
                }
            }
            // return -1 if doesn't exist
            return -1;
        }

    }

}
