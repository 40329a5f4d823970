/*
 * Popup that shows or hides itself by activating its GameObject.
 */
using UnityEngine;

namespace MCT.UI
{
    public class WeightSymmetryPopup : MonoBehaviour
    {
        public void Show() => gameObject.SetActive(true);

        public void Hide() => gameObject.SetActive(false);
    }
}
