/*
 * Converts between grid offsets, the eight UnitDirections, angles in degrees and the four wall
 * numbers of a square tile. The i coordinate grows to the Right and j grows Up, as GetDirection,
 * StepInDirection and GetTileThroughWall agree. Wall numbers 0 to 3 are up, left, down and right
 * and map to directions by doubling, so several methods rely on the eight directions being
 * consecutive values with the straight ones on even numbers. Tile lookups go through
 * GameModel.Instance.GetTile and give null for any result that is not a SquareTileModel.
 */
using System;
using EvteLio.Tx.Entities.Units;
using UnityEngine;

namespace EvteLio.Tx.Entities.Grid
{
    public static class DirectionHelper
    {
        /// <summary>
        /// Gets the direction(simple: 0 - up; 1 - top left; 2 - left and etc.)
        /// from unit_1 to unit_2
        /// </summary>
        public static UnitDirections GetDirection(SquareTileModel tile1, SquareTileModel tile2)
        {
            // Two distinct tiles with equal positions fall through to Up, since a delta_j of 0 is
            // not negative.
            if (tile1.Id == tile2.Id)
            {
                return UnitDirections.None;
            }
            int delta_i = tile2.IPos - tile1.IPos;
            int delta_j = tile2.JPos - tile1.JPos;
            // Only signs matter for diagonals, so an offset of (2, 1) gives TopRight just as (1,
            // 1) does.
            if (delta_i == 0)
            {
                if (delta_j < 0)
                {
                    return UnitDirections.Down;
                }
                else
                {
                    return UnitDirections.Up;
                }
            }
            if (delta_j == 0)
            {
                if (delta_i < 0)
                {
                    return UnitDirections.Left;
                }
                else
                {
                    return UnitDirections.Right;
                }
            }
            if (delta_i > 0  &&  delta_j > 0)
            {
                return UnitDirections.TopRight;
            }
            if (delta_i > 0 && delta_j < 0)
            {
                return UnitDirections.BottomRight;
            }
            if (delta_i < 0 && delta_j < 0)
            {
                return UnitDirections.BottomLeft;
            }
            if (delta_i < 0 && delta_j > 0)
            {
                return UnitDirections.TopLeft;
            }
            return UnitDirections.None;
        }

        public static double GetAngle(SquareTileModel tile1, SquareTileModel tile2)
        {
            int delta_i = tile2.IPos - tile1.IPos;
            int delta_j = tile2.JPos - tile1.JPos;
            // Straight and exact diagonal offsets reuse the 45-degree steps of GetDirectionAngle;
            // other offsets use atan(|di|/|dj|) in degrees, placed by quadrant, growing from near
            // 0 close to Up toward 90 close to Left.
            if (delta_i == 0 || delta_j == 0 || Math.Abs(delta_i) == Math.Abs(delta_j))
            {
                return GetDirectionAngle(GetDirection(tile1, tile2));
            }
            // Example: di = -1, dj = 2 gives ratio 0.5 and about 26.57 degrees, returned as is; di
            // = 1, dj = -2 gives 206.57 and di = 1, dj = 2 gives 333.43.
            double tglAx = Math.Abs(delta_i) / Convert.ToDouble(Math.Abs(delta_j));
            // rad to graduses: alpha = 180 * rad/pi
            double radToGraduses = 180D / Math.PI;

            //first квадрант координат (x, y)
            if (delta_i < 0 && delta_j > 0)
                return Math.Atan(tglAx) * radToGraduses;

            //second квадрант координат (x, y)
            if (delta_i < 0 && delta_j < 0)
                return (180 - Math.Atan(tglAx) * radToGraduses);

            //third квадрант координат (x, y)
            if (delta_i > 0 && delta_j < 0)
                return (Math.Atan(tglAx) * radToGraduses + 180);

            //fours квадрант координат (x, y)
            return 360 - Math.Atan(tglAx) * radToGraduses;
        }

        public static double GetDirectionAngle(UnitDirections dir)
        {
            if (dir == UnitDirections.None)
            {
                return 0;
            }
            // Each step of the direction value is 45 degrees, so value 3 gives 135; None gives 0,
            // the same angle as a zero-valued direction.
            double angle = (int)dir * 45;
            return angle;

        }

        public static UnitDirections GetOppositeDirection(UnitDirections dir)
        {
            if (dir == UnitDirections.None)
            {
                return UnitDirections.None;
            }
            // Adds four steps, half a turn, and wraps past TopRight; if TopRight is 7, value 5
            // becomes 9 - 8 = 1.
            int absoluteOpposite = (int)dir + 4;
            if (absoluteOpposite > (int) UnitDirections.TopRight)
            {
                absoluteOpposite -= (int)UnitDirections.TopRight + 1;
            }

            return (UnitDirections) absoluteOpposite;
        }

        public static UnitDirections RandomDirection
        {
            get { return (UnitDirections) TXI.Random.Next((int) UnitDirections.Up, (int) UnitDirections.TopRight + 1); }
        }

        /// <summary>
        /// Note: we assume that the same left and right walls are in the same index: 0 & 2 and 3 & 1.
        /// Converts wall index to corresponding direction.
        /// </summary>
        /// <param name="wallIndex">Index of the wall (0 - up; 1 - left; 2 - down; 3 - right)</param>
        /// <returns> Up for 0; Left for 1; Down for 2; Right for 3.</returns> 
        public static UnitDirections WallIndexToDirection(int wallIndex)
        {
            if (wallIndex < 0 || wallIndex > 3)
            {
                Debug.LogError("Incorrect wall index: " + wallIndex);
                return UnitDirections.None;
            }
            // Doubling maps walls onto the even direction values, so this and DirectionToWallIndex
            // invert each other.
            return (UnitDirections)(wallIndex * 2);
        }

        /// <summary>
        /// Note: we assume that the same left and right walls are in the same index: 0 & 2 and 3 & 1.
        /// </summary>
        /// <param name="direction">Direction from where we move through the wall. Could not be diagonal.</param>
        public static int DirectionToWallIndex(UnitDirections direction)
        {
            int absoluteDirection = (int) direction;
            // Odd values are the diagonals, which cross no single wall, so they log and give -1
            // like None.
            if (direction == UnitDirections.None || absoluteDirection % 2 != 0)
            {
                Debug.LogError("Incorrect direction for wall: " + direction);
                return -1;
            }

            return absoluteDirection / 2;
        }

        public static int GetWallIndex(SquareTileModel tile1, SquareTileModel tile2)
        {
            int delta_i = tile2.IPos - tile1.IPos;
            int delta_j = tile2.JPos - tile1.JPos;
            // Horizontal movement wins: any di > 0 is wall 3 and any di < 0 is wall 1, even on
            // diagonals, and a zero offset falls to wall 2.
            int wallNum = 0;

            if (delta_i == 0)
            {
                if (delta_j > 0)
                {
                    wallNum = 0;
                }
                else
                {
                    wallNum = 2;
                }
            }
            else if (delta_i > 0)
            {
                wallNum = 3;
            }
            else
            {
                wallNum = 1;
            }
            return wallNum;
        }

        public static SquareTileModel GetTileThroughWall(SquareTileModel tile, int wallNum)
        {
            int tileI = tile.IPos;
            int tileJ = tile.JPos;

            // Wall numbers move as 0 up, 1 left and 2 down, and any other value, -1 included,
            // steps right, matching GetWallIndex.
            if (wallNum == 0)
            {
                tileJ++;
            }
            else if (wallNum == 1)
            {
                tileI--;
            }
            else if (wallNum == 2)
            {
                tileJ--;
            }
            else
            {
                tileI++;
            }

            // null when the looked-up tile is not a SquareTileModel, including when GetTile gives
            // null.
            SquareTileModel tileModel = GameModel.Instance.GetTile(tileI, tileJ) as SquareTileModel;
            return tileModel;
        }

        public static int[] GetCornerWallNumbers(SquareTileModel tile1, SquareTileModel tile2)
        {
            int delta_i = tile2.IPos - tile1.IPos;
            int delta_j = tile2.JPos - tile1.JPos;
            // Gives the two walls of tile1 that face a diagonal neighbour, e.g. di = 1, dj = -1
            // yields walls 2 and 3, down and right; a straight or zero offset stays empty.
            int[] cornerWallNumbers = new int[0];

            if (delta_i > 0 && delta_j > 0)
            {
                cornerWallNumbers = new[] { 0, 3 };
            }
            else if (delta_i > 0 && delta_j < 0)
            {
                cornerWallNumbers = new[] { 2, 3 };
            }
            else if (delta_i < 0 && delta_j < 0)
            {
                cornerWallNumbers = new[] { 1, 2 };
            }
            else if (delta_i < 0 && delta_j > 0)
            {
                cornerWallNumbers = new[] { 0, 1 };
            }

            return cornerWallNumbers;
        }

        public static int GetOppositeWallNumber(int wallNumber)
        {
            if (wallNumber == 0)
            {
                return 2;
            }
            if (wallNumber == 1)
            {
                return 3;
            }
            if (wallNumber == 2)
            {
                return 0;
            }
            // 0 and 2 swap, and 1 and 3 swap; any other input gives 1.
            return 1;
        }

        public static bool IsCorner(SquareTileModel tile1, SquareTileModel tile2)
        {
            int delta_i = Math.Abs(tile2.IPos - tile1.IPos);
            int delta_j = Math.Abs(tile2.JPos - tile1.JPos);
            // Only exact diagonal neighbours count: (3, 4) to (4, 3) is a corner, but (3, 4) to
            // (5, 2) is not.
            return (delta_i == 1 && delta_j == 1);
        }

        public static void StepInDirection(UnitDirections dir, ref int i, ref int j)
        {
            // None or any value outside the eight cases leaves i and j unchanged.
            switch (dir)
            {
                case UnitDirections.Down:
                    j = j - 1;
                    break;
                case UnitDirections.Up:
                    j = j + 1;
                    break;
                case UnitDirections.Left:
                    i = i - 1;
                    break;
                case UnitDirections.Right:
                    i = i + 1;
                    break;
                case UnitDirections.TopRight:
                    i = i + 1;
                    j = j + 1;
                    break;
                case UnitDirections.TopLeft:
                    i = i - 1;
                    j = j + 1;
                    break;
                case UnitDirections.BottomLeft:
                    i = i - 1;
                    j = j - 1;
                    break;
                case UnitDirections.BottomRight:
                    i = i + 1;
                    j = j - 1;
                    break;
            }
        }

        public static SquareTileModel GetTileInDirection(GameUnit unit, UnitDirections dir)
        {
            return GetTileInDirection(unit, dir, 1);
        }

        public static SquareTileModel GetTileInDirection(GameUnit unit, UnitDirections dir, int range)
        {
            TileModel tile = unit.SafeTile;
            return GetTileInDirection(tile, dir, range);
        }

        public static SquareTileModel GetTileInDirection(TileModel unitTile, UnitDirections dir, int range)
        {
            // None returns the start tile itself, unlike a walk that moves nowhere, which returns
            // null.
            if (dir == UnitDirections.None)
            {
                return unitTile as SquareTileModel;
            }

            int tileI = unitTile.IPos;
            int tileJ = unitTile.JPos;

            int step = 0;
            TileModel resultTile = GameModel.Instance.GetTile(tileI, tileJ);
            // Walks at most range steps and stops at the first missing tile, keeping the last one
            // found: with range 3 and tiles only one and two steps away, the two-step tile comes
            // back. A range of 0 or less takes no step.
            while (step < range)
            {
                DirectionHelper.StepInDirection(dir, ref tileI, ref tileJ);
                TileModel nextTile = GameModel.Instance.GetTile(tileI, tileJ);
                if (nextTile == null) { break; }
                resultTile = nextTile;
                step++;
            }

            // With no successful step, resultTile is the lookup of the start cell, which counts as
            // no result when it is the same object as unitTile; a non-square result also gives
            // null.
            return resultTile != unitTile ? resultTile as SquareTileModel : null;
        }

        public static UnitDirections GetDirectionFromWorldspaceRotation(float yRotation)
        {
            // Rounds to the nearest 45-degree step, and 8 - dir reverses the turning order; 360
            // gives 8 and wraps to 0, and -90 gives -2, then 34 % 8 = 2, the same as 270.
            int dir = Mathf.RoundToInt(yRotation / 45);
            // Adding 24, a multiple of 8, keeps the value positive before the modulo.
            // For example, 90 degrees gives dir 2, then 30 % 8 = 6.
            dir = (8 - dir + 24) % 8;//24 for 360 ensuring positive input.
            return (UnitDirections)dir;
        }
    }
}
