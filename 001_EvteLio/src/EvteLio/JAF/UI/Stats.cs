/*
 * Fills a character sheet from a PlayerUnit: name, portrait, three base attributes read by string
 * key, six skill levels, and six bars showing how far each skill's XP has gone toward its next
 * level. TriggerStatsOpenClose opens or closes the sheet together with the inventory view. The
 * isVisible flag kept by SetVisible decides which way that toggle goes and whether OnUnitSelected
 * refreshes the sheet for a newly picked unit.
 */
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Story;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class Stats : MonoBehaviour
    {

        [SerializeField]
        private UITexture portrait;
        [SerializeField]
        private UILabel charName;
        [SerializeField]
        private UIWidget container;
        [SerializeField]
        private UILabel physiqueValue;
        [SerializeField]
        private UILabel coordinationValue;
        [SerializeField]
        private UILabel intelligenceValue;
        [SerializeField]
        private UILabel marksmanshipValue;
        [SerializeField]
        private UILabel meleeValue;
        [SerializeField]
        private UILabel mechanicalValue;
        [SerializeField]
        private UILabel explosivesValue;
        [SerializeField]
        private UILabel medicineValue;
        [SerializeField]
        private UILabel stealthValue;
        [SerializeField]
        private Progress marksmanshipProgress;
        [SerializeField]
        private Progress meleeProgress;
        [SerializeField]
        private Progress mechanicalProgress;
        [SerializeField]
        private Progress explosivesProgress;
        [SerializeField]
        private Progress medicineProgress;
        [SerializeField]
        private Progress stealthProgress;
        [SerializeField]
        private Button marksmanLevelUp;

        /// <summary>
        /// Mirrors whether the container is active; only SetVisible writes it, and ShowStats sets
        /// it to true through SetVisible.
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// Unit last passed to TriggerStatsOpenClose; the sheet itself is filled from the
        /// PlayerUnit handed to ShowStats.
        /// </summary>
        private JAFUnit unit;

        private void Awake()
        {

        }

        /// <summary>
        /// Shows or hides the marksmanship level-up button and moves the marksmanship bar's right
        /// edge to make room for it.
        /// </summary>
        public void ShowMarksmanshipButton(bool isVisible)
        {
            if(isVisible)          
            {
                marksmanLevelUp.gameObject.SetActive(true);
                // Pulls the bar's right edge 30 units in so it does not sit under the button; 0
                // restores the full width.
                this.marksmanshipProgress.GetComponent<UIWidget>().rightAnchor.absolute = -30;
            }  
            else
            {
                this.marksmanLevelUp.gameObject.SetActive(false);
                this.marksmanshipProgress.GetComponent<UIWidget>().rightAnchor.absolute = 0;
            }
        }

        public void SetVisible(bool isVisible)
        {
            container.gameObject.SetActive(isVisible);
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Closing hides the stats and inventory views together, and opening fills both for the
        /// same unit, so the two panels stay in step.
        /// </summary>
        public void TriggerStatsOpenClose(JAFUnit unit)
        {
            this.unit = unit;
            if (isVisible)
            {
                this.SetVisible(false);
                TXC.GUIManager.InventoryView.SetVisible(false);
            }
            else
            {
                // ShowStats sets isVisible to true, so the next call with any unit takes the
                // closing branch.
                this.ShowStats(unit.GetPlayerUnit());
                TXC.GUIManager.InventoryView.ShowInventory(unit);
            }
        }

        

        /// <summary>
        /// Makes the sheet visible before filling it, so a direct call also opens the panel.
        /// </summary>
        public void ShowStats(PlayerUnit unit)
        {
            this.SetVisible(true);
            this.charName.text = unit.Name.ToUpper();
            // The portrait is looked up by appending the unit's Icon to a fixed asset folder path.
            this.portrait.mainTexture = TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + unit.Icon);
            this.physiqueValue.text = unit.Stats.GetIntValue("Physique") + string.Empty;
            this.coordinationValue.text = unit.Stats.GetIntValue("Coordination") + string.Empty;
            this.intelligenceValue.text = unit.Stats.GetIntValue("Intelligence") + string.Empty;
            // Skill labels show the current level from the experience data, and appending
            // string.Empty turns each number into label text.
            this.marksmanshipValue.text = unit.Stats.Experience.CurrentStatsLevel(UnitStatsBase.Marksmanship) + string.Empty;
            this.meleeValue.text = unit.Stats.Experience.CurrentStatsLevel(UnitStatsBase.Melee) + string.Empty;
            this.mechanicalValue.text = unit.Stats.Experience.CurrentStatsLevel(UnitStatsBase.Mechanical) + string.Empty;
            this.explosivesValue.text = unit.Stats.Experience.CurrentStatsLevel(UnitStatsBase.Explosives) + string.Empty;
            this.medicineValue.text = unit.Stats.Experience.CurrentStatsLevel(UnitStatsBase.Medicine) + string.Empty;
            this.stealthValue.text = unit.Stats.Experience.CurrentStatsLevel(UnitStatsBase.Stealth) + string.Empty;

            // Each bar is XP earned toward the next level divided by that level's cost; the float
            // cast keeps the division fractional, so 30 XP toward a cost of 120 gives 0.25 instead
            // of truncating to 0.
            this.marksmanshipProgress.value1 = (float)unit.Stats.Experience.CurrentStatsXP(UnitStatsBase.Marksmanship) / unit.Stats.Experience.CostToLevelUpStat(UnitStatsBase.Marksmanship);
            this.meleeProgress.value1 = (float)unit.Stats.Experience.CurrentStatsXP(UnitStatsBase.Melee) / unit.Stats.Experience.CostToLevelUpStat(UnitStatsBase.Melee);
            this.mechanicalProgress.value1 = (float)unit.Stats.Experience.CurrentStatsXP(UnitStatsBase.Mechanical) / unit.Stats.Experience.CostToLevelUpStat(UnitStatsBase.Mechanical);
            this.explosivesProgress.value1 = (float)unit.Stats.Experience.CurrentStatsXP(UnitStatsBase.Explosives) / unit.Stats.Experience.CostToLevelUpStat(UnitStatsBase.Explosives);
            this.medicineProgress.value1 = (float)unit.Stats.Experience.CurrentStatsXP(UnitStatsBase.Medicine) / unit.Stats.Experience.CostToLevelUpStat(UnitStatsBase.Medicine);
            this.stealthProgress.value1 = (float)unit.Stats.Experience.CurrentStatsXP(UnitStatsBase.Stealth) / unit.Stats.Experience.CostToLevelUpStat(UnitStatsBase.Stealth);

        }
        /// <summary>
        /// Keeps an open sheet in step with the selection; while the sheet is hidden, selecting a
        /// unit does nothing here.
        /// </summary>
        public void OnUnitSelected(JAFUnit unit)
        {
            if (isVisible)
            {
                this.ShowStats(unit.GetPlayerUnit());
            }
        }

        private void OnLevelMarksmanship()
        {
        }
    }
}
