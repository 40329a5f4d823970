using System;
using System.Collections.Generic;
using UnityEngine;
using LorreNix.PlatformPackage;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace LorreNix.PlatformPackage
{
    public class StaticVR_Controller : Singleton<StaticVR_Controller>
    {
        public bool activeOnStart = true;

        void Start()
        {
            if (activeOnStart)
            {
                StaticVR_Manager.Activate();
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void Tare()
        {
            StaticVR_Manager.Tare();
        }

        /// <summary>
        /// Forces a vector to be between 0 and 1 (useful for the CoG Anchor)
        /// </summary>
        Vector2 ClampedAnchor(Vector2 vector2)
        {
            return new Vector2(Mathf.Clamp01(vector2.x), Mathf.Clamp01(vector2.y));
        }

        /// <summary>
        /// Keeps the last 10 seconds of samples and redraws the whole curve on each AddValue call.
        /// Samples at least 10 seconds old are dropped from the front, so the list stays in time
        /// order.
        /// </summary>
        [Serializable]
        public class LineRenderer
        {
            public UILineRenderer lineRenderer;
            public List<Tuple<DateTime, float>> values = new List<Tuple<DateTime, float>>();

            public void AddValue(float value)
            {
                // We add the value at the end
                values.Add(new Tuple<DateTime, float>(DateTime.Now, value));

                // We keep values in memory for the last 10 seconds
                while (values.Count > 0 && (DateTime.Now - values[0].Item1).TotalSeconds >= 10)
                {
                    values.RemoveAt(0);
                }

                if (values.Count == 0)
                {
                    lineRenderer.Points = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0) };
                    return;
                }

                // The first point repeats the oldest value at x = 0, so the curve always starts at
                // the left edge even when the oldest sample is younger than 10 seconds.
                List<Vector2> points = new List<Vector2> { new Vector2(0, values[0].Item2 / 2 + 0.5f) };

                foreach (Tuple<DateTime, float> keyValue in values)
                {
                    // Getting the X Axis (0 => 10 : time in second) and normalizing it (0 => 1)
                    float xAxis = 1 - (float)(DateTime.Now - keyValue.Item1).TotalSeconds / 10;

                    // Getting the Y Axis (-1 => 1 : weight in kg) and normalizing it (0 => 1)
                    float yAxis = keyValue.Item2 / 2 + 0.5f;

                    // A value of 0.4 sampled 2.5 s ago lands at (0.75, 0.7). A NaN value is drawn
                    // at the bottom edge.
                    points.Add(new Vector2(xAxis, float.IsNaN(yAxis) ? 0 : yAxis));
                }

                lineRenderer.Points = points.ToArray();
            }

        }
    }
}
