/*
 * Makes an inventory slot draggable and decides on release what the drop means: snap back, swap
 * between matching slots, unequip into an empty backpack slot, or give the item to another unit.
 * Init must run before any drag, because it records the slot's resting position and the
 * InventoryButton every handler uses; InventoryView.Awake calls it for each slot. Each accepted
 * move is first priced with InteractionManager.GetCommandAP, where -1 rejects it. Only after that
 * are the two buttons' ItemID and JAFUnitItem exchanged and the matching command issued through
 * InventoryView.
 */
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using Evtelio.JAF.Items;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class InventoryDragItem : UIDragDropItem
    {
        private UIWidget container;
        private InventoryButton button;
        private Vector3 defaultPos;

        public InventoryDragItem() {
            
        }

        public void Init()
        {
            // defaultPos is where the slot's visual returns after a rejected or empty drop.
            defaultPos = transform.localPosition;
            if (button == null)
            {
                button = GetComponent<InventoryButton>();
            }
        }

        protected override void OnDragDropRelease(GameObject surface)
        {
            base.OnDragDropRelease(surface);
            // A null surface means the item was released over nothing.
            if (surface == null)
            {
                transform.localPosition = defaultPos;
                button.Release();
                return;
            }

            if (surface.GetComponent<InventoryDragItem>() != null) // dropped on another slot / try to swap items
            {
                InventoryButton swapButton = surface.GetComponent<InventoryButton>();

                // Moves between two backpack slots are not supported, so the item snaps back.
                if (swapButton.equipmentClass == EquipmentClass.None &&
                    button.equipmentClass == EquipmentClass.None) // from backpack to backpack
                {
                    transform.localPosition = defaultPos;
                    button.Release();
                    return;
                }

                // A swap is accepted only into a slot of the item's own class or into a backpack
                // slot. Any other target moves no data, and execution falls through to the Release
                // call at the end.
                if (swapButton.equipmentClass == button.ItemEquipmentClass ||
                    swapButton.equipmentClass == EquipmentClass.None)// same slot/no slot
                {
                    // The target's contents are saved first so the dragged slot can receive them
                    // after the overwrite.
                    var oldItemId = swapButton.ItemID;
                    var oldJafItem = swapButton.JAFUnitItem;

                    // For example, dropping a backpack item of class Head onto the Head slot: if
                    // Equip is affordable, the Head slot takes the item, the backpack slot takes
                    // the previously worn item (or None), and the Equip command is issued.
                    if (swapButton.equipmentClass == button.ItemEquipmentClass) // Equip (swapping two grid items)
                    {
                        var stat = TXC.InteractionManager.GetCommandAP<InventoryCommand>(InventoryManipulation.Equip, button.JAFUnitItem);
                        if (stat != -1)
                        {
                            swapButton.ItemID = button.ItemID;
                            swapButton.JAFUnitItem = button.JAFUnitItem;

                            button.JAFUnitItem = oldJafItem;
                            button.ItemID = oldItemId;

                            TXC.GUIManager.InventoryView.EquipItem(swapButton.JAFUnitItem);
                        }
                    }
                    else //Unequip (from slot to grid and from grid to slot)
                    {
                        var stat = TXC.InteractionManager.GetCommandAP<InventoryCommand>(InventoryManipulation.Unequip, button.JAFUnitItem);
                        // Unequipping needs an empty backpack slot, so no backpack item moves into the equipment slot.
                        if (stat != -1 && oldItemId == ItemID.None)
                        {
                            swapButton.ItemID = button.ItemID;
                            swapButton.JAFUnitItem = button.JAFUnitItem;

                            button.JAFUnitItem = oldJafItem;
                            button.ItemID = oldItemId;

                            TXC.GUIManager.InventoryView.UnequipItem(swapButton.JAFUnitItem);
                        }
                    }
                }
            }
            else if (surface.GetComponent<UIButton>() != null) // item dragged onto a unit
            {
                // A button whose parent carries no Unit is not a valid receiver.
                if (surface.transform.parent.GetComponent<Unit>() == null)
                {
                    transform.localPosition = defaultPos;
                    button.Release();
                    return;
                }

                var receiverUnit = surface.transform.parent.GetComponent<Unit>();

                // Giving an item to the unit whose turn it currently is, is refused.
                if (receiverUnit.GetUnit() == TXC.TurnController.GetCurrentUnit())
                {
                    transform.localPosition = defaultPos;
                    button.Release();
                    return;
                }

                // Give is priced with the receiver. On success the slot is emptied locally, and
                // the command is issued for the item before the reference is cleared.
                var stat = TXC.InteractionManager.GetCommandAP<InventoryCommand>(InventoryManipulation.Give, button.JAFUnitItem, receiverUnit.GetUnit());
                if (stat != -1)
                {
                    TXC.GUIManager.InventoryView.GiveItem(button.JAFUnitItem, receiverUnit.GetUnit());
                    button.JAFUnitItem = null;
                    button.ItemID = ItemID.None;
                }
            }
            // Release runs for every drop that reaches this point, accepted or not.
            button.Release();
        }

        protected override void OnDragDropStart()
        {
            // Empty slots cannot start a drag; base.OnDragDropStart is skipped as well.
            if (button.ItemID == ItemID.None)
                return;

            base.OnDragDropStart();
            button.Drag();
        }

        protected override void OnDragDropMove(Vector3 delta)
        {
            base.OnDragDropMove(delta);
        }

        private void Update()
        {
        }
    }
}
