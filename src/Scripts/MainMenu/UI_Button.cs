using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LorreNix.Menu
{
	[ExecuteInEditMode]
	public class UI_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		#region Fields

		public Color color;
		public Color colorHover;
		public Color colorActive;

		private Image _buttonImage;
		private bool _isHover;
		private bool _isActive;
		private bool _isClicked;

		#endregion // Fields

		#region Methods

		/// <summary>
		/// The GameObject needs an Image; Update writes to it every frame.
		/// </summary>
		void Start()
		{
			//Get button Image
			_buttonImage = GetComponent<Image>();
		}

		/// <summary>
		/// Later assignments win, so the priority is active, then hover, then the base colour. The
		/// colour is rewritten every frame, so changes made elsewhere do not stick.
		/// </summary>
		void Update()
		{
			//Apply color to the button
			_buttonImage.color = color;
			
			//If button is hover by mouse, apply the colorHover
			if (_isHover)
			{
				_buttonImage.color = colorHover;
			}

			//If the button is active (panel is actived) apply the colorActive
			if (_isActive)
			{
				_buttonImage.color = colorActive;
			}
		}

		/// <summary>
		/// Set the button (and panel) to active
		/// </summary>
		/// <param name="active"></param>
		public void setActive(bool active)
		{
			_isActive = active;
		}

		/// <summary>
		/// Method call when mouse ebter this button
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerEnter(PointerEventData eventData)
		{
			_isHover = true;
		}

		/// <summary>
		/// Method call when mouse exit this button
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerExit(PointerEventData eventData)
		{
			_isHover = false;
		}
		
		/// <summary>
		/// Permit the button panel manager to know which button is call
		/// </summary>
		public void SetClick()
		{
			// Stays set until ResetClick; UI_LeftPanel polls this flag each frame.
			_isClicked = true;
		}

		/// <summary>
		/// Return if the button is call
		/// </summary>
		/// <returns></returns>
		public bool GetClick()
		{
			return _isClicked;
		}

		/// <summary>
		/// Set button is not active
		/// </summary>
		public void ResetClick()
		{
			_isClicked = false;
		}

		#endregion // Methods
	}
}
