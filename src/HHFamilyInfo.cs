/*
 * Extends the family record with a reference counter, a field copy from a base record, and typed
 * read-only accessors over its OptionObject. Each accessor calls an NxGameInfo helper with an
 * option key. CanBurrow and HasBurrowedAttack read booleans defaulting to false; each Has*
 * property tests whether a key is present, and its string partner parses that key's value. Most
 * calls pass '&' to the helper, and PeripheralVision defaults to 90. ToString joins the
 * identifying fields into one line.
 */
using System.Text;
using UnityEngine;
using Telnolor.Core;

namespace Telnolor.HiddenHeart
{
    public class HHFamilyInfo : cgt_FamilyInfo
    {
        /// <summary>
        /// Nothing in this class changes the count; callers keep it.
        /// </summary>
        public int ReferenceCount
        {
            get;
            set;
        }

        /// <summary>
        /// Copies the five shared fields and leaves ReferenceCount alone, so a reused instance
        /// keeps its count.
        /// </summary>
        public void CopyFrom( cgt_FamilyInfo from )
        {
            this.Idx = from.Idx;
            this.FamilyInfoUID = from.FamilyInfoUID;
            this.HumanReadableText = from.HumanReadableText;
            this.SpineModelName = from.SpineModelName;
            this.OptionObject = from.OptionObject;
        }

        public bool CanBurrow
        {
            get
            {
                // This and HasBurrowedAttack call GetBoolOption without the '&' argument the other
                // accessors pass.
                return NxGameInfo.GetBoolOption(OptionObject, "CanBurrow", false);
            }
        }

        public bool HasBurrowedAttack
        {
            get
            {
                return NxGameInfo.GetBoolOption(OptionObject, "HasBurrowedAttack", false);
            }
        }

        public bool HasBurrowedMove
        {
            get
            {
                return NxGameInfo.HasOption(OptionObject, "HasBurrowedMove", '&');
            }
        }

        public string BurrowedMoveAnim
        {
            get
            {
                // Reads the same HasBurrowedMove key that the flag above tests, so the flag is
                // true exactly when this key is present.
                return NxGameInfo.ParseOption(OptionObject, "HasBurrowedMove", '&');
            }
        }

        public bool HasBurrowAnim
        {
            get
            {
                return NxGameInfo.HasOption(OptionObject, "BurrowAnim", '&');
            }
        }

        public string BurrowAnim
        {
            get
            {
                return NxGameInfo.ParseOption(OptionObject, "BurrowAnim", '&');
            }
        }

        public bool HasBurrowedAnim
        {
            get
            {
                return NxGameInfo.HasOption(OptionObject, "BurrowedAnim", '&');
            }
        }

        public string BurrowedAnim
        {
            get
            {
                return NxGameInfo.ParseOption(OptionObject, "BurrowedAnim", '&');
            }
        }

        public bool HasUnburrowAnim
        {
            get
            {
                return NxGameInfo.HasOption(OptionObject, "UnburrowAnim", '&');
            }
        }

        public string UnburrowAnim
        {
            get
            {
                return NxGameInfo.ParseOption(OptionObject, "UnburrowAnim", '&');
            }
        }

        public bool HasUnburrowedAnim
        {
            get
            {
                return NxGameInfo.HasOption(OptionObject, "UnburrowedAnim", '&');
            }
        }

        public string UnburrowedAnim
        {
            get
            {
                return NxGameInfo.ParseOption(OptionObject, "UnburrowedAnim", '&');
            }
        }

        public bool HasAIStrategy
        {
            get
            {
                return NxGameInfo.HasOption(OptionObject, "AIStrategy", '&');
            }
        }

        public string AIStrategy
        {
            get
            {
                return NxGameInfo.ParseOption(OptionObject, "AIStrategy", '&');
            }
        }

        public bool bLockDirection
        {
            get
            {
                return NxGameInfo.GetBoolOption(OptionObject, "bLockDirection", false, '&');
            }
        }

        public float PeripheralVision
        {
            get
            {
                // Falls back to 90 when OptionObject has no PeripheralVision entry.
                return NxGameInfo.GetFloatOption(OptionObject, "PeripheralVision", 90, '&');
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Idx);
            sb.Append(" - ");
            sb.Append(this.FamilyInfoUID);
            sb.Append(" - ");
            sb.Append(this.HumanReadableText);
            sb.Append(", SpineModelName: ");
            sb.Append(this.SpineModelName);
            sb.Append(", OptionOpbject: ");
            // StringBuilder.Append on an object uses its ToString and appends nothing for null.
            sb.Append(this.OptionObject);

            return sb.ToString();
        }
    }
}
