/*
 * Loads combat sound lists from an XML resource at Awake and plays a random clip for an event
 * through AudioHandler. Each event node names its clips in sfx children and may name one unit
 * type. PlaySFX plays only when the requested unit type equals the one stored for that event.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using GarroTix.Core;
using System;

public class CombatSFXModule : MonoBehaviour {
    public static CombatSFXModule Instance;
    private readonly string combatSFXFile = "Data/AudioSystem/CombatSFX_Load";
    private readonly string combatSFXClipLocation = ("AudioSystem/CombatSFX/");
    private Dictionary<string, List<AudioClip>> sfxSounds;
    private Dictionary<string, string> unitHasSfxForEvents;
    
	void Awake () 
    {
        // Only the first component to wake becomes Instance and loads the data; any later one
        // keeps null tables.
        if (Instance == null)
        {
            Instance = this;
            unitHasSfxForEvents = new Dictionary<string, string>();
            sfxSounds = new Dictionary<string, List<AudioClip>>();
            LoadXML();
        }
	}

    private void LoadXML()
    {
        XmlDocument xmlDoc = Storage.LoadXmlResource(combatSFXFile);

        XmlNode rootNode = xmlDoc.DocumentElement;
        XmlNodeList eventNodes = rootNode.SelectNodes("event");

        foreach (XmlNode eventNode in eventNodes)
        {
            // An event node without a name attribute throws here, and a repeated name throws at
            // the Add below.
            string eventName = eventNode.Attributes["name"].InnerText;
            List<AudioClip> tempEvent = new List<AudioClip>();
            XmlNodeList sfxNodes = eventNode.SelectNodes("sfx");

            tempEvent.AddRange(LoadClipsForEvent(sfxNodes));
            sfxSounds.Add(eventName, tempEvent);

            if (eventNode.Attributes["unit"] != null)
            {
                string unitType = eventNode.Attributes["unit"].InnerText;
                // Each event stores at most one unit type. An event without one never passes
                // HasCombatSFXForUnit.
                unitHasSfxForEvents.Add(eventName, unitType);
            }
        }
    }

    //loads the soundclips for one event.
    private List<AudioClip> LoadClipsForEvent(XmlNodeList sfxList)
    {
        AudioClip tempClip = null;
        List<AudioClip> tempList = new List<AudioClip>();

        //loop "sfx" nodes, load sound, add to list.
        foreach (XmlNode sfxNode in sfxList)
        {
            tempClip = Resources.Load(combatSFXClipLocation + sfxNode.InnerText) as AudioClip;
            if (tempClip == null)
            {
                Debug.LogError("CombatSFXController.LoadClipFromName could not load " + sfxNode.Name + "! File: " + sfxNode.InnerText);
            }
            // Clips that fail to load are still added as null. Picking one later makes
            // AudioHandler log a null-clip error instead of playing.
            tempList.Add(tempClip);
        }
        return tempList;
    }

    bool HasCombatSFXForUnit(string eventName, string unitType)
    {
        if(unitHasSfxForEvents.ContainsKey(eventName))
        {
            if(unitHasSfxForEvents[eventName] == unitType)
            {
                return true;
            }
        }

        return false;
    }

    AudioClip GetRandomSFXForEvent(string eventName)
    {
        if(sfxSounds.ContainsKey(eventName))
        {
            if(sfxSounds[eventName].Count == 0) { return null; }
            // The integer Random.Range excludes its upper bound, so a count of 3 picks index 0, 1
            // or 2.
            return sfxSounds[eventName][UnityEngine.Random.Range(0, sfxSounds[eventName].Count)];
        }

        return null;
    }

    /// <summary>
    /// Forces a garbage collection, waits for finalizers, then asks Unity to unload assets nothing
    /// references.
    /// </summary>
    static void CleanMemory()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Resources.UnloadUnusedAssets();
    }

    public void PlaySFX(string eventName, string unitType, Transform transform)
    {
        if (HasCombatSFXForUnit(eventName, unitType))
        {
            // The clip plays at the transform's position at call time and does not follow it
            // afterwards.
            AudioHandler.Instance.PlayAudio(GetRandomSFXForEvent(eventName), transform.position);
        }
    }

    protected void OnDestroy()
    {
        Instance = null;
    }
}
