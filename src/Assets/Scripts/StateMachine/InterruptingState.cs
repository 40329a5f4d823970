/*
 * Pause screen of the test state machine. Enter halts the platform's motion, hooks and shows the
 * interruption popup, hides the interruption button and stops line drawing for the current
 * condition. Process then waits: a redo click flags the trial for redoing and returns
 * ConditionChoice, while a quit click goes straight to QuitManager.
 */
using UnityEngine;
using MCT.UI;
using LorreNix;
using LorreNix.PlatformPackage;

namespace MCT.StateMachine
{
    public class Interrupting : State
    {
        // Attributes
        private bool _redo;

        public Interrupting(SharedData data) : base(data)
        {
        }

        public override void Enter()
        {
            Singleton<MotionVR_Manager>.Instance.StopMotionVRPlusMove();

            _sharedData.InterruptionPopup.QuitButtonEvents.AddListener(OnQuitClicked);
            _sharedData.InterruptionPopup.RedoButtonEvents.AddListener(OnRedoClicked);

            _sharedData.InterruptionPopup.Show();

            _sharedData.InterruptionButton.gameObject.SetActive(false);

            Condition condition = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value];

            condition.UILineRendererDrawerLinkLeft.UnbindToLineRenderer();
            condition.UILineRendererDrawerLinkRight.UnbindToLineRenderer();

            _sharedData.LineRendererDrawers.ForEach(lrd =>
            {
                lrd.Recording = false;
            });
        }

        /// <summary>
        /// Listeners are removed because a new Interrupting is built for each interruption; if they
        /// stayed, an old instance would keep reacting to the shared popup.
        /// </summary>
        public override void Exit()
        {
            _sharedData.InterruptionPopup.QuitButtonEvents.RemoveListener(OnQuitClicked);
            _sharedData.InterruptionPopup.RedoButtonEvents.RemoveListener(OnRedoClicked);

            _sharedData.InterruptionPopup.Hide();
        }

        public override StateBehaviour.State Process()
        {
            if (_redo)
            {
                _sharedData.RedoTrial = true;
                return new ConditionChoice(_sharedData);
            }
            else
            {
                return this;
            }
        }

        public void OnRedoClicked()
        {
            _redo = true;
        }

        public void OnQuitClicked()
        {
            _sharedData.QuitManager.Quit();
        }
    }
}
