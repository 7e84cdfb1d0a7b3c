/*
 * Routes combat input messages to whichever Representation is active. Init registers the game
 * representation and subscribes to tile, scene UI and empty-space input. OnInputMessage turns each
 * message into a hover, out, left click or right click and forwards it. Tiles are resolved through
 * MissionModel, and scene objects through their InteractiveEntity component. The last hovered tile
 * or object is remembered so an out event can be sent before the next hover and when the view is
 * cleared; Clear drops the subscription.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Messages;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View.Interaction;
using UnityEngine;

namespace EvteLio.Tx.View.Interaction
{
  public class InteractionManager
  {

    /// <summary>
    /// Representations keyed by id; Init adds only the GameRepresentation entry, and
    /// currentRepresentationId selects among these.
    /// </summary>
    Dictionary<string, GameRepresentation> representations = new Dictionary<string, GameRepresentation>();
    /// <summary>
    /// Empty means no representation is active, so every handler returns without doing anything.
    /// </summary>
    string currentRepresentationId = string.Empty;

    /// <summary>
    /// At most one of overedObject and overedTile is set after a hover, because every hover first
    /// calls HandleAllOut.
    /// </summary>
    GameObject overedObject = null;
    JAFTileModel overedTile = null;

    #region entity interactions

    // -------- TILES -----

    void HandleTileHovered(JAFTileModel tile)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      rep.HandleTileHovered(tile);
    }

    void HandleTileOut(JAFTileModel tile)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      rep.HandleTileOut(tile);
    }

    void HandleTileLeftClick(JAFTileModel tile)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      rep.HandleTileLeftClick(tile);
    }

    void HandleTileRightClick(JAFTileModel tile)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      rep.HandleTileRightClick(tile);
    }

    // -------- OBJECTS ----

    void HandleObjectHovered(GameObject obj)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      // Objects reach the representation as Entity values; HandleEntityInteraction drops the event
      // when that lookup fails.
      HandleEntityInteraction(obj, (entity) => rep.HandleEntityHovered(entity));
    }

    void HandleObjectOut(GameObject obj)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      HandleEntityInteraction(obj, (entity) => rep.HandleEntityOut(entity));
    }

    void HandleObjectLeftClick(GameObject obj)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      HandleEntityInteraction(obj, (entity) => rep.HandleEntityLeftClick(entity));
    }

    void HandleObjectRightClick(GameObject obj)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      HandleEntityInteraction(obj, (entity) => rep.HandleEntityRightClick(entity));
    }

    /// <summary>
    /// Sends an out for the remembered tile and object, then forgets them, so a repeated call sends
    /// nothing more.
    /// </summary>
    void HandleAllOut()
    {
      if (overedTile != null)
      {
        HandleTileOut(overedTile);
        overedTile = null;
      }
      if (overedObject != null)
      {
        HandleObjectOut(overedObject);
        overedObject = null;
      }
    }

    /// <summary>
    /// A missing InteractiveEntity component or a null entity logs a warning and skips the
    /// callback.
    /// </summary>
    void HandleEntityInteraction(GameObject obj, Action<Entity> callback)
    {
      InteractiveEntity entityComponent = obj.GetComponent<InteractiveEntity>();
      if(entityComponent == null)
      {
        Debug.LW("Interactive entity component not found on the SceneUI object " + obj.name);
        return;
      }
      Entity entity = entityComponent.GetEntity();
      if(entity == null)
      {
        Debug.LW("Interactive entity component cannot find the Entity for the Scene UI object: " + obj.name);
        return;
      }
      callback(entity);
    }


    #endregion

    #region public methods
    
    public void Init()
    {
      representations[GameRepresentation.ID] = new GameRepresentation();
      SubscribeMessages();
    }

    public void SetRepresentation(string representationId)
    {
      currentRepresentationId = representationId;
    }

    public void UpdateView()
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) {
        Debug.LW("Called InteractionManager.UpdateView, but the representation is null");
        return;
      }
      rep.UpdateView();
    }

    public void ClearView()
    {
      // Out events go first, so the representation sees the hover end before it clears.
      HandleAllOut();
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      rep.ClearView();
    }

    public Representation GetCurrentRepresentation()
    {
      // Returns null while no id is set; a non-empty id must be one registered in Init, as the
      // indexer throws KeyNotFoundException for an unknown key.
      if(string.IsNullOrEmpty(currentRepresentationId)) return null;
      return representations[currentRepresentationId];
    }

    public void Clear()
    {
      ClearView();
      UnsubscribeMessages();
    }

    public int GetCommandAP<T>(params object[] arguments)
    {
      Representation rep = GetCurrentRepresentation();
      // -1 signals that no representation is active; UnitInteractionView treats any value above -1
      // as a usable attack.
      if(rep == null) return(-1);
      return rep.CommandHandler.GetCommandAP<T>(arguments);
    }
    public void PerformCommand<T>(params object[] arguments)
    {
      Representation rep = GetCurrentRepresentation();
      if(rep == null) return;
      rep.CommandHandler.PerformCommand<T>(arguments);
    }


    #endregion

    #region event listeners
    void SubscribeMessages()
    {
      List<object> ids = new List<object>();
      ids.Add(InputMessages.TileInput);
      ids.Add(InputMessages.SceneUIInput);
      ids.Add(InputMessages.EmptyInput);
      // Only these three input ids on the combat view input queue reach OnInputMessage.
      MessageBroker.Instance.AddSubscriber(CombatViewQueues.InputMessages, ids, OnInputMessage);
    }

    void UnsubscribeMessages()
    {
      MessageBroker.Instance.RemoveSubscriber(OnInputMessage);
    }

    void OnInputMessage(Message message)
    {
      if(message.Is(InputMessages.TileInput))
      {
        Dictionary<string,object> data = message.MessageData;

        // Tile messages need type, main_tile and mb entries; type is stored as an int and cast to
        // TileClickType.
        TileClickType type = (TileClickType)(int)data["type"];
        GridTile tileView = data["main_tile"] as GridTile;
        int mouseButton = (int)data["mb"];

        // Only left-button Over counts as hover; for example, mb 1 with Over matches no branch and
        // is ignored. Clicks with mb 0 or 1 become left and right clicks.
        if(mouseButton == 0 && type == TileClickType.Over)
        {
          HandleAllOut();
          overedTile = MissionModel.Instance.GetTile(tileView.GetId());
          HandleTileHovered(overedTile);
        }
        else if(mouseButton == 0 && type == TileClickType.Click) HandleTileLeftClick(MissionModel.Instance.GetTile(tileView.GetId()));
        else if(mouseButton == 1 && type == TileClickType.Click) HandleTileRightClick(MissionModel.Instance.GetTile(tileView.GetId()));
      }
      else if(message.Is(InputMessages.SceneUIInput))
      {
        Dictionary<string,object> data = message.MessageData;
        TileClickType type = (TileClickType)(int)data["type"];
        int mouseButton = data.Read("mb",0);
        Boolean isOut = data.Read("out",false);
        GameObject obj = data.Read("obj",(GameObject)null);
        
        // An out flag with Over ends all hovering whatever the button; a hover replaces any
        // earlier tile or object hover.
        if(isOut && type == TileClickType.Over)
        {
          HandleAllOut();
        }
        else if(!isOut && mouseButton == 0 && type == TileClickType.Over)
        {
          HandleAllOut();
          overedObject = obj;
          HandleObjectHovered(overedObject);
        }
        else if(mouseButton == 0 && type == TileClickType.Click) HandleObjectLeftClick(obj);
        else if(mouseButton == 1 && type == TileClickType.Click) HandleObjectRightClick(obj);
      }
      else if(message.Is(InputMessages.EmptyInput))
      {
        Dictionary<string,object> data = message.MessageData;
        TileClickType type = (TileClickType)(int)data["type"];
        int mouseButton = (int)data["mb"];
        // Pointer over empty space only ends hovering; clicks there are ignored.
        if(type == TileClickType.Over) {
          HandleAllOut();
        }
      }
    }

    
    #endregion

  }
}
