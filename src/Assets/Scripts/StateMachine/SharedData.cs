/*
 * Holds what the states share: the scene's UI references, set in the inspector, and the run's
 * position. The condition and trial indices, the redo flag and the translation time are not
 * serialized. It also derives each condition's translation: indices 0-2 are forward, 3-5 backward,
 * and the size is the index modulo 3.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using MCT.UI;

namespace MCT.StateMachine
{
    [Serializable]
    public class SharedData
    {
        // Attributes
        public Button StartButton, InterruptionButton;
        public InterruptionPopup InterruptionPopup;
        public ValidationPopup ValidationPopup;
        public WeightSymmetryPopup WeightSymmetryPopup;
        public CircularProgressIndicator CircularProgressIndicator;
        public List<Condition> UIConditions;
        public List<UILineRendererDrawer> LineRendererDrawers;
        public QuitManager QuitManager;

        // Run state: null before the first trial
        [NonSerialized] public int? CurrentConditionIndex, CurrentTrialIndex;
        [NonSerialized] public bool RedoTrial;
        [NonSerialized] public float TranslationTime; // [seconds]

        // Conditions 0-2: forward small, medium, large; 3-5: backward
        public bool ConditionIsForward => CurrentConditionIndex < 3;

        public TranslationInfo GetCurrentTranslationInfo() => GetTranslationInfo(CurrentConditionIndex.Value);

        /// <summary>
        /// After the last trial this is the current condition plus one, and otherwise the current
        /// condition, or 0 before the first trial; condition 4 at its last trial gives 5, a Large
        /// backward translation.
        /// </summary>
        public TranslationInfo GetNextTranslationInfo() =>
            GetTranslationInfo(CurrentTrialIndex == Variables.TrialNumber - 1 ? CurrentConditionIndex.Value + 1 : CurrentConditionIndex ?? 0);

        static TranslationInfo GetTranslationInfo(int conditionIndex) =>
            new TranslationInfo((TranslationSize)(conditionIndex % 3), conditionIndex < 3);
    }
}
