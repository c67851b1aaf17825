/*
 * A Unity ScriptableObject asset holding an editable array of sprites.
 */
using UnityEngine;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Helper;

public class HHSpriteAssets : ScriptableObject
{
  #region Variables
  [Tooltip("Used in the collection of which sprites")]
  public Sprite[] SpriteCollection;
  #endregion

}
