using UnityEngine;
using GarroTix.Core;
using System.Xml;
using System.Collections.Generic;

using EvteLio.SpaceHulk.Audio;

/// <summary>
/// Handles footstep sounds for the game.
/// At runtime it loads in data from a XML file thatlists the differnet unit types, the different materials they can walk on and the sound lists for each of them.
/// Each list consists of files, and the module will pick one at random to play, to accomodate that the units may be identical.
/// Accessor.
/// </summary>
public class FootstepModule : MonoBehaviour
{
    public static FootstepModule Instance;
#pragma warning disable 414
    List<UnitFootstepType> footStepSounds;
    /// <summary>
    /// Stores the global volume level of footsteps in the game.
    /// Can be modified through editor.
    /// </summary>
    public float footstepVolume = 0.5f;
    /// <summary>
    /// Location of file to be loadeD!!!
    /// </summary>
    readonly string footStepFile = "Data/AudioSystem/Footstep_Load";
#pragma warning restore 414

    /// <summary>
    /// Sets the instance, intializes variables and loads in the xml to map sounds.
    /// </summary>
    void Start()
    {
        // A duplicate only logs and then takes over Instance, loading its own copy of the data.
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of FootstepModule");
        }
        Instance = this;
        footStepSounds = new List<UnitFootstepType>();
        // Loading happens in Start, so footstep requests made before this frame's Start find no
        // units.
        LoadXML();
    }

    /// <summary>
    /// sets instance to null'
    /// </summary>
    protected void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Requests to play a left (random) footstep sound. Accessor.
    /// </summary>
    /// <param name="unitType">Unit Type: ID for therecord. Listed in XM file.</param>
    /// <param name="material">Material ID: Material type walked on.</param>
    public void PlayLeftFootStep(string unitType, string material, Transform obj)
    {
        PlayFootStep(unitType, material, ActiveFoot.LEFT, obj);
    }

    /// <summary>
    /// Requests to play a right (random) footstep sound. Accessor.
    /// </summary>
    /// <param name="unitType">Unit Type: ID for therecord. Listed in XM file.</param>
    /// <param name="material">Material ID: Material type walked on.</param>
    public void PlayRightFootStep(string unitType, string material, Transform obj)
    {
        PlayFootStep(unitType, material, ActiveFoot.RIGHT, obj);
    }

    /// <summary>
    /// Requests to play either left or right (random) footstep sound. Accessor.
    /// Ka-Pow!
    /// </summary>
    /// <param name="unitType">Unit Type: ID for therecord. Listed in XM file.</param>
    /// <param name="material">Material ID: Material type walked on.</param>
    /// <param name="activeFoot">Left or right step.</param>
    public void PlayFootStep(string unitType, string material, ActiveFoot activeFoot, Transform obj)
    {
        PlayFootStep(unitType, material, activeFoot, obj, Vector2.zero);
    }

    public void PlayFootStep(string unitType, string material, ActiveFoot activeFoot, Transform obj, Vector2 minMaxPitch)
    {
        foreach (UnitFootstepType footstep in footStepSounds)
        {
            // Every entry with a matching unit type plays, so a unit type listed twice plays two
            // sounds.
            if (footstep.UnitType == unitType)
            {
                AudioProperties prop = new AudioProperties();
                prop.MinMaxPitch = minMaxPitch;
                // The requested volume; the channel caps it at the SFX setting.
                prop.Volume = SystemSettings.Instance.SfxVolume * footstepVolume;
                // Without a transform the step plays at the pool container's origin.
                Vector3 position = obj != null ? obj.position : Vector3.zero;
                AudioHandler.Instance.PlayAudio(footstep.GetSound(material, activeFoot), position, false, prop);
            }
        }
    }

    /// <summary>
    /// Loads the Footstep's $readonly$ configuration: footStepFile.
    /// This functions uses TX Engine functions.
    /// </summary>
    void LoadXML()
    {
        XmlDocument xmlDoc = Storage.LoadXmlResource(footStepFile);
        
        XmlNode rootNode = xmlDoc.DocumentElement;
        XmlNodeList unitNodes = rootNode.SelectNodes("unitType");

        foreach (XmlNode unitNode in unitNodes)
        {
            footStepSounds.Add(ForEachUnitType(unitNode));
        }
    }

    /// <summary>
    /// ForEach UnitType in the Footstep Configuration File (XML) we need to load and create the static glue (UnitFootstepType class).
    /// </summary>
    /// <param name="aUnitNode">Current unitType XML node</param>
    /// <returns>a constructed and poopulated UnitFootstepType class based on the XmlNode</returns>
    UnitFootstepType ForEachUnitType(XmlNode aUnitNode)
    {
        bool defaultMaterial = false;
        UnitFootstepType unitFootstep = new UnitFootstepType(aUnitNode.Attributes["name"].InnerText);

        XmlNodeList materialNodes = aUnitNode.SelectNodes("material");

        foreach (XmlNode matNode in materialNodes)
        {
            // Only the presence of the attribute matters; default="false" still marks the material
            // as the default.
            defaultMaterial = (matNode.Attributes["default"] != null) ? true : false;
            unitFootstep.AddMaterial(matNode.Attributes["name"].InnerText, ForEachMaterial(matNode), defaultMaterial);
        }

        // Compared with string.Empty, so a null DefaultMaterial would not be reported here.
        if (unitFootstep.DefaultMaterial == string.Empty)
        {
            Debug.LogError("FootstepModule.LoadXML.ForEachUnitType " + unitFootstep.UnitType + ": No default material set!");
        }

        return unitFootstep;
    }

    /// <summary>
    /// Called in ForEach UnitType, returns list of material (list), for left and right foot.
    /// </summary>
    /// <param name="aMaterial">current material XML node</param>
    /// <returns>a list of material (list)</returns>
    List<List<AudioClip>> ForEachMaterial(XmlNode aMaterial)
    {
        XmlNodeList xmlNodeList = aMaterial.SelectNodes("left");
        List<AudioClip> left = LoadAudio(xmlNodeList);
        xmlNodeList = aMaterial.SelectNodes("right");
        List<AudioClip> right = LoadAudio(xmlNodeList);
        List<List<AudioClip>> footsteps = new List<List<AudioClip>>();
        // The order matters: left is index 0 and right is index 1.
        footsteps.Add(left);
        footsteps.Add(right);
        return footsteps;
    }

    /// <summary>
    /// Loads the sound files listed in the given XML nodes.
    /// </summary>
    /// <param name="aNodeList">The current XML node to load data from</param>
    /// <returns>A list of loaded Footstep Sounds.</returns>
    List<AudioClip> LoadAudio(XmlNodeList aNodeList)
    {
        AudioClip tempClip = null;
        List<AudioClip> tempList = new List<AudioClip>();
        //loop nodes in "left"/"right", load sound, cache soundfile, add to list.
        foreach (XmlNode node in aNodeList)
        {
            tempClip = Resources.Load(node.InnerText) as AudioClip;
            if (tempClip == null)
            {
                Debug.LogError("FootstepModule.LoadXML could not load " + node.Name + "! File: " + node.InnerText);
            }
            // Clips that fail to load are added as null, so the random pick for a foot can return
            // null.
            tempList.Add(tempClip);
        }
        return tempList;
    }
}
