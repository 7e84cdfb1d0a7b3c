/*
 * Makes a squad member draggable between squad boxes and shows its unit portrait. SetSquad must
 * run before any drag, since it supplies the box and overview used on drag start and release.
 * Starting a drag turns the overview's master colliders on, and release turns them off. Every
 * release returns the item to its recorded start position under its box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EvteLio {
	public class SquadMercenary : UIDragDropItem {

		[SerializeField] UITexture portrait;
		Vector3 startPosition;
		UISprite sprite;
		SquadBox squadBox;
		SquadOverview squadOverview;

		public JAF.UI.Button releaseButton;
		public int squadSpot;

		public PlayerUnit playerUnit;

		public int SquadSpot {
			get { return squadSpot; }
		}

		public SquadBox Squadbox {
			get { return squadBox; }
		}

		protected override void OnDragDropRelease(GameObject surface) {
			// Reparent first so startPosition, stored in the box's local space, lands back at the
			// same spot.
			this.transform.parent = squadBox.transform;
			if (surface != null) {
				this.transform.localPosition = startPosition;
			} else {
				this.transform.localPosition = startPosition;
			}

			squadOverview.ToggleMasterColliders(false);

			base.OnDragDropRelease(surface);
		}

		protected override void OnDragDropStart() {
			squadOverview.ToggleMasterColliders(true);
			base.OnDragDropStart();
		}

		public UISprite Sprite {
			get { return sprite; }
		}

		/// <summary>
		/// Call after repositioning within the box, or the next release snaps back to the old spot.
		/// </summary>
		public void UpdateStartPosition() {
			startPosition = transform.localPosition;
		}

		public void Release() {
			Destroy(gameObject);
		}

		public void SetSquad(SquadBox s, int i, SquadOverview sO) {
			squadBox = s;
			this.transform.parent = s.transform;
			squadSpot = i;
			startPosition = transform.localPosition;
			squadOverview = sO;

		}

		public void SetUnit(PlayerUnit unit) {
			playerUnit = unit;
			StartCoroutine("AssignPortrait");
		}

		IEnumerator AssignPortrait() {
			// Waits frame by frame until the asset manager exists.
			while(Tx.TXC.AssetManager == null) {
				yield return new WaitForEndOfFrame();
			}

			portrait.mainTexture = Tx.TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + playerUnit.Icon);
		}

		public void RefreshPortrait() {
			// Skips loading instead of waiting when the asset manager is not ready.
			if(Tx.TXC.AssetManager != null) {
				portrait.mainTexture = Tx.TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + playerUnit.Icon);
			}
		}
		
		void Awake () {
			sprite = GetComponent<UISprite>();
		}
	}
}
