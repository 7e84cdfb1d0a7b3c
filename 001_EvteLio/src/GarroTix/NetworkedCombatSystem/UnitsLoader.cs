using System.Collections.Generic;
using System.IO;
using EvteLio.Tx;
using EvteLio.Tx.Entities.Units;
using Newtonsoft.Json;

namespace GarroTix.NetworkedCombatSystem
{
    /// <summary>
    /// Loads the units of the mod from Data/Units.json (a JSON array of units) and keeps them by
    /// UnitID. A later unit with the same UnitID replaces the earlier one.
    /// </summary>
    public class UnitsLoader
    {
        private static UnitsLoader instance;
        public static UnitsLoader Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UnitsLoader();
                }
                return instance;
            }
        }

        private readonly string file = "/Data/Units.json";

        private readonly Dictionary<UnitID, PlayerUnit> playerUnits = new Dictionary<UnitID, PlayerUnit>();
        public Dictionary<UnitID, PlayerUnit> PlayerUnits
        {
            get { return playerUnits; }
        }

        public void LoadJSON()
        {
            var units = JsonConvert.DeserializeObject<List<PlayerUnit>>(File.ReadAllText(FileManager.GetModFile(file)));
            foreach (var unit in units)
            {
                playerUnits[unit.UnitID] = unit;
            }
        }

        public List<PlayerUnit> GetMercenaries()
        {
            var mercenaries = new List<PlayerUnit>();
            foreach (var unit in playerUnits.Values)
            {
                if (unit.ClassID == UnitClassID.Mercenary)
                {
                    mercenaries.Add(unit);
                }
            }
            return mercenaries;
        }
    }
}
