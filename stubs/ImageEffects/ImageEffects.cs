// Stand-in for the camera image effects (Bloom, CRTEffect): their settings are kept; nothing is rendered.
using UnityEngine;

/// <summary>
/// Bloom on a camera: intensity and threshold kept as values.
/// </summary>
public class Bloom : MonoBehaviour
{
	public float bloomIntensity = 0.5f;
	public float bloomThreshhold = 0.5f;
}

/// <summary>
/// A CRT screen look on a camera; only switched on and off.
/// </summary>
public class CRTEffect : MonoBehaviour
{
}
