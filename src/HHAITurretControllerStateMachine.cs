/*
 * Picks a turret AI's next action: when UpdateAttackCounter returns true, it drops an enemy that
 * is invalid or can't be attacked, then chooses an attack mode if a valid enemy remains.
 */
using Telnolor.Engine.Controller;
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart
{
    public class HHAITurretControllerStateMachine : HHAIControllerStateMachine
    {
        public HHAITurretControllerStateMachine()
        {
        }
        protected override void PlayerWalking_ExecuteWhatToDoNext()
        {
            // Skip when there is no controller or pawn, or while either command list is still
            // pending.
            if (myAIController == null || myAIController.Pawn == null || myAIController.CommandList != null || myAIController.ReservedCommandList != null)
                return;

            if (myAIController.UpdateAttackCounter())
            {
                if (!myAIController.HasValidEnemy() || !myAIController.CanAttack(myAIController.Enemy))
                    myAIController.LoseEnemy();

                if (myAIController.HasValidEnemy())
                    ChooseAttackMode();
                else
                    myAIController.LoseEnemy();
            }
        }
    }
}
