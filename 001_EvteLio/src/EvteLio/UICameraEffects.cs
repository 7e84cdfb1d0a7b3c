/*
 * Exposes the UI camera and switches its CRT and bloom effects on or off together through
 * ToggleCRT.
 */
using EvteLio.Tx;
using UnityEngine;

namespace EvteLio{
    public class UICameraEffects : MonoBehaviour {

		[SerializeField]
		private CRTEffect crtEffect;

		[SerializeField]
		private Bloom bloom;

		[SerializeField]
		private Camera cam;
		public Camera UICamera {get {return cam;}}

		public void ToggleCRT(bool on){
			if (on){
				crtEffect.enabled = true;
				bloom.enabled = true;
			} else {
				crtEffect.enabled = false;
				bloom.enabled = false;
			}
		}
	}
}
