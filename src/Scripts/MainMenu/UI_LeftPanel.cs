using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Menu
{
	[ExecuteInEditMode]
	public class UI_LeftPanel : MonoBehaviour
	{	
		#region Fields

		public GameObject content;
		public int startPanel;

		private List<UI_Button> _buttons = new List<UI_Button>();
		private List<GameObject> _panels = new List<GameObject>();
		
		#endregion // Fields

		#region Methods

		void Start()
		{
			//Get all buttons in Left panel
			for (int i = 0; i < this.transform.childCount; i++)
			{
				// Every child needs a UI_Button. Button i activates panel i, so the child order
				// must match the panel order.
				_buttons.Add(transform.GetChild(i).GetComponent<UI_Button>());
			}
			
			//Get all panels in Main menu
			if (content == null)
			{
				// Fallback is the parent's third child, so sibling order matters.
				content = transform.parent.GetChild(2).gameObject;
			}
			if (content != null)
			{
				for (int i = 0; i < content.transform.childCount; i++)
				{
					_panels.Add(content.transform.GetChild(i).gameObject);
				}
			}

			//Apply the start panel
			PressButton(startPanel);
		}

		void Update()
		{
			//Launch the correct panel work with wich button is click
			for (int i = 0; i < _buttons.Count; i++)
			{
				// Reset before pressing, so each click fires only once.
				if (_buttons[i].GetClick())
				{
					_buttons[i].ResetClick();
					PressButton(i);
				}
			}
		}

		/// <summary>
		/// Launch the correct panel and deactivated all other panels in the main menu
		/// </summary>
		/// <param name="index"></param>
		public void PressButton(int index)
		{
			if (_panels != null)
			{
				//Deactivate all panels in main menu
				if (index < _panels.Count)
				{					
					foreach (var panel in _panels)
					{
						panel.SetActive(false);
					}
					
					//Deactivate all buttons in left menu
					foreach (var button in _buttons)
					{
						button.setActive(false);
					}
				
					//Activate the panel and button with the good index
					_panels[index].SetActive(true);
					_buttons[index].setActive(true);
				}
			}
		}

		#endregion // Methods
	}
}
