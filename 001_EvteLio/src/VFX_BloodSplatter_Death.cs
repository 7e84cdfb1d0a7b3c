/*
 * On start, gives a death blood decal a random texture pair, setting the diffuse and normal maps
 * on its first child's material.
 */
using UnityEngine;
using System.Collections.Generic;

public class VFX_BloodSplatter_Death : MonoBehaviour
{
	public List<Texture>		bloodTexturesD;
	public List<Texture>		bloodTexturesN;

	private int					_iLoop;
	private Material			_mat;


	void Start () 
	{
		_mat	= transform.GetChild(0).renderer.material;
		Randomize();
	}

	void Update () 
	{
	}

	void Randomize()
	{
		// The integer Random.Range excludes 4, so the index is 0 to 3 and each list needs four
		// entries.
		_iLoop = Random.Range(0,4);
		_mat.SetTexture("_MainFlow",bloodTexturesD[_iLoop]);
		_mat.SetTexture("_BumpMap",bloodTexturesN[_iLoop]);
	}
}
