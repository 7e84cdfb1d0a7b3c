/*
 * Makes a particle system emit in random bursts. Start turns emission off and schedules Emit to
 * repeat. Each Emit randomizes rate, speed, size and, when enabled, yaw. It then turns emission on
 * and schedules StopEmit after a random duration.
 */
using UnityEngine;

public class VFX_ParticleRandomEmit : MonoBehaviour 
{
	public bool		roateGO;
	public float	maxEmRate;
	public float	minEmRate;
	public float	minSpeed;
	public float	maxSpeed;
	public float	minSize;
	public float	maxSize;
	public float	maxEmInterval;
	public float	minEmInterval;
	public float	maxEmDurration;
	public float	minEmDurration;
	
	private ParticleSystem _ps;
	
	void Start () 
	{
		_ps						= GetComponent<ParticleSystem>();
		_ps.enableEmission		= false;
		// The first delay and the repeat interval are each drawn once, so bursts then come at a
		// fixed period.
		InvokeRepeating("Emit", Random.Range(minEmInterval,maxEmInterval), Random.Range(minEmInterval,maxEmInterval));
	}
	
	void Update () 
	{
	}
	
	void Emit()
	{
		Debug.Log("Emit");
		
		if(roateGO)
		{
			// Keeps a 90-degree tilt on x and picks a random yaw.
			gameObject.transform.eulerAngles	= new Vector3(90,Random.Range(0,360),0);
		}
		
		_ps.emissionRate		= Random.Range(minEmRate,maxEmRate);
		_ps.startSpeed			= Random.Range(minSpeed,maxSpeed);
		_ps.startSize			= Random.Range(minSize,maxSize);
		_ps.enableEmission		= true;
		// If the drawn duration exceeds the repeat interval, the next Emit comes before StopEmit
		// and randomizes the values again.
		Invoke("StopEmit",Random.Range(minEmDurration,maxEmDurration));
	}
	
	void StopEmit()
	{
		_ps.enableEmission	= false;
	}
}
