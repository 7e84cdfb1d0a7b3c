/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using EvteLio.JAF.UI;

namespace JalneLix
{
	public class GameCompleted : MonoBehaviour {
	}
}
