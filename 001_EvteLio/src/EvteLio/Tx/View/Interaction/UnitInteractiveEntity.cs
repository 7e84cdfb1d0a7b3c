/*
 * Maps a unit's scene object to its Unit: the UnitEntityView is found with GetComponentInParents
 * on first use and cached, and GetEntity returns its Unit.
 */
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View.Interaction;
using UnityEngine;

namespace EvteLio.Tx.View.Interaction
{
public class UnitInteractiveEntity: EvteLio.Tx.View.Interaction.InteractiveEntity 
{

  UnitEntityView _unitView = null;
  protected UnitEntityView UnitView
  {
    get
    {
      if(_unitView == null) {
        _unitView = gameObject.GetComponentInParents<UnitEntityView>();
      }
      return _unitView;
    }
  }

  public override EvteLio.Tx.Entities.Entity GetEntity()
  {
   return UnitView.Unit;
  }
}
}
