/*
 * Shows up to four text labels, one per compass direction, on a container that follows the mouse.
 * Text is upper-cased on display and can be cleared per label or all at once.
 */
using EvteLio.Tx;
using UnityEngine;

namespace EvteLio.JAF.UI
{
	public class MouseInfo : MonoBehaviour {
	
		public enum LabelDirection
		{
			West = 0,
			North = 1,
			East = 2,
			South = 3
		}

		[SerializeField] private UIWidget container;
		[SerializeField] private UILabel westLabel;
		[SerializeField] private UILabel northLabel;
		[SerializeField] private UILabel eastLabel;
		[SerializeField] private UILabel southLabel;
		private Vector3 revisedMousePos;

		private UILabel GetLabelFromDirection(LabelDirection direction)
		{
			if(direction == LabelDirection.West ) return westLabel;
			if(direction == LabelDirection.North ) return northLabel;
			if(direction == LabelDirection.East ) return eastLabel;
			if(direction == LabelDirection.South ) return southLabel;

			// Values outside the four members return null.
			return null;
		}

		public void ShowText(string textToShow, LabelDirection direction)
		{
			GetLabelFromDirection(direction).text = textToShow.ToUpper();
		}

		public void SetVisible( bool isVisible )
		{
			container.gameObject.SetActive(isVisible); 
		}

		public void ClearText()
		{
			eastLabel.text = string.Empty;
			westLabel.text = string.Empty;
			northLabel.text = string.Empty;
			southLabel.text = string.Empty;
		}

		public void ClearText(LabelDirection direction)
		{
			GetLabelFromDirection(direction).text = string.Empty;
		}

		// Update is called once per frame
		void Update () {
			// The offset from the screen centre is in raw pixels, with no pixelSizeAdjustment
			// scaling.
			revisedMousePos = new Vector3(Input.mousePosition.x - Screen.width/2f, Input.mousePosition.y -Screen.height/2f);
			container.transform.localPosition = revisedMousePos;
		 

		}
	}
}
