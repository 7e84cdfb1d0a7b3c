/*
 * Exposes the objectives pane and shows or hides its GameObject through Toggle. Hiding only
 * deactivates the object, so its quest widgets stay until ObjectivesPane.Clear runs.
 */
using UnityEngine;
using EvteLio.Tx;
using EvteLio.Tx.Quest;

namespace EvteLio
{
    public class PanesContainer : MonoBehaviour
    {
        [SerializeField]
        ObjectivesPane objectivesPane;

        public ObjectivesPane objectives { get { return objectivesPane; } }
        public void Toggle(bool on)
        {
            if (on)
            {
                objectivesPane.gameObject.SetActive(true);
            }
            else
            {
                objectivesPane.gameObject.SetActive(false);
            }
        }

    }
}
