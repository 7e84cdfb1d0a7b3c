/*
 * Keeps a static handle to the live minimap camera and, in Init, points it straight down and sizes
 * its orthographic view to the level's playing area.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour
{
	public static MinimapCamera Instance { get; private set; }

	private RenderTexture renderTexture;
	
	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	public void Init()
	{
		transform.rotation = Quaternion.Euler(90,0,0);
		// Each value is half a playing-area dimension scaled by 0.96: 100 gives 48.
		var depth = EvteLio.Tx.View.LevelSetup.instance.playingAreaWidth / 2 * 0.96f;
		var width = EvteLio.Tx.View.LevelSetup.instance.playingAreaDepth / 2 * 0.96f;
		camera.orthographicSize = Mathf.Max(depth, width);
		transform.localPosition = new Vector3(depth,100,width);
	}

	public void SetTargetTexture(RenderTexture target)
	{
		camera.targetTexture = target;
	}
}
