/*
 * First step of the flow: Enter subscribes to the start button, and Process stays until a click
 * sets the flag, then moves to WaitingConnections. Exit unsubscribes.
 */
using UnityEngine;

namespace MCT.StateMachine
{
    public class WaitingStart : State
    {
        // Attributes
        private bool _startClicked;

        public WaitingStart(SharedData sharedData) : base(sharedData)
        {
        }

        public override void Enter()
        {
            _sharedData.StartButton.onClick.AddListener(OnStartButtonClicked);
        }

        public override StateBehaviour.State Process()
        {
            if (_startClicked)
            {
                return new WaitingConnections(_sharedData);
            }
            else
            {
                return this;
            }
        }

        public override void Exit()
        {
            _sharedData.StartButton.onClick.RemoveListener(OnStartButtonClicked);
        }

        /// <summary>
        /// Only sets a flag; the switch happens on the next Process.
        /// </summary>
        void OnStartButtonClicked()
        {
            _startClicked = true;
        }
    }
}
