/*
 * Shows a radial fill. Setting Progress stops any running tween and shows the indicator at full
 * alpha at once. CompleteThenFade fills it to 1 over a short tween, then fades the group out, and
 * stores each tween so a later call can stop it.
 */
using DG.Tweening;
using MCT.UI.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    public class CircularProgressIndicator : MonoBehaviour
    {
        public Image Fill;
        public CanvasGroup CanvasGroup;

        private Tweener _tween;

        public float Progress
        {
            get => Fill.fillAmount;
            set
            {
                _tween?.Kill();
                CanvasGroup.alpha = 1;
                Fill.fillAmount = value;
            }
        }

        public void CompleteThenFade()
        {
            _tween?.Kill();
            _tween = DOTween.To(() => Fill.fillAmount, fill => Fill.fillAmount = fill, 1, TransitionDuration.Short)
                .OnComplete(() =>
                    _tween = DOTween.To(() => CanvasGroup.alpha, alpha => CanvasGroup.alpha = alpha, 0, TransitionDuration.Medium));
        }
    }
}
