/*
 * Shows a floating tile label with an AP cost and a second text line, and keeps it over the tile
 * selector on screen. Start runs a coroutine that waits for the mission model and then clears the
 * labels and icon on each phase change. Update shows or hides the cost sprite and moves the
 * container every frame.
 */
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvteLio.JAF.UI
{
	public class TileInfo : MonoBehaviour
	{
		[SerializeField]
		private UIWidget container;
		[SerializeField]
		private UILabel southLabel;
		[SerializeField]
		private UISprite apCostSprite;
		[SerializeField]
		private UILabel apCostLabel;
		[SerializeField]
		private UISprite stanceDivider;
		[SerializeField]
		private UISprite stanceIcon;

		private void Start()
		{
			base.StartCoroutine(this.InitCoroutine());
		}

		private IEnumerator InitCoroutine()
		{
			// Yields once per frame until the model exists, so the subscription never runs against
			// a null instance.
			while (MissionModel.Instance == null)
			{
				yield return true;
			}
			MissionModel.Instance.OnModelPhaseChanged += delegate(object sender, ModelPhaseEventArgs args)
			{
				Clear();
			};
			yield break;
		}

		public void SetApLabel(int apCost)
		{
			string text = apCost + " AP";
			this.apCostLabel.text = text;
		}

		public void SetStanceIcon(UnitStance theStance)
		{
			
		}

		public void SetVisible(bool isVisible)
		{
			this.container.gameObject.SetActive(isVisible);
		}

		public void ClearText()
		{
			this.apCostLabel.text = string.Empty;
			this.southLabel.text = string.Empty;
		}

		public void Clear()
		{
			this.ClearText();
			this.ClearIcon();
		}

		public void ClearIcon()
		{
			this.stanceDivider.alpha = 0f;
		}

		private void Update()
		{
			// Converting the bool gives alpha 1 while the label has text and 0 when it is empty;
			// this runs every frame, so it overrides the divider alpha that ClearIcon sets.
			this.apCostSprite.alpha = Convert.ToInt32(this.apCostLabel.text != string.Empty);
			this.stanceDivider.alpha = Convert.ToInt32(this.apCostLabel.text != string.Empty);
			if (ViewManager.Instance != null && Camera.main != null && ViewManager.Instance.TileSelector != null)
			{
				revisedTilePos = Camera.main.WorldToScreenPoint(ViewManager.Instance.TileSelector.transform.position);
				// Screen points start at the bottom-left, so subtracting half the screen centres
				// them: a selector at (1200,700) on a 1920x1080 screen gives (240,160). The depth
				// is dropped.
				revisedTilePos = new Vector3(revisedTilePos.x - ((float)Screen.width / 2.0f), revisedTilePos.y - ((float)Screen.height / 2.0f));
				container.transform.localPosition = revisedTilePos * GUIManager.UiRoot.pixelSizeAdjustment;
			}
		}

		private Vector3 revisedTilePos = Vector3.zero;
		private static GUIManager GUIManager { get { return EvteLio.Tx.TXC.GUIManager; } }
	}
}
