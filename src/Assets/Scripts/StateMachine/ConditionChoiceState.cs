/*
 * Moves the run to its next trial and readies that trial's condition on screen, then hands over to
 * InitTranslation on the next frame. On a redo, the indices stay as they are, the trial's stored
 * result is set to null, and the condition's displayed result becomes the new average or is reset.
 * Otherwise the trial index goes up by one. After the last trial, or on the first entry while both
 * indices are null, it moves to trial 0 of the next condition.
 */
using MCT.UI;
using LorreNix;

namespace MCT.StateMachine
{
    public class ConditionChoice : State
    {
        public ConditionChoice(SharedData sharedData) : base(sharedData)
        {
        }

        public override void Enter()
        {
            if (_sharedData.RedoTrial)
            {
                _sharedData.RedoTrial = false;
                TakeOutResult(_sharedData.CurrentConditionIndex.Value, _sharedData.CurrentTrialIndex.Value);
            }
            else if (_sharedData.CurrentTrialIndex == null || _sharedData.CurrentTrialIndex == Variables.TrialNumber - 1)
            {
                // A null index plus 1 stays null, so the first entry gives condition 0; condition
                // 2 after its last trial becomes 3.
                _sharedData.CurrentConditionIndex = _sharedData.CurrentConditionIndex + 1 ?? 0;
                _sharedData.CurrentTrialIndex = 0;
            }
            else
            {
                _sharedData.CurrentTrialIndex++;
            }

            Condition condition = _sharedData.UIConditions[_sharedData.CurrentConditionIndex.Value];
            condition.StatusChangers[_sharedData.CurrentTrialIndex.Value].Status = StatusChanger.StatusTypes.Current;
            condition.ProgressBar.TweenTo(0, animate: false);
            condition.COPLeft.SetActive(true);
            condition.COPRight.SetActive(true);
        }

        public override void Exit()
        {
        }

        public override StateBehaviour.State Process()
        {
            return new InitTranslation(_sharedData);
        }

        static void TakeOutResult(int conditionIndex, int trialIndex)
        {
            Singleton<Variables>.Instance.SetResult(conditionIndex, trialIndex, null);
            Result average = Singleton<Variables>.Instance.GetConditionAveragedResult(conditionIndex);

            if (average == null)
                Singleton<ResultsSetter>.Instance.ResetResult(conditionIndex);
            else
                Singleton<ResultsSetter>.Instance.SetResult(conditionIndex, average);
        }
    }
}
