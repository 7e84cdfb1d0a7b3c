/*
 * Shows an end screen in one of two layouts: a completed layout with a texture and a container
 * moved down, or a death layout with the texture hidden and the container moved up. Retry and Quit
 * take a ForwardEvent, the same handler shape DialogView uses.
 */
using EvteLio.Tx;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class GameOver : MonoBehaviour
    {
        [SerializeField] private UIWidget container;
        [SerializeField] private UITexture gameCompletedTexture;
        [SerializeField] private UILabel headerLabel;
        
        private void Retry(ForwardEvent evt)
        {
            GameManager.ExitGame();
        }

        private void Quit(ForwardEvent evt)
        {
            Application.Quit();
        }

        /// <summary>
        /// The header and layout are applied even when isVisible is false, so they are already set
        /// when the screen is shown later.
        /// </summary>
        public void SetVisible(bool isVisible, bool gameCompleted) 
        {
            if (gameCompleted)
            {
                headerLabel.text = "\nGAME COMPLETED!";
                gameCompletedTexture.gameObject.SetActive(true);
                container.transform.localPosition = new Vector3(0, -200, 0);
            }
            else
            {
                headerLabel.text = "YOU ARE DEAD!";
                gameCompletedTexture.gameObject.SetActive(false);
                container.transform.localPosition = new Vector3(0, 100, 0);

            }
            container.gameObject.SetActive(isVisible);

        }
    }
}
