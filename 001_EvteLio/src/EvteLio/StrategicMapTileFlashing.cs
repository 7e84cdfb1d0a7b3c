/*
 * Status overlay on a map tile. While it is not friendly, Update moves the texture alpha back and
 * forth between minAlpha and maxAlpha. After MakeFriendly it uses the friendly texture and holds
 * friendlyAlpha.
 */
using UnityEngine;
using EvteLio.Tx;

namespace EvteLio{
	public class StrategicMapTileFlashing : MonoBehaviour {
		//flashing
		[SerializeField]
		private float flashingSpeed;
		
		[SerializeField][Range(0.0f, 1.0f)]
		private float minAlpha;
		
		[SerializeField][Range(0.0f, 1.0f)]
		private float maxAlpha;
		
		[Range(0.0f, 1.0f)]
		[SerializeField]
		private float friendlyAlpha;
		
		[SerializeField]
		private Texture friendlytexture;

		public UITexture texture;
		
		private bool fade = true;
		private bool friendly;
		
		private void Enable(){
			texture.enabled = true;
		}

		/// <summary>
		/// Enabling the component also shows its texture.
		/// </summary>
		private void OnEnable(){
			Enable();
		}
		
		public void Disable(){
			texture.enabled = false;
			enabled = false;
		}
		
		public void MakeFriendly(){
			texture.mainTexture = friendlytexture;
			
			friendly = true;
		}
		private void Update(){
			if(!friendly){
				if (fade){
					// Each frame changes alpha by flashingSpeed × deltaTime × (max − min), so one
					// fade takes about 1/flashingSpeed seconds; a speed of 2 gives half a second.
					texture.alpha -= flashingSpeed * Time.deltaTime * (maxAlpha-minAlpha);
				} else {
					texture.alpha += flashingSpeed * Time.deltaTime* (maxAlpha-minAlpha);
				}
				
				if (texture.alpha >= maxAlpha){
					fade = true;
				} else if (texture.alpha <= minAlpha){
					fade = false;
				}
				
			} else {
				texture.alpha = friendlyAlpha;
			}
			
			
		}
	}
	
}
