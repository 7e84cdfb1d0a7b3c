/*
 * Shows a clicked unit's name and response as an IMGUI label above it for five seconds. A click
 * draws a fresh pair from TXC.RandomNameResponseManager according to unitType, sets
 * displayResponse and starts a coroutine that clears the flag again; OnGUI draws only while the
 * flag is set and a pair was actually returned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EvteLio.Tx;
using static EvteLio.Tx.TXC;

namespace EvteLio.Tx
{
    public class RandomNameResponseGUI : MonoBehaviour {
        public enum UnitType
        {
            NPC,
            Enemy
        }
        public UnitType unitType = UnitType.NPC;

        bool displayResponse = false;
        RandomNameResponse currentResponse;

        private void DisplayNameResponse(RandomNameResponse npc) {
            GUILayout.BeginVertical();
            GUILayout.Label(npc.Name + " says:");
            GUILayout.Label(npc.Response);
            GUILayout.EndVertical();
        }

        IEnumerator ResetDisplay()
        {
            yield return new WaitForSeconds(5.0f);
            displayResponse = false;
        }

        private void OnMouseDown(){
            // Clicks during the five-second window are ignored, so one visible display uses up
            // only one name from the manager.
            if (!displayResponse)
            {
                if (unitType == UnitType.Enemy)
                {
                    currentResponse = TXC.RandomNameResponseManager.GetRandomEnemy();
                }
                else if (unitType == UnitType.NPC)
                {
                    // Either getter can return null once all names are assigned; nothing is
                    // shown then.
                    currentResponse = TXC.RandomNameResponseManager.GetRandomNPC();
                }
                displayResponse = true;
                StartCoroutine(ResetDisplay());
            }
        }

        void OnGUI()
        {
            if (displayResponse && currentResponse != null)
            {
                Vector3 screenSpot = Camera.main.WorldToScreenPoint(this.transform.position);
                // Screen y is flipped because WorldToScreenPoint counts from the bottom while GUI
                // rectangles count from the top; subtracting 150 centres the 300-wide box on the
                // unit.
                GUILayout.BeginArea(new Rect(screenSpot.x - 150, Screen.height - screenSpot.y, 300, 100));
                DisplayNameResponse(currentResponse);
                GUILayout.EndArea();
            }
        }
    }
}
