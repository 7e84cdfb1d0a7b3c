/*
 * Extends Trigger with one of the listed event kinds and carries that kind through serialization
 * alongside the base trigger fields.
 */
using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;

namespace EvteLio.Tx.GameLogic
{
    public enum EventType
    {
        OnZoneEnter,
        OnActivate,
        OnGameStart,
        OnSectorLoad,
        OnSectorUnload,
        OnSectorClear,
        OnUnitKilled
    }

    [System.Serializable]
    public class EventTrigger : Trigger
    {
        public TriggerView view;

        public EventType eventType = EventType.OnZoneEnter;

        public EventTrigger() : base()
        {

        }

        public override void Serialize(Dictionary<string, object> data)
        {
            base.Serialize(data);
            data.Add("eventType", eventType);
        }

        public override void Deserialize(JObject data)
        {
            // Read before base.Deserialize, which registers the trigger with GameLogicManager, so
            // the kind is already set when registration happens.
            eventType = data.GetValue("eventType").As<EventType>();
            base.Deserialize(data);
        }
    }
}
