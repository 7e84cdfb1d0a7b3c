using UnityEngine;
using EvteLio.JAF.UI;
using EvteLio.Tx;
using EvteLio.Tx.Entities.Units;
using Evtelio.JAF.Items;
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx.Entities;

namespace EvteLio.JAF.UI
{
    /// <summary>
    /// Inventory slot that shows its item's icon and can be dragged out of its anchored layout.
    /// </summary>
    public class InventoryButton : Button
    {
        [SerializeField] private Color dragColor;
        [SerializeField] private Color dragColorUnavailable;
        [SerializeField] private UITexture texture;
        
        //Properties
        public EquipmentClass equipmentClass; //slot equipment class, set in inspector
        private bool isDragged;
        private bool isEmpty;
        private Color defaultColor;
        private UIWidget container;
        private ItemID itemId;
        private Transform tempBottomAnchorTarget, tempTopAnchorTarget, tempLeftAnchorTarget, tempRightAnchorTarget;

        /// <summary>
        /// ItemID.None clears the icon; an empty icon path keeps the texture already shown.
        /// </summary>
        private void LoadIcon(ItemID itemId) {
			if (itemId == ItemID.None) {
				texture.mainTexture = null;
				return;
			}
			var kit = ItemsLoader.Instance.GetItemKit (ItemID + "");
			if (kit == null) {
				texture.mainTexture = null;
				return;
			}
			string path = kit.Icon.ToString();
			if(path == string.Empty)
				return;
			
			Texture invTexture = TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/ItemIcons/" + path);
			
			texture.mainTexture = invTexture;
		}

        /// <summary>
        /// Weapon in the inventory slot
        /// </summary>
        public JAFUnitItem JAFUnitItem { get; set; }

        /// <summary>
        /// Equipement class of the inventory slot
        /// </summary>
        public EquipmentClass SlotEquipmentClass { get; set; }

        /// <summary>
        /// Equipement class of the item in the inventory slot
        /// </summary>
        public EquipmentClass ItemEquipmentClass { get; set; }

        /// <summary>
        /// Item id of the item in the inventory slot
        /// </summary>
        public ItemID ItemID
        {
            get { return itemId; }
            // The icon is loaded before the kit check, so an ID with no kit still updates the icon
            // but keeps the old ItemEquipmentClass.
            set
            {
                itemId = value;
	            LoadIcon(value);
	            if(ItemsLoader.Instance.GetItemKit(value) == null) 
					return;
                ItemEquipmentClass = ItemsLoader.Instance.GetItemKit(value).EquipmentClass;
            }
        }

        /// <summary>
        /// Called when dragging has begun. Sets dragging view e.g. color. Disables hover state.
        /// </summary>
        public void Drag()
		{
			// Lets cache the anchors so we can put it back after the dragging is over
			if(container == null)
				container = GetComponent<UIWidget>();
			// The anchor targets are saved so Release can restore them; with anchors cleared the
			// widget can move freely while dragged.
			tempBottomAnchorTarget = container.bottomAnchor.target;
			tempTopAnchorTarget = container.topAnchor.target;
			tempLeftAnchorTarget = container.leftAnchor.target;
			tempRightAnchorTarget = container.rightAnchor.target;
			
			// Remove anchors
			container.bottomAnchor.target = container.topAnchor.target = container.leftAnchor.target = container.rightAnchor.target = null;

            frame.enabled = false;
            hoverFrame.enabled = false;

            // Keeps the current background colour for Release. Release assumes Drag ran first,
            // since it uses the cached container.
            defaultColor = background.color;
            background.color = backgroundHoverColor;
        }

		public void Release()
		{
			container.bottomAnchor.target = tempBottomAnchorTarget;
			container.topAnchor.target = tempTopAnchorTarget;
			container.leftAnchor.target = tempLeftAnchorTarget;
			container.rightAnchor.target = tempRightAnchorTarget;
			
			frame.enabled = true;
			
			background.color = defaultColor;
		}

        void Awake()
        {
            // Starts empty so no stale icon shows.
            this.ItemID = ItemID.None;
            this.ItemEquipmentClass = EquipmentClass.None;
        }
    }
}
