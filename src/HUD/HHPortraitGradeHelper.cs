/*
 * Draws a grade sprite with one static material built from the "Unlit/UI/Grade" shader and shared
 * by every instance. Per-renderer values go through a MaterialPropertyBlock: the texture, a
 * grayscale amount and a pressed amount. The parameterless Init runs on each enable and creates
 * the material and block when missing. Init(Sprite) assigns the sprite, pushes its texture and
 * turns grayscale off. OnDisable removes the block from the renderer, so after re-enabling the
 * renderer shows the plain material until a later call reapplies the block.
 */
using UnityEngine;

namespace Telnolor.HiddenHeart.HUD
{
    [ExecuteInEditMode]
    public class HHPortraitGradeHelper : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer thisSpriteRenderer;

        private MaterialPropertyBlock pBlock;
        /// <summary>
        /// Static, so one instance is created and shared by all components; with ExecuteInEditMode
        /// this also happens in the editor.
        /// </summary>
        private static Material matGrade = null;
        
        void OnEnable()
        {
            Init();
        }

        void Init()
        {
            // Cache Static Material
            if (matGrade == null)
            {
                matGrade = new Material(Shader.Find("Unlit/UI/Grade"));            
            }

            if (thisSpriteRenderer != null)
            {
                thisSpriteRenderer.sharedMaterial = matGrade;
            }

            if (pBlock == null)
            {
                pBlock = new MaterialPropertyBlock();
            }
        }

        void OnDisable()
        {
            if (thisSpriteRenderer != null)
            {
                thisSpriteRenderer.SetPropertyBlock(null);
            }
        }

        public void Init(Sprite texGrade)
        {
            Init();

            if (thisSpriteRenderer != null)
            {
                pBlock.SetTexture("_MainTex", texGrade.texture);
                thisSpriteRenderer.sprite = texGrade;
                thisSpriteRenderer.sharedMaterial = matGrade;
                thisSpriteRenderer.SetPropertyBlock(pBlock);
            }

            if (matGrade != null)
            {
                Grayscale(false);
            }
        }


        public void Grayscale(bool bGrayscaled)
        {
            if (matGrade != null && thisSpriteRenderer != null)
            {
                // 1 turns grayscale on and 0 turns it off; the block still holds the texture set
                // by Init, so reapplying it keeps the sprite.
                pBlock.SetFloat("_amount", bGrayscaled ? 1 : 0);
                thisSpriteRenderer.SetPropertyBlock(pBlock);
            }
        }

        public void OnPressed(float _PressedAmount)
        {
            if (matGrade != null && thisSpriteRenderer != null)
            {
                // The value is passed through unchanged; reapplying the whole block keeps the
                // texture and grayscale values set before.
                pBlock.SetFloat("_PressedAmount", _PressedAmount);
                thisSpriteRenderer.SetPropertyBlock(pBlock);
            }
        }
    }
}
