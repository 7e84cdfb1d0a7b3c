using UnityEngine;

/// <summary>
/// Language selection screen functionality.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	/// <summary>
	/// Start listening for language events.
	/// </summary>

	void Start ()
	{
		mList = GetComponent<UIPopupList>();

		// Grab the list of available languages and populate the popup list
		if (Localization.knownLanguages != null)
		{
			// Replaces the popup entries with exactly the known languages. If the list is null,
			// the existing entries stay.
			mList.items.Clear();
			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
				mList.items.Add(Localization.knownLanguages[i]);
			// Preselects the current language.
			mList.value = Localization.language;
		}

		// Set the popup's delegate to a custom local function
		EventDelegate.Add(mList.onChange, OnChange);
	}

	/// <summary>
	/// Language selection event.
	/// </summary>

	void OnChange () { Localization.language = UIPopupList.current.value; }
}
