/*
 * Holds one combat participant's identity, faction, controller type and result, and answers
 * whether it is on the local side. The Won and Lost setters keep the two flags from both being
 * true at once. The relation and ownership checks branch on the global combat type. Local games
 * decide by faction alone. Other games compare this player with the one the player manager reports
 * as this client's network player. Both serialization directions go through a shared helper.
 */
using System.Runtime.Serialization;
using UnityEngine;

using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Items;
using EvteLio.Tx.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    [System.Serializable]
    public class Player : ISerializable
    {
        /// <summary>
        /// Id, faction and controller have no property setters, so only the full constructor or
        /// deserialization sets them.
        /// </summary>
        protected int id = -1;
        protected string networkId = "";
        protected string name = "";
        protected string label = "";
        protected bool won = false;
        protected bool lost = false;
        /// <summary>
        /// TurnController.SwitchToNextTurn lowers this by one on each switch, and the same player
        /// keeps the turn while it is above zero.
        /// </summary>
        protected int extraTurns = 0;
        protected UnitFaction faction = UnitFaction.None;
        protected UnitControllerType controller = UnitControllerType.None;


        protected Player(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }

        public Player()
        {
        }

        public Player(int id, string name, UnitFaction fact, UnitControllerType ctrl, string label, string networkId)
        {
            this.id = id;
            this.name = name;
            this.faction = fact;
            this.controller = ctrl;
            this.label = label;
            this.networkId = networkId;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public UnitControllerType Controller
        {
            get { return controller; }
        }

        public UnitFaction Faction
        {
            get { return faction; }
        }

        public bool Lost
        {
            get { return lost; }
            // Setting Lost to true forces Won to false. Setting it to false leaves Won unchanged,
            // so through these setters both flags can be false but never both true.
            set
            {
                lost = value;
                if (lost)
                { 
                    won = false;
                }
            }
        }

        public bool Won
        {
            get { return won; }
            // This mirrors Lost: a true value clears lost, and a false value touches nothing else.
            set
            {
                won = value;
                if (won)
                {
                    lost = false;
                }
            }
        }

        public int Id
        {
            get { return id; }
        }

        public string NetworkId
        {
            get { return networkId; }
            set { networkId = value; }
        }

        public int ExtraTurns
        {
            get { return extraTurns; }
            set { extraTurns = value; }
        }

        /// <summary>
        /// Outside local combat, an id match with the network player gives Me, and a faction match
        /// gives Friend. Example: the network player has id 2 in the Player faction, so a player
        /// with id 3 in the same faction is a Friend, and one in the Enemy faction is an Enemy.
        /// </summary>
        public PlayerRelation GetRelation()
        {
            if (TXI.CombatType == CombatTypes.Local)
            {
                // In local games it's OK to attack same faction units, e.g. "Chili team vs Chili team"
                if (faction == UnitFaction.Player)
                {
                    return PlayerRelation.Me;
                }
                else
                {
                    return PlayerRelation.Enemy;
                }
            }
            else
            {
                Player netPlayer = TXI.PlayerManager.GetMyNetworkPlayer();
                if (this.Id == netPlayer.Id)
                {
                    return PlayerRelation.Me;
                }
                else if (this.faction == netPlayer.Faction)
                {
                    return PlayerRelation.Friend;
                }
                else
                {
                    return PlayerRelation.Enemy;
                }
            }
        }

        /// <summary>
        /// In local combat, any Player-faction entry counts as this side's. Otherwise the
        /// network-client check decides.
        /// </summary>
        public bool BelongsToMe()
        {
            if (TXI.CombatType == CombatTypes.Local)
            {
                return (Faction == UnitFaction.Player);
            }
            else
            {
                return BelongsToMyNetworkClient();
            }
        }


        public bool BelongsToMyNetworkClient()
        {
            // In local combat this returns true for every player, whatever its faction or
            // controller.
            if (TXI.CombatType == CombatTypes.Local)
            {
                return true;
            }
            else
            {
                return (Controller == UnitControllerType.AI && false);
            }
        }
    }
}
