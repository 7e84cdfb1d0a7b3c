/*
 * Keeps the list of players in a combat, serializes it, and answers lookups over it. Serialization
 * runs through the ISerializable constructor and GetObjectData, which read and write the list
 * under the same "players" key. Every lookup scans the list in order and returns the first match,
 * or null if none matches. The win and loss setters find their target by list position.
 */
using System.Collections.Generic;
using EvteLio.Tx;
using UnityEngine;
using System.Runtime.Serialization;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
  [System.Serializable]
	public class PlayerManager: ISerializable
	{
    /// <summary>
    /// Shared by every lookup; replaced wholesale by SetPlayers or on deserialization.
    /// </summary>
    [CustomSerialized] List<Player> players = new List<Player>();

    protected PlayerManager(SerializationInfo info, StreamingContext context)
    {
      SerializationHelper.Deserialize(this, info, context);
      // The key must match the one written in GetObjectData, or the list comes back without its
      // players.
      players = SerializationHelper.DeserializeList<Player>(info, "players");
    }

    public PlayerManager() { }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      SerializationHelper.Serialize(this, info, context);
      SerializationHelper.SerializeList(info, "players", players);
    }

    /// <summary>
    /// Hands out the live list, so changes through it affect every lookup.
    /// </summary>
    public List<Player> Players { get { return players; } }

    public void SetPlayers(List<Player> pl)
    {
      // Copies the list, so later edits to the caller's list do not reach this manager.
      players = new List<Player>(pl);
    }

    public Player GetPlayerById(int id)
    {
      // Treats id as a list position rather than matching Player.Id; with two players, ids 0 and 1
      // resolve and 2 or -1 give null.
      if (id >= 0 && id < players.Count)
      {
        return players[id];
      }
      else
      {
        return null;
      }
    }

    public Player GetPlayerByName(string name)
    {
      foreach (Player pl in players)
      {
        if (pl.Name == name)
        {
          return pl;
        }
      }
      return null;
    }

    public Player GetMyNetworkPlayer()
    {
      // In Mono combat this returns null without scanning.
      if (TXI.CombatType == CombatTypes.Mono)
      {
        return null;
      }
      foreach (Player pl in players)
      {
        if (pl.BelongsToMyNetworkClient())
        {
          return pl;
        }
      }
      return null;
    }

    public Player GetCoopNetworkPlayer()
    {
      // Apart from this Mono guard, it matches GetFriendPlayer.
      if (TXI.CombatType == CombatTypes.Mono)
      {
        return null;
      }
      foreach (Player pl in players)
      {
        if (pl.GetRelation() == PlayerRelation.Friend)
        {
          return pl;
        }
      }
      return null;
    }
    public Player GetMyPlayer()
    {
      foreach (Player pl in players)
      {
        if (pl.BelongsToMe())
        {
          return pl;
        }
      }
      return null;
    }

    public Player GetPlayerByNetworkId(string id)
    {
      foreach (Player pl in players)
      {
        if (pl.NetworkId == id)
        {
          return pl;
        }
      }
      return null;
    }

    public Player GetFriendPlayer()
    {
      foreach (Player pl in players)
      {
        if (pl.GetRelation() == PlayerRelation.Friend)
        {
          return pl;
        }
      }
      return null;
    }

    public Player GetEnemyPlayer()
    {
      foreach (Player pl in players)
      {
        if (pl.GetRelation() == PlayerRelation.Enemy)
        {
          return pl;
        }
      }
      return null;
    }


    public Player GetWinner()
    {
      foreach (Player pl in players)
      {
        if (pl.Won)
        {
          return pl;
        }
      }
      return null;
    }

    public Player GetLoser()
    {
      foreach (Player pl in players)
      {
        if (pl.Lost)
        {
          return pl;
        }
      }
      return null;
    }

    public void SetPlayerWon(Player pl)
    {
      // pl.Id is used as a list index, so this flags whichever player sits at that position.
      SetPlayerWon(pl.Id);
    }

    public void SetPlayerWon(int id)
    {
      Player pl = GetPlayerById(id);
      // An out-of-range id leaves every player unchanged without any error.
      if (pl != null)
      {
        pl.Won = true;
      }
    }
    public void SetPlayerLost(Player pl)
    {
      SetPlayerLost(pl.Id);
    }

    public void SetPlayerLost(int id)
    {
      Player pl = GetPlayerById(id);
      if (pl != null)
      {
        pl.Lost = true;
      }
    }

    public Player GetPlayerByFaction(UnitFaction faction)
    {
      for (int i = 0; i < players.Count; i++)
      {
        Player pl = players[i];
        if (pl.Faction == faction)
        {
          return pl;
        }
      }
      return null;
    }
  }
}
