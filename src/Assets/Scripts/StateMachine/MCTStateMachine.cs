/*
 * Runs the test's states. It starts in WaitingStart and calls Process each frame; when Process
 * returns another object, the old state's Exit runs before the new state's Enter.
 */
using UnityEngine;

namespace MCT.StateMachine
{
    public class MCTStateMachine : MonoBehaviour
    {
        // Attributes
        [SerializeField] public SharedData SharedData;
        private StateBehaviour.State _state;

        void Start()
        {
            _state = new WaitingStart(SharedData);
            _state.Enter();
        }

        void Update()
        {
            StateBehaviour.State next = _state.Process();

            if (next != _state)
            {
                _state.Exit();
                _state = next;
                _state.Enter();
            }
        }
    }
}
