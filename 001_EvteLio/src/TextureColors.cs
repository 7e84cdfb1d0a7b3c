using UnityEngine;

public class TextureColors : MonoBehaviour
{
	public Color ColorR;
	public Color ColorG;
	public Color ColorB;

	public GameObject UnitModel;
	
	// Use this for initialization
	void Start ()
	{
		// Each block holds a single colour, except propB, which holds all three.
		MaterialPropertyBlock propR = new MaterialPropertyBlock();
		MaterialPropertyBlock propG = new MaterialPropertyBlock();
		MaterialPropertyBlock propB = new MaterialPropertyBlock();
		
		propR.Clear();
		propR.AddColor("_ColorTintR", ColorR);
		
		propG.Clear();
		propG.AddColor("_ColorTintG", ColorG);
		
		propB.Clear();
		propB.AddColor("_ColorTintR", ColorR);
		propB.AddColor("_ColorTintG", ColorG);
		propB.AddColor("_ColorTintB", ColorB);
		
		Renderer renderer = UnitModel.GetComponentInChildren<Renderer>();
		// SetPropertyBlock replaces the renderer's block rather than adding to it, so only propB's
		// colours stay in effect after these three calls.
		renderer.SetPropertyBlock(propR);
		renderer.SetPropertyBlock(propG);
		renderer.SetPropertyBlock(propB);
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
