/*
 * Base of the test's states: each keeps the SharedData given to its constructor, through which the
 * states share run data.
 */
namespace MCT.StateMachine
{
    public abstract class State : StateBehaviour.State
    {
        // Attributes
        protected SharedData _sharedData;

        protected State(SharedData sharedData)
        {
            _sharedData = sharedData;
        }

        public abstract void Enter();

        public abstract StateBehaviour.State Process();

        public abstract void Exit();
    }
}
