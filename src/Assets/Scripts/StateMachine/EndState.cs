/*
 * Final state: on entry it sends the platform back to 0 cm and hides the interruption button, then
 * returns itself every frame.
 */
namespace MCT.StateMachine
{
    public class End : State
    {
        public End(SharedData sharedData) : base(sharedData)
        {
        }

        public override void Enter()
        {
            InitTranslation.MoveTo(0);

            _sharedData.InterruptionButton.gameObject.SetActive(false);
        }

        public override void Exit()
        {
        }

        public override StateBehaviour.State Process()
        {
            return this;
        }
    }
}
