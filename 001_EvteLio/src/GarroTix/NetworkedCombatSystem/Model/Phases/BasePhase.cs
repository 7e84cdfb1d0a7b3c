/*
 * Base type for serializable game phases, which hand both directions of serialization to
 * SerializationHelper.
 */
using System;
using System.Runtime.Serialization;
using EvteLio.Tx.Serialization;
using UnityEngine;

namespace GarroTix.NetworkedCombatSystem.Model.Phases
{
    [Serializable]
    public class BasePhase : ISerializable, IModelPhase
    {
        protected BasePhase(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }
        public BasePhase()
        {
        }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        /// <summary>
        /// No default action view type; subclasses may override it.
        /// </summary>
        public virtual Type DefaultActionViewType
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Adds no state or behaviour; its constructors only chain to BasePhase.
    /// </summary>
    [Serializable]
    public class GamePhase : BasePhase, ISerializable, IModelPhase
    {
        protected GamePhase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
        public GamePhase() : base()
        {
            
        }
    }
}
