using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    public class BarChart : MonoBehaviour
    {
        public List<Image> Bars;
        public List<Text> Values;

        private readonly Dictionary<int, float> _values = new Dictionary<int, float>();
        private float _maximumOverrideVal;

        /// <summary>
        /// The largest value shown
        /// </summary>
        public float maxValue => _values.Values.DefaultIfEmpty(0).Max();

        /// <summary>
        /// The value of a full bar (the largest value of the chart when not above 0)
        /// </summary>
        public float maximumOverrideVal
        {
            get => _maximumOverrideVal;
            set
            {
                _maximumOverrideVal = value;
                Refresh();
            }
        }

        /// <summary>
        /// Sets the bar at index to value; -1 removes it
        /// </summary>
        public void SetValueAt(int index, float value)
        {
            if (value == -1)
                _values.Remove(index);
            else
                _values[index] = value;

            Refresh();
        }

        private void Refresh()
        {
            float maximum = _maximumOverrideVal > 0 ? _maximumOverrideVal : maxValue;

            for (int i = 0; i < Bars.Count; i++)
            {
                bool shown = _values.TryGetValue(i, out float value);

                Bars[i].gameObject.SetActive(shown);
                Bars[i].fillAmount = shown && maximum > 0 ? value / maximum : 0;
                Values[i].text = shown ? value.ToString("F2") : "";
            }
        }
    }
}
