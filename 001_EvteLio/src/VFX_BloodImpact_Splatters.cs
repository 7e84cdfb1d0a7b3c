/*
 * Sprays blood decals around an impact point for a short window after the effect spawns. Start
 * schedules Stop after 0.1 seconds, and until then Update calls Splat once per frame. Splat works
 * out a ray count and range from hitForce and fires four kinds of ray: forward, downward, wide
 * and, when bothSides is set, backward. Each ray casts from the object's position inside a random
 * cone. On a hit it places a decal facing the surface and gives it random size, spin, texture pair
 * and opacity. All four ray kinds share one texture index, iLoop, which cycles through the texture
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class VFX_BloodImpact_Splatters : MonoBehaviour
{
	/// <summary>
	/// Lerp factor in Splat; Mathf.Lerp clamps it, so values below 0 or above 1 act as 0 or 1.
	/// </summary>
	public float				hitForce;
	/// <summary>
	/// When true, Splat also fires backward rays opposite the object's forward.
	/// </summary>
	public bool					bothSides;
	public GameObject			bloodSplatterHit01;
	/// <summary>
	/// Layers the raycasts can hit; decals land only on these.
	/// </summary>
	public LayerMask			mask;
	/// <summary>
	/// Diffuse and normal textures paired by index; iLoop reaches 4, so each list needs at least
	/// five entries.
	/// </summary>
	public List<Texture>		bloodTexturesD;
	public List<Texture>		bloodTexturesN;


	/// <summary>
	/// _radiusA is the largest sideways offset and _radiusB the forward depth; together they set
	/// cone widths, e.g. forward rays tilt at most atan(10/20), about 27 degrees.
	/// </summary>
	private float			_radiusA	= 10.0f;
	private float			_radiusB	= 20.0f;
	/// <summary>
	/// Largest decal scale; the smallest is a quarter of it, 0.3.
	/// </summary>
	private float			_scale		= 1.2f;
	private float			_count;
	private float			_distance;

	private bool			_stop;
	/// <summary>
	/// Texture index shared by all ray methods; it advances before each use, giving 1, 2, 3, 4, 0,
	/// 1 and so on.
	/// </summary>
	private int				iLoop;


	/// <summary>
	/// Splatting repeats every frame for 0.1 seconds, so the number of bursts depends on frame
	/// rate.
	/// </summary>
	void Start () 
	{
		Invoke("Stop",0.1f);
	}

	void Update () 
	{
		if(!_stop)
		{
			Splat();
		}
	}

	void Splat()
	{
		// Example: hitForce 0.5 gives count 7.5 and distance 2.5; the loops compare ints against
		// floats, so this runs 8 forward and down pairs, 4 wide rays and, with bothSides, 2 back
		// rays.
		_count		= Mathf.Lerp(5,10,hitForce);
		_distance	= Mathf.Lerp(2,3,hitForce);


		for(int i=0; i<_count; i++)
		{
			ShootRayForward ();
			ShootRayDown();
		}
		for(int i=0; i<(_count*0.5f); i++)
		{
			ShootRayWide ();
		}

		if(bothSides)
		{
			for(int i=0; i<(_count*0.25f); i++)
			{
				ShootRayBack ();
			}
		}
	}

	void ShootRayForward()
	{
		float radiusRandom	= Random.Range(0, _radiusA);
		float angleRandom	= Random.Range(0, Mathf.PI * 2);
		// Random sideways offset up to 10 at depth 20, normalized, gives a local direction within
		// about 27 degrees of forward; radius is drawn uniformly, so rays cluster toward the axis.
		Vector3 rayPosition	= new Vector3 (radiusRandom * Mathf.Cos (angleRandom), radiusRandom * Mathf.Sin (angleRandom), _radiusB);
		// Turns the local direction into a world direction using the object's rotation.
		rayPosition			= transform.TransformDirection(rayPosition.normalized);
		Ray ray				= new Ray (transform.position, rayPosition);
		RaycastHit hit;

		// Only surfaces within _distance and on mask layers receive a decal.
		if (Physics.Raycast (ray, out hit, _distance, mask)) 
		{
			// The rotation turns the decal's forward into the surface, opposite the hit normal.
			GameObject cloneDecal	= Instantiate (bloodSplatterHit01, hit.point, Quaternion.FromToRotation (Vector3.forward, -hit.normal)) as GameObject;
			cloneDecal.tag			= "Decals";
			// Uniform scale between 0.3 and 1.2.
			float scale				= Random.Range(_scale*0.25f,_scale);
			cloneDecal.transform.localScale	= new Vector3(scale,scale,scale);
			// Integer overload of Random.Range, so spin is a whole degree from 0 to 359.
			cloneDecal.transform.Rotate(0,0,Random.Range(0,360),Space.Self);
 
			if(iLoop<4)
			{
				iLoop++;
			}
			else
			{
				iLoop = 0;
			}
			
			// renderer.material gives this decal its own material instance, so the settings below
			// affect only it; the prefab needs a renderer on child 0.
			Material mat	= cloneDecal.transform.GetChild(0).renderer.material;
			mat.SetTexture("_MainTex",bloodTexturesD[iLoop]);
			mat.SetTexture("_BumpMap",bloodTexturesN[iLoop]);
			// Random opacity from 0.25 to 1 varies the strength of each decal.
			mat.SetFloat("_Opacity", Random.Range(0.25f,1.0f));
			// Editor-only trace; the colour tells ray kinds apart: blue forward, red wide, green
			// back, black down.
			Debug.DrawLine (transform.position, hit.point, Color.blue);
		}
	}

	void ShootRayWide()
	{
		float radiusRandom	= Random.Range(0, _radiusA);
		float angleRandom	= Random.Range(0, Mathf.PI * 2);
		// Depth 2 against offsets up to 10 allows up to about 79 degrees off forward, a wide
		// spread.
		Vector3 rayPosition	= new Vector3 (radiusRandom * Mathf.Cos (angleRandom), radiusRandom * Mathf.Sin (angleRandom), _radiusB*0.1f);
		rayPosition			= transform.TransformDirection(rayPosition.normalized);
		Ray ray				= new Ray (transform.position, rayPosition);
		RaycastHit hit;
		
		if (Physics.Raycast (ray, out hit, _distance, mask)) 
		{
			GameObject cloneDecal	= Instantiate (bloodSplatterHit01, hit.point, Quaternion.FromToRotation (Vector3.forward, -hit.normal)) as GameObject;
			cloneDecal.tag			= "Decals";
			float scale				= Random.Range(_scale*0.25f,_scale);
			cloneDecal.transform.localScale	= new Vector3(scale,scale,scale);
			cloneDecal.transform.Rotate(0,0,Random.Range(0,360),Space.Self);
 
			if(iLoop<4)
			{
				iLoop++;
			}
			else
			{
				iLoop = 0;
			}
			
			Material mat	= cloneDecal.transform.GetChild(0).renderer.material;
			mat.SetTexture("_MainTex",bloodTexturesD[iLoop]);
			mat.SetTexture("_BumpMap",bloodTexturesN[iLoop]);
			mat.SetFloat("_Opacity", Random.Range(0.25f,1.0f));
			Debug.DrawLine (transform.position, hit.point, Color.red);
		}
	}

	void ShootRayBack()
	{
		float radiusRandom	= Random.Range(0, _radiusA);
		float angleRandom	= Random.Range(0, Mathf.PI * 2);
		// Depth 32 narrows the cone to about 17 degrees; the negation below points it backward.
		Vector3 rayPosition	= new Vector3 (radiusRandom * Mathf.Cos (angleRandom), radiusRandom * Mathf.Sin (angleRandom), _radiusB*1.6f);
		rayPosition			= -transform.TransformDirection(rayPosition.normalized);
		Ray ray				= new Ray (transform.position, rayPosition);
		RaycastHit hit;
		
		if (Physics.Raycast (ray, out hit, _distance, mask)) 
		{
			GameObject cloneDecal	= Instantiate (bloodSplatterHit01, hit.point, Quaternion.FromToRotation (Vector3.forward, -hit.normal)) as GameObject;
			cloneDecal.tag			= "Decals";
			float scale				= Random.Range(_scale*0.25f,_scale);
			cloneDecal.transform.localScale	= new Vector3(scale,scale,scale);
			cloneDecal.transform.Rotate(0,0,Random.Range(0,360),Space.Self);
 
			if(iLoop<4)
			{
				iLoop++;
			}
			else
			{
				iLoop = 0;
			}
			
			Material mat	= cloneDecal.transform.GetChild(0).renderer.material;
			mat.SetTexture("_MainTex",bloodTexturesD[iLoop]);
			mat.SetTexture("_BumpMap",bloodTexturesN[iLoop]);
			mat.SetFloat("_Opacity", Random.Range(0.25f,1.0f));
			Debug.DrawLine (transform.position, hit.point, Color.green);
		}
	}

	void ShootRayDown()
	{
		float radiusRandom	= Random.Range(0, _radiusA);
		float angleRandom	= Random.Range(0, Mathf.PI * 2);
		// Depth 10 allows up to 45 degrees off forward before the downward tilt below.
		Vector3 rayPosition	= new Vector3 (radiusRandom * Mathf.Cos (angleRandom), radiusRandom * Mathf.Sin (angleRandom), _radiusB*0.5f);
		rayPosition			= transform.TransformDirection(rayPosition.normalized);
		// Subtracting world up tilts the ray downward; e.g. a straight-forward (0,0,1) becomes
		// (0,-1,1), 45 degrees down, and Ray normalizes it.
		rayPosition			= rayPosition-Vector3.up;
		Ray ray				= new Ray (transform.position, rayPosition);
		RaycastHit hit;
		
		if (Physics.Raycast (ray, out hit, _distance, mask)) 
		{
			GameObject cloneDecal	= Instantiate (bloodSplatterHit01, hit.point, Quaternion.FromToRotation (Vector3.forward, -hit.normal)) as GameObject;
			cloneDecal.tag			= "Decals";
			float scale				= Random.Range(_scale*0.25f,_scale);
			// Downward decals are twice the size, 0.6 to 2.4.
			cloneDecal.transform.localScale	= new Vector3(scale*2,scale*2,scale*2);
			cloneDecal.transform.Rotate(0,0,Random.Range(0,360),Space.Self);
 
			if(iLoop<4)
			{
				iLoop++;
			}
			else
			{
				iLoop = 0;
			}
			
			Material mat	= cloneDecal.transform.GetChild(0).renderer.material;
			mat.SetTexture("_MainTex",bloodTexturesD[iLoop]);
			mat.SetTexture("_BumpMap",bloodTexturesN[iLoop]);
			mat.SetFloat("_Opacity", Random.Range(0.25f,1.0f));
			Debug.DrawLine (transform.position, hit.point, Color.black);
		}
	}

	/// <summary>
	/// Called by name through Invoke from Start; it ends the per-frame splatting.
	/// </summary>
	void Stop()
	{
		_stop = true;
	}
}
