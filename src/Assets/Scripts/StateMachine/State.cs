/*
 * Contract for each test state: Enter on arrival, Process returning this to stay or a new state,
 * and Exit on leaving.
 */
namespace StateBehaviour
{
    public interface State
    {
        void Enter();
        State Process();
        void Exit();
    }
}
