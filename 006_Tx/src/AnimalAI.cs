/*
 * Moves an animal through a list of waypoint transforms, choosing at random whether to idle, walk
 * or run at start and again at each waypoint. Each choice is sent to the Animator as the integer
 * "State". Start picks the first state. Update calls Move each frame while speed is positive. Idle
 * schedules the next Walk or Run with Invoke after a random pause. The body that moves is a child
 * named "Critter", and the waypoints are children made by GenerateWaypoints. Serialize and
 * Deserialize carry the tuning values and the waypoint local positions for the level editor.
 */
using EvteLio.Tx.Helpers;
using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animal AI for the Level Editor.
/// </summary>
[System.Serializable]
public class AnimalAI : MonoBehaviour
{

    /* VARIABLES */

    //Movement Speed
    public float walkSpeed;
    public float runSpeed;

    //Current Waypoint for movement
    int currentWayPoint = 0;

    //Waypoints list
    [SerializeField]
    public List<Transform> _wayPointsList;

    //Loop control
    bool loop = true;

    int iLoop;

    //Critter's CharacterController
    private CharacterController _char;

    //Critter's Animator Component
    private Animator _anim;

    //Current speed
    private float _speed;

    //Timer for standing stll
    public float minIdleTime = 1f;
    public float maxIdleTime = 5f;

    //Critter Life
    public float life = 1f;

    //Probability for the critter to run or walk
    [HideInInspector] public float idleProbability = 0.5f;
    /// <summary>
    /// Uses the same formula as idleProbability, where a negative draw means Walk and anything else
    /// Run, so larger values favour running.
    /// </summary>
    [HideInInspector] public float runProbability = 0.5f;

    //Only Idle control
    private bool _onlyIdle;

    /***********/

    [HideInInspector]
    [SerializeField]
    public string _wayPointNrString;

    /// <summary>
    /// Distance ahead along this object's forward axis for the next generated waypoint; each
    /// GenerateWaypoints call adds 0.5.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public float _wayPointGenOffset;

    [SerializeField]
    [HideInInspector]
    public int _wayPointNr = 0;

    /// <summary>
    /// The child body that is turned and moved; Start fetches its CharacterController and Animator.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private GameObject _critter;

    /* Start */

    void Start()
    {
        // Finds a direct child named "Critter", so the CharacterController and Animator must be on
        // that child.
        _critter = transform.FindChild("Critter").gameObject;
        _char = _critter.gameObject.GetComponent<CharacterController>();
        _anim = _critter.gameObject.GetComponent<Animator>();

        //Start checking for waypoints
        if (_wayPointsList.Count > 0)
        {
            //Decide if it will idle or move around first
            if (Random.Range(-1f + idleProbability, 1f * idleProbability) < 0)
            {
                //Decide if it will run or walk first
                if (Random.Range(-1f + runProbability, 1f * runProbability) < 0)
                {
                    Walk();
                }
                else
                {
                    Run();
                }
            }
            else
            {
                Idle();
            }
        }
        else
        {
            // With no waypoints the animal only idles, because _onlyIdle stops Idle from
            // scheduling Walk or Run.
            _onlyIdle = true;
            // The repeat interval is drawn once, so every later Idle comes at that same spacing,
            // e.g. every 3.2 seconds if the draw gives 3.2.
            InvokeRepeating("Idle", 0, Random.Range(minIdleTime, maxIdleTime));
        }
    }

    /// <summary>
    /// Shifts each waypoint along its own right axis; integer Random.Range leaves out the upper
    /// bound, so the shift is -2, -1, 0 or 1.
    /// </summary>
    public void RandomizeWaypointPosition()
    {
        for (int i = 0; i < _wayPointsList.Count; i++)
        {
            _wayPointsList[i].transform.Translate(Vector3.right * Random.Range(-2, 2));
        }
    }

    /* Debug Gizmos - Waypoints */
    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;

        //Draw the waypoints, if they exist
        if (_wayPointsList.Count > 0)
        {
            for (int i = 0; i < (_wayPointsList.Count - 1); i++)
            {
                Gizmos.DrawLine(_wayPointsList[i].position, _wayPointsList[(i + 1)].position);
            }
            Gizmos.DrawLine(_wayPointsList[(_wayPointsList.Count - 1)].position, _wayPointsList[0].position);
        }
    }

    /* Checking for Moving or not */
    void Update()
    {

        if (_speed > 0 && life > 0)
        {
            Move();
        }

        if (life <= 0)
        {
            // Runs on every frame after death, and repeating it changes nothing further.
            Die();
        }
    }

    /* CRITTER AI STATES */

    //Idle State
    private void Idle()
    {
        //Set current speed to 0
        _speed = 0;

        //Set float to be blow 1/3 so it have mostly a chance of only idling
        if (Random.Range(-1f, 0.15f) < 0)
        {
            // Random.Range(-1, 0.15) falls below zero with odds 1/1.15, about 87%, giving State 0;
            // otherwise State -1.
            _anim.SetInteger("State", 0);
        }
        else
        {
            _anim.SetInteger("State", -1);
        }

        //Decide if it will move from the position
        if (!_onlyIdle)
        {
            //Decide if it will run or walk
            if (Random.Range(-1f + runProbability, 1f * runProbability) < 0)
            {
                // _speed stays 0 until this delayed call fires, so the animal holds still for the
                // whole pause.
                Invoke("Walk", Random.Range(minIdleTime, maxIdleTime));
            }
            else
            {
                Invoke("Run", Random.Range(minIdleTime, maxIdleTime));
            }
        }
    }

    //Walking State
    private void Walk()
    {
        // The index can now equal the list count; Move then resets it to 0 while _speed is still
        // set.
        currentWayPoint++;
        _speed = walkSpeed;
        _anim.SetInteger("State", 1);
    }

    //Running state
    private void Run()
    {
        // Advances like Walk. The draw Random.Range(-0.5, 1) > 0 gives State 2 about two thirds of
        // the time and State 3 otherwise.
        currentWayPoint++;
        _speed = runSpeed;

        //Decide if will run, charge or both
        if (Random.Range(-0.5f, 1f) > 0)
        {
            _anim.SetInteger("State", 2);
        }
        else
        {
            _anim.SetInteger("State", 3);
        }
    }

    //Move
    private void Move()
    {
        // With three waypoints, reaching index 2 and walking again sets the index to 3. This check
        // then fails, the else branch resets it to 0, and the next frame heads to waypoint 0.
        if (currentWayPoint < _wayPointsList.Count)
        {
            Vector3 v3CurrentPos = _wayPointsList[currentWayPoint].position;

            Vector3 v3difference = v3CurrentPos - _critter.transform.position;

            // A waypoint within 0.35 units counts as reached. These draws use <= 0, unlike the < 0
            // in Start.
            if (v3difference.magnitude < 0.35f)
            {

                if (Random.Range(-1f + idleProbability, 1f * idleProbability) <= 0)
                {
                    //Decide if it will run or walk
                    if (Random.Range(-1f + runProbability, 1f * runProbability) <= 0)
                    {
                        Walk();
                    }
                    else
                    {
                        Run();
                    }
                }
                else
                {
                    Idle();
                }
            }
            else
            {
                //smooth rotate towards the target point              
                Quaternion _v3Rotation = Quaternion.LookRotation(v3CurrentPos - _critter.transform.position);

                // Slerp by 5 * deltaTime turns part of the way each frame, about 8% at 60 fps, so
                // the body eases toward the target.
                _critter.transform.rotation = Quaternion.Slerp(_critter.transform.rotation, _v3Rotation, 5 * Time.deltaTime);

                // Normalising keeps the step at _speed units per second whatever the distance.
                _char.Move(v3difference.normalized * _speed * Time.deltaTime);
            }
        }
        else
        {
            //Loops checking
            if (loop)
            {
                currentWayPoint = 0;
            }
        }
    }

    //Die state
    private void Die()
    {
        // Stops any pending Walk, Run or repeating Idle, so nothing revives the animal.
        CancelInvoke();
        _speed = 0;
        _anim.SetInteger("State", -2);
    }

    /// <summary>
    /// Places a new child at this object's position and rotation, pushed forward by the growing
    /// offset, so calls land 0.5, 1.0, 1.5 units ahead. Each is named after this object plus its
    /// number and is appended to _wayPointsList.
    /// </summary>
    public Transform GenerateWaypoints()
    {
        _wayPointNr += 1;
        _wayPointGenOffset += 0.5f;

        GameObject waypointPrefab = new GameObject();
        waypointPrefab.transform.parent = transform;
        // Adds the component by type name; AnimalAIWayPointsGizmo draws the marker sphere.
        waypointPrefab.AddComponent("AnimalAIWayPointsGizmo");
        waypointPrefab.transform.rotation = this.gameObject.transform.rotation;
        waypointPrefab.transform.position = this.gameObject.transform.position;
        waypointPrefab.transform.Translate(Vector3.forward * _wayPointGenOffset, Space.Self);
        waypointPrefab.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        waypointPrefab.name = gameObject.name + @"_WayPoint_" + _wayPointNr;

        _wayPointsList.Add(waypointPrefab.transform);

        return waypointPrefab.transform;
	}

	public void Serialize(Dictionary<string, object> data)
	{          
		// Dictionary.Add throws on an existing key, so the dictionary passed in must not already
		// hold these names.
		data.Add("walkSpeed", walkSpeed);
		data.Add("runSpeed", runSpeed);
		data.Add("minIdleTime", minIdleTime);
		data.Add("maxIdleTime", maxIdleTime);
		data.Add("idleProbability", idleProbability);
		data.Add("runProbability", runProbability);
		data.Add("life", life);

		List<float[]> wayPoints = new List<float[]>();
		foreach (var wayPoint in _wayPointsList)
		{
			// Positions are local to the parent, which is this object for generated waypoints, so
			// the path is stored relative to the animal.
			wayPoints.Add(SerializationHelper.Vector3ToArray(wayPoint.localPosition));
		}
		data.Add("waypoints", wayPoints);
	}

	public void Deserialize(JObject data)
	{
        walkSpeed = data.GetValue("walkSpeed").AsFloat();
        runSpeed = data.GetValue("runSpeed").AsFloat();
        minIdleTime = data.GetValue("minIdleTime").AsFloat();
        maxIdleTime = data.GetValue("maxIdleTime").AsFloat();
        idleProbability = data.GetValue("idleProbability").AsFloat();
        runProbability = data.GetValue("runProbability").AsFloat();
        life = data.GetValue("life").AsFloat();
        var wayPoints = data.GetArray("waypoints");

        // Each stored position goes through GenerateWaypoints, which appends to any existing
        // waypoints and advances the counters; the stored local position then replaces the
        // generated one.
        foreach (JArray wayPoint in wayPoints.arrayValues)
		{
            Transform tx = GenerateWaypoints();
            JArray pos = (JArray)wayPoint;
                tx.localPosition = pos.AsVector3();       
		}
	}
}
