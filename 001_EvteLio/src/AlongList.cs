/*
 * Samples root-motion paths for all 64 pairs of eight start and eight end directions and saves
 * them as JSON. Start walks the grid one pair per frame. For each pair, Show activates one bases
 * prefab, turns it to the start direction and follows its chain of AnimCurveTest markers, adding
 * the x and z of each kept marker to dataList. The grid is then written to
 * Core/RootMotionData.json under the streaming assets path, the file RootMotionData.Init reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

public class AlongList : MonoBehaviour
{

    public Transform[] bases;
    Transform current;

    string output;
    List<float[]>[,] dataList;

    int rotation = 3;

    IEnumerator Start()
    {
        dataList = new List<float[]>[8, 8];
        Debug.L("HJKL---");
        current = bases[0];
        current.gameObject.SetActive(true);
        current.eulerAngles = new Vector3(0, rotation * 45, 0);
        output = string.Empty;
        for (int start = 0; start < 8; start++)
        {
            output += "\n{";

            for (int end = 0; end < 8; end++)
            {
                output += " {\n\t\t\t";

                dataList[start, end] = new List<float[]>();
                // The base is picked by the turn between the two directions and rotated by start
                // plus four steps, so start 2 and end 5 show bases[3] at 270 degrees.
                Show((start + 4) % 8, (end - start + 8) % 8, start, end);
                yield return 1;
                output += "\n\t},";
            }

            output = output.Substring(0, output.Length - 1);
            output += " },";
        }
        output = output.Substring(0, output.Length - 1);

        using (StreamWriter file = File.CreateText(Application.streamingAssetsPath + "/Core/RootMotionData.json"))
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(file, dataList);
        }
    }

    void Show(int startIndex, int end, int sStart, int sEnd)
    {
        current.gameObject.SetActive(false);
        current = bases[end];
        current.gameObject.SetActive(true);
        current.eulerAngles = new Vector3(0, startIndex * 45, 0);

        Transform temp = current.FindChild("start");
        AnimCurveTest curve = temp.GetComponent<AnimCurveTest>();
        while (curve != null)
        {
            // Markers outside -0.55 to 0.55 on world x or z are hidden and left out of the data.
            if (curve.transform.position.x < -0.55f || curve.transform.position.z < -0.55f ||
                curve.transform.position.x > 0.55f || curve.transform.position.z > 0.55f)
            {
                curve.renderer.enabled = false;
            }
            else
            {
                curve.renderer.enabled = true;
                output += "{" + curve.transform.position.x.ToString("0.0##") + "f," + 
                                curve.transform.position.z.ToString("0.0##") + "f},";

                dataList[sStart, sEnd].Add(new float[] { curve.transform.position.x, curve.transform.position.z } );
            }

            // The walk ends at a marker with no next, or at one whose next has no AnimCurveTest.
            if (curve.next == null)
                curve = null;
            else
                curve = curve.next.GetComponent<AnimCurveTest>();
        }
        output = output.Substring(0, output.Length - 1);
    }
}
