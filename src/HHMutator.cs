/*
 * Adds a silenced-skill query to the mutator chain: each HHMutator forwards it to the next
 * HHMutator, and the chain answers false at its end.
 */
using Telnolor.Core;
using Telnolor.Engine.Game;
using Telnolor.Engine.Controller;

namespace Telnolor.HiddenHeart
{
	public abstract class HHMutator : NxMutator
	{
		#region Public Methods
		public virtual bool SliencedSkill(HHGamePawn PlayerPawn)
		{
			if (NextMutator as HHMutator != null)
			{
				return (NextMutator as HHMutator).SliencedSkill(PlayerPawn);
			}
			
			return false;
		}
		#endregion
	}
}
