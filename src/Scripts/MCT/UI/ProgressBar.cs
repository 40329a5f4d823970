using DG.Tweening;
using MCT.UI.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    public class ProgressBar : MonoBehaviour
    {
        public Image Fill;

        private Tweener _tween;

        /// <summary>
        /// The value the bar goes to (reached at once or at the end of its tween)
        /// </summary>
        public float Progress { get; private set; }

        public void TweenTo(float value, bool animate)
        {
            Progress = value;
            _tween?.Kill();

            if (animate)
                _tween = DOTween.To(() => Fill.fillAmount, fill => Fill.fillAmount = fill, value, TransitionDuration.Short);
            else
                Fill.fillAmount = value;
        }
    }
}
