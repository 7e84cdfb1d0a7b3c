/*
 * Links a scene object to the game Entity that input on it refers to.
 */
using EvteLio.Tx.Entities;
using UnityEngine;

namespace EvteLio.Tx.View.Interaction
{
  public abstract class InteractiveEntity : MonoBehaviour
  {
    public abstract Entity GetEntity();
  }
}
