/*
 * Popup shown on interruption: it exposes the click events of its Quit and Redo buttons and shows
 * or hides itself by activating its GameObject.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MCT.UI
{
    public class InterruptionPopup : MonoBehaviour
    {
        public Button QuitButton, RedoButton;

        public UnityEvent QuitButtonEvents => QuitButton.onClick;
        public UnityEvent RedoButtonEvents => RedoButton.onClick;

        public void Show() => gameObject.SetActive(true);

        public void Hide() => gameObject.SetActive(false);
    }
}
