/*
 * Runs the base A* search while holding the unit, stance and start and goal tiles of the current
 * query, exposed through read-only properties on one lazily created shared instance.
 */
using UnityEngine;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.Pathfinding {
	public class GamePathfinder:AStar {
	
		private JAFUnit unit;
		private UnitStance stance;
		private JAFTileModel startTile;
		private JAFTileModel endTile;
		private static GamePathfinder instance;
		
		public JAFUnit Unit{
			get{
				return unit;
			}
		}
		
		public UnitStance Stance{
			get{
				return stance;
			}
		}
		
		public JAFTileModel StartTile{
			get{
				return startTile;
			}
		}
		
		public JAFTileModel EndTile{
			get{
				return endTile;
			}
		}
		
		/// <summary>
		/// Created on first access, then reused by every later call.
		/// </summary>
		public static GamePathfinder Instance{
			get{
				if (instance == null){
					instance = new GamePathfinder();	
				}
				return instance;
			}
		}

		public void FindPath (JAFUnit unit, UnitStance stance, JAFTileModel startTile, AStarNode AStartNode, AStarNode AGoalNode)
        {
			// Set before the base search starts, so the properties reflect this query during it;
			// each call replaces the previous values.
			this.unit = unit;
			this.stance = stance;
			this.startTile = startTile;
			// The goal node must be a GamePathNode, or the cast yields null and reading Tile
			// throws.
			endTile = (AGoalNode as GamePathNode).Tile;
            base.FindPath (AStartNode, AGoalNode);
        }
	}
}
