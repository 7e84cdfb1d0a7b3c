/*
 * Carries out one inventory action for a unit on the server: equip, unequip, take from another
 * unit, give to another unit, loot everything another unit carries, or add an item with no cost.
 * StartCommand reads the acting unit from the command's entity and checks action points, but only
 * while the mission is in the combat phase. For Give it also requires the target to be in the list
 * that GetFriendsToGiveItems builds. It then runs the branch for the requested manipulation and
 * reports the result to the client with an ItemManipulated message.
 */
using Evtelio.JAF.Items;
using EvteLio.Tx.Combat;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;
using System;
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.Tx.Commands
{
    //
    // Server command
    //

    public class InventoryCommand : Command
    {
        /// <summary>
        /// Chooses which branch of StartCommand runs and which AP cost GetRequiredAP returns.
        /// </summary>
        private InventoryManipulation manipulation;

        // The item the player is moving
        private JAFUnitItem item;

        // The other unit, being the previous owner or the one the player wants to give the item.
        // Null if not needed
        private JAFUnit otherUnit;
        
        /// <summary>
        /// The values are stored as given. Take and AutoLoot dereference otherUnit without a check.
        /// Give exits with an error unless otherUnit is in the friend list, so a null otherUnit
        /// fails there.
        /// </summary>
        public InventoryCommand(
            InventoryManipulation manipulation, JAFUnitItem item, JAFUnit otherUnit)
        {
            this.manipulation = manipulation;
            this.item = item;
            this.otherUnit = otherUnit;
        }

        public InventoryManipulation Manipulation
        {
            get { return manipulation; }
        }

        public JAFUnitItem Item
        {
            get { return item; }
        }

        //
        // Logics
        //

        protected override void StartCommand()
        {
            // The acting unit is the entity that owns this command. otherUnit is only the source
            // or the receiver of the item.
            JAFUnit unit = GetEntity<JAFUnit>();
            // Read once, so the AP check and the AP deduction in each branch agree with each
            // other.
            bool combatMode = MissionModel.Instance.IsPhase<CombatPhase>();

            // Make sure we have enough action points
            // Action point are used only during combat turns!
            int requiredAP = GetRequiredAP(manipulation);
            // AP only limit actions in combat. Example: if Equip costs 2 and the unit has 1 AP, it
            // fails during combat but goes ahead outside combat. Add and unknown manipulations
            // cost 0 here.
            if (combatMode && unit.AP < requiredAP)
            {
                Debug.LW("Cannot start the inventory manipulation due to the lack of AP");
                ApplyTransition(Command.CommandTransitions.exitedWithError);
                FinishCommand();
                return;
            }

            // Can we give the item to the target?
            if (manipulation == InventoryManipulation.Give
                && !GetFriendsToGiveItems(unit).Contains(otherUnit))
            {
                Debug.LW("Cannot give item to this friend as he is dead or too far away");
                ApplyTransition(Command.CommandTransitions.exitedWithError);
                FinishCommand();
                return;
            }

            // Each costed branch deducts its AP before it changes any inventory state.
            if (manipulation == InventoryManipulation.Equip)
            {
                if(combatMode)
                    unit.RemoveAP(requiredAP);

                unit.EquipItem(item, true);
                SendClientMessage(new ItemManipulated(manipulation, item, null));
            }
            else if (manipulation == InventoryManipulation.Unequip)
            {
                if (combatMode)
                    unit.RemoveAP(requiredAP);

                // Only the item's equipment class is passed, so the slot, not the item instance,
                // decides what gets unequipped.
                unit.UnequipItem(item.Kit.EquipmentClass);
                SendClientMessage(new ItemManipulated(manipulation, item, null));
            }
            else if (manipulation == InventoryManipulation.Take)
            {
                if (combatMode)
                    unit.RemoveAP(requiredAP);

                // Remove it from the owner's inventory
                if(item == otherUnit.GetEquippedItem<JAFUnitItem>(item.Kit.EquipmentClass))
                {
                    // The item is either in the owner's slot for its equipment class or in the
                    // owner's container. The equality check decides which one it is removed from.
                    // After that, it always ends up in the taker's container, never equipped.
                    otherUnit.UnequipItem(item.Kit.EquipmentClass);
                }
                else
                {
                    otherUnit.Container.Remove(item);
                }

                // Add it to the container
                unit.Container.Add(item);
                // otherUnit is included so the client knows who the previous owner was.
                SendClientMessage(new ItemManipulated(manipulation, item, otherUnit));
            }
            else if (manipulation == InventoryManipulation.Give)
            {
                if (combatMode)
                    unit.RemoveAP(requiredAP);

                // Remove the item from our inventory
                if (item == unit.GetEquippedItem<JAFUnitItem>(item.Kit.EquipmentClass))
                {
                    // The same rule as Take, applied to the acting unit's own slot or container.
                    unit.UnequipItem(item.Kit.EquipmentClass);
                }
                else
                {
                    unit.Container.Remove(item);
                }

                // Give the item to the other unit
                otherUnit.Container.Add(item);
                SendClientMessage(new ItemManipulated(manipulation, item, otherUnit));
            }
            else if (manipulation == InventoryManipulation.AutoLoot)
            {
                if (combatMode)
                    unit.RemoveAP(requiredAP);

                // Transfer all items to our inventory
                List<UnitItem> items = new List<UnitItem>(otherUnit.Container.Objects);
                // The loop runs over the snapshot copied above rather than Container.Objects,
                // because each pass removes from that container. The explicit JAFUnitItem loop
                // variable casts every element. Equipped items of otherUnit are not moved.
                foreach(JAFUnitItem it in items)
                {
                    otherUnit.Container.Remove(it);
                    unit.Container.Add(it);
                }

                // The item field is sent unchanged, even though every item in otherUnit's
                // container was moved.
                SendClientMessage(new ItemManipulated(manipulation, item, otherUnit));
            }
            else if (manipulation == InventoryManipulation.Add)
            {
                // This is an internal script command. The client does not have to be involved

                // We can use this to poplulate units equipment at spawning.
                unit.Container.Add(item);
                // Add costs no AP even in combat and removes the item from no previous owner.
                SendClientMessage(new ItemManipulated(manipulation, item, otherUnit));
            }
            else
            {
                // Reached by any manipulation value without a branch above.
                Debug.LW("Unhandled manipulation: " + manipulation);
                ApplyTransition(Command.CommandTransitions.exitedWithError);
                FinishCommand();
                return;
            }
        }

        /// <summary>
        /// Costs come from the game rules settings. Any manipulation not listed, such as Add, costs
        /// 0.
        /// </summary>
        public static int GetRequiredAP(InventoryManipulation manipulation)
        {
            if (manipulation == InventoryManipulation.Equip) return GameRulesSettings.Inventory.APCostEquip;
            if (manipulation == InventoryManipulation.Unequip) return GameRulesSettings.Inventory.APCostUnequip;
            if (manipulation == InventoryManipulation.Take) return GameRulesSettings.Inventory.APCostTake;
            if (manipulation == InventoryManipulation.Give) return GameRulesSettings.Inventory.APCostGive;
            if (manipulation == InventoryManipulation.AutoLoot) return GameRulesSettings.Inventory.APCostAutoLoot;
            return 0;
        }

        /// <summary>
        /// A new list is built on every call. StartCommand uses it only through Contains to
        /// validate a Give.
        /// </summary>
        public static List<JAFUnit> GetFriendsToGiveItems(JAFUnit unit)
        {
            List<JAFUnit> list = new List<JAFUnit>();

            bool combatMode = MissionModel.Instance.IsPhase<CombatPhase>();
            // Only living units of the giver's own faction are considered.
            foreach (JAFUnit other in MissionModel.Instance.GetAliveUnitsForFaction(unit.Faction))
            {
                if (other == unit)
                    continue;

                // Free units cannot be given items
                if (other.IsFree())
                    continue;

                // In turn-based mode, the target unit must be close enough
                if (combatMode && other.SafeTile.Distance(unit.SafeTile) > GameRulesSettings.Inventory.GiveItemRange)
                    continue;

                // Outside combat no range is checked, so any living, non-free faction member
                // qualifies. In combat, with a range of 3, a unit 4 tiles away is skipped.
                list.Add(other);
            }

            return list;
        }

        //
        // Messages
        //

        public class ItemManipulated : ClientMessage
        {
            /// <summary>
            /// These fields mirror the command's fields so the client can replay the same
            /// manipulation.
            /// </summary>
            private InventoryManipulation manipulation;
            private JAFUnitItem item;
            private JAFUnit otherUnit;

            public ItemManipulated(InventoryManipulation manipulation, JAFUnitItem item, JAFUnit otherUnit)
            {
                this.manipulation = manipulation;
                this.item = item;
                this.otherUnit = otherUnit;
            }

            public InventoryManipulation Manipulation
            {
                get { return manipulation; }
            }

            public JAFUnitItem Item
            {
                get { return item; }
            }

            public JAFUnit OtherUnit
            {
                get { return otherUnit; }
            }
        }
    }
}
