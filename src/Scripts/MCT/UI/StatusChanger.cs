/*
 * Shows a trial's status: setting Status colours the image grey, orange or green for Pending,
 * Current or Done and writes the status name as the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    public class StatusChanger : MonoBehaviour
    {
        public enum StatusTypes { Pending, Current, Done }

        private static readonly Color[] _colors = { new Color(.5f, .5f, .5f), new Color(1f, .5f, 0f), Color.green };

        public Image Image;
        public Text Text;

        private StatusTypes _status;

        public StatusTypes Status
        {
            get => _status;
            set
            {
                _status = value;
                Image.color = _colors[(int)value];
                Text.text = value.ToString();
            }
        }
    }
}
