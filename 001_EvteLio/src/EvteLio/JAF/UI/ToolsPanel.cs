/*
 * Finds its child tool buttons and minimap in Awake and forwards Init to the buttons, so Init
 * needs Awake to have run first. SetVisible shows or hides the whole panel.
 */
using UnityEngine;

namespace EvteLio.JAF.UI
{
	public class ToolsPanel : MonoBehaviour
	{
		private void Awake()
		{
			this.ToolsButtons = base.GetComponentInChildren<ToolsButtons>();
			this.Minimap = base.GetComponentInChildren<Minimap>();
		}

		public void Init()
		{
			this.ToolsButtons.Init();
		}

		public ToolsButtons ToolsButtons { get; protected set; }

		public Minimap Minimap { get; protected set; }

        public void SetVisible(bool isVisible)
        {
            this.gameObject.SetActive(isVisible);
        }
	}
}
