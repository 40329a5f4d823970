/*
 * Waits a random delay between _minDelay and _maxDelay, showing the interruption button and hiding
 * the start button. It then moves to Pretesting, or to Interrupting if the button was clicked
 * first.
 */
using UnityEngine;

namespace MCT.StateMachine
{
    public class RandomDelay : State
    {
        // Attributes
        private const float _minDelay = 1.5f; // [seconds]
        private const float _maxDelay = 2.5f; // [seconds]
        private float _delay;
        private float _remainingDelay;
        private bool _interrupted;
        public const float ProgressPart = .2f;

        public RandomDelay(SharedData sharedData) : base(sharedData)
        {
        }

        public override void Enter()
        {
            // Random.Range with float bounds can return any value in [1.5, 2.5], both ends
            // included.
            _delay = Random.Range(_minDelay, _maxDelay);
            _remainingDelay = _delay + Time.deltaTime;

            _sharedData.InterruptionButton.gameObject.SetActive(true);
            _sharedData.StartButton.gameObject.SetActive(false);

            _sharedData.InterruptionButton.onClick.AddListener(OnInterruptionClicked);
        }

        public override void Exit()
        {
            _sharedData.InterruptionButton.onClick.RemoveListener(OnInterruptionClicked);
        }

        public override StateBehaviour.State Process()
        {
            // The countdown runs before the checks, and an interruption takes priority even when
            // the delay has just run out.
            _remainingDelay -= Time.deltaTime;

            if (_interrupted)
            {
                return new Interrupting(_sharedData);
            }
            else if (_remainingDelay <= 0)
            {
                return new Pretesting(_sharedData);
            }
            else
            {
                return this;
            }
        }

        void OnInterruptionClicked()
        {
            _interrupted = true;
        }
    }
}
