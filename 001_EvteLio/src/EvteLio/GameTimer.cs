/*
 * Component whose only content is a public UILabel field for a timer display.
 */
using UnityEngine;
using EvteLio.Tx;
using EvteLio.Lua;
using System.Xml.Serialization;
using EvteLio.Tx.Entities;

namespace EvteLio
{
	public class GameTimer : MonoBehaviour
	{
        public UILabel label;
    }
}
