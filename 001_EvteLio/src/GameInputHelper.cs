/*
 * Turns mouse position and button state into input for the combat view. Ray casts from the active
 * camera look for a scene UI object on layer 19 or a ground tile on layer 8. Each result goes to
 * Controller and, as a dictionary of arguments, to MessageBroker on the input queue. The single
 * instance keeps state between calls: the tile where a press started decides whether a release
 * counts as a click, and the last hovered object and tile suppress repeated hover events.
 * RaycastTile is the main entry; the Simple methods only look up what lies under a point.
 */
using EvteLio.Tx.Messages;
using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;
using EvteLio.Tx.View;
using UnityEngine;
using EvteLio.Tx.View.Entities;

public class GameInputHelper
{
    /// <summary>
    /// Tile from the last Down event; a later Click counts as a tile click only on this same tile.
    /// </summary>
    private GridTile downTile = null;

    private GameObject lastOverObject = null;
    private GridTile lastOverTile = null;

    private GameInputHelper()
    {
    }

    private static GameInputHelper instance = null;
    /// <summary>
    /// Created on first access; the constructor is private, so this is the only instance.
    /// </summary>
    public static GameInputHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameInputHelper();
            }
            return instance;
        }
    }

    public bool RaycastTile(int mb, TileClickType type)
    {
        Vector3 point = Input.mousePosition;
        var camera = CameraManager.Instance.GetActiveCamera();
        var ray = camera.ScreenPointToRay(point);

        //Raycast for scene ui for 3d layers
        RaycastHit hit;
        // Scene UI objects take priority: when one is hit, the ground is not checked at all.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 19))
        {
            GameObject go = hit.collider.gameObject;
            // Clearing the hovered tile makes the next hover over any tile fire again after the
            // pointer leaves the UI object.
            lastOverTile = null;
            return HandleClickedSceneUI(mb, type, go);
        }
        else if (type == TileClickType.Over && lastOverObject != null)
        {
            // Moving off a previously hovered UI object sends one ObjectOut before the ground
            // check.
            ObjectOut();
        }

        //Raycast for ground tile
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 8))
        {
            // A null tile from Grid.GetTile is handled as an empty click.
            var clickedTile = Grid.GetTile(hit.point);

            return HandleClickedTile(mb, type, clickedTile);
        }
        else
        {
            lastOverTile = null;
            EmptyClick(mb, type);
            // Returns true, as for every event that was passed on; only a repeated hover returns
            // false.
            return true;
        }
    }

    public GridTile SimpleRaycastTile(Vector3 position)
    {
        CameraManager cm = CameraManager.Instance;
        Camera cam = cm.GetActiveCamera();

        Ray ray = cam.ScreenPointToRay(position);

        RaycastHit hit;

        // A layer 9 hit is resolved from the collider's transform position rather than the hit
        // point; layer 8 ground is tried next, and null comes back when neither is hit.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 9))
        {
            var selectedTile = Grid.GetTile(hit.collider.transform.position);
            return selectedTile;
        }
        else if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 8))
        {
            var selectedTile = Grid.GetTile(hit.point);

            return selectedTile;
        }
        else
            return null;
    }

    public GameObject SimpleRaycastObject(Vector3 position)
    {
        CameraManager cm = CameraManager.Instance;
        Camera cam = cm.GetActiveCamera();

        Ray ray = cam.ScreenPointToRay(position);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 19))
        {
            GameObject go = hit.collider.gameObject;
            return go;
        }
        else
            return null;
    }

    public void ResetLastOverTile()
    {
        lastOverTile = null;
    }


    bool HandleClickedTile(int mb, TileClickType type, GridTile clickedTile)
    {
        if (clickedTile != null)
        {
            if (type == TileClickType.Over)
            {
                // Hovering the same tile as last time returns false and sends nothing.
                if (lastOverTile == clickedTile)
                    return false;
            
                lastOverTile = clickedTile;
            
            }
            TileClicked(clickedTile, mb, type);
            return true;
        }
        else
        {
            EmptyClick(mb, type);
            return true;
        }
    }

    bool HandleClickedSceneUI(int mb, TileClickType type, GameObject clickedObj)
    {
        if (type == TileClickType.Over)
        {
            if (lastOverObject == clickedObj)
                return false;

            lastOverObject = clickedObj;
        }
        ObjectClicked(clickedObj, mb, type);
        return true;
    }

    void TileClicked(GridTile clickedTile, int mb, TileClickType type)
    {
        if (type == TileClickType.Down)
        {
            // A press only records the tile; nothing is sent until the release.
            downTile = clickedTile;
            return;
        }
        // A release on a different tile from the press becomes an empty click, except for mouse
        // button 1, which is always passed on with the tile it ended on. For example, a press on A
        // and a release on B with button 0 gives EmptyClick.
        if ((type == TileClickType.Click && clickedTile != downTile && mb != 1))
        {
            EmptyClick(mb, type);
            return;
        }
        Controller.TileClicked(clickedTile,type,mb);
        var args = new Dictionary<string, object> { 
            {"main_tile", clickedTile},
            {"type", type},
            {"mb", mb}
        };

        // Controller is updated before the broker message goes out.
        MessageBroker.Instance.Send(CombatViewQueues.InputMessages, InputMessages.TileInput, args, this);
    }

    public void ObjectClicked(GameObject obj, int mb, TileClickType type)
    {
        Controller.ObjectClicked(obj, type, mb);

        var args = new Dictionary<string, object> { 
            {"obj", obj},
            {"type", type},
            {"mb", mb}, 
            {"out", false}
        };

        MessageBroker.Instance.Send(CombatViewQueues.InputMessages, InputMessages.SceneUIInput, args, this);
    }

    public void TileSimpleClicked(GridTile clickedTile, TileClickType type)
    {
        // Bypasses press tracking and hover suppression, and always reports mouse button 0.
        Controller.TileClicked(clickedTile, type, 0);
        var args = new Dictionary<string, object> { 
            {"main_tile", clickedTile},
            {"type", type},
            {"mb", 0}
        };

        MessageBroker.Instance.Send(CombatViewQueues.InputMessages, InputMessages.TileInput, args, this);
    }

    void ObjectOut()
    {
        // Clearing lastOverObject lets a later hover over the same object fire again.
        lastOverObject = null;

        Controller.ObjectOut();

        // The out message carries only type and out, with no obj or mb entries.
        var args = new Dictionary<string, object> { 
            {"type", TileClickType.Over},
            {"out", true}
        };

        MessageBroker.Instance.Send(CombatViewQueues.InputMessages, InputMessages.SceneUIInput, args, this);
    }

    public void EmptyClick(int mb, TileClickType type)
    {
        Controller.EmptyClick(type, mb);
        var args = new Dictionary<string, object> { 
            {"type", type},
            {"mb", mb}
        };

        MessageBroker.Instance.Send(CombatViewQueues.InputMessages, InputMessages.EmptyInput, args, this);
    }


}
