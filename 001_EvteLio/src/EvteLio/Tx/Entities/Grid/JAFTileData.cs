/*
 * Holds per-tile state beyond the base TileData: a flamed flag, a unit stored as the tile's object
 * and a unit waiting to be deployed there. IsDefault counts the tile as default only when the base
 * agrees and all three are unset.
 */
using UnityEngine;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using System;
using System.Runtime.Serialization;

namespace EvteLio.Tx.Entities.Grid {
	/// <summary>
	/// All of the data that can be stored on a particular tile of the map.
	/// </summary>
	[Serializable]
	public class JAFTileData : TileData , ISerializable {

		protected bool flamed;
		protected JAFUnit objectUnit;
		protected JAFUnit unitToDeploy;

        /// <summary>
        /// The deserialization constructor only forwards to the base and reads none of the fields
        /// declared here.
        /// </summary>
        protected JAFTileData(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public JAFTileData(int tileId) : base(tileId) { }

        public override bool IsDefault() {
            return base.IsDefault() && !flamed && objectUnit == null && unitToDeploy == null;
        }

        public bool Flamed {
			get{ return flamed; }
			set{ flamed = value; }
		}

		public JAFUnit ObjectUnit {
			get{ return objectUnit; }
			set{ objectUnit = value; }
		}

		public JAFUnit UnitToDeploy {
			get{ return unitToDeploy; }
			set {unitToDeploy = value; }
		}

		
	}
}
