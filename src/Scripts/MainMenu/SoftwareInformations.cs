/*
 * Holds the software's name and logo in French and English, its version and its product ID.
 */
using UnityEngine;

namespace LorreNix.Menu
{
	public class SoftwareInformations : MonoBehaviour
	{
		public string softwareName_FR;
		public string softwareName_EN;
		public string softwareVersion;
		public string productID;
		public Sprite softwareLogo_FR;
		public Sprite softwareLogo_EN;
	}
}
