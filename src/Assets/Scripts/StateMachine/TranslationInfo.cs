using UnityEngine;

namespace MCT.StateMachine
{
    public enum TranslationSize { Small, Medium, Large }

    // Durations: the NeuroCom EquiTest Motor Control Test (250, 300, 400 ms for small, medium, large).
    // Amplitudes: as on the EquiTest, proportional to the patient's height (same sway angle for everyone),
    // growing with the size: 0.6 %, 1.25 %, 2.5 % of the height (1.02, 2.13, 4.25 cm at 170 cm),
    // so that the large one reaches the MotionVR+ travel (5 cm with the default max-surge override) at 200 cm;
    // beyond that it stays at 5 cm.
    public class TranslationInfo
    {
        // Attributes
        private static readonly float[] _heightFractions = { .006f, .0125f, .025f };
        private static readonly float[] _times = { .25f, .3f, .4f }; // [seconds]
        private const float _maxCm = 5f;

        public TranslationSize Size;
        public bool Forward;

        public TranslationInfo(TranslationSize size, bool forward)
        {
            Size = size;
            Forward = forward;
        }

        public float GetTranslationCm(float patientHeight) =>
            Mathf.Min(_heightFractions[(int)Size] * patientHeight, _maxCm);

        public float GetTranslationTime() => _times[(int)Size];
    }
}
