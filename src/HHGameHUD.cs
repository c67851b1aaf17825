/*
 * Base for the game HUDs, adding a bReady flag that IsReady reports and subclasses may override.
 */
using UnityEngine;
using System;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Engine;

using Telnolor.HiddenHeart.GameHUD;

namespace Telnolor.HiddenHeart
{
  public class HHGameHUD : NxHUD
  {
    protected Boolean bReady;
    public HHGameHUD() : base() { }
    public virtual Boolean IsReady { get { return bReady; } }
  }
}
