/*
 * Holds a list of unit items plus an index that groups the same items by their string Id, and
 * every add and remove keeps the two in step. Adding an item sets its container to this one, but
 * only removal by id clears that link. An optional holder, assigned after construction, supplies
 * the Name and lets GetUnit treat the container as belonging to a unit. Clone, JoinFrom, MoveTo
 * and the minus operator are built on Add and Remove. Serialization writes the list and the
 * grouped index under fixed keys, and allowGlobal is never serialized.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Entities.Items;
using EvteLio.Tx.Serialization;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem {
	/// <summary>
	/// Базовый класс контейнера для юнитов, предметов, зоны действия, эффектов и т.д.
	/// </summary>
    [Serializable]
	public class ObjectContainer : ISerializable {

		private EvteLio.Tx.Entities.Items.IContainerHolder holder;
		[CustomSerialized]
		private List<UnitItem> objects = new List<UnitItem>();
        /// <summary>
        /// Maps each item Id to every item in objects that has that Id. A list can stay behind
        /// empty after removals, and GetObject and GetGroupedObjectsCount both treat it as absent.
        /// </summary>
        [CustomSerialized]
		private Dictionary<string, List<UnitItem>> groupedObjects = new Dictionary<string, List<UnitItem>>();
        private string name = "";

        [NonSerialized]
        private bool allowGlobal = false;

		#region Serialization & Creation

        protected ObjectContainer(SerializationInfo info, StreamingContext context) {
            SerializationHelper.Deserialize(this, info, context);
            // Keys must match those written by GetObjectData.
            this.objects = SerializationHelper.DeserializeList<UnitItem>(info, "objects");
            this.groupedObjects = SerializationHelper.DeserializeDictionaryList<string, UnitItem>(info, "groupedObjects");
        }

        public ObjectContainer() {

        }

        public ObjectContainer(string name) {
            SetName(name);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            SerializationHelper.Serialize(this, info, context);
            SerializationHelper.SerializeList<UnitItem>(info, "objects", objects);
            SerializationHelper.SerializeDictionaryList<string, UnitItem>(info, "groupedObjects", groupedObjects);
        }

        public void SetName(string name) {
            this.name = name;
        }

		#endregion

        #region Properties

        public bool AllowGlobal {
            get {
                return allowGlobal;
            }

            set {
                allowGlobal = value;
            }
        }

        public List<UnitItem> Objects {
            get {
                return objects;
            }
        }

        public Dictionary<string, List<UnitItem>> GroupedObjects {
            get {
                return groupedObjects;
            }
        }

        public EvteLio.Tx.Entities.Items.IContainerHolder Holder {
            get {
                return holder;
            }
        }

        /// <summary>
        /// When a holder is assigned, its Name takes precedence over the container's own name;
        /// OwnName always returns the stored one.
        /// </summary>
        public string Name {
            get {
                if (Holder == null) {
                    return name;
                }
                return Holder.Name;
            }
        }

        public string OwnName {
            get {
                return name;
            }
        }

        #endregion

		#region Add/Remove UnitItem

        /// <summary>
        /// Добавляет предмет с его естественным ИД в контейнер, но только если его там еще нет!
        /// Так будем отслеживать уникальные предметы и при перемещении их в контейнер ранее созданные перетирать.
        /// Либо если хотим перетирать, то использовать просто Remove +Add / MoveTo
        /// </summary>
        /// <param name="obj">AObject</param>
        public void Add(UnitItem obj) {
            // Contains uses UnitItem equality, so adding the same item again does nothing. A
            // different item with the same Id is still added and goes into the same group after
            // the first one.
            if (!this.objects.Contains(obj)) {
                this.objects.Add(obj);
                this.AddGroupedLink(obj);
                obj.AssignContainer(this);
            }
        }

        /// <summary>
        /// Удаляеи обьект из списка, т.е просто забыть об нем
        /// </summary>
        /// <param name="obj">AObject</param>
        public void Remove(UnitItem obj) {
            // Only forgets the item and leaves its container reference as it is. In MoveTo, the
            // target's Add then points the item at the new container.
            this.objects.Remove(obj);
            this.RemoveGroupedLink(obj);
        }

        /// <summary>
        /// Удаляет объект и убирает у объекта контейнер.
        /// </summary>
        /// <param name="id"></param>
        public void Remove(string id) {
            // Resolves the id to the first item in its group, removes that item, and clears the
            // item's container. An unknown id is ignored.
            UnitItem obj = this.GetObject(id);
            if (obj != null) {
                this.Remove(obj);
                obj.RemoveContainer();
            }
        }

        public void Assign(IContainerHolder holder) {
            this.holder = holder;
        }

        public void Unasign() {
            this.holder = null;
        }

        /// <summary>
        /// Rebuilds the whole index from objects, in list order.
        /// </summary>
        private void RecreateGroupedObjects() {
            this.groupedObjects.Clear();
            foreach (UnitItem obj in this.objects) {
                this.AddGroupedLink(obj);
            }
        }

        private void AddGroupedLink(UnitItem obj) {
            List<UnitItem> obs = null;
            // The first item with a given Id creates the group list and later items append to it,
            // so the order within a group follows insertion order.
            if (!this.groupedObjects.ContainsKey(obj.Id)) {
                obs = new List<UnitItem>();
                this.groupedObjects[obj.Id] = obs;
            }
            else {
                obs = this.groupedObjects[obj.Id];
            }
            obs.Add(obj);
        }

        private void RemoveGroupedLink(UnitItem obj) {
            // The group list stays in the dictionary even when it becomes empty.
            if (this.groupedObjects.ContainsKey(obj.Id)) {
                List<UnitItem> obs = this.groupedObjects[obj.Id];
                obs.Remove(obj);
            }
        }

        public ObjectContainer Clone() {
            // Each item is cloned into a new container whose own name stays empty. The clone's
            // index is rebuilt from its list, and the clone shares the original's holder.
            ObjectContainer result = new ObjectContainer();
            foreach (UnitItem obj in this.objects) {
                result.Add(obj.Clone() as UnitItem);
            }
            result.RecreateGroupedObjects();
            result.Assign(this.Holder);
            return result;
        }

        #endregion

		#region public Methods

        public UnitItem GetObject(string id) {
            if (!this.groupedObjects.ContainsKey(id)) {
                return null;
            }
            // An empty group left behind by RemoveGroupedLink counts as missing.
            if (groupedObjects[id].Count == 0) {
                return null;
            }
            return this.groupedObjects[id][0] as UnitItem;
        }

        /// <summary>
        /// Считает, что этот контейнер принадлежит юниту.
        /// </summary>
        /// <returns></returns>
        public EvteLio.Tx.Entities.Units.GameUnit GetUnit() {
            return this.Holder as EvteLio.Tx.Entities.Units.GameUnit;
        }

        public bool IsEmpty() {
            return this.objects.Count == 0;
        }

        public int GetGroupedObjectsCount() {
            int result = 0;
            // Counts only the Ids that still have at least one item. For example, groups a:[x] and
            // b:[] give 1.
            foreach (string key in this.groupedObjects.Keys) {
                if (this.groupedObjects[key].Count == 0) {
                    continue;
                }
                result++;
            }
            return result;
        }

        /// <summary>
        /// Перемешает предмет с указанным ИД в другой контейнер.
        /// </summary>
        /// <param name="anotherContainer">Куда перемещает</param>
        /// <param name="id"></param>
        public void MoveTo(ObjectContainer anotherContainer, string id) {
            UnitItem obj = this.GetObject(id);
            // Unknown ids are ignored.
            if (obj == null) { 
                return;
            }
            this.MoveTo(anotherContainer, obj);
        }

        /// <summary>
        /// Перемешает конкретный предмет в другой контейнер
        /// </summary>
        /// <param name="anotherContainer">Куда перемещает</param>
        /// <param name="obj">Предмет</param>
        public void MoveTo(ObjectContainer anotherContainer, UnitItem obj) {
            // If the target already holds the item, its Add skips it, but the item has still left
            // this container.
            this.Remove(obj);
            anotherContainer.Add(obj);
        }

        /// <summary>
        /// Добавляет все предметы из другого контейнера в этот контейнер.
        /// </summary>
        /// <param name="anotherContainer"></param>
        public void JoinFrom(ObjectContainer anotherContainer) {
            // Add skips items this container already holds. The source keeps all its items, but
            // each item added here is now assigned to this container.
            foreach (UnitItem obj in anotherContainer.objects) {
                this.Add(obj);
            }
        }

        /// <summary>
        /// Оператор минус для разности контейнеров. Создает новый контейнер
        /// </summary>
        /// <param name="cont1"></param>
        /// <param name="cont2"></param>
        /// <returns></returns>
        public static ObjectContainer operator -(ObjectContainer cont1, ObjectContainer cont2) {
            // Works on a clone, so neither operand changes. Each item of cont2 removes one item
            // with the same Id from the result, so a result holding a and a, minus a, keeps one a.
            ObjectContainer result = cont1.Clone();
            foreach (UnitItem obj in cont2.objects) {
                result.Remove(obj.Id);
            }
            return result;
        }

        #endregion
	}
}
