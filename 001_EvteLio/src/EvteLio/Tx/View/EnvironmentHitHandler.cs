/*
 * Turns a bullet hit on level geometry into a decal, an impact sound and a message to this
 * GameObject. ProcessHit picks a decal prefab and a sound set by comparing the hit object's tag
 * with GameTags names. It then places the decal on the surface with a small random offset and
 * size, and schedules its removal. Other code reaches the handler through the static Instance,
 * which Awake sets, so the most recently awakened component is the one used.
 */
using System;
using UnityEngine;
using EvteLio.Tx.Commands;

namespace EvteLio.Tx.View
{
	public class EnvironmentHitHandler : MonoBehaviour
	{
		public GameObject decalConcrete;
		public GameObject decalWood;
		public GameObject decalMetal;
		public GameObject decalGeneric;

        /// <summary>
        /// Counter for the decal texture variant; it starts at -1 so the first hit uses 0, and it
        /// then cycles 0, 1, 2, 3, 0.
        /// </summary>
        int iLoop = -1;
		public static EnvironmentHitHandler Instance { get; private set; }

		void Awake ()
		{
			Instance = this;
		}

		/// <summary>
		/// Any tag other than the three material tags, including an untagged object, gets the
		/// generic decal.
		/// </summary>
		GameObject GetDecalPrefab (string tag)
		{
			if (tag == GameTags.MaterialConcrete.ToString ()) {
				return decalConcrete;
			} else if (tag == GameTags.MaterialWood.ToString ()) {
				return decalWood;
			} else if (tag == GameTags.MaterialMetal.ToString ()) {
				return decalMetal;
			}
			return decalGeneric;
		}

        void PlayAudio(GameObject obj)
        {
            string tag = obj.tag;
            Vector3 pos = obj.transform.position;

            if (tag == GameTags.MaterialConcrete.ToString())
            {
                // Random.Range with int arguments excludes its upper bound, so concrete and wood
                // pick clip suffixes 1 to 3 and metal picks 1 to 4, for example impact_metal_04.
                AudioHandler.Instance.PlayAudio("impact_rock_0" + UnityEngine.Random.Range(1, 4), pos);
            }
            else if (tag == GameTags.MaterialWood.ToString())
            {
                AudioHandler.Instance.PlayAudio("impact_wood_0" + UnityEngine.Random.Range(1, 4), pos);
            }
            else if (tag == GameTags.MaterialMetal.ToString())
            {
                AudioHandler.Instance.PlayAudio("impact_metal_0" + UnityEngine.Random.Range(1, 5), pos);
            }
            else
            {
                // Any other tag logs an error but still plays a rock impact, so every hit makes a
                // sound.
                Debug.LogError("Hit a surface with no tag: " + obj);
                AudioHandler.Instance.PlayAudio("impact_rock_0" + UnityEngine.Random.Range(1, 4), pos);
            }
        }

		public void ProcessHit (HitRecord hit)
		{
			// Unit hits are rejected here with no decal, sound or message.
			if (hit.HitType == HitType.Unit) {
				Debug.LogError ("Can only use environment handler for objects !");
				return;
			}
			//Get the prefab that should be created based on the type of material of this gameobject:
			GameObject decalObj = GetDecalPrefab (hit.TargetObject.tag);
			Vector3 pointHit = hit.HitPosition;
			// The decal is rotated so its forward axis lines up with the surface normal, which
			// lays its plane flat on the surface.
			Vector3 pointNormalUp = Vector3.forward;

			GameObject instantiatedDecal = Instantiate (decalObj, pointHit, Quaternion.FromToRotation (pointNormalUp, hit.HitInfo.normal)) as GameObject;

            Renderer decalRenderer = instantiatedDecal.transform.FindChild ("Geometry/DecalPlane").GetComponent<MeshRenderer> ();
			
            // Advances the counter and wraps 4 back to 0; the counter's bit with value 2 drives
            // the x offset and its bit with value 1 drives the y offset.
            iLoop = (iLoop += 1) > 3 ? 0 : iLoop;
            
            decalRenderer.material.SetTextureOffset("_MainTex", new Vector2(0.5f * (iLoop & 2), 0.5f * (iLoop & 1)));

			float size = UnityEngine.Random.Range (0.5f, 1.0f);
			// Horizontal direction along the surface. When the normal points straight up or down,
			// the cross product is zero, so only the vertical jitter below moves the decal.
			Vector3 dir = Vector3.Cross (hit.HitInfo.normal, Vector3.up).normalized;
		
			// Shifts the decal by up to 0.15 sideways and up to 0.15 vertically, so repeated hits
			// on one point don't stack exactly.
			instantiatedDecal.transform.position += dir * UnityEngine.Random.Range (-0.15f, 0.15f) + Vector3.up * UnityEngine.Random.Range (-0.15f, 0.15f);

            instantiatedDecal.transform.localScale = new Vector3 (size, size, size);
			instantiatedDecal.tag = GameTags.Decals.ToString ();
			//Make the decal disappear after 20 seconds just to reset the number of max sprites projected:
			Destroy (instantiatedDecal, 20f);

            PlayAudio(hit.TargetObject);

			// Notifies other components on this GameObject; DontRequireReceiver means no error is
			// raised when nothing handles OnEnvironmentHit.
			base.SendMessage ("OnEnvironmentHit", hit.TargetObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
