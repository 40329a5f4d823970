/*
 * Fills the menu header with name, version, logo and product ID from a SoftwareInformations
 * component, picking French or English from the current localization language. It also keeps three
 * parallel lists of menu names, instantiated buttons and instantiated panels, where index i in
 * each list describes the same entry. AddNewMenu and AddNewShortcuts append to all three lists,
 * and RemoveMenu removes from all three at one index. Scene loading and quitting are exposed for
 * button events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;

namespace LorreNix.Menu
{
	[ExecuteInEditMode]
	[System.Serializable]
	public class MainMenu : MonoBehaviour
	{
		#region Fields
		
		[SerializeField]
		public SoftwareInformations softwareInformations;
	
		[Header("Links")]
		[SerializeField]
		public Image sprite_logo;
		
		[SerializeField]
		public Text text_softwareName;
		
		[SerializeField]
		public Text text_softwareVersion;
		
		[SerializeField]
		public Text text_productUID;
		
		[SerializeField]
		public Transform content_button;
		
		[SerializeField]
		public Transform content_panel;
		
		[SerializeField]
		public GameObject template_button;
		
		[SerializeField]
		public GameObject template_panel;
		
		[SerializeField]
		public GameObject template_panelShotcuts;

		[SerializeField]
		private List<string> menus;
		
		[SerializeField]
		private List<GameObject> menus_buttons;
		
		[SerializeField]
		private List<GameObject> menus_panels;

		#endregion // Fields

		#region Methods

		void Start()
		{
			//Recherche SoftwareInformations
			if (softwareInformations == null)
			{
				// Falls back to the first SoftwareInformations found in the scene when none is
				// assigned; the lines below read its fields directly.
				softwareInformations = FindObjectOfType<SoftwareInformations>();
			}

			// Creates any list left null, so the later Add calls have something to append to.
			if (menus == null)
			{
				menus = new List<string>();
			}

			if (menus_buttons == null)
			{
				menus_buttons = new List<GameObject>();
			}

			if (menus_panels == null)
			{
				menus_panels = new List<GameObject>();
			}

			// Any language other than exactly "French" gets the English name and logo.
			text_softwareName.text = LocalizationManager.CurrentLanguage == "French" ? softwareInformations.softwareName_FR : softwareInformations.softwareName_EN;
			text_softwareVersion.text = "Version " + softwareInformations.softwareVersion;
			sprite_logo.sprite = LocalizationManager.CurrentLanguage == "French" ? softwareInformations.softwareLogo_FR : softwareInformations.softwareLogo_EN;
		}

		/// <summary>
		/// Because of ExecuteInEditMode this also runs in the editor, so a language change or an
		/// edited SoftwareInformations shows up without a restart. It is the only place that sets
		/// the product ID text.
		/// </summary>
		void Update()
		{
			//Recherche SoftwareInformations
			if (softwareInformations == null)
			{
				softwareInformations = FindObjectOfType<SoftwareInformations>();
			}

			text_softwareName.text = LocalizationManager.CurrentLanguage == "French" ? softwareInformations.softwareName_FR : softwareInformations.softwareName_EN;
			text_softwareVersion.text = "Version " + softwareInformations.softwareVersion;
			sprite_logo.sprite = LocalizationManager.CurrentLanguage == "French" ? softwareInformations.softwareLogo_FR : softwareInformations.softwareLogo_EN;
			// In French this gives "IUD : " followed by the product ID, " - v" and the version; in
			// any other language "UDI : " is used instead.
			text_productUID.text = (LocalizationManager.CurrentLanguage == "French" ? "IUD : " : "UDI : ") + softwareInformations.productID + " - v" + softwareInformations.softwareVersion;
		}

		#region Button's Panels functions

		/// <summary>
		/// Get the list of menus
		/// </summary>
		/// <returns></returns>
		public List<string> GetMenus()
		{
			return menus;
		}

		/// <summary>
		/// Add new button and panel in menu list
		/// </summary>
		/// <param name="menu"></param>
		public void AddNewMenu(string menu)
		{
			//Instantiate and add in the list buttons and panels
			menus.Add(menu);
			// The clone's first child must carry a Text component for the label assignment below.
			var button = Instantiate(template_button, content_button);
			var panel = Instantiate(template_panel, content_panel);

			//Rename the instantiate button and panel, for easier recognition
			button.name = "Button_" + menu;
			panel.name = "Panel_" + menu;
			button.transform.GetChild(0).GetComponent<Text>().text = menu;
			
			menus_buttons.Add(button);
			menus_panels.Add(panel);
		}
			
		/// <summary>
		/// Add new button and panel in shortcuts list
		/// </summary>
		/// <param name="menu"></param>
		public void AddNewShortcuts(string menu)
		{
			//Instantiate and add in the list buttons and panels
			menus.Add(menu);
			var button = Instantiate(template_button, content_button);
			// Identical to AddNewMenu except that the panel is cloned from the shortcuts template.
			var panel = Instantiate(template_panelShotcuts, content_panel);

			//Rename the instantiate button and panel, for easier recognition
			button.name = "Button_" + menu;
			panel.name = "Panel_" + menu;
			button.transform.GetChild(0).GetComponent<Text>().text = menu;
			
			menus_buttons.Add(button);
			menus_panels.Add(panel);
		}

		/// <summary>
		/// Remove a button and panel in the list
		/// </summary>
		/// <param name="menu"></param>
		public void RemoveMenu(string menu)
		{
			// Relies on the shared indices, using the name's position to locate its button and
			// panel. With duplicate names, only the first match is removed.
			var index = menus.IndexOf(menu);
			// DestroyImmediate works in edit mode, where Destroy cannot be used.
			DestroyImmediate(menus_buttons[index]);
			DestroyImmediate(menus_panels[index]);
			// The objects are destroyed before the entries are removed, so the index still points
			// at them.
			menus.RemoveAt(index);
			menus_buttons.RemoveAt(index);
			menus_panels.RemoveAt(index);
		}

		#endregion // Button's Panels functions
		
		#region Buttons

		/// <summary>
		/// Overloads let a UI event pass either a scene name or a build index.
		/// </summary>
		public void StartButton(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}

		public void StartButton(int sceneIndex)
		{
			SceneManager.LoadScene(sceneIndex);
		}

		public void QuitButton()
		{
			// Has no effect when running inside the editor.
			Application.Quit();
		}

		#endregion // Buttons

		#endregion // Methods
	}
}
