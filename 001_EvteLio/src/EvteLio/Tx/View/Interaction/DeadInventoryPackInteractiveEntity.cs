/*
 * Links a scene object to a unit by unitId: GetEntity looks that unit up in the MissionModel
 * singleton. Hover gives objectRenderer a rim-light intensity of 10 through a property block, and
 * Unhover clears it by applying an empty block.
 */
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using UnityEngine;

namespace EvteLio.Tx.View.Interaction
{
    public class DeadInventoryPackInteractiveEntity : InteractiveEntity
    {
        public Renderer objectRenderer;
        public int unitId;

        public override Entity GetEntity()
        {
            return MissionModel.Instance.GetUnit(unitId);
        }

        public void Hover()
        {
            MaterialPropertyBlock matBlock = new MaterialPropertyBlock();

            matBlock.AddFloat("_RimLightIntensity", 10.0f);
            
            objectRenderer.SetPropertyBlock(matBlock);
        }

        public void Unhover()
        {
	        objectRenderer.SetPropertyBlock(new MaterialPropertyBlock());
        }
    }
}
