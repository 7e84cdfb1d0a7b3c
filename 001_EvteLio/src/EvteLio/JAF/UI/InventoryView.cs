/*
 * Mirrors one unit's equipment and backpack in fixed GUI slots and passes inventory changes on as
 * commands. Awake maps each equipment class to its slot (Hands to primary), clears the slots and
 * initialises each slot's drag handler. ShowInventory then clears and refills the slots from a
 * unit. EquipItem, UnequipItem and GiveItem only issue InteractionManager commands; the slot
 * contents are rewritten by InventoryDragItem.
 */
using System;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Notification;
using Evtelio.JAF.Items;
using UnityEngine;


namespace EvteLio.JAF.UI
{
    public class InventoryView : MonoBehaviour
    {
        [SerializeField] private UIWidget equipmentContainer;
        [SerializeField] private UIWidget inventoryContainer;
        [SerializeField] private UIWidget container;
        [SerializeField]
        private InventoryButton face;
        [SerializeField]
        private InventoryButton head;
        [SerializeField]
        private InventoryButton legs;
        [SerializeField]
        private InventoryButton primary;
        [SerializeField]
        private InventoryButton torso;
        [SerializeField]
        private InventoryButton[] inventory;

        private Dictionary<EquipmentClass, InventoryButton> guiSlots;
        public bool visible = false;
        /// <summary>
        /// A null item shows as ItemID.None. Otherwise the item's Id string is parsed as an ItemID
        /// member name, and Enum.Parse throws if it names none.
        /// </summary>
        private void EquipGuiItem(JAFUnitItem item, EquipmentClass slot)
        {
            ItemID itemID = ItemID.None;
            if (item != null)
                itemID = (ItemID)Enum.Parse(typeof(ItemID), item.Id);
            guiSlots[slot].ItemID = itemID;
            guiSlots[slot].JAFUnitItem = item;
        }

        /// <summary>
        /// Only ItemID is reset here; each button's JAFUnitItem reference is left as it was.
        /// </summary>
        private void Clear()
        {
            foreach (InventoryButton button in guiSlots.Values)
            {
                button.ItemID = ItemID.None;
            }
            foreach (InventoryButton button in inventory)
            {
                button.ItemID = ItemID.None;
            }
        }

        public void SetVisible(bool isVisible)
        {
            container.gameObject.SetActive(isVisible); 
            visible = isVisible;
        }

        public void ShowInventory(JAFUnit unit)
        {
            if (container.gameObject.activeInHierarchy == false)
            {
                SetVisible(true);
            }

            Clear();

            EquipGuiItem(unit.GetEquippedItem<JAFUnitItem>(EquipmentClass.Head), EquipmentClass.Head);
            EquipGuiItem(unit.GetEquippedItem<JAFUnitItem>(EquipmentClass.Face), EquipmentClass.Face);
            EquipGuiItem(unit.GetEquippedItem<JAFUnitItem>(EquipmentClass.Torso), EquipmentClass.Torso);
            EquipGuiItem(unit.GetEquippedItem<JAFUnitItem>(EquipmentClass.Hands), EquipmentClass.Hands);
            EquipGuiItem(unit.GetEquippedItem<JAFUnitItem>(EquipmentClass.Legs), EquipmentClass.Legs);
            // The counter limits placement to the first 14 backpack items (i from 0 to 13); with
            // 16 items, the last two are skipped. Each item takes the first empty button, so when
            // every button is filled, further items are not shown.
            int i = 0;
            foreach (JAFUnitItem item in unit.Container.Objects)
            {
                if (i > 13) break;

                foreach (InventoryButton button in inventory)
                {
                    if (button.ItemID == ItemID.None)
                    {
                        button.ItemID = (ItemID) Enum.Parse(typeof (ItemID), item.Id);
                        button.JAFUnitItem = item;
                        break;
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Refreshes the slots only while the panel is already open.
        /// </summary>
        public void OnUnitSelected(JAFUnit unit)
        {
            if (container.gameObject.activeInHierarchy)
            {
                ShowInventory(unit);
            }
        }

        public void EquipItem(JAFUnitItem item)
        {
            TXC.InteractionManager.PerformCommand<InventoryCommand>(InventoryManipulation.Equip, item);
        }

        public void UnequipItem(JAFUnitItem item)
        {
            TXC.InteractionManager.PerformCommand<InventoryCommand>(InventoryManipulation.Unequip, item);
        }

        public void GiveItem(JAFUnitItem item, JAFUnit reciever)
        {
            TXC.InteractionManager.PerformCommand<InventoryCommand>(InventoryManipulation.Give, item, reciever);
        }

        private void Awake()
        {
            // The dictionary must be filled before Clear, which iterates guiSlots.
            guiSlots = new Dictionary<EquipmentClass, InventoryButton>();
            guiSlots.Add(EquipmentClass.Head, head);
            guiSlots.Add(EquipmentClass.Face, face);
            guiSlots.Add(EquipmentClass.Torso, torso);
            guiSlots.Add(EquipmentClass.Legs, legs);
            guiSlots.Add(EquipmentClass.Hands, primary);
            Clear();

            foreach (InventoryButton invB in guiSlots.Values)
                invB.GetComponent<InventoryDragItem>().Init();

            foreach (var item in inventory)
                item.GetComponent<InventoryDragItem>().Init();
        }
    }
}
