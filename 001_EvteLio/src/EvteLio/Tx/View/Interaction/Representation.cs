/*
 * Base for an interaction mode whose input handlers default to doing nothing. The constructor
 * calls InitCommandHandler before any subclass constructor body runs, so the override must set
 * commandHandler without relying on state that body assigns.
 */
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;

namespace EvteLio.Tx.View.Interaction
{
  public abstract class Representation
  {

    /// <summary>
    /// InteractionManager reads this through CommandHandler to get command costs and to run
    /// commands.
    /// </summary>
    protected CommandHandler commandHandler;
    abstract protected void InitCommandHandler();

    public abstract void UpdateView();
    public abstract void ClearView();

    public Representation()
    {
      InitCommandHandler();
    }

    public CommandHandler CommandHandler
    {
      get
      {
        return commandHandler;
      }
    }

    public virtual void HandleTileHovered(JAFTileModel tile) { }
    public virtual void HandleEntityHovered(Entity entity) { }

    public virtual void HandleTileOut(JAFTileModel tile) { }
    public virtual void HandleEntityOut(Entity entity) { }

    public virtual void HandleTileLeftClick(JAFTileModel tile) { }
    public virtual void HandleEntityLeftClick(Entity entity) { }

    public virtual void HandleTileRightClick(JAFTileModel tile) { }
    public virtual void HandleEntityRightClick(Entity entity) { }
  }
}
