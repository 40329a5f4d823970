using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    /// <summary>
    /// Weight symmetry gauge: -1 all on the left foot, 0 balanced, 1 all on the right foot
    /// </summary>
    public class SymmetryIndicator : MonoBehaviour
    {
        public Image Gauge;

        private float _value;

        public float Value
        {
            get => _value;
            set
            {
                _value = value;
                Gauge.fillAmount = (value + 1) / 2;
                Gauge.color = Mathf.Abs(value) <= Variables.MaxSymmetryDifference ? Color.green : Color.red;
            }
        }
    }
}
