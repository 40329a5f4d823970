/*
 * Covers two parts of the state machine. The surge computations of Translation and InitTranslation
 * depend on patient height and condition. ConditionChoice steps through trials and conditions,
 * resets the next condition's display and handles a redo. Helpers build what the states touch.
 * MakeCondition gives each Condition a progress bar, a StatusChanger per trial and COP objects.
 * MakeResultsSetter wires a ResultsSetter by reflection and returns its tabular, so shown averages
 * can be read back. SharedData carries the indices and the redo flag from one state to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LorreNix.PlatformPackage;
using MCT.StateMachine;
using MCT.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MCT.Tests
{
    public class StateMachineTests : IDisposable
    {
        public void Dispose() => Host.Reset();

        static T New<T>() where T : Component => new GameObject().AddComponent<T>();

        static Condition MakeCondition()
        {
            var condition = New<Condition>();
            condition.ProgressBar = New<ProgressBar>();
            condition.ProgressBar.Fill = New<Image>();
            // One status changer per trial, so ConditionChoice can mark the current trial.
            for (int i = 0; i < Variables.TrialNumber; i++)
            {
                var status = New<StatusChanger>();
                status.Image = New<Image>();
                status.Text = New<Text>();
                condition.StatusChangers.Add(status);
            }
            condition.COPLeft = new GameObject();
            condition.COPRight = new GameObject();
            return condition;
        }

        // The results display as the scene wires it; returns its tabular
        static ResultTabular MakeResultsSetter()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var setter = New<ResultsSetter>();
            var tabular = New<ResultTabular>();
            typeof(ResultsSetter).GetField("_resultTabular", flags).SetValue(setter, tabular);
            // Every private field typed as a BarChart or a subclass gets a component of that exact
            // field type, so dual charts stay dual.
            foreach (var field in typeof(ResultsSetter).GetFields(flags).Where(f => typeof(BarChart).IsAssignableFrom(f.FieldType)))
                field.SetValue(setter, new GameObject().AddComponent(field.FieldType));
            // The setter's own list is filled in place rather than replaced.
            var symmetries = (List<WeightSymmetryResultWidget>)typeof(ResultsSetter).GetField("_weightSymmetries", flags).GetValue(setter);
            for (int i = 0; i < Variables.ConditionNumber; i++)
            {
                var symmetry = New<WeightSymmetryResultWidget>();
                symmetry.NormFill = New<Image>();
                symmetry.SymmetryFill = New<Image>();
                symmetries.Add(symmetry);
                // One row of five cells per condition, the same layout that ResultsSetterTests
                // uses.
                tabular.Rows.Add(new ResultTabular.Row { Cells = Enumerable.Range(0, 5).Select(_ => New<Text>()).ToList() });
            }
            return tabular;
        }

        /// <summary>
        /// Only reaction times are set, which is all that the tabular's first cell shows.
        /// </summary>
        static Result MakeResult(float reactionTime) =>
            new Result { FootResults = (new OneFootResult { ReactionTime = reactionTime }, new OneFootResult { ReactionTime = reactionTime }) };

        [Fact]
        public void SurgeStartsAtZeroForwardAndEndsAtZeroBackward()
        {
            // Patient height feeds the surge distance computations.
            New<Variables>().PatientHeight = 170;

            // Large forward: 0 -> 4.25 cm (within the 5 cm travel) in 400 ms
            var (surge, time, speed) = Translation.ComputeSurgeTimeSpeed(new SharedData { CurrentConditionIndex = 2 });
            Assert.Equal(.425f, surge, 4);
            Assert.Equal(.4f, time, 4);
            Assert.Equal(4.25f / .4f, speed, 3);

            // Medium backward: from the init goal (2.125 cm) back to 0 in 300 ms
            var backward = new SharedData { CurrentConditionIndex = 4 };
            Assert.Equal(2.125f, InitTranslation.ComputeInitTranslationGoal(backward), 4);
            (surge, time, speed) = Translation.ComputeSurgeTimeSpeed(backward);
            Assert.Equal(0f, surge, 4);
            Assert.Equal(.3f, backward.TranslationTime, 4);
            // Speed is the distance travelled over the time: 2.125 / 0.3.
            Assert.Equal(2.125f / .3f, speed, 3);
        }

        [Fact]
        public void ConditionChoiceGoesTrialByTrialAndRedoTakesTheResultOut()
        {
            var variables = New<Variables>();
            var tabular = MakeResultsSetter();
            var data = new SharedData { UIConditions = new List<Condition> { MakeCondition(), MakeCondition() } };
            // Each call runs a fresh ConditionChoice on the same SharedData; Enter then Process
            // must hand over to InitTranslation.
            Action choose = () =>
            {
                var state = new ConditionChoice(data);
                state.Enter();
                Assert.IsType<InitTranslation>(state.Process());
            };

            choose();
            // Starting from unset indices, the first choice is condition 0, trial 0.
            Assert.Equal((0, 0), (data.CurrentConditionIndex.Value, data.CurrentTrialIndex.Value));
            choose();
            Assert.Equal((0, 1), (data.CurrentConditionIndex.Value, data.CurrentTrialIndex.Value));

            // After the third trial: the next condition's first, shown again and current
            var condition = data.UIConditions[1];
            // Half progress, a hidden left COP and a forced third trial are set up so the next
            // choice must move to condition 1 and undo them.
            condition.ProgressBar.TweenTo(.5f, animate: false);
            condition.COPLeft.SetActive(false);
            data.CurrentTrialIndex = 2;
            choose();
            Assert.Equal((1, 0), (data.CurrentConditionIndex.Value, data.CurrentTrialIndex.Value));
            Assert.Equal(StatusChanger.StatusTypes.Current, condition.StatusChangers[0].Status);
            Assert.Equal(0f, condition.ProgressBar.Progress);
            Assert.True(condition.COPLeft.activeSelf);

            // Redo: same trial, its result out, the remaining average shown, then none left
            variables.SetResult(1, 0, MakeResult(.3f));
            variables.SetResult(1, 1, MakeResult(.2f));
            data.CurrentTrialIndex = 1;
            data.RedoTrial = true;
            choose();
            Assert.Equal((1, 1), (data.CurrentConditionIndex.Value, data.CurrentTrialIndex.Value));
            Assert.False(data.RedoTrial);
            Assert.Null(variables.GetResult(1, 1));
            // The row now shows only trial 0's 0.3, the average of what is left.
            Assert.Equal(.3f.ToString("F2"), tabular.Rows[1].Cells[0].text);

            data.CurrentTrialIndex = 0;
            data.RedoTrial = true;
            choose();
            Assert.Equal((1, 0), (data.CurrentConditionIndex.Value, data.CurrentTrialIndex.Value));
            // With no result left for the condition, the row shows "-".
            Assert.Equal("-", tabular.Rows[1].Cells[0].text);
        }
    }
}
