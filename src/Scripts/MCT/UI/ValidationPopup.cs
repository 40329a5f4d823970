/*
 * Popup shown after a trial: it exposes the click events of its Quit, Redo and Validate buttons
 * and names the next translation.
 */
using MCT.StateMachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MCT.UI
{
    public class ValidationPopup : MonoBehaviour
    {
        public Button QuitButton, RedoButton, ValidateButton;
        public Text NextTranslationText;

        public UnityEvent QuitButtonOnClick => QuitButton.onClick;
        public UnityEvent RedoButtonOnClick => RedoButton.onClick;
        public UnityEvent ValidateButtonOnClick => ValidateButton.onClick;

        public void SetNextTranslationInfo(TranslationInfo translationInfo, int? nextTrialIndex)
        {
            // The trial index is zero-based and shown plus one, so Medium, backward, index 1 gives
            // "Next: Medium backward translation, trial 2"; a null index leaves the number empty.
            NextTranslationText.text =
                $"Next: {translationInfo.Size} {(translationInfo.Forward ? "forward" : "backward")} translation, trial {nextTrialIndex + 1}";
        }

        public void Show() => gameObject.SetActive(true);

        public void Hide() => gameObject.SetActive(false);
    }
}
