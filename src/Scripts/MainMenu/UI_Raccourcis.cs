using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Menu
{
	public class UI_Raccourcis : MonoBehaviour
	{
		#region Fields

		private List<GameObject> _panels = new List<GameObject>();
		public GameObject content;
		public GameObject leftArrow;
		public GameObject rightArrow;

		/// <summary>
		/// Starts at 0, so the first child panel is shown first.
		/// </summary>
		private int currentIndex;

		#endregion // Fields

		#region Methods

		void Start()
		{
			//Get all panels in Main menu
			if (content != null)
			{
				for (int i = 0; i < content.transform.childCount; i++)
				{
					_panels.Add(content.transform.GetChild(i).gameObject);
				}
			}

			//Apply the only panel 0
			if (_panels != null)
			{
				leftArrow.SetActive(currentIndex != 0);
				// Hidden on the last panel; with a single panel both arrows are hidden.
				rightArrow.SetActive(!(currentIndex == _panels.Count - 1));

				foreach (var panel in _panels)
				{
					panel.SetActive(false);
				}

				// Requires at least one child panel under content.
				_panels[currentIndex].SetActive(true);
			}
		}

		/// <summary>
		/// State is reapplied every frame, so Previous and Next only move the index.
		/// </summary>
		void Update()
		{
			//Loop on panels
			if (_panels != null)
			{
				leftArrow.SetActive(currentIndex != 0);
				rightArrow.SetActive(!(currentIndex == _panels.Count - 1));

				foreach (var panel in _panels)
				{
					panel.SetActive(false);
				}

				_panels[currentIndex].SetActive(true);
			}
		}

		/// <summary>
		/// Apply the previous panel in the list
		/// </summary>
		public void Previous()
		{
			if (_panels != null)
			{
				// Clamped, not wrapped: Previous on the first panel stays at 0.
				currentIndex = Mathf.Clamp(currentIndex - 1, 0, _panels.Count - 1);
			}
		}

		/// <summary>
		/// Apply the next panel in the list
		/// </summary>
		public void Next()
		{
			if (_panels != null)
			{
				currentIndex = Mathf.Clamp(currentIndex + 1, 0, _panels.Count - 1);
			}
		}

		#endregion // Methods
	}
}
