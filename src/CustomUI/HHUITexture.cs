/*
 * NGUI UITexture that resizes its widget to the texture's pixel size each time a new texture is
 * assigned, unless pixelSnap is off.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart.CustomUI
{
    [ExecuteInEditMode]
    [AddComponentMenu("TelnoLor/UI/Extend UITexture(NGUI)")]
    public class HHUITexture : UITexture
    {
        public bool pixelSnap = true;

        public override Texture mainTexture
        {
            get { return base.mainTexture; }
            set
            {
                base.mainTexture = value;

                // Assigning null clears the texture without resizing.
                if (value != null && pixelSnap)
                    MakePixelPerfect();
            }
        }
    }
}
