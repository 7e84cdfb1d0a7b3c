/*
 * Runs a best-first search in which every open node sits in two places: openList, scanned in full
 * each round for the node that orders first, and the open dictionary, bucketed by GoalEstimate so
 * Find tests IsSameState only within one bucket. Expanded nodes move to the closed buckets. Each
 * FindPath call clears all of this state first, so an instance serves one search at a time and
 * Solution is overwritten by the next call.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvteLio.Tx.Pathfinding
{
    /// <summary>
    /// A* search over AStarNode states. FindPath fills Solution with the nodes from the start node
    /// to the goal, in walking order; it stays empty when the goal cannot be reached. Nodes are
    /// looked up by GoalEstimate first, since nodes of the same state have the same estimate.
    /// </summary>
    public class AStar
    {
        private readonly List<AStarNode> openList = new List<AStarNode>();
        private readonly Dictionary<double, List<AStarNode>> open = new Dictionary<double, List<AStarNode>>();
        private readonly Dictionary<double, List<AStarNode>> closed = new Dictionary<double, List<AStarNode>>();
        private readonly ArrayList successors = new ArrayList();
        private readonly List<GamePathNode> solution = new List<GamePathNode>();

        public List<GamePathNode> Solution
        {
            get { return solution; }
        }

        public void FindPath(AStarNode AStartNode, AStarNode AGoalNode)
        {
            openList.Clear();
            open.Clear();
            closed.Clear();
            solution.Clear();

            // GoalNode is set before Calculate so the estimate can use it.
            AStartNode.GoalNode = AGoalNode;
            AStartNode.Calculate();
            AddOpen(AStartNode);

            while (openList.Count > 0)
            {
                // Picks the lowest TotalCost, with ties going to the lower preference; among fully
                // equal nodes the earliest in the list wins, since only a strictly smaller
                // candidate replaces it.
                AStarNode node = openList[0];
                foreach (AStarNode candidate in openList)
                {
                    if (candidate.CompareTo(node) < 0)
                    {
                        node = candidate;
                    }
                }
                openList.Remove(node);
                // The bucket is found by the node's current GoalEstimate, which must still be the
                // value it had when AddOpen filed it.
                open[node.GoalEstimate].Remove(node);

                if (node.IsSameState(AGoalNode))
                {
                    // Follows Parent links back until a node has none, inserting each at the front
                    // so the list reads from start to goal.
                    for (AStarNode step = node; step != null; step = step.Parent)
                    {
                        solution.Insert(0, step as GamePathNode);
                    }
                    return;
                }

                node.GetSuccessors(successors);
                foreach (AStarNode successor in successors)
                {
                    successor.Calculate();

                    AStarNode openNode = Find(open, successor);
                    // A successor is dropped when the same state is already open or closed at an
                    // equal or lower total cost; for example, an open copy at 12 beats a new one
                    // at 12 or 14.
                    if (openNode != null && openNode.TotalCost <= successor.TotalCost)
                    {
                        continue;
                    }
                    AStarNode closedNode = Find(closed, successor);
                    if (closedNode != null && closedNode.TotalCost <= successor.TotalCost)
                    {
                        continue;
                    }

                    // Otherwise the costlier copy is removed from wherever it sits, so each state
                    // has one entry, and the successor is opened; a closed state reached more
                    // cheaply is reopened this way.
                    if (openNode != null)
                    {
                        openList.Remove(openNode);
                        open[openNode.GoalEstimate].Remove(openNode);
                    }
                    if (closedNode != null)
                    {
                        closed[closedNode.GoalEstimate].Remove(closedNode);
                    }
                    AddOpen(successor);
                }
                // The expanded node is closed only after all its successors are handled.
                Bucket(closed, node.GoalEstimate).Add(node);
            }
        }

        private void AddOpen(AStarNode node)
        {
            openList.Add(node);
            Bucket(open, node.GoalEstimate).Add(node);
        }

        private static List<AStarNode> Bucket(Dictionary<double, List<AStarNode>> nodes, double estimate)
        {
            List<AStarNode> bucket;
            if (!nodes.TryGetValue(estimate, out bucket))
            {
                bucket = new List<AStarNode>();
                nodes[estimate] = bucket;
            }
            return bucket;
        }

        private static AStarNode Find(Dictionary<double, List<AStarNode>> nodes, AStarNode node)
        {
            List<AStarNode> bucket;
            if (!nodes.TryGetValue(node.GoalEstimate, out bucket))
            {
                return null;
            }
            // Returns null when no bucket exists for the estimate or no node in it is the same
            // state.
            return bucket.Find(n => n.IsSameState(node));
        }
    }
}
