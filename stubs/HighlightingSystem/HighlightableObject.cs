// Stand-in for the highlighting system asset (HighlightableObject): the outline state is kept; nothing is drawn.
using UnityEngine;

/// <summary>
/// Draws an outline around its object; here it only remembers whether the constant outline is on and its colour.
/// </summary>
public class HighlightableObject : MonoBehaviour
{
	public Color constantColor = Color.white;
	public bool constantOn;

	public void ConstantParams(Color color)
	{
		constantColor = color;
	}

	public void ConstantOnImmediate()
	{
		constantOn = true;
	}

	public void ConstantOffImmediate()
	{
		constantOn = false;
	}
}
