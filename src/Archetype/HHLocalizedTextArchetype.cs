/*
 * Holds one localized text entry: a key, a category, the text and five color strings. An entry is
 * built from a JSON object, copied from another entry, or gets only its colors from a
 * cgt_LocalizedText. Color strings are pipe-separated. The utility properties turn them into Unity
 * Colors through HHGameHUDHelper.StringToColor, or into six-digit hex RGB strings. They also
 * report whether gradient, outline or shadow styling applies, which needs at least four parts in
 * the string. A shadow only counts when no outline is present.
 */
using UnityEngine;
using System;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.UnityCommon;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
//
// NGUI

namespace Telnolor.HiddenHeart.Archetype
{
    public class HHLocalizedTextArchetype
    {
		#region Archetype Values
        public int LocalizedTextCategory { get; set; }
		public string TextKey { get; set; }
		public string TextValue { get; set; }

		public string NormalColor { get; set; }

		public string GradationTopColor { get; set; }
		public string GradationBottomColor { get; set; }

		public string OutlineColor { get; set; }
		public string ShadowColor { get; set; }
		#endregion

        public HHLocalizedTextArchetype() { }

        public HHLocalizedTextArchetype(JSON item)
        {
            this.LocalizedTextCategory = item.ToInt("LocalizedTextCategory");        
		    this.TextKey = item.ToString("TextKey");
		    // The two-character sequence backslash-n stored in the data becomes a real newline, so
		    // "A\nB" in the source renders on two lines.
		    this.TextValue = item.ToString("TextValue").Replace("\\n", "\n");
		    this.NormalColor = item.ToString("NormalColor");
		    this.GradationTopColor = item.ToString("GradationTopColor");
		    this.GradationBottomColor = item.ToString("GradationBottomColor");
		    this.OutlineColor = item.ToString("OutlineColor");
		    this.ShadowColor = item.ToString("ShadowColor");            
        }

        /// <summary>
        /// The data manager uses this to return a separate instance for texts holding placeholders,
        /// so the cached entry is not the object handed out.
        /// </summary>
        public HHLocalizedTextArchetype(HHLocalizedTextArchetype localizedTextArchetype)
        {
            this.CopyFrom(localizedTextArchetype);
        }

        public void CopyFrom(HHLocalizedTextArchetype from)
        {
            // A null source leaves every field as it was.
            if (from == null)
                return;            

            this.LocalizedTextCategory = from.LocalizedTextCategory;
            this.TextKey = from.TextKey;
            this.TextValue = from.TextValue;
            this.NormalColor = from.NormalColor;
            this.GradationTopColor = from.GradationTopColor;
            this.GradationBottomColor = from.GradationBottomColor;
            this.OutlineColor = from.OutlineColor;
            this.ShadowColor = from.ShadowColor;  
        }
        
        /// <summary>
        /// Copies only the five color strings; the category, key and text are kept.
        /// </summary>
        public void ColorCopyFrom(cgt_LocalizedText from)
        {
            if(from == null)
                return;            

            this.NormalColor = from.NormalColor;
            this.GradationTopColor = from.GradationTopColor;
            this.GradationBottomColor = from.GradationBottomColor;
            this.OutlineColor = from.OutlineColor;
            this.ShadowColor = from.ShadowColor;
        }

		#region Utility Property
        public Color Normal
        {
            get{ return HHGameHUDHelper.StringToColor(NormalColor);}
        }

        // DC Helper
        public string NormalRGBString
        {
            get
            {
                // Example: "255|128|0|255" splits into four parts, and the first three are parsed
                // with ToIntegerEx and formatted as two-digit uppercase hex, giving "FF8000"; the
                // fourth part is required but not used here.
                string[] cs = NormalColor.Split('|');
                if (cs.Length < 4)
                {
                    // Fewer than four parts means no usable color, so an empty string is returned
                    // instead of a hex value.
                    return string.Empty;
                }
				
                return string.Format("{0:X2}{1:X2}{2:X2}", cs[0].ToIntegerEx(), cs[1].ToIntegerEx(), cs[2].ToIntegerEx());
            }
        }
		
        // Gradation
        public bool IsGradation
        {
            get
            {
                // Both ends need four parts; a valid top color with an invalid bottom color still
                // turns the gradient off.
                if (GradationTopColor.Split('|').Length < 4 || GradationBottomColor.Split('|').Length < 4)
                {
                    return false;
                }
				
                return true;
            }
        }
		
        public Color GradationTop
        {
            get{ return HHGameHUDHelper.StringToColor(GradationTopColor);}
        }
		
        public Color GradationBottom
        {
            get{ return HHGameHUDHelper.StringToColor(GradationBottomColor);}
        }

        // DC Helper
        public string GradationTopRGBString
        {
            get
            {
                string[] cs = GradationTopColor.Split('|');
                if (cs.Length < 4)
                {
                    return string.Empty;
                }
				
                return string.Format("{0:X2}{1:X2}{2:X2}", cs[0].ToIntegerEx(), cs[1].ToIntegerEx(), cs[2].ToIntegerEx());
            }
        }

        public string GradationBottomRGBString
        {
            get
            {
                string[] cs = GradationBottomColor.Split('|');
                if (cs.Length < 4)
                {
                    return string.Empty;
                }
				
                return string.Format("{0:X2}{1:X2}{2:X2}", cs[0].ToIntegerEx(), cs[1].ToIntegerEx(), cs[2].ToIntegerEx());
            }
        }

        // Outline
        public bool IsOutline
        {
            // Same four-part rule as the RGB helpers, so "0|0|0" (three parts) reports no outline.
            get{ return OutlineColor.Split('|').Length >= 4;}
        }
		
        public Color Outline
        {
            get{ return HHGameHUDHelper.StringToColor(OutlineColor);}
        }

        // DC Helper
        public string OutlineRGBString
        {
            get
            {
                string[] cs = OutlineColor.Split('|');
                if (cs.Length < 4)
                {
                    return string.Empty;
                }
				
                return string.Format("{0:X2}{1:X2}{2:X2}", cs[0].ToIntegerEx(), cs[1].ToIntegerEx(), cs[2].ToIntegerEx());
            }
        }

        // Shadow
        public bool IsShadow
        {
			// Excluding outline makes the two effects mutually exclusive, so label code that
			// checks outline first never has both apply.
			get { return ShadowColor.Split('|').Length >= 4 && !IsOutline; }
        }

        public Color Shadow
        {
            get{ return HHGameHUDHelper.StringToColor(ShadowColor);}
        }

        // DC Helper
        public string ShadowRGBString
        {
            get
            {
                string[] cs = ShadowColor.Split('|');
                if (cs.Length < 4)
                {
                    return string.Empty;
                }
				
                return string.Format("{0:X2}{1:X2}{2:X2}", cs[0].ToIntegerEx(), cs[1].ToIntegerEx(), cs[2].ToIntegerEx());
            }
        }
		#endregion
		
    }
}
