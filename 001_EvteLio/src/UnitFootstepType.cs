/*
 * Holds one unit type's footstep clips by material, where each material holds one clip list per
 * foot, indexed by ActiveFoot. GetSound picks a random clip for the given foot and falls back to
 * the default material when the material is unknown.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitFootstepType
{

    public string DefaultMaterial
    {
        get;
        private set;
    }

    public string UnitType;
    private Dictionary<string, List<List<AudioClip>>> Materials;
    public UnitFootstepType(string aType)
    {
        Materials = new Dictionary<string, List<List<AudioClip>>>();
        DefaultMaterial = string.Empty;
        UnitType = aType;
    }

    public Dictionary<string, List<List<AudioClip>>> GetMaterials()
    {
        return Materials;
    }

    public AudioClip GetSound(string material, ActiveFoot activeFoot)
    {
        int rnd = 0;
        if (Materials.ContainsKey(material))
        {
            // Random.Range with int arguments excludes the upper bound, so with 3 clips rnd is 0,
            // 1 or 2.
            rnd = Random.Range(0, Materials[material][(int)activeFoot].Count);
            return Materials[material][(int)activeFoot][rnd];
        }
        else
        {
            rnd = Random.Range(0, Materials[DefaultMaterial][(int)activeFoot].Count);
            return Materials[DefaultMaterial][(int)activeFoot][rnd];
        }


    }


    public void AddMaterial(string id, List<List<AudioClip>> sounds)
    {
        AddMaterial(id, sounds, false);
    }

    public void AddMaterial(string id, List<List<AudioClip>> sounds, bool isDefaultMaterial)
    {
        if (isDefaultMaterial)
        {
            // A second default only logs an error; the later id then replaces the earlier one as
            // the default.
            if (DefaultMaterial != string.Empty)
            {
                Debug.LogError("UnitFootstep." + UnitType + ": Multiple default materials! " + id + " currently set as default.");
            }
            DefaultMaterial = id;
        }
        // A duplicate id makes Dictionary.Add throw an ArgumentException.
        Materials.Add(id, sounds);
    }
}
