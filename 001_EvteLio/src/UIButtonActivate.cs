using UnityEngine;

/// <summary>
/// On click, sets the specified target, if any, active or inactive.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
	public GameObject target;
	public bool state = true;

	public UIButtonActivate()
	{ }

	void OnClick ()
	{
		// A missing target makes the click do nothing.
		if (target != null) NGUITools.SetActive(target, state);
	}
}
