/*
 * Holds a hire slot inside a squad box, caching its UIWidget on Awake and reparenting itself under
 * a given box's transform.
 */
using UnityEngine;

namespace EvteLio {
	public class SquadHireMercenary : MonoBehaviour {

		UIWidget widget;
		SquadBox squadBox;
		[SerializeField] GameObject mercObject;

		public SquadBox Squadbox {
			get { return squadBox; }
		}

		public UIWidget Widget {
			get { return widget; }
		}

		public void SetSquad(SquadBox s, SquadOverview sO) {
			squadBox = s;
			this.transform.parent = s.transform;
		}

		void Awake () {
			widget = GetComponent<UIWidget>();
		}
	}
}
