/*
 * Ties an EventTrigger to a scene object and to the tile zones it watches. On save it writes the
 * base asset data, the trigger's fields and the merged tile coordinates of all zones. On load it
 * restores the trigger and, for zone-enter triggers, rebuilds the tile list as plain coordinates.
 * Destroying the object unregisters the trigger from GameLogicManager.
 */
using EvteLio.Tx.View;
using System.Collections.Generic;
using EvteLio.Tx.JObjectSerialization;
using UnityEngine;

namespace EvteLio.Tx.GameLogic
{
    public class TriggerView : AssetView
    {
        public EventTrigger trigger;
        public TileZone[] tileZones;
        public TileZone.TilePosition[] tilePositions;

        protected void Awake()
        {
            // Gives the trigger a link back to this view; the trigger must already exist when
            // Awake runs.
            trigger.view = this;
        }

        protected void Destroy()
        {
            GameLogicManager.Instance.UnregisterTrigger(trigger);
        }

        private void OnDestroy()
        {
            Destroy();
        }

        public override Dictionary<string, object> Serialize()
        {
            var output = base.Serialize();

            trigger.Serialize(output);
            List<int[]> tiles = new List<int[]>();
            foreach (var tileZone in tileZones)
            {
                if(tileZone == null)
                    continue;
                var tpos = tileZone.GetTilePositions();
                foreach (var tilePos in tpos)
                {
                    // The linear search drops tiles where zones overlap, so two zones both
                    // covering (3, 4) store it once. Each entry is an [x, z] pair.
                    if (tiles.Find(item => item[0] == tilePos.x && item[1] == tilePos.z) == null) tiles.Add(new int[] { tilePos.x, tilePos.z });
                }
            }
            // Tiles are written for every event type, but Deserialize reads them back only for
            // OnZoneEnter.
            output.Add("tiles", tiles);

            return output;
        }

        public override void Deserialize(JObject data)
        {
            base.Deserialize(data);
            // Must come before the check below, which depends on the eventType this call reads.
            trigger.Deserialize(data);
            if (trigger.eventType == EventType.OnZoneEnter)
            {
                var tiles = data.GetArray("tiles");
                // Only tilePositions is rebuilt, one per stored [x, z] pair; tileZones stays as it
                // was.
                tilePositions = new TileZone.TilePosition[tiles.arrayValues.Count];
                for (int i = 0; i < tilePositions.Length; i++)
                {
                    var tilePos = tiles.GetArray(i);
                    TileZone.TilePosition tp = new TileZone.TilePosition(tilePos.GetValue(0).AsInt(), tilePos.GetValue(1).AsInt());
                    tilePositions[i] = tp;
                }
            }
        }

        void OnDrawGizmos()
        {
            if (trigger.eventType == EventType.OnZoneEnter)
            {
                Gizmos.color = Color.green;
                foreach (var tileZone in tileZones)
                {
                    if(tileZone == null)
                        continue;
                    Gizmos.DrawLine(transform.position, tileZone.transform.position);
                }
            }
        }
    }
}
