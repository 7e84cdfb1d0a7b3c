using UnityEngine;
using EvteLio.Tx;
using LNetwork;
using EvteLio.Lua;
using System.Xml.Serialization;
using EvteLio.Tx.Exceptions;
using EvteLio.Tx.GameState;
using EvteLio.Tx.DialogueNode;
using EvteLio.Tx.Entities;
using EvteLio.Tx.CombatEncounter;
using EvteLio.JAF.StateMachine;

namespace EvteLio
{
	/// <summary>
	/// Holds the label reference for the strategy-screen timer.
	/// </summary>
	public class GameTimer : MonoBehaviour
	{
        public UILabel label;
    }
}
