/*
 * Decides turn order: which player is active and which of that player's units is current. Players
 * are kept by index in Players and units by index into the list MissionModel returns for that
 * player. InitValues starts with the first player of StartFaction at turn StartTurn. When a unit
 * finishes, the next eligible unit is chosen. Otherwise the player's turn either ends or the unit
 * index becomes -1. SwitchToNextTurn then moves cyclically to the next player and selects that
 * player's first living, conscious unit.
 */
using System;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using UnityEngine;
using EvteLio.Tx.Entities.Units;

using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
	[Serializable]
    public class JAFTurnController : TurnController, ISerializable
	{
        private int startTurn;
        private int currentTurn;
        private UnitFaction startFaction = UnitFaction.Player;
        private int missionTurn = int.MaxValue;

        #region Deserialization

        protected JAFTurnController(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public JAFTurnController()
            : base()
        {
            
        }
		#endregion
		
		/// <summary>
		/// Hides the base Instance and returns the controller held by TXC.TurnController.
		/// </summary>
		public static new JAFTurnController Instance
        {
            get
            {
                return TXC.TurnController;
            }
        }

        public UnitFaction StartFaction
        {
            get
            {
                return startFaction;
            }
            set
            {
                startFaction = value;
            }
        }

        public int StartTurn
        {
            get
            {
                return startTurn;
            }
            set
            {
                startTurn = value;
            }
        }

        public int MissionTurn
        {
            get
            {
                return missionTurn;
            }
            set
            {
                missionTurn = value;
            }
        }

        public int CurrentTurn
        {
            get
            {
                return currentTurn;
            }
            set
            {
                currentTurn = value;
            }
        }

        public void SelectUnit()
        {
            SelectUnitForTurn(false);
        }

        public JAFUnit GetCurrentUnit()
        {
            return base.GetCurrentUnit() as JAFUnit;
        }

        /// <summary>
        /// Picks the first player whose faction equals StartFaction; with none, player 0 starts.
        /// </summary>
        private void SetCurrentPlayerNum()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                Player thisPlayer = Players[i];
                
                if (thisPlayer.Faction == startFaction)
                {
                    currentPlayerNum = i;
                    return;
                }
            }
            currentPlayerNum = 0;
        }

		protected override void InitValues()
        {
            SetCurrentPlayerNum();

            turnsCount = startTurn;
            currentUnitNum = 0;
        }

        /// <summary>
        /// Когда следующий юнит выделяется, нужно проверить,
        /// есть ли ещё юниты и если нет - завершать ход игрока
        /// целиком.
        /// </summary>
		protected override void FinishUnitTurnHandler()
		{
			// SelectNextUnit overwrites currentUnitNum even when it fails, so the old index is
			// kept here to be put back.
			int thisUnitNum = currentUnitNum;

			bool nextUnitSelected = SelectNextUnit();

			if (nextUnitSelected == true)
			{
				return;
			}
            // If no other unit is left, an enemy player in a GameType.Single game ends its whole
            // turn at once. In every other case the index becomes -1, which later makes
            // GetNextUnit return null.
            Player currPlayer = GetCurrentPlayer();
            const GameType iscoopgui = GameType.Single;
            if (MissionModel.Instance.CurrentGameType == iscoopgui
                && currPlayer != null
                && currPlayer.Faction == UnitFaction.Enemy)
			{
				currentUnitNum = thisUnitNum;

				FinishPlayerTurn(false);
			}
			else
			{
				currentUnitNum = -1;
			}
		}
		
		/// <summary>
		/// Advances at least once, then keeps advancing past every player whose Controller is
		/// Controller_Human.
		/// </summary>
		protected override void SwitchToNextTurn()
        {
            // скипаем плеера, если тот сдался/покинул игру
            do
            {
                DoNextPlayer();
            }
            while (GetCurrentPlayer().Controller == UnitControllerType.Controller_Human);

			currentUnitNum = 0;

			SelectUnitForTurn(false);
        }

		/// <summary>
		/// Wraps around the player list: with three players, index 2 moves to 0.
		/// </summary>
		private void DoNextPlayer()
        {
            if (currentPlayerNum < this.Players.Count - 1)
            {
                currentPlayerNum ++;
            }
            else
            {
                currentPlayerNum = 0;
            }
        }
		
		public override void EndTurn()
        {
            FinishPlayerTurn(true);
        }

		/// <summary>
		/// A unit may act only while alive, owned by the current player and holding more than zero
		/// AP.
		/// </summary>
		public override bool UnitCanGo(GameUnit u)
        {
            JAFUnit modelUnit = u as JAFUnit;

            Player p = modelUnit.OwnerPlayer;

            return !modelUnit.IsDead() && p == GetCurrentPlayer() && modelUnit.AP > 0;
        }

        /// <summary>
        /// Searches cyclically from the current index forward or backward and never returns the
        /// current unit itself. With four units and current index 3 going forward, it checks 0, 1,
        /// 2 and then stops at 3 with null. Dead or unconscious units are passed over, as are enemy
        /// units that are out of play.
        /// </summary>
        public JAFUnit GetNextUnit(Boolean forward)
        {
            System.Collections.ArrayList units = MissionModel.Instance.GetGameUnitsByPlayer(GetCurrentPlayer());

            if (units.Count == 0)
            {
                return null;
            }

            if (currentUnitNum == -1)
            {
                return null;
            }

            int searchUnitNum = currentUnitNum;

            while (true)
            {
                if (forward)
                {
                    searchUnitNum++;
                    if (searchUnitNum == units.Count)
                    {
                        searchUnitNum = 0;
                    }
                }
                else
                {
                    searchUnitNum--;
                    if (searchUnitNum == -1)
                    {
                        searchUnitNum = units.Count - 1;
                    }
                }

                if (searchUnitNum == currentUnitNum)
                {
                    break;
                }

                JAFUnit u = units[searchUnitNum] as JAFUnit;
				if (u.IsDead() || u.Unconscious)
                {
                    continue;
                }
                
                if (u.Faction == UnitFaction.Enemy)
                {
                    if (u.IsOutOfPlay())
                    {
                        continue;
                    }
                }
                return u;
            }

            return null;
        }
		
        /// <summary>
        /// Leaves currentUnitNum at the first living, conscious unit, or at units.Count if there is
        /// none; the &amp;&amp; binds tighter than ||, so AP only matters when checkAP is true.
        /// </summary>
        private void SelectUnitForTurn(Boolean checkAP)
        {
			System.Collections.ArrayList units = MissionModel.Instance.GetGameUnitsByPlayer(GetCurrentPlayer());
			currentUnitNum = 0;
			
			while (currentUnitNum < units.Count)
			{
				JAFUnit u = units[currentUnitNum] as JAFUnit;
				if (u.IsDead() || u.Unconscious || checkAP && u.AP <= 0)
				{
					currentUnitNum++;
				}
				else
				{
					return;
				}
			}
        }
        
        /// <summary>
        /// Scans from index 0 rather than from the current unit and skips that unit by reference.
        /// It also skips units with nothing to do and enemy units that are out of play. On false,
        /// currentUnitNum ends equal to the list's count.
        /// </summary>
        private Boolean SelectNextUnit()
        {
            JAFUnit currentUnit = GetCurrentUnit();

			System.Collections.ArrayList units = MissionModel.Instance.GetGameUnitsByPlayer(GetCurrentPlayer());

			currentUnitNum = 0;

			while (currentUnitNum < units.Count)
			{
				JAFUnit u = units[currentUnitNum] as JAFUnit;
				if (u == currentUnit || u.IsDead() || u.Unconscious)
				{
					currentUnitNum++;
				}
				else
				{
                    if (u.HasNothingToDo())
                    {
                        currentUnitNum++;
                        continue;
                    }
					if (u.Faction == UnitFaction.Enemy)
					{
						if (u.IsOutOfPlay())
						{
							currentUnitNum++;
							continue;
						}
					}
					
					return true;
				}
			}
			return false;
        }

        /// <summary>
        /// Sets both the unit and the player index only when the unit is found in its owner's list;
        /// otherwise nothing changes.
        /// </summary>
        public void SelectUnitDirect(JAFUnit unit)
        {
            System.Collections.ArrayList units = MissionModel.Instance.GetGameUnitsByPlayer(unit.OwnerPlayer);

            for (int i = 0; i < units.Count; i++)
            {
                if (units[i] == unit)
                {
                    currentUnitNum = i;
                    currentPlayerNum = Players.IndexOf(unit.OwnerPlayer);
                    break;
                }
            }
        }
	}
}
