/*
 * An empty player state machine, supplied by the entry controller, that inherits all its behaviour
 * unchanged.
 */
using Telnolor.HiddenHeart;

namespace Telnolor.HiddenHeart
{
    public class HHEntryPlayerControllerStateMachine : HHPlayerControllerStateMachine
    {
        public HHEntryPlayerControllerStateMachine()
        {
        }
    }
}
