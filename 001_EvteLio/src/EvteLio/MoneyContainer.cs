using UnityEngine;
using EvteLio.Tx;
using EvteLio.Tx.Entities;

namespace EvteLio
{
    /// <summary>
    /// Shows the player's money and follows changes through the WorldModel event.
    /// </summary>
    public class MoneyContainer : MonoBehaviour
    {
        [SerializeField]
        UILabel balanceLabel;

        [SerializeField]
        UILabel incomeLabel;
        void Start()
        {
            // The handler is subscribed here and removed in OnDestroy. OnEnable refreshes the balance so
            // it is correct on show even if events were missed.
            TXC.WorldModel.OnMoneyChanged += HandleMoneyChanged;
        }

        void OnDestroy()
        {
            TXC.WorldModel.OnMoneyChanged -= HandleMoneyChanged;
        }

        void HandleMoneyChanged(object sender, IntChangedEventArgs args)
        {
            UpdateBalance(args.value);
        }

        void OnEnable()
        {
            UpdateBalance(TXC.WorldModel.Money);
        }

        void UpdateBalance(int amount)
        {
            balanceLabel.text = "BALANCE: " + amount + "$";
        }
    }
}
