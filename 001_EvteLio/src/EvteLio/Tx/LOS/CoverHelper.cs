/*
 * Decides whether cover walls and blocks let a line pass between two grid tiles at a given level.
 * CheckCover walks an integer line from tile1 to tile2 and tests each step between consecutive
 * tiles. A step along one axis is checked as a single wall, and a diagonal step as a corner. The
 * first skipCover steps always pass. Step results can be stored in a caller-supplied dictionary
 * under a packed key, and the CheckCoverUblocked overloads create a fresh one per call.
 */
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using System;
using System.Collections.Generic;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Combat;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using EvteLio.Tx.Pathfinding;

namespace EvteLio.Tx.LOS
{
    public class CoverHelper
    {
        /// <summary>
        /// Number of leading steps from tile1 whose cover is ignored.
        /// </summary>
        public static readonly int skipCover = 2;

        static CoverHelper instance = null;
        public static CoverHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CoverHelper();
                }

                return instance;
            }
        }
        CoverHelper()
        {
        }

        /// <summary>
        /// Uses each unit's SafeTile; the cache lives only for this call.
        /// </summary>
        public bool CheckCoverUblocked(JAFUnit unit1, JAFUnit unit2, int level)
        {
            Dictionary<uint, bool> enemyVisibilityTiles = new Dictionary<uint, bool>();

            JAFTileModel tile1 = unit1.SafeTile;
            JAFTileModel tile2 = unit2.SafeTile;

            return CheckCover(tile1, tile2, level, ref enemyVisibilityTiles);
        }

        public bool CheckCoverUblocked(JAFTileModel tile1, JAFTileModel tile2, int level)
        {
            Dictionary<uint, bool> enemyVisibilityTiles = new Dictionary<uint, bool>();

            return CheckCover(tile1, tile2, level, ref enemyVisibilityTiles);
        }

        /// <summary>
        /// Same tile gives true. Otherwise it returns false at the first blocked step and true once
        /// the step onto tile2 passes. With a null cachedTiles nothing is read or stored.
        /// </summary>
        public bool CheckCover(JAFTileModel tile1, JAFTileModel tile2, int level, ref Dictionary<uint, bool> cachedTiles)
        {
            if (tile1.Id == tile2.Id)
            {
                return true;
            }
            int deltaX = Math.Abs(tile1.IPos - tile2.IPos);
            int deltaY = Math.Abs(tile1.JPos - tile2.JPos);

            int targetedTileI = tile1.IPos;
            int targetedTileJ = tile1.JPos;
            int incrX = tile2.IPos > tile1.IPos ? 1 : -1;
            int incrY = tile2.JPos > tile1.JPos ? 1 : -1;
            // Error term in doubled units. For (0,0) to (3,1): deltas 3 and 1, backPair 2, doubled
            // to 6 and 2. The steps go to (1,0) with backPair 0, then (2,1) with backPair 4, then
            // (3,1). Only that last step is tested, since indexes 0 and 1 are skipped.
            int backPair = deltaX - deltaY;

            deltaX *= 2;
            deltaY *= 2;

            JAFTileModel tileBegin = MissionModel.Instance.GetTile(targetedTileI, targetedTileJ);
            JAFTileModel tileEnd = null;

            int index = 0;
            while (true)
            {
                tileEnd = tileBegin;

                if (backPair > 0)
                {
                    targetedTileI += incrX;
                    backPair -= deltaY;
                }
                else if (backPair < 0)
                {
                    targetedTileJ += incrY;
                    backPair += deltaX;
                } else
                {
                    targetedTileI += incrX;
                    targetedTileJ += incrY;
                    backPair += deltaX - deltaY;
                }

                tileBegin = MissionModel.Instance.GetTile(targetedTileI, targetedTileJ);
                bool visible = false;
                uint key = CreateKey(tileEnd, tileBegin, level, level);
                // The loop stops only on reaching tile2's id.
                bool isEndTile = tileBegin.Id == tile2.Id;
                // Skipped steps are still written to the cache as visible.
                if (index < skipCover)
                {
                    visible = true;
                    if (cachedTiles != null)
                    {
                        cachedTiles[key] = visible;
                    }
                }
                else if (cachedTiles == null || !cachedTiles.TryGetValue(key, out visible))
                {
                    visible = CheckCoverAccessibility(tileEnd, tileBegin, level, tile2);
                    if (cachedTiles != null)
                    {
                        cachedTiles[key] = visible;
                    }
                }
                index++;
                if (!visible)
                {
                    return false;
                }
                if (isEndTile)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// tile1's id fills the low 14 bits, tile2's id starts at bit 14, and the levels sit at
        /// bits 28 and 30. Keys stay distinct only while ids are below 16384 and levels fit in two
        /// bits.
        /// </summary>
        private uint CreateKey(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2)
        {
            return (uint)(tile1.Id | (tile2.Id << 14) | (y1 << 28) | (y2 << 30));
        }

        /// <summary>
        /// Consecutive tiles differ by at most one on each axis. Equal deltas therefore mean a
        /// diagonal step, which gets the corner test.
        /// </summary>
        private bool CheckCoverAccessibility(JAFTileModel tile1, JAFTileModel tile2, int y, JAFTileModel endTile)
        {
            bool finalTile = tile2.Id == endTile.Id;
            int deltaX = Math.Abs(tile1.IPos - tile2.IPos);
            int deltaY = Math.Abs(tile1.JPos - tile2.JPos);
            if (deltaX != deltaY)
            {
                if (!IsAccessibleCoverDirect(tile1, tile2, y, finalTile))
                {
                    return false;
                }
            } else
            {
                if (!IsAccessibleCoverCorner(tile1, tile2, y, finalTile))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blocked when tile1's wall facing tile2 is enabled at level y for the level or
        /// cover-block source.
        /// </summary>
        private bool IsAccessibleCoverDirect(JAFTileModel tile1, JAFTileModel tile2, int y, bool finalTile)
        {
            int wallIndex = DirectionHelper.GetWallIndex(tile1, tile2);

            if (tile1.IsWallEnabled(wallIndex, y, JAFTileModel.LevelSource, JAFTileModel.CoverBlockSource))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blocked if either tile's corner walls test true, or if either side reports a cancel
        /// wall. Otherwise every tile reached through tile1's corner walls must have no enabled
        /// block at level y.
        /// </summary>
        public bool IsAccessibleCoverCorner(JAFTileModel tile1, JAFTileModel tile2, int y, bool finalTile)
        {
            int[] wallIndexes = DirectionHelper.GetCornerWallNumbers(tile1, tile2);
            int[] wallIndexesReverse = DirectionHelper.GetCornerWallNumbers(tile2, tile1);

            bool res = true;
            int wall1Cancel = -1;
            tile1.TestCornerWalls(wallIndexes, y, JAFTileModel.LevelSource, JAFTileModel.CoverBlockSource, out res, out wall1Cancel);
            if (res)
            {
                return false;
            }

            bool res2 = true;
            int wall2Cancel = -1;
            tile2.TestCornerWalls(wallIndexesReverse, y, JAFTileModel.LevelSource, JAFTileModel.CoverBlockSource, out res2, out wall2Cancel);
            if (res2)
            {
                return false;
            }

            if (wall1Cancel != -1 && wall2Cancel != -1)
            {
                if (wall2Cancel == DirectionHelper.GetOppositeWallNumber(wall1Cancel))
                {
                    return false;
                }
            }

            if (wall1Cancel != -1 || wall2Cancel != -1)
            {
                return false;
            }

            foreach (int i in wallIndexes)
            {
                JAFTileModel tile = DirectionHelper.GetTileThroughWall(tile1, i) as JAFTileModel;
                if (tile.IsBlockEnabled(y, JAFTileModel.LevelSource, JAFTileModel.CoverBlockSource))
                {
                    return false;
                }
            }

            return true;
        }


    }
}
