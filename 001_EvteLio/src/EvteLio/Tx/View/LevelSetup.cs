using UnityEngine;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// Scene object describing the loaded level: its names, the playing area in tiles, the camera
	/// direction for each quarter of the map and the terrain. The LevelLoader fills it from the
	/// level file; the last one to wake is the instance.
	/// </summary>
	public class LevelSetup : MonoBehaviour
	{
		/// <summary>
		/// Compass angle in degrees the camera faces in a quarter of the map. North keeps the
		/// default quarter turns.
		/// </summary>
		public enum CameraDirection
		{
			North = 0,
			Rotated = 45
		}

		public static LevelSetup instance;

		public string levelName = string.Empty;
		public string campaignName = string.Empty;

		/// <summary>
		/// Size of the playing area in tiles along x and z.
		/// </summary>
		public int playingAreaWidth;
		public int playingAreaDepth;

		public CameraDirection cameraDirectionNE = CameraDirection.Rotated;
		public CameraDirection cameraDirectionSE = CameraDirection.Rotated;
		public CameraDirection cameraDirectionSW = CameraDirection.Rotated;
		public CameraDirection cameraDirectionNW = CameraDirection.Rotated;

		public Terrain terrain;

		/// <summary>
		/// The playing area in world units: tiles times the block size.
		/// </summary>
		public Vector3 playingAreaSize
		{
			get { return new Vector3(playingAreaWidth * TXSetup.blockSize.x, 0, playingAreaDepth * TXSetup.blockSize.z); }
		}

		void Awake()
		{
			instance = this;
		}
	}
}
