/*
 * Holds inspector references to the options and money containers for the top bar, with no
 * behaviour of its own.
 */
using UnityEngine;
using EvteLio.Tx.Entities;
using EvteLio.Tx;
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Tx.Pathfinding;
using Newtonsoft.Json;

namespace EvteLio{
    public class TopBar : MonoBehaviour {
		[SerializeField]
		private OptionsContainer optionsContainer;

		[SerializeField]
		private MoneyContainer moneyContainer;
	}
}
