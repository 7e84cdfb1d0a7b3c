using System;
using System.Collections;
using System.Runtime.Serialization;
using EvteLio.Tx.Serialization;

namespace EvteLio.Tx.Pathfinding
{
    /// <summary>
    /// A search state of AStar: the accumulated Cost from the start, the GoalEstimate to the goal
    /// and the Parent it was reached from. Subclasses say which nodes are the same state, how the
    /// estimate is computed and which successors a node has. Fields are saved and restored through
    /// SerializationHelper, as BasePhase does.
    /// </summary>
    [Serializable]
    public class AStarNode : ISerializable
    {
        private AStarNode parent;
        private AStarNode goalNode;
        private double cost;
        private double goalEstimate;
        /// <summary>
        /// Added cost that only orders nodes of equal total cost; lower is preferred.
        /// </summary>
        protected double preference;

        public AStarNode(AStarNode AParent, double ACost)
        {
            parent = AParent;
            cost = ACost;
        }

        protected AStarNode(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        public AStarNode Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public AStarNode GoalNode
        {
            get { return goalNode; }
            set { goalNode = value; }
        }

        public double Cost
        {
            get { return cost; }
            set { cost = value; }
        }

        public double GoalEstimate
        {
            get { return goalEstimate; }
            set { goalEstimate = value; }
        }

        public double TotalCost
        {
            get { return cost + goalEstimate; }
        }

        public virtual bool IsSameState(AStarNode ANode)
        {
            return ANode == this;
        }

        public virtual void Calculate()
        {
            goalEstimate = 0;
        }

        public virtual void GetSuccessors(ArrayList ASuccessors)
        {
        }

        /// <summary>
        /// Orders by total cost, then by preference.
        /// </summary>
        public int CompareTo(AStarNode other)
        {
            int result = TotalCost.CompareTo(other.TotalCost);
            return result != 0 ? result : preference.CompareTo(other.preference);
        }
    }
}
