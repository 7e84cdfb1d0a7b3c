using EvteLio.Tx.View;
using UnityEngine;

namespace EvteLio.Tx
{

  /**
   * Camera controller that registers itself as the game's camera controller
   */
  public class CameraControllerProxy : CameraController
  {
    protected override void OnAwake()
    {
      // Registers this controller as soon as it wakes. If several are in the scene, the last one
      // to wake wins.
      TXC.CameraController = this;
    }
  }
}
