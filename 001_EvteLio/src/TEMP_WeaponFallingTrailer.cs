/*
 * Steps a staged scene each time the X key is released. A counter and the merc Animator's "State"
 * integer rise together: stage 1 shows the handgun, stage 2 swaps it for the rifle, and stage 3
 * shows the falling objects. Later presses only advance the animator.
 */
using UnityEngine;

public class TEMP_WeaponFallingTrailer : MonoBehaviour {
	public GameObject fallingObjects;
	public GameObject handgun;
	public GameObject rifle;
	public GameObject merc;
	private Animator _anim;

	private int _state;
	
	// Use this for initialization
	void Start ()
	{
		fallingObjects.SetActive(false);
		handgun.SetActive(false);
		rifle.SetActive(false);
		_anim = merc.GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyUp("x"))
		{
			NextStage();
		}
	}

	private void NextStage()
	{
		_state++;
		
		_anim.SetInteger("State", _anim.GetInteger("State") + 1);

		if (_state == 1)
		{
			rifle.SetActive(false);
			handgun.SetActive(true);
		}

		if (_state == 2)
		{
			rifle.SetActive(true);
			handgun.SetActive(false);
		}
		
		if (_state == 3)
		{
			fallingObjects.SetActive(true);
		}
	}
}
