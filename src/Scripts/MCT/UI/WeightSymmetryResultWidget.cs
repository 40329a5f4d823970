using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    /// <summary>
    /// Weight symmetry of a condition (-1..1, SymmetryFill half full when balanced) against its norm band (NormFill: ±Norm)
    /// </summary>
    public class WeightSymmetryResultWidget : MonoBehaviour
    {
        public Image NormFill, SymmetryFill;

        private float _norm, _symmetry;

        public float Norm
        {
            get => _norm;
            set
            {
                _norm = value;
                Refresh();
            }
        }

        public float Symmetry
        {
            get => _symmetry;
            set
            {
                _symmetry = value;
                Refresh();
            }
        }

        private void Refresh()
        {
            NormFill.fillAmount = _norm;
            SymmetryFill.fillAmount = (_symmetry + 1) / 2;
            SymmetryFill.color = Mathf.Abs(_symmetry) <= _norm ? Color.green : Color.red;
        }
    }
}
