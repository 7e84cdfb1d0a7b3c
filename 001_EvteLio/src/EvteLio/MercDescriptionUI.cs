/*
 * Fills and shows a panel with a unit's portrait, name, stats, the current balance and two hire
 * prices. Each hire button is made inactive when the world money is below its price. Disable hides
 * the panel and its inventory child.
 */
using UnityEngine;


using EvteLio.Tx;
using EvteLio.Lua;
using EvteLio.JAF.UI;

namespace EvteLio
{
	public class MercDescriptionUI : MonoBehaviour
	{
		[SerializeField]
		UISprite sprite;
        [SerializeField]
        UISprite controlSprite;

		[SerializeField]
		UITexture portrait;

		[SerializeField]
		UILabel nameLabel;

		[SerializeField]
		UILabel balanceLabel;

		[SerializeField]
		EvteLio.JAF.UI.Button hireButton;

        [SerializeField]
        EvteLio.JAF.UI.Button hireWithGearButton;

        [SerializeField]
        GameObject inventory;

        [SerializeField]
        Stats stats;

        public void Enable(PlayerUnit pU)
		{
			gameObject.SetActive(true);

			// The portrait is loaded by appending the unit's Icon to a fixed asset path.
			portrait.mainTexture = TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + pU.Icon);
			nameLabel.text = pU.Name.ToUpper();
            inventory.SetActive(false);
			int money = TXC.WorldModel.Money;
            
            stats.ShowStats(pU);
			balanceLabel.text = string.Format("BALANCE: {0}$", money);
			hireButton.SetText(string.Format("HIRE ({0}$)", pU.Price));
			
            // Money equal to the price counts as affordable, so with 500 money and a price of 500
            // the button stays active.
            if (money < pU.Price)
			{
				hireButton.Inactive = true;
			}
			else
			{
				hireButton.Inactive = false;
			}
            hireWithGearButton.SetText(string.Format("HIRE WITH GEAR ({0}$)", pU.PriceWithGear));

            if (money < pU.PriceWithGear)
            {
                hireWithGearButton.Inactive = true;
            }
            else
            {
                hireWithGearButton.Inactive = false;
            }
		}
		public void Disable()
		{
            inventory.SetActive(false);
			gameObject.SetActive(false);
		}
	}
}
