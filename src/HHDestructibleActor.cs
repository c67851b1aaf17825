/*
 * Declares an NxActor subclass whose only member is a parameterless constructor that calls the
 * base constructor.
 */
using Telnolor.Core;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.HiddenHeart;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.Engine.Effects;
using Telnolor.Helper;
using Telnolor.Network;
using UnityEngine;
using Telnolor.Pool;
using Telnolor.Timer;

namespace Telnolor.HiddenHeart
{
	public class HHDestructibleActor : NxActor
	{
		public HHDestructibleActor()
			: base()
		{

		}
	}
}
