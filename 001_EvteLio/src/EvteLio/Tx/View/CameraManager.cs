using UnityEngine;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// Gives the camera the map is seen through: the tactical camera controller's camera, or the
	/// main camera when no controller is registered.
	/// </summary>
	public class CameraManager
	{
		private static CameraManager instance;

		public static CameraManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new CameraManager();
				}
				return instance;
			}
		}

		private CameraManager()
		{
		}

		public Camera GetActiveCamera()
		{
			if (TXC.CameraController != null && TXC.CameraController.Camera != null)
			{
				return TXC.CameraController.Camera;
			}
			return Camera.main;
		}
	}
}
