/*
 * Wraps an item kit as a serializable unit item. The constructor copies the kit's Id and Name, and
 * the kit itself is fetched again by Id from the shared items loader when it is first read.
 */
using System;
using System.Runtime.Serialization;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;

namespace Evtelio.JAF.Items
{
    [Serializable]
    public class JAFUnitItem : UnitItem
    {
        private ItemKit _kit;

        protected JAFUnitItem(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public JAFUnitItem(ItemKit kit)
        {
            this.Id = kit.Id;
            this.Name = kit.Name;
        }


        /// <summary>
        /// The constructor does not keep the kit, so the first read looks it up by Id and caches
        /// it; a null lookup is logged, returned as null and retried on the next read.
        /// </summary>
        public ItemKit Kit
        {
            get
            {
                if (this._kit == null)
                {
                    this._kit = ItemsLoader.Instance.ItemKits[this.Id];
                }
                if (this._kit == null)
                {
                    Debug.LogError("Cannot find itemKit  with id: " + this.Id);
                    return null;
                }
                return this._kit;
            }
        }

        public new JAFUnit GetUnit()
        {
            // The as-cast gives null when the base unit is not a JAFUnit.
            return base.GetUnit() as JAFUnit;
        }

        public virtual void InitValues()
        {
        }

        /// <summary>
        /// The zero cost here and the empty InitValues are defaults for subclasses to override.
        /// </summary>
        public virtual int ApCost
        {
            get
            {
                return 0;
            }
        }
    }
}
