/*
 * Drives one floating NGUI overlay for a unit. It has labels at three fixed points (west, north,
 * east) plus AP cost, hit chance, target, fire mode, enemy info and dialog lines. Init pins the
 * overlay to a transform; callers then write text either as steady labels through ShowText or as
 * fading popups spawned from a prefab. Popup and dialog coroutines are started on TXC.GameManager
 * rather than on this component. Update shows the AP and hit-chance icons only while their labels
 * hold text, and ClearText empties every label and runs Update at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvteLio.Tx.Entities.Units;
using UnityEngine;
using TXC = EvteLio.Tx.TXC;

namespace EvteLio.JAF.UI
{
	public class UnitData : MonoBehaviour
	{
		//--------------------
		//Inspector fields
		//--------------------
		[SerializeField]
		private UIWidget westPoint;
		
		[SerializeField]
		private UIWidget northPoint;
		
		[SerializeField]
		private UIWidget eastPoint;
		
		[SerializeField]
		private UIWidget container;
		
		[SerializeField]
		private GameObject popupTextPrefab;
		
		[SerializeField]
		private UILabel westLabel;
		
		[SerializeField]
		private UILabel northLabel;
		
		[SerializeField]
		private UILabel eastLabel;
		
		[SerializeField]
		private UILabel enemyInfoLabel;
		
		[SerializeField]
		private float popupTimer;
		
		[SerializeField]
		private float popupMoveAmount;
		
		[SerializeField]
		private float scaleTimer;

		[SerializeField]
		private float scaleMax;

		[SerializeField]
		private UILabel apCostLabel;
		
		[SerializeField]
		private UILabel hitChanceLabel;

		[SerializeField]
		private UISprite apCostSprite;

		[SerializeField]
		private UISprite hitChanceSprite;

		[SerializeField]
		private UILabel targetLabel;
		
		[SerializeField]
		private UILabel firemodeLabel;
		
		[SerializeField]
		private UILabel dialogLabel;

		
		//---------------
		//Private fields
		//---------------
		private UIPanel thisPanel;
		/// <summary>
		/// Guards ShowNPCDialogCoroutine so only one dialog line is on screen at a time.
		/// </summary>
		private bool isShowingDialog;
		
		/// <summary>
		/// Indexed by (int)PopupType, so the order must match the enum: NormalDamage white,
		/// CriticalHit yellow, Missed red, Information white.
		/// </summary>
		private Color[] PopupColors = {
			Color.white,
			Color.yellow,
			Color.red,
			Color.white
		};

		//----------
		//Monobehs
		//----------
		private void Awake()
		{
			thisPanel = GetComponent<UIPanel>();
		}

		//------------------
		//Public functions
		//------------------		
		public void Init(Transform guiNode)
		{
			// Targets all four edges of the container at guiNode so the overlay follows that
			// transform.
			container.leftAnchor.target = 
				container.rightAnchor.target = 
				container.topAnchor.target = 
				container.bottomAnchor.target = guiNode;
			
			container.leftAnchor.relative = container.rightAnchor.relative = container.topAnchor.relative 
				= container.bottomAnchor.relative = 0.5f;
			
			container.leftAnchor.absolute = container.rightAnchor.absolute = 0;
			// Left and right sit at the target's center with no offset, while top and bottom are
			// shifted 15 pixels, which raises the overlay above the node.
			container.topAnchor.absolute = container.bottomAnchor.absolute = 15;
		}
		
		
		/// <summary>
		/// Spawns a label under the origin point. Each frame it raises the label by popupMoveAmount
		/// per second and fades its alpha linearly over popupTimer seconds, then destroys it. With
		/// popupTimer 2, alpha is 0.5 after one second.
		/// </summary>
		private IEnumerator PopupTextCoroutine (string textToShow, PopupOrigin ori, PopupType type) 
		{
			UIWidget origin = null;
			origin = GetOriginFromDirection(ori);
			UILabel popupText = NGUITools.AddChild (origin.gameObject, popupTextPrefab).GetComponent<UILabel>();
			popupText.text = textToShow;
			popupText.color = PopupColors[(int)type];
			Vector3 textPosition = popupText.transform.localPosition;
			
			float moveUpTimer = 0;
			// The first half of scaleTimer grows the label from 1 toward scaleMax, the next half
			// shrinks it, and after that it stays at 1.
			float scaleTimerTemp = scaleTimer / 2;
			
			while (moveUpTimer < popupTimer) {
				if (moveUpTimer < scaleTimerTemp) {
					popupText.transform.localScale = Vector3.Lerp (new Vector3 (1, 1), new Vector3 (scaleMax, scaleMax), 
						( 1 / scaleTimerTemp) * moveUpTimer);
					
				} else if (moveUpTimer < scaleTimerTemp * 2 && moveUpTimer > scaleTimerTemp) {
					popupText.transform.localScale = Vector3.Lerp (new Vector3 (scaleMax, scaleMax), new Vector3 (1, 1), 
						(1 / scaleTimerTemp) * moveUpTimer);
					
				} else {
					popupText.transform.localScale = new Vector3(1, 1);
				}
				
				
				textPosition.y += popupMoveAmount * Time.deltaTime;
				moveUpTimer += Time.deltaTime;
				
				popupText.transform.localPosition = textPosition;
				// alpha = 1 - elapsed / popupTimer, so it reaches 0 when the loop ends.
				popupText.alpha = 1 - ((1 / popupTimer) * moveUpTimer);
				
				yield return null;
			}
			
			Destroy (popupText.gameObject);
		}
		
		/// <summary>
		/// Writes straight into the fixed label for the direction, uppercased, and the text stays
		/// until ClearText.
		/// </summary>
		private void ShowText(string textToShow, PopupOrigin ori, PopupType type)
		{
			UILabel origin = GetLabelFromDirection(ori);
			origin.text = textToShow.ToUpper();
			origin.color = PopupColors[(int)type];
		}

		public enum PopupOrigin
		{
			West,
			North,
			East
		}

		public enum PopupType
		{
			NormalDamage,
			CriticalHit,
			Missed,
			Information
		}
		
		/// <summary>
		/// Any value other than the three defined origins yields null.
		/// </summary>
		private UILabel GetLabelFromDirection (PopupOrigin ori)
		{
			if (ori == PopupOrigin.West) {
				return westLabel;
				
			} else if (ori == PopupOrigin.North) {
				return northLabel;
				
			} else if (ori == PopupOrigin.East) {
				return eastLabel;
			}
			
			return null;
		}
		
		private UIWidget GetOriginFromDirection (PopupOrigin ori)
		{
			if (ori == PopupOrigin.West) {
				return westPoint;
				
			} else if (ori == PopupOrigin.North) {
				return northPoint;
				
			} else if (ori == PopupOrigin.East) {
				return eastPoint;
			}
			
			return null;
		}
		

		/// <summary>
		/// Returns at once if a dialog is already showing, so a second call while one is visible is
		/// dropped, not queued. Otherwise it shows the text uppercased and empties it after timer
		/// seconds.
		/// </summary>
		private IEnumerator ShowNPCDialogCoroutine(string dialogText, float timer)
		{
			if (isShowingDialog) {
				yield break;
			}
			
			isShowingDialog = true;
			dialogLabel.text = dialogText.ToUpper();
			yield return new WaitForSeconds(timer);
			dialogLabel.text = string.Empty;
			isShowingDialog = false;
		}

		public void ShowNPCDialog(string dialogText, float timer)
		{
			// Runs on TXC.GameManager, so the timed clear follows that object's lifetime, not this
			// one's.
			TXC.GameManager.StartCoroutine(ShowNPCDialogCoroutine(dialogText, timer));
		}

		public void SetApLabel(int apCost)
		{
			var text = apCost + " AP";
			apCostLabel.text = text;

			// Turns red when the cost exceeds the current unit's AP, e.g. cost 6 with 4 AP left;
			// an equal or lower cost stays white.
			if (apCost > TXC.TurnController.GetCurrentUnit().AP) {
				apCostLabel.color = Color.red;
				
			} else {
				apCostLabel.color = Color.white;
			}
		}
		
		public void SetNPCName(string name)
		{
			// Shares apCostLabel with the AP cost, so a shown name also makes Update show the AP
			// icon.
			apCostLabel.text = name;
		}

		public void SetHitChanceLabel(int hitChance)
		{ 
			var text = hitChance + "%";
			hitChanceLabel.text = text;
		}


		public void SetEnemyInfoLabel(string textToShow)
		{
			enemyInfoLabel.text = textToShow;
		}
		
		public void SetTargetLabel(string textToShow)
		{
			targetLabel.text = textToShow.ToUpper();
			// The radial menu gets the text as passed, not uppercased.
			TXC.GUIManager.RadialMenu.SetAimTarget(textToShow);
		}
		
		public void SetFiremodeLabel(string textToShow)
		{
			firemodeLabel.text = textToShow.ToUpper();
		}

		public void ClearText()
		{
			eastLabel.text = string.Empty;
			westLabel.text = string.Empty;
			northLabel.text = string.Empty;
			
			hitChanceLabel.text = string.Empty;
			apCostLabel.text = string.Empty;
			enemyInfoLabel.text = string.Empty;
			targetLabel.text = string.Empty;
			firemodeLabel.text = string.Empty;
			
			// Called directly so both icons hide in the same frame instead of the next one.
			Update();
		}

		public void ClearText(PopupOrigin ori)
		{
			GetLabelFromDirection(ori).text = string.Empty;
		}

		public void PopupText(string text, PopupOrigin ori, PopupType type, bool willFade)
		{
			if (willFade) {
				TXC.GameManager.StartCoroutine(PopupTextCoroutine(text, ori, type));
				
			} else {
				ShowText(text, ori, type);
			}
		}

		public void PopupText(string text, PopupOrigin ori, bool willFade)
		{
			if (willFade) {
				TXC.GameManager.StartCoroutine(PopupTextCoroutine(text, ori, PopupType.Information));
				
			} else {
				ShowText(text, ori, PopupType.Information);
			}
		}		
		
		public void SetVisible (bool isVisible)
		{
			// true becomes alpha 1 and false alpha 0; the panel stays active while hidden.
			thisPanel.alpha = Convert.ToInt32(isVisible);
		}

		private void Update()
		{
			// Each icon is fully shown (1) while its label has text and hidden (0) when the label
			// is empty.
			apCostSprite.alpha = Convert.ToInt32(apCostLabel.text != string.Empty);
			hitChanceSprite.alpha = Convert.ToInt32(hitChanceLabel.text != string.Empty);
		}
	}
}
