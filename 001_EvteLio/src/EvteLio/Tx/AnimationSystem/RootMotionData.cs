/*
 * Holds a static table of movement paths across one tile, indexed by the direction a unit enters
 * from and the direction it leaves by. Init must run before any lookup. It loads the 8 by 8
 * sampled paths from RootMotionData.json, scales each [x, z] point by the tile size and sums the
 * segment lengths. It then fills row and column 8 with straight paths between the tile centre and
 * each edge. GetPos turns a fraction, or a speed and a time, into a point on a path relative to
 * the tile centre.
 */
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using EvteLio.Tx;
using EvteLio.Tx.JObjectSerialization;

namespace EvteLio.Tx.AnimationSystem
{
    public class RootMotionData
    {
        /// <summary>
        /// Rows are the start index and columns the end index; Destroy nulls the table and Init
        /// rebuilds it.
        /// </summary>
        private static RootMotionData[,] tiles = new RootMotionData[9, 9];
        public Vector3[] nodes;
        public float totalLength { get; private set; }
        private static Vector3 tileSize;

        public RootMotionData() { }
        public RootMotionData(Vector3 start, Vector3 end)
        {
            nodes = new Vector3[2];
            // Scales by the static tileSize, so this constructor gives correctly scaled nodes only
            // after Init has stored it.
            nodes[0] = Vector3.Scale(start, tileSize);
            nodes[1] = Vector3.Scale(end, tileSize);
            totalLength = Vector3.Distance(nodes[0], nodes[1]);
        }

        public static void Init(Vector3 tileSize)
        {
            if (tiles == null)
                tiles = new RootMotionData[9, 9];
            // A filled first entry means the table is already loaded, so repeated calls do
            // nothing.
            if (tiles[0, 0] != null)
                return;

            RootMotionData.tileSize = tileSize;
            JArray jsonObject;
            using (StreamReader streamreader = File.OpenText(Application.streamingAssetsPath + "/Core/RootMotionData.json"))
            {
                JsonReader reader = new JsonTextReader(streamreader);
                // Moves the reader onto the opening token of the array before it is parsed.
                reader.Read();
                jsonObject = JObject.DeserializeArray(reader);
            }

            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    JArray index = (JArray)((JArray)jsonObject.arrayValues[x]).arrayValues[y];

                    RootMotionData newData = new RootMotionData();
                    newData.nodes = new Vector3[index.arrayValues.Count];
                    float total = 0;

                    for (int i = 0; i < newData.nodes.Length; i++)
                    {
                        JArray value = (JArray)index.arrayValues[i];


                        // Each entry is an [x, z] pair, as AlongList writes it, placed on the
                        // ground plane and scaled.
                        newData.nodes[i] = Vector3.Scale(new Vector3(value.GetValue(0).AsFloat(), 0f, value.GetValue(1).AsFloat()), tileSize);
                        if (i > 0) total += Vector3.Distance(newData.nodes[i - 1], newData.nodes[i]);
                    }

                    newData.totalLength = total;
                    tiles[x, y] = newData;
                }
            }

            // Half a tile is 0.5 before scaling. Row 8 runs from an edge to the centre, column 8
            // runs from the centre out, and [8, 8] is a zero-length path.
            tiles[0, 8] = new RootMotionData(new Vector3(0, 0, 0.5f), new Vector3(0, 0, 0)); //St
            tiles[1, 8] = new RootMotionData(new Vector3(0.5f, 0, 0.5f), new Vector3(0, 0, 0)); //SWt
            tiles[2, 8] = new RootMotionData(new Vector3(0.5f, 0, 0), new Vector3(0, 0, 0)); //Wt
            tiles[3, 8] = new RootMotionData(new Vector3(0.5f, 0, -0.5f), new Vector3(0, 0, 0)); //NWt
            tiles[4, 8] = new RootMotionData(new Vector3(0, 0, -0.5f), new Vector3(0, 0, 0)); //Nt
            tiles[5, 8] = new RootMotionData(new Vector3(-0.5f, 0, -0.5f), new Vector3(0, 0, 0)); //NEt
            tiles[6, 8] = new RootMotionData(new Vector3(-0.5f, 0, 0), new Vector3(0, 0, 0)); //Et
            tiles[7, 8] = new RootMotionData(new Vector3(-0.5f, 0, 0.5f), new Vector3(0, 0, 0)); //SEt

            tiles[8, 0] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(0, 0, 0.5f)); //St
            tiles[8, 1] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(0.5f, 0, 0.5f)); //SWt
            tiles[8, 2] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(0.5f, 0, 0)); //Wt
            tiles[8, 3] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(0.5f, 0, -0.5f)); //NWt
            tiles[8, 4] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(0, 0, -0.5f)); //Nt
            tiles[8, 5] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(-0.5f, 0, -0.5f)); //NEt
            tiles[8, 6] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(-0.5f, 0, 0)); //Et
            tiles[8, 7] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(-0.5f, 0, 0.5f)); //SEt
            tiles[8, 8] = new RootMotionData(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
        }


        public static void Destroy()
        {
            tiles = null;
        }


        public static RootMotionData GetTileDataByDirection(Direction start, Direction end)
        {
            return tiles[(int)start, (int)end];
        }

        public static Vector3 GetPos(float percent, Direction start, Direction end)
        {
            RootMotionData data = GetTileDataByDirection(start, end);
            return data.GetPos(percent);
        }

        public static Vector3 GetPos(float speedSecond, float time, Direction start, Direction end)
        {
            RootMotionData data = GetTileDataByDirection(start, end);
            return data.GetPos(speedSecond, time);
        }

        public Vector3 GetPos(float speedSecond, float time)
        {
            // Converts distance travelled into a fraction of the path: speed 1 for 0.5 seconds on
            // a path 2 long gives 0.25.
            return GetPos((speedSecond * time) / totalLength);
        }

        public Vector3 GetPos(float percent)
        {
            if (percent <= 0f)
                return nodes[0];
            else if (percent >= 1f)
                return nodes[nodes.Length - 1];

            // Spreads the fraction evenly over segments, not by segment length: five nodes at 0.6
            // give 4 times 0.6, so 2.4, which is segment 2 at t 0.4.
            int startNodeIndex = Mathf.FloorToInt((nodes.Length - 1) * percent);
            float t = ((nodes.Length - 1) * percent) - startNodeIndex;
            return Vector3.Lerp(nodes[startNodeIndex], nodes[startNodeIndex + 1], t);
        }

        public static float GetRelativeAngle(Direction start, Direction end)
        {
            // Centre at either end counts as no turn; leaving by the side the unit entered from is
            // a full 180-degree turn back.
            if (end == Direction.Center || start == Direction.Center)
                return 0f;

            if (end == start)
                return 180;

            // The start side is flipped by 180 to get the heading on entry: start 0 and end 2 give
            // 90 minus 180, so -90. The result is not wrapped, so start 7 to end 0 gives -495.
            float startAngle = ((int)start) * 45 + 180;
            float endAngle = ((int)end) * 45;
            return endAngle - startAngle;
        }
    }
}
