/*
 * Grid helpers for the AI: an adjacency test between two tiles, the distance between two units'
 * tiles, and a scan of the whole mission grid for tiles within a range. Distances come from the
 * tiles' own Distance method.
 */
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;
using Evtelio.JAF.Items;
using System.Collections;

namespace EvteLio.Tx.AI
{
    public static class AIHelper
    {
        public static bool CanAlreadyAttack(JAFTileModel tile1, JAFTileModel tile2)
        {
            int rowDif = System.Math.Abs(tile1.IPos - tile2.IPos);
            int colDif = System.Math.Abs(tile1.JPos - tile2.JPos);
            // True for the eight surrounding tiles: differences (1,1) diagonally or (0,1) and
            // (1,0) orthogonally; the same tile (0,0) and (2,0) give false.
            return (rowDif == 1 && colDif == 1) || rowDif + colDif == 1;
        }

        public static int GetDistance(GameUnit unit1, GameUnit unit2)
        {
            var mission = MissionModel.Instance;
            TileModel tile1 = mission.Grid.GetTile(unit1.SafeTileId);
            TileModel tile2 = mission.Grid.GetTile(unit2.SafeTileId);

            return tile1.Distance(tile2);
        }

        public static JAFTileModel[] GetTilesInRange(JAFTileModel fromTile, int range)
        {
            var mission = MissionModel.Instance;
            ArrayList tiles = new ArrayList();

            foreach (JAFTileModel tile in mission.Grid.Tiles)
            {
                int distance = fromTile.Distance(tile);

                // Drops the origin tile itself, so a range of 0 yields an empty array.
                if (distance <= 0)
                {
                    continue;
                }
                if (distance > range)
                {
                    continue;
                }

                tiles.Add(tile);
            }

            return (JAFTileModel[])tiles.ToArray(typeof(JAFTileModel));
        }
    }
}
