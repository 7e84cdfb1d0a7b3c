using UnityEngine;
using EvteLio.Tx;

namespace EvteLio.JAF.UI
{
	/// <summary>
	/// A blocker over top of the UI and scene so all the GUIContainers are blocked until you return.
	/// Setup this component on a Sprite + BoxCollider + Depth2000 + NGUI Panel (No Clipping + (CenterX & CenterY for the width and height) + EventMask = Nothing so that all NGUI Children ignore raycast)
	/// </summary>
	public class SceneBlocker : MonoBehaviour
	{
		/// <summary>
		/// The blocker.
		/// </summary>
		private UISprite blocker;

		/// <summary>
		/// The target alpha.
		/// </summary>
		private float targetAlpha;

		/// <summary>
		/// The current alpha.
		/// </summary>
		private float  currentAlpha;

		/// <summary>
		/// Fading?
		/// </summary>
		private bool fading = false;

		/// <summary>
		/// Are we fading in?
		/// </summary>
		private bool fadingIn = false;

		[SerializeField]
		/// <summary>
		/// The fade Time
		/// </summary>
		private float timer = 0.66f;

		/// <summary>
		/// The MAX alpha.
		/// </summary>
		private readonly float MaxAlpha = 0.8f;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			// Starts fully transparent so the first fade-in begins from nothing.
			this.blocker = GetComponent<UISprite>();
			this.blocker.alpha = 0;
		}

		/// <summary>
		/// Toggle the scene blocker on or off with a fade or instantaniously
		/// </summary>
		/// <param name="isVisible"> Should the blocker be active after the call? </param>
		/// <param name="isImmediate"> Should the change happen without a fade?</param>
		public void SetFade(bool isVisible, bool isImmediate, Color color)
		{
			// A request matching the object's active state is ignored. During a fade-out the
			// object stays active until the fade ends, so a show request in that time is let
			// through to reverse the fade.
			if (isVisible == gameObject.activeInHierarchy && !(this.fading && !this.fadingIn))
				return;

			// The tint is applied even when the fade is immediate.
			this.blocker.color = color;

			if (isVisible)
			{
				blocker.gameObject.SetActive(true);
				this.blocker.alpha = 0;
				this.targetAlpha = MaxAlpha;
			}
			else
			{
				this.targetAlpha = 0;
			}

			this.fadingIn = isVisible;
			if (isImmediate)
			{
				this.blocker.alpha = targetAlpha;
				this.currentAlpha = targetAlpha;
				// Without a fade the object is switched directly, because Update only deactivates
				// it at the end of a fade-out.
				this.gameObject.SetActive(isVisible);
			}
			else
			{
				this.fading = true;
			}
		}

		/// <summary>
		/// Everything following a BE_Drawer which is ignoring raycasts will treat the OnClick as hitting the BE_Drawer, which is what we want because 
		/// this is a blocker.
		/// </summary>
		void OnClick()
		{
			TXC.GUIManager.ToolsPanel.Minimap.ShrinkMap();
		}

		/// <summary>
		/// Update the alpha.
		/// </summary>
		private void Update()
		{
			if (!this.fading)
				return;

			if (fadingIn)
			{
				// Alpha moves by 1/timer per second. With timer 0.66, reaching 0.8 takes about 0.8
				// × 0.66 ≈ 0.53 s.
				this.currentAlpha += Time.deltaTime/timer;
				this.blocker.alpha = currentAlpha;

				if (currentAlpha >= targetAlpha)
				{
					// Clamps the overshoot from the last frame's step to the exact target.
					this.blocker.alpha = currentAlpha = targetAlpha;
					this.fading = false;
				}
			}
			else
			{
				this.currentAlpha -= Time.deltaTime/timer;
				this.blocker.alpha = currentAlpha;
				if (currentAlpha <= targetAlpha)
				{
					this.blocker.alpha = currentAlpha =  targetAlpha;
					this.fading = false;
					// Deactivating only once alpha reaches zero keeps the overlay blocking input
					// until the fade-out completes.
					this.blocker.gameObject.SetActive(false);
					
				}
			}
		}
	}
}
