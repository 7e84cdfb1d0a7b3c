/*
 * A row or column label of the strategic map that swaps between an idle texture and a highlight
 * texture; StrategicMap places it using xpos and ypos.
 */
using UnityEngine;
using EvteLio;
using EvteLio.Tx;

namespace EvteLio{
	public class StrategicMapIndex : MonoBehaviour {
		
		/// <summary>
		/// Index level
		/// </summary>
		public UITexture uitexture;
		
		public Texture highlightTexture;
		public Texture idleTexture;
		
		public float xpos;
		public float ypos;
		
		public void Highlight(bool state){
			if (state){
				uitexture.mainTexture = highlightTexture;
			} else {
				uitexture.mainTexture = idleTexture;
			}
		}
		
	}
}
