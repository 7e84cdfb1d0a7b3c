using System.IO;
using Newtonsoft.Json;

namespace GarroTix.Core
{
	/// <summary>
	/// Player-facing settings read from Data/GameSettings.json (kept as TXC.GameSettings).
	/// </summary>
	public class GameSettings
	{
		public CameraSettings Camera = new CameraSettings();

		/// <summary>
		/// Camera pan, zoom and field-of-view limits used by the tactical input.
		/// </summary>
		public class CameraSettings
		{
			public float keyPanSpeed;
			public float edgePanSpeed;
			public float zoomSpeed;
			public float cameraFOVMin;
			public float cameraFOVMax;
		}

		public static GameSettings Load(string path)
		{
			return JsonConvert.DeserializeObject<GameSettings>(File.ReadAllText(path));
		}
	}
}
