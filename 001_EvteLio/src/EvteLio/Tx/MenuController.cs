using UnityEngine;

namespace EvteLio.Tx
{
	/// <summary>
	/// Input of the main menu; the mod manager switches it off while its own screens are shown.
	/// </summary>
	public class MenuController : MonoBehaviour
	{
	}
}
