using UnityEngine;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// Tactical camera rig. The object this sits on is the pivot on the ground the camera looks at;
	/// the camera circles it in quarter turns (plus yawOffset), tilted down by pitch, at a distance
	/// between minDistance and maxDistance chosen by Distance (0 to 1). The bool on each move is
	/// "immediate": true jumps there, false eases there.
	/// </summary>
	public class CameraController : MonoBehaviour
	{
		public Camera controlledCamera;
		public float pitch = 55f;
		public float yawOffset = 45f;
		public float minDistance = 8f;
		public float maxDistance = 30f;
		public float smoothSpeed = 6f;

		private Vector3 targetPosition;
		private int rotationIndex = 0;
		private float currentYaw;
		private float distance = 0.5f;

		public float Distance
		{
			get { return distance; }
			set { distance = Mathf.Clamp01(value); }
		}

		public float FieldOfView
		{
			get { return controlledCamera.fieldOfView; }
			set { controlledCamera.fieldOfView = value; }
		}

		public Camera Camera
		{
			get { return controlledCamera; }
		}

		void Awake()
		{
			targetPosition = transform.position;
			currentYaw = TargetYaw;
			OnAwake();
		}

		protected virtual void OnAwake()
		{
		}

		private float TargetYaw
		{
			get { return rotationIndex * 90f + yawOffset; }
		}

		/// <summary>
		/// Turns by the given number of quarter turns.
		/// </summary>
		public void Rotate(int steps, bool immediate)
		{
			RotateTo(rotationIndex + steps, immediate);
		}

		/// <summary>
		/// Turns to the given quarter (0 to 3, wrapped).
		/// </summary>
		public void RotateTo(int rotation, bool immediate)
		{
			rotationIndex = ((rotation % 4) + 4) % 4;
			if (immediate)
			{
				currentYaw = TargetYaw;
				PlaceCamera();
			}
		}

		public void PanTo(Vector3 position, bool immediate)
		{
			targetPosition = new Vector3(position.x, targetPosition.y, position.z);
			if (immediate)
			{
				transform.position = targetPosition;
				PlaceCamera();
			}
		}

		/// <summary>
		/// Moves the pivot by a world delta on the ground plane.
		/// </summary>
		public void PanBy(Vector3 delta, bool immediate)
		{
			PanTo(targetPosition + new Vector3(delta.x, 0, delta.z), immediate);
		}

		/// <summary>
		/// Moves the pivot by a delta given in the camera's view: x to the right, z forward.
		/// </summary>
		public void PanByCameraSpace(Vector3 delta, bool immediate)
		{
			PanBy(Quaternion.Euler(0, currentYaw, 0) * delta, immediate);
		}

		void LateUpdate()
		{
			float t = Mathf.Clamp01(Time.deltaTime * smoothSpeed);
			transform.position = Vector3.Lerp(transform.position, targetPosition, t);
			currentYaw = Mathf.LerpAngle(currentYaw, TargetYaw, t);
			PlaceCamera();
		}

		private void PlaceCamera()
		{
			if (controlledCamera == null)
			{
				return;
			}
			float d = Mathf.Lerp(minDistance, maxDistance, distance);
			Quaternion rotation = Quaternion.Euler(pitch, currentYaw, 0);
			controlledCamera.transform.rotation = rotation;
			controlledCamera.transform.position = transform.position - rotation * Vector3.forward * d;
		}
	}
}
