/*
 * Plays the M16's firing effects: a shot sound at the start position, a muzzle flash driven by the
 * flash Animator's State integer, and an ejected shell with a random push and spin. Each shot sets
 * State to 1, and an Invoke resets it to 0 after 0.15 s. The Animator is cached in Start, so
 * FireSingleShot needs Start to have run first.
 */
using UnityEngine;
using EvteLio.Tx.Commands;
using EvteLio.Tx.View;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;

using AnimState = EvteLio.Tx.AnimationSystem.AnimationController.State;
using System;


public class M16FX : MonoBehaviour
{
	public GameObject muzzleFlashEffects;
	public GameObject shell;
	public Transform projectileSpawnTransform;
	public Transform shellEjectorTransform;
	
	Animator animatorMuzzleFlash;
	
	void Awake(){}

	// Use this for initialization
	void Start () {
		animatorMuzzleFlash = muzzleFlashEffects.GetComponent<Animator>();
	}

	public void FireSingleShot(Vector3 startPos, Vector3 endPos)
	{
		AudioHandler.Instance.PlayAudio("shot_single_m16", startPos);
		//Fire single shot from M16, play sounds, muzzle flash, and eject a shell:
		animatorMuzzleFlash.SetInteger ("State", 1);
		
		//Eject shell:
		GameObject shellInstance = Instantiate (shell, shellEjectorTransform.position, shellEjectorTransform.rotation) as GameObject;
		// Int Random.Range excludes its upper bound: the push is 60 to 79 along the ejector's
		// forward axis, and the torque is 5 to 19 on x and y and 100 to 299 on z.
		shellInstance.rigidbody.AddForce(shellEjectorTransform.forward * UnityEngine.Random.Range (60, 80));
		shellInstance.rigidbody.AddTorque(UnityEngine.Random.Range (5, 20), UnityEngine.Random.Range (5, 20), UnityEngine.Random.Range (100, 300));
		
		// Each shell is removed 5 s after it is spawned.
		Destroy (shellInstance, 5f);
		Invoke("StopFire", 0.15f);

	}

	void StopFire()
	{
		animatorMuzzleFlash.SetInteger ("State", 0);
	}

}
