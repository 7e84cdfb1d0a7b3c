/*
 * Holds the parts of one hireable mercenary entry: a portrait texture, a button, name and price
 * labels, and the unit it stands for. Rolodex fills these in after creating each entry from its
 * prefab.
 */
using UnityEngine;

namespace EvteLio
{
    using EvteLio.JAF.UI;
    using EvteLio.Tx;
    
    
    public class MercForHirePortrait : MonoBehaviour
    {
        [SerializeField]
        private UITexture texture;
        
        [SerializeField]
        private Button button;
        
        public UILabel nameLabel;
        
        public UILabel priceLabel;
        
        public PlayerUnit playerUnit;
        
        public UITexture Texture
        {
            get
            {
                return this.texture;
            }
        }
        
        public Button Button
        {
            get
            {
                return this.button;
            }
        }
    }
}
