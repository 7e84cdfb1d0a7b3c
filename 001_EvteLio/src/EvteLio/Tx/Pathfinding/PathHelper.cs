/*
 * Runs a wave-by-wave breadth-first search over the eight-neighbour tile grid from a start tile,
 * recording each reached tile as a node with its wave, cumulative move cost and parent. Search
 * seeds wave 0, and SearchNextWave recurses once per wave, asking TryAddSuccessor about every
 * neighbour of every node in the current wave. The result dictionary, keyed by tile Id, is shared
 * by all waves and doubles as the visited set. The restriction, stop condition and stopped flag
 * live in fields of the singleton and are reset by each Search call. ap caps the total cost, and
 * -1 removes the cap.
 */
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using System.Collections.Generic;

namespace EvteLio.Tx.Pathfinding
{
    public class PathHelper
    {
        private static PathHelper instance;
        /// <summary>
        /// Once set, every later TryAddSuccessor returns at once, so the next wave finds no
        /// candidates and the recursion ends.
        /// </summary>
        private bool searchStopped;
        public static PathHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PathHelper();
                }
                return instance;
            }
        }
        /// <summary>
        /// Returning true forbids the step from tile1 to tile2.
        /// </summary>
        public delegate bool CheckRestrictionDelegate(JAFUnit unit, JAFTileModel tile1, JAFTileModel tile2);
        /// <summary>
        /// Returning true stops the search, but the matching tile is still added.
        /// </summary>
        public delegate bool CheckStopCondition(JAFUnit unit, JAFTileModel tile);

        private CheckRestrictionDelegate restriction;
        private CheckStopCondition stopCondition;

        private PathHelper()
        {
        }

        /// <summary>
        /// Following Parent from any node in the result leads back to the start node.
        /// </summary>
        public void Search(JAFUnit unit, JAFTileModel tile, int ap, CheckRestrictionDelegate restriction, CheckStopCondition stopCondition, out Dictionary<int, WavePathNode> result)
        {
            result = new Dictionary<int, WavePathNode>();

            var currentWave = new List<WavePathNode>();
            this.searchStopped = false;
            this.restriction = restriction;
            this.stopCondition = stopCondition;

            var startCell = new WavePathNode(tile);
            startCell.Wave = 0;
            startCell.Cost = 0;
            currentWave.Add(startCell);
            // The start sits in wave 0, below every later wave number, so it is never replaced.
            result[tile.Id] = startCell;

            SearchNextWave(1, unit, currentWave, ap, result);
        }

        private void SearchNextWave(int nextWaveNumber, JAFUnit unit, List<WavePathNode> currentWave, int ap, Dictionary<int, WavePathNode> result)
        {
            var nextWaveCandidates = new List<WavePathNode>();
            var nextWaveHash = new Dictionary<int, WavePathNode>(); //to find duplicates
            foreach (var wavePathNode in currentWave)
            {
                foreach (var extendedNode in this.GetNextSuccessors(nextWaveNumber, ap, unit, wavePathNode, result))
                {
                    // The node is written at once, so later nodes of the same wave see it and
                    // replace it only with a cheaper cost.
                    result[extendedNode.Tile.Id] = extendedNode;
                    AddToNextWaveList(extendedNode, nextWaveCandidates, nextWaveHash);
                }
            }
            if (nextWaveCandidates.Count > 0)
            {
                // Recursion depth equals the number of waves, which is bounded by the grid size.
                SearchNextWave(nextWaveNumber + 1, unit, nextWaveCandidates, ap, result);
            }
        }
        /// <summary>
        /// With a stop condition, this order (orthogonal before diagonal) decides which neighbours
        /// are added before the search stops.
        /// </summary>
        private List<WavePathNode> GetNextSuccessors(int waveNumber, int ap, JAFUnit unit, WavePathNode node, Dictionary<int, WavePathNode> result)
        {
            var neighbourNodes = new List<WavePathNode>();
            TryAddSuccessor(waveNumber, ap, unit, node, result, 0, 1, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, -1, 0, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, 0, -1, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, 1, 0, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, -1, 1, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, -1, -1, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, 1, -1, neighbourNodes);
            TryAddSuccessor(waveNumber, ap, unit, node, result, 1, 1, neighbourNodes);
            return neighbourNodes;
        }

        private void TryAddSuccessor(int waveNumber, int ap, JAFUnit unit, WavePathNode node, Dictionary<int, WavePathNode> result, int di, int dj, List<WavePathNode> resultList)
        {
            if (this.searchStopped)
            {
                return;
            }
            var tileModelNeighbour = MissionModel.Instance.GetTile(node.Tile.IPos + di, node.Tile.JPos + dj);
            if (tileModelNeighbour == null)
            {
                return;
            }
            WavePathNode existingSuccessorNode;
            if (result.TryGetValue(tileModelNeighbour.Id, out existingSuccessorNode))
            {
                if (existingSuccessorNode.Wave == -1)
                {
                    Debug.LogError("Found a node with -1 wave in the result. Should not happen !");
                    return;
                }
                // A tile first reached in an earlier wave is never revisited, even by a cheaper
                // route, so a tile's wave is its fewest-step distance.
                if (existingSuccessorNode.Wave < waveNumber)
                {
                    return;
                }
            }

            int relativeMoveCost = this.GetRelativeMoveCost(unit, node.Tile, tileModelNeighbour);
            int costFromStart = node.Cost + relativeMoveCost;

            // For example, with ap 5 and a node cost of 3, a step costing 2 gives 5 and is kept,
            // while a step costing 3 gives 6 and is dropped.
            if (ap != -1 && costFromStart > ap)
            {
                //if ap = -1, it's the infinity !
                return;
            }
            // The existing node is from this same wave, and an equal cost keeps it.
            if (existingSuccessorNode != null && existingSuccessorNode.Cost <= costFromStart)
            {
                return;
            }

            if (restriction != null && restriction(unit, node.Tile, tileModelNeighbour))
            {
                return;
            }

            //check the access to neighbour
            if (!this.TestAccess(unit, node.Tile, tileModelNeighbour))
            {
                return;
            }

            if (stopCondition != null && stopCondition(unit, tileModelNeighbour))
            {
                searchStopped = true;
            }

            var newNeighbourNode = new WavePathNode(tileModelNeighbour);
            newNeighbourNode.Cost = costFromStart;
            newNeighbourNode.Parent = node;
            newNeighbourNode.Wave = waveNumber;
            resultList.Add(newNeighbourNode);
        }

        private int GetRelativeMoveCost(JAFUnit unit, JAFTileModel tile1, JAFTileModel tile2)
        {
            // Without a unit, costs and access are judged for a standing stance.
            if (unit != null)
            {
                return PathRules.GetRelativeMoveCost(unit, unit.Stance, tile1, tile2);
            }
            return PathRules.GetRelativeMoveCost(null, UnitStance.Standing, tile1, tile2);
        }

        private bool TestAccess(JAFUnit unit, JAFTileModel tile1, JAFTileModel tile2)
        {
            if (unit != null)
            {
                return PathRules.TestAccess(unit, unit.Stance, tile1, tile2);
            }
            return PathRules.TestAccess(null, UnitStance.Standing, tile1, tile2);
        }

        /// <summary>
        /// This keeps one candidate per tile in the next wave, so no tile is expanded twice.
        /// </summary>
        private void AddToNextWaveList(WavePathNode nextNode, List<WavePathNode> nextWave, Dictionary<int, WavePathNode> nextWaveHash)
        {
            WavePathNode doublon;
            if (nextWaveHash.TryGetValue(nextNode.Tile.Id, out doublon))
            {
                nextWave.Remove(doublon); //supprimer le doublon, il sera remplacé par ce neighbour
            }
            nextWave.Add(nextNode);
            nextWaveHash[nextNode.Tile.Id] = nextNode;
        }
    }
}
