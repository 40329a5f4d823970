/*
 * Shows a frame-rate readout whose child objects start hidden and are toggled by a key. A
 * coroutine, started from the first Update, rewrites the text every half second of real time with
 * a colour-tagged value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.FPSCounter
{
	public class FPSCounterPanel : MonoBehaviour
	{
		#region Fields

		public Text TextValue;
		public KeyCode showHidePanel = KeyCode.F;

		/// <summary>
		/// Defaults to false, so Start hides every child and the first press of the key shows them.
		/// </summary>
		private bool						_currentState;
		private Coroutine 					C_UpdateValue;
		#endregion // Fields

		#region Methods

		void Start()
		{
			//Hide panel when start play mode
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(_currentState);
			}
		}

		private void Update()
		{
			// Starting the coroutine only while the handle is null keeps a single refresh loop
			// running.
			if (C_UpdateValue == null)
			{
				C_UpdateValue = StartCoroutine(_UpdateValue());
			}

			//Change show state
			if (Input.GetKeyDown(showHidePanel))
			{
				_currentState = !_currentState;
				foreach (Transform child in transform)
				{
					child.gameObject.SetActive(_currentState);
				}
			}
		}

		/// <summary>
		/// Update FPS value each 0.5 sec
		/// </summary>
		/// <returns></returns>
		private IEnumerator _UpdateValue()
		{
			float fps = 0;
			float TargetFPS = 90;

			while (true)
			{
				// With a target of 90, 60 fps gives t = 2·(60/90 − 0.5) ≈ 0.33 between orange and
				// green, and 30 fps gives t ≈ 0.67 between red and orange. Color.Lerp clamps t, so
				// anything above 90 stays green.
				fps = (1 / Time.smoothDeltaTime);

				//Changement de couleur selon valeur
				Color color;
				if (fps >= 0.5f * TargetFPS)
					color = Color.Lerp(new Color(1f, 0.5f, 0f), Color.green, 2f * (fps / TargetFPS - 0.5f));
				else
					color = Color.Lerp(Color.red, new Color(1f, 0.5f, 0f), 2f * (fps / TargetFPS));

				//Application du text et changement de couleur
				TextValue.text = "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + fps.ToString("F0") + "</color>";

				// A realtime wait keeps the refresh going even when Time.timeScale is zero.
				yield return new WaitForSecondsRealtime(0.5f);
			}
		}
		#endregion // Methods
	}
}
