using UnityEngine;

/// <summary>
/// Turns the object about the world up axis at 20 degrees per second, independent of frame rate.
/// </summary>
public class hangtest : MonoBehaviour 
{

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.up, 20 * Time.deltaTime);
    }
}
