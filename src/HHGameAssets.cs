using UnityEngine;
using Telnolor;

using Telnolor.Engine;
using Telnolor.Core;
using Telnolor.HiddenHeart;
using Telnolor.Engine.Inventory;
using Telnolor.Helper;
using Telnolor.HiddenHeart.SpineExtends;

namespace Telnolor.HiddenHeart
{
/// <summary>
/// 遊戲物件 Asset
/// </summary>
public class HHGameAssets : ScriptableObject
{
    /// <summary>
    /// Both fields are hidden from the Inspector, so they cannot be edited in the asset view.
    /// Identifier must still be unique across the solution.
    /// </summary>
    [HideInInspector]
    public string Identifier;                   // must be unique in whole solution
    /// <summary>
    /// Hidden like Identifier. This file gives it no meaning beyond being stored on the asset.
    /// </summary>
    [HideInInspector]
    public int version;
}
}
