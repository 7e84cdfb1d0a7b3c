/*
 * Shows a popup for one sector with that sector's tile texture and an upper-cased message, and
 * closes the strategic layer's rolodex first. Awake hides the popup, so it starts closed.
 */
using EvteLio.Tx;
using UnityEngine;

namespace EvteLio.JAF.UI {
	public class HostileSectorPopupView : MonoBehaviour {

		public UIWidget container;
		public UITexture texture;
		public UILabel label;

		void Awake()
		{
			Hide ();
		}

		public void Show(string sectorID) {
			TXC.GUIManager.StrategicLayer.HideRolodex ();
				
			if (container.gameObject.activeInHierarchy == false)
			{
				container.gameObject.SetActive(true);
			}

			texture.mainTexture = TXC.GUIManager.StrategicLayer.GetTileTexture(sectorID);

			label.text = string.Format ("You have encountered enemies in sector {0}",sectorID).ToUpper();
							
		}


		public void Hide() {
			if (container.gameObject.activeInHierarchy == true)
			{
				container.gameObject.SetActive(false);
			}
		}

	}
}
