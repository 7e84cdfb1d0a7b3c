/*
 * Represents a firing sector by its full angular width, stored as a double and exposed as limits
 * centred on zero. It can be built from an int, from an XML node's angle attribute, or through
 * custom serialization.
 */
using System;
using System.Xml;

using System.Runtime.Serialization;
using EvteLio.Tx.Serialization;

namespace GarroTix.NetworkedCombatSystem {
    /// <summary>
    /// Сектор выстрела юнита, сделан для сетевого взаимодействия
    /// </summary>
    [Serializable]
    public class WeaponSector : ISerializable {

        private double angle;

        protected WeaponSector(SerializationInfo info, StreamingContext context) {
            SerializationHelper.Deserialize(this, info, context);
        }

        public WeaponSector(int angle) {
            this.angle = angle;
        }

        public WeaponSector(XmlNode node) {
            if (node != null)
                angle = Convert.ToDouble(node.Attributes["angle"].Value);
            else
                angle = 0;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            SerializationHelper.Serialize(this, info, context);
        }

        /// <summary>
        /// Half the width lies on each side of zero: an angle of 90 gives MaxAngle 45 and MinAngle
        /// -45.
        /// </summary>
        public double MaxAngle {
            get {
                return angle / 2;
            }
        }

        public double MinAngle {
            get {
                return -1 * angle / 2;
            }
        }

        public override string ToString() {
            return "WeaponSector: " + angle.ToString();
        }
    }
}
