/*
 * Builds a unit's look on a character model by switching body-part, gear and hair GameObjects on
 * or off and tinting their materials. Init first hides every part. Then, by team, it either copies
 * the player unit's saved part list and colours or rolls a random outfit from the colour palettes.
 * Afterwards UpdateFromEquippedItems shows the vest and helmet models from the equipped items.
 * While a helmet is shown, the hair it hides is recorded per equipment class in a dictionary, so
 * taking the helmet off brings that hair back.
 */
using System;
using System.Collections.Generic;
using Evtelio.JAF.Items;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.Entities;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;
using EvteLio;

public class CustomizedCharacter : MonoBehaviour
{
	/// <summary>
	/// Picks the setup path in Init: Blue uses the saved look, CIA uses a random or saved look
	/// depending on unit id, and any other faction gets a random NPC look.
	/// </summary>
	public UnitFaction team;

	public GameObject UnitModel;

	public GameObject UpperBody01;
	public GameObject UpperBody02;
	public GameObject UpperBody03;
	public GameObject UpperBody04;

	public GameObject LowerBody01;
	public GameObject LowerBody02;
	public GameObject LowerBody03;
	public GameObject LowerBody04;

	public GameObject CommonHelmet;
	public GameObject AltynHelmet;
	public GameObject AltynHelmetOpen;
	public GameObject Cap;
	public GameObject Radio;
	public GameObject ProtectiveGlasses;
	public GameObject KevlarVest;
	public GameObject Baret;
	public GameObject Mask;
	public GameObject Head01;

	public GameObject ArmPatch;
	
	public GameObject Hair01;
	public GameObject Hair02;
	public GameObject Hair03;
	public GameObject Hair04;

	public GameObject Moustache01;
	public GameObject Beard01;

	public GameObject Apron;
	public GameObject Hat01;
	public GameObject Hat02;

	/// <summary>
	/// Palettes for the random setups. Each setup picks one index per array with Random.Range(0,
	/// Length), so an empty array makes the later index lookups throw.
	/// </summary>
	public Color[] ColorR;
	public Color[] ColorG;
	public Color[] ColorB;
	public Color[] ColorHair;

	private PlayerUnit mercenaryUnit;
	/// <summary>
	/// For each equipment class, holds the parts hidden because that item's model is shown, so they
	/// can be turned back on when the item goes.
	/// </summary>
	private Dictionary<EquipmentClass, List<GameObject>> supressedPartsHash = new Dictionary<EquipmentClass, List<GameObject>>();

	/// <summary>
	/// unitView may be null; mercenaryUnit then keeps its earlier value (null on a first call), and
	/// only the NPC branch checks for that.
	/// </summary>
	public void Init(UnitEntityView unitView)
	{
		if (unitView != null)
		{
			mercenaryUnit = unitView.Unit.GetPlayerUnit();
		}

		// Every part starts hidden so the setups below only need to turn parts on; otherwise a
		// part left active by an earlier call would remain visible.
		UpperBody01.SetActive(false);
		UpperBody02.SetActive(false);
		UpperBody03.SetActive(false);
		UpperBody04.SetActive(false);

		LowerBody01.SetActive(false);
		LowerBody02.SetActive(false);
		LowerBody03.SetActive(false);
		LowerBody04.SetActive(false);

		CommonHelmet.SetActive(false);
		AltynHelmet.SetActive(false);
		AltynHelmetOpen.SetActive(false);
		Cap.SetActive(false);
		this.Radio.SetActive(false);
		ProtectiveGlasses.SetActive(false);
		KevlarVest.SetActive(false);
		Baret.SetActive(false);
		Mask.SetActive(false);
		Head01.SetActive(false);

		Hair01.SetActive(false);
		Hair02.SetActive(false);
		Hair03.SetActive(false);
		Hair04.SetActive(false);

		Hat01.SetActive(false);
		Hat02.SetActive(false);

		Moustache01.SetActive(false);
		Beard01.SetActive(false);

		ArmPatch.SetActive(false);
		Apron.SetActive(false);

		if (team == UnitFaction.Blue)
		{
			SetupMercenary(mercenaryUnit.Gender);
		}

		if (team == UnitFaction.CIA)
		{	
			// Red_Soldier CIA units get a random outfit; other CIA units use their stored part
			// list, like Blue units.
			if (mercenaryUnit.UnitID == UnitID.Red_Soldier)
			{
				SetupRandomMercenary(mercenaryUnit.Gender);
			}
			else
			{
				SetupMercenary(mercenaryUnit.Gender);
			}
		}

		if (team != UnitFaction.Blue && team != UnitFaction.CIA)
		{
			if (mercenaryUnit != null)
			{
				SetupRandomNPC(mercenaryUnit.Gender);	
			}
			else
			{
				// With no unit view the NPC is dressed as male, which allows the moustache roll.
				SetupRandomNPC(Gender.Male);
			}

		}
	}

	/// <summary>
	/// The Kevlar vest shows only when a Kevlar_Vest item is on the torso. The Altyn helmet shows
	/// only for a Helmet item on the head, and it hides Hair01 to Hair03 while shown; Hair04 is not
	/// in that list.
	/// </summary>
	public void UpdateFromEquippedItems(JAFUnit unit)
	{
		UpdateFromEquipped(unit, EquipmentClass.Torso, new[] {KevlarVest}, new GameObject[0], ItemID.Kevlar_Vest);
		UpdateFromEquipped(unit, EquipmentClass.Head, new[] { AltynHelmet }, new[] { Hair01, Hair02, Hair03 }, ItemID.Helmet);
	}

	/// <summary>
	/// Compares the equipped item's kit Id with the enum name of itemId. A missing item or any
	/// other item counts as not equipped.
	/// </summary>
	private void UpdateFromEquipped(JAFUnit unit, EquipmentClass equipmentClass, GameObject[] enabledThings, GameObject[] disabledThings, ItemID itemId)
	{
		var item = unit.GetEquippedItem<JAFUnitItem>(equipmentClass);
		if (item == null || itemId.ToString() != item.Kit.Id)
		{
			DisableThings(equipmentClass, enabledThings);
		}
		else
		{
			EnableThings(equipmentClass, enabledThings, disabledThings);
		}
	}

	/// <summary>
	/// Hides the item's models and turns on whatever EnableThings last stored for this class. The
	/// stored list is not cleared, so each later call while the item is unequipped turns the same
	/// parts on again.
	/// </summary>
	private void DisableThings(EquipmentClass equipmentClass, GameObject[] enabledThings)
	{
		// turn off enabled things
		foreach (var thing in enabledThings)
		{
			thing.SetActive(false);
		}

		// Restore the parts
		List<GameObject> supressedParts;
		if (supressedPartsHash.TryGetValue(equipmentClass, out supressedParts))
		{
			foreach (var part in supressedParts)
			{
				part.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Shows the item's models and hides each part in disabledThings that is active now or was
	/// hidden by an earlier call for the same class.
	/// </summary>
	private void EnableThings(EquipmentClass equipmentClass, GameObject[] enabledThings, GameObject[] disabledThings)
	{
		// turn on enabled things
		foreach (var thing in enabledThings)
		{
			thing.SetActive(true);
		}

		// Turn off the disabled things 
		List<GameObject> supressedParts;
		if (!supressedPartsHash.TryGetValue(equipmentClass, out supressedParts))
		{
			//Create list for this equipmentClass
			supressedParts = new List<GameObject>();
		}

		var nowSupressedParts = new List<GameObject>();
		foreach (var thing in disabledThings)
		{
			// Example: with the helmet on and Hair02 the only active hair, the first call stores
			// [Hair02] and hides it. A second call finds Hair02 inactive but still in the old
			// list, so it is stored again rather than dropped, and removing the helmet later still
			// restores it.
			if (thing.activeSelf || (supressedParts.Contains(thing)))
			{
				nowSupressedParts.Add(thing);
				thing.SetActive(false);
			}
		}
		// Remember stuff that was turned off
		supressedPartsHash[equipmentClass] = nowSupressedParts;

	}

	/// <summary>
	/// Turns on each part whose field name appears as an exact string in the unit's
	/// EnabledBodyParts; any other spelling leaves the part hidden.
	/// </summary>
	private void SetupMercenary(Gender gender)
	{
		if (mercenaryUnit.EnabledBodyParts.Contains("UpperBody01"))
		{
			UpperBody01.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("UpperBody02"))
		{
			UpperBody02.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("UpperBody03"))
		{
			UpperBody03.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("UpperBody04"))
		{
			UpperBody04.SetActive(true);
		}

		if (mercenaryUnit.EnabledBodyParts.Contains("LowerBody01"))
		{
			LowerBody01.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("LowerBody02"))
		{
			LowerBody02.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("LowerBody03"))
		{
			LowerBody03.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("LowerBody04"))
		{
			LowerBody04.SetActive(true);
		}


		if (mercenaryUnit.EnabledBodyParts.Contains("CommonHelmet"))
		{
			CommonHelmet.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("AltynHelmet"))
		{
			AltynHelmet.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("AltynHelmetOpen"))
		{
			AltynHelmetOpen.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Cap"))
		{
			Cap.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Radio"))
		{
			this.Radio.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("ProtectiveGlasses"))
		{
			ProtectiveGlasses.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("KevlarVest"))
		{
			KevlarVest.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Baret"))
		{
			Baret.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Mask"))
		{
			Mask.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Head01"))
		{
			Head01.SetActive(true);
		}

		if (mercenaryUnit.EnabledBodyParts.Contains("Hair01"))
		{
			Hair01.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Hair02"))
		{
			Hair02.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Hair03"))
		{
			Hair03.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Hair04"))
		{
			Hair04.SetActive(true);
		}

		if (mercenaryUnit.EnabledBodyParts.Contains("Hat01"))
		{
			Hat01.SetActive(true);
		}
		if (mercenaryUnit.EnabledBodyParts.Contains("Hat02"))
		{
			Hat02.SetActive(true);
		}

		// Facial hair is applied only to male units, even when the saved list names it.
		if(gender == Gender.Male)
		{
			if (mercenaryUnit.EnabledBodyParts.Contains("Moustache01"))
			{
				Moustache01.SetActive(true);
			}
			if (mercenaryUnit.EnabledBodyParts.Contains("Beard01"))
			{
				Beard01.SetActive(true);
			}
		}


		if (mercenaryUnit.EnabledBodyParts.Contains("ArmPatch"))
		{
			ArmPatch.SetActive(true);
		}

		if (mercenaryUnit.EnabledBodyParts.Contains("Apron"))
		{
			Apron.SetActive(true);
		}

		// All four upper and lower body variants are tinted, shown or not, so whichever variant is
		// active carries the unit's three colours.
		SetMaterialColorAlsoOnChildren(UpperBody01, mercenaryUnit.UpperBodyColor1, mercenaryUnit.UpperBodyColor2, mercenaryUnit.UpperBodyColor3);
		SetMaterialColorAlsoOnChildren(UpperBody02, mercenaryUnit.UpperBodyColor1, mercenaryUnit.UpperBodyColor2, mercenaryUnit.UpperBodyColor3);
		SetMaterialColorAlsoOnChildren(UpperBody03, mercenaryUnit.UpperBodyColor1, mercenaryUnit.UpperBodyColor2, mercenaryUnit.UpperBodyColor3);
		SetMaterialColorAlsoOnChildren(UpperBody04, mercenaryUnit.UpperBodyColor1, mercenaryUnit.UpperBodyColor2, mercenaryUnit.UpperBodyColor3);

		SetMaterialColorAlsoOnChildren(LowerBody01, mercenaryUnit.LowerBodyColor1, mercenaryUnit.LowerBodyColor2, mercenaryUnit.LowerBodyColor3);
		SetMaterialColorAlsoOnChildren(LowerBody02, mercenaryUnit.LowerBodyColor1, mercenaryUnit.LowerBodyColor2, mercenaryUnit.LowerBodyColor3);
		SetMaterialColorAlsoOnChildren(LowerBody03, mercenaryUnit.LowerBodyColor1, mercenaryUnit.LowerBodyColor2, mercenaryUnit.LowerBodyColor3);
		SetMaterialColorAlsoOnChildren(LowerBody04, mercenaryUnit.LowerBodyColor1, mercenaryUnit.LowerBodyColor2, mercenaryUnit.LowerBodyColor3);

		// The head is tinted on _ColorTintB only, and the hair and moustache on _ColorTintR only.
		Head01.GetComponent<Renderer>().material.SetColor("_ColorTintB", mercenaryUnit.HeadColor);

		Hair01.GetComponent<Renderer>().material.SetColor("_ColorTintR", mercenaryUnit.HairColor);
		Hair02.GetComponent<Renderer>().material.SetColor("_ColorTintR", mercenaryUnit.HairColor);
		Hair03.GetComponent<Renderer>().material.SetColor("_ColorTintR", mercenaryUnit.HairColor);

		Moustache01.GetComponent<Renderer>().material.SetColor("_ColorTintR", mercenaryUnit.MoustacheColor);

		Material newMaterial = UpperBody02.GetComponent<Renderer>().materials[0];
		UpperBody02.GetComponent<Renderer>().material = newMaterial;
	}

	/// <summary>
	/// Rolls a random soldier look. One index per palette is shared by every tinted part, so the
	/// outfit's colours match.
	/// </summary>
	private void SetupRandomMercenary(Gender gender)
	{
		int colorB = UnityEngine.Random.Range(0, ColorB.Length);
		int colorR = UnityEngine.Random.Range(0, ColorR.Length);
		int colorG = UnityEngine.Random.Range(0, ColorG.Length);

		// Integer Random.Range excludes its upper bound, so haveCap is 0 to 4. For CIA, 1 gives a
		// beret, 2 a common helmet, 3 an Altyn helmet, 4 an open Altyn helmet and 0 no headgear.
		// For Blue only 1 counts: a cap, plus an even chance each of glasses and a radio.
		int haveCap = UnityEngine.Random.Range(0, 5);

		if (team == UnitFaction.Blue)
		{
			Head01.SetActive(true);
			Head01.GetComponent<Renderer>().material.SetColor("_ColorTintB", ColorB[colorB]);
		}

		if(team == UnitFaction.Blue && haveCap ==1)
		{
			Cap.SetActive(true);
			int isWearingGlasses = UnityEngine.Random.Range(0, 2);
			int isWearingRadio = UnityEngine.Random.Range(0, 2);
			if (isWearingGlasses == 1)
			{
				ProtectiveGlasses.SetActive(true);
			}
			if (isWearingRadio == 1)
			{
				this.Radio.SetActive(true);
			}
		}
	
		// CIA units always get the arm patch and a mask tinted with the B colour.
		if (team == UnitFaction.CIA)
		{
			Mask.SetActive(true);
			Mask.GetComponent<Renderer>().material.SetColor("_ColorTintB", ColorB[colorB]);
			ArmPatch.SetActive(true);
		}

		if (team == UnitFaction.CIA && haveCap == 1)
		{
			Baret.SetActive(true);
		}		

		if (team == UnitFaction.CIA && haveCap == 2)
		{
			CommonHelmet.SetActive(true);
			CommonHelmet.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorR[colorR]);
			CommonHelmet.GetComponent<Renderer>().material.SetColor("_ColorTintG", ColorG[colorG]);
			CommonHelmet.GetComponent<Renderer>().material.SetColor("_ColorTintB", ColorB[colorB]);
		}

		if (team == UnitFaction.CIA && haveCap == 3)
		{
			AltynHelmet.SetActive(true);
			AltynHelmet.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorR[colorR]);
			AltynHelmet.GetComponent<Renderer>().material.SetColor("_ColorTintG", ColorG[colorG]);
			AltynHelmet.GetComponent<Renderer>().material.SetColor("_ColorTintB", ColorB[colorB]);
		}
		if (team == UnitFaction.CIA && haveCap == 4)
		{
			AltynHelmetOpen.SetActive(true);
			AltynHelmetOpen.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorR[colorR]);
			AltynHelmetOpen.GetComponent<Renderer>().material.SetColor("_ColorTintG", ColorG[colorG]);
			AltynHelmetOpen.GetComponent<Renderer>().material.SetColor("_ColorTintB", ColorB[colorB]);
		}

		// Values 0 to 2 pick the first three upper bodies; UpperBody04 is never chosen here.
		int randomUpperBody = UnityEngine.Random.Range(0, 3);

		if(randomUpperBody == 0)
		{
			UpperBody01.SetActive(true);
			SetMaterialColorAlsoOnChildren(UpperBody01, ColorR[colorR], ColorG[colorG], ColorB[colorB]);
		}
		if(randomUpperBody == 1)
		{
			UpperBody02.SetActive(true);
			SetMaterialColorAlsoOnChildren(UpperBody02, ColorR[colorR], ColorG[colorG], ColorB[colorB]);
		}
		if(randomUpperBody == 2)
		{
			UpperBody03.SetActive(true);
			SetMaterialColorAlsoOnChildren(UpperBody03, ColorR[colorR], ColorG[colorG], ColorB[colorB]);
		}

		// Fixed at 0, so LowerBody01 is the lower body in this path.
		int randomLowerBody = 0;

		if (randomLowerBody == 0)
		{
			LowerBody01.SetActive(true);
			SetMaterialColorAlsoOnChildren(LowerBody01, ColorR[colorR], ColorG[colorG], ColorB[colorB]);
		}

		// Gives an even chance of showing the Kevlar vest.
		int haveFirstAid = UnityEngine.Random.Range(0, 2);
		if(haveFirstAid == 1)
		{			
			KevlarVest.SetActive(true);
		}
	}

	/// <summary>
	/// Rolls a civilian look: upper body 01 or 02, always LowerBody04 and the head, and an even
	/// chance of a moustache for males. It then adds one of three hairstyles or two hats.
	/// </summary>
	private void SetupRandomNPC(Gender gender)
	{
		int colorB = UnityEngine.Random.Range(0, ColorB.Length);
		int colorR = UnityEngine.Random.Range(0, ColorR.Length);
		int colorG = UnityEngine.Random.Range(0, ColorG.Length);
		int colorHair = UnityEngine.Random.Range(0, ColorHair.Length);

		int randomUpperBody = UnityEngine.Random.Range(0, 2);

		if(randomUpperBody == 0)
		{
			UpperBody01.SetActive(true);
			SetMaterialColorAlsoOnChildren(UpperBody01, ColorR[colorR], ColorG[colorG], ColorB[colorB]);
		}
		if(randomUpperBody == 1)
		{
			UpperBody02.SetActive(true);
			SetMaterialColorAlsoOnChildren(UpperBody02, ColorR[colorR], ColorG[colorG], ColorB[colorB]);
		}

		LowerBody04.SetActive(true);
		SetMaterialColorAlsoOnChildren(LowerBody04, ColorR[colorR], ColorG[colorG], ColorB[colorB]);

		Head01.SetActive(true);
		Head01.GetComponent<Renderer>().material.SetColor("_ColorTintB", ColorB[colorB]);
	
		if(gender == Gender.Male)
		{
			int haveMoustache = UnityEngine.Random.Range(0, 2);
			if(haveMoustache == 1)
			{
				Moustache01.SetActive(true);
				Moustache01.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorHair[colorHair]);
			}
		}

		// Values 0 to 2 show a hairstyle tinted with the hair colour; 3 and 4 show a hat and leave
		// all hair hidden.
		int randomHair = UnityEngine.Random.Range(0, 5);

		if(randomHair == 0)
		{
			Hair01.SetActive(true);
			Hair01.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorHair[colorHair]);
		}
		else if(randomHair == 1)
		{
			Hair02.SetActive(true);
			Hair02.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorHair[colorHair]);
		}
		else if(randomHair == 2)
		{
			Hair03.SetActive(true);
			Hair03.GetComponent<Renderer>().material.SetColor("_ColorTintR", ColorHair[colorHair]);
		}
		else if(randomHair == 3)
		{
			Hat01.SetActive(true);
		}
		else if(randomHair == 4)
		{
			Hat02.SetActive(true);
		}	
	}

	/// <summary>
	/// Sets the three tint colours on the object's renderer and on each direct child; grandchildren
	/// are not visited. Each of these objects needs a Renderer. Reading Renderer.material gives the
	/// renderer its own material instance, so other objects sharing the material keep their
	/// colours.
	/// </summary>
	private void SetMaterialColorAlsoOnChildren(GameObject go, Color colorR, Color colorG, Color colorB)
	{
		go.GetComponent<Renderer>().material.SetColor("_ColorTintR", colorR);
		go.GetComponent<Renderer>().material.SetColor("_ColorTintG", colorG);
		go.GetComponent<Renderer>().material.SetColor("_ColorTintB", colorB);
		foreach (Transform child in go.transform)
		{
			child.gameObject.GetComponent<Renderer>().material.SetColor("_ColorTintR", colorR);
			child.gameObject.GetComponent<Renderer>().material.SetColor("_ColorTintG", colorG);
			child.gameObject.GetComponent<Renderer>().material.SetColor("_ColorTintB", colorB);
		}
	}

	private void CallSanta()
	{
		Debug.LogError("Some code broke in the character customizer script but remain calm, we've called Santa.");
	}
}
