using System;
using System.Collections;
using System.Runtime.Serialization;
using EvteLio.Tx.Entities.Units;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// An item held in an ObjectContainer. Id names the item kind (items of one Id share a group in
    /// the container); the unit is the holder of the container the item is in.
    /// </summary>
    [Serializable]
    public class UnitItem : ISerializable
    {
        private string id;
        private string name;
        [NonSerialized]
        private ObjectContainer container;

        public UnitItem()
        {
        }

        /// <summary>
        /// The container is not stored; a restored item gets it back when it is added to one.
        /// </summary>
        protected UnitItem(SerializationInfo info, StreamingContext context)
        {
            id = info.GetString("id");
            name = info.GetString("name");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("id", id);
            info.AddValue("name", name);
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The unit holding the item, or null when it lies in no unit's container.
        /// </summary>
        public GameUnit GetUnit()
        {
            return container == null ? null : container.GetUnit();
        }

        /// <summary>
        /// Tiles the item can be used on; a plain item has none.
        /// </summary>
        public virtual ArrayList GetAvailableTiles()
        {
            return new ArrayList();
        }

        public void AssignContainer(ObjectContainer container)
        {
            this.container = container;
        }

        public void RemoveContainer()
        {
            this.container = null;
        }

        /// <summary>
        /// A copy of the item in no container.
        /// </summary>
        public object Clone()
        {
            UnitItem copy = (UnitItem)MemberwiseClone();
            copy.container = null;
            return copy;
        }
    }
}
