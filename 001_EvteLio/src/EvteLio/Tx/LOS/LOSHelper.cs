/*
 * Decides line of sight between two grid tiles by stepping a Bresenham-style line from the first
 * tile to the second, with a height interpolated along the longer axis at each step. Each step
 * between consecutive tiles is tested for blocking walls: straight steps by one wall index at the
 * two heights, diagonal steps by the corner walls of both tiles. The unit overload tries every
 * target level from 0 up to the target's stance value, succeeds if any level is visible, and
 * shares one step cache across those levels.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.Handlers;
using EvteLio.Tx.View;
using UnityEngine;
using Math = System.Math;
using Vector3 = UnityEngine.Vector3;

namespace EvteLio.Tx.LOS {
	public class LOSHelper {
		#region Singleton

		static LOSHelper instance = null;

		private LOSHelper() { }

		public static LOSHelper Instance {
			get {
				if (instance == null)
					instance = new LOSHelper();
				return instance;
			}
		}

		#endregion

		public bool CheckLOS(JAFUnit unit1, JAFUnit unit2) {
			bool[] byLevels;
			return this.CheckLOS(unit1, unit2, out byLevels);
		}

		/// <summary>
		/// byLevels gets one entry per level, so a target stance value of 2 gives three checks; one
		/// cache serves them all because steps repeating the same tiles and heights give the same
		/// answer.
		/// </summary>
		public bool CheckLOS(JAFUnit unit1, JAFUnit unit2, out bool[] byLevels) {
			Dictionary<uint, bool> cachedTiles = new Dictionary<uint, bool>();

			JAFTileModel tile1 = unit1.SafeTile;
			JAFTileModel tile2 = unit2.SafeTile;
			int unit1Height = (int) unit1.Stance;
			int unit2Height = (int) unit2.Stance;

			byLevels = new bool[unit2Height + 1];

			bool finalyOk = false;
			for (int levelValue = 0; levelValue <= unit2Height; levelValue++) {
				byLevels[levelValue] = this.CheckLOS(tile1, tile2, unit1Height, levelValue, ref cachedTiles);

				if (byLevels[levelValue]) {
					finalyOk = true;
				}
			}
			return finalyOk;
		}

		public bool CheckLOS(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2) {
			// A null cache turns caching off, so every step is computed.
			Dictionary<uint, bool> empty = null;
			return this.CheckLOS(tile1, tile2, y1, y2, ref empty);
		}

		public bool CheckLOS(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2, ref Dictionary<uint, bool> cachedTiles) {
			// skipping
			if (tile1.Id == tile2.Id) {
				return true;
			}

			//config
			int i1 = tile1.IPos;
			int j1 = tile1.JPos;

			int i2 = tile2.IPos;
			int j2 = tile2.JPos;

			int ii = i2 > i1 ? 1 : -1;
			int jj = j2 > (int) j1 ? 1 : -1;

			int dx = Math.Abs(i1 - i2);
			int dy = Math.Abs(j1 - j2);

			int i = i1;
			int j = j1;

			// D is the error term; after doubling, D>0 steps in i, D<0 steps in j and D==0 steps
			// diagonally. From (0,0) to (3,1): D=2, then i=1 (D=0), then the diagonal to (2,1)
			// (D=4), then i=3, reaching the end tile.
			int D = dx - dy;
			dx *= 2;
			dy *= 2;

			float yk = 0;
			float yb = 0;
			// Height is interpolated over the axis with the larger span, so that axis advances
			// every step and the height line runs from y1 to y2 across it.
			if (dx > dy) {
				this.CalculateYValues(i1, i2, y1, y2, out yk, out yb);
			} else {
				this.CalculateYValues(j1, j2, y1, y2, out yk, out yb);
			}
			int yReference = CalculateY(yk, yb, dx > dy ? i : j);

			int yReferenceModded = 0;

			JAFTileModel prevTile = MissionModel.Instance.GetTile(i, j);
			JAFTileModel origTile = null;

			while (true) {
				origTile = prevTile;
				yReferenceModded = yReference;

				if (D > 0) {
					i += ii;
					D -= dy;
				} else if (D < 0) {
					j += jj;
					D += dx;
				} else {
					i += ii;
					j += jj;
					D += dx - dy;
				}

				prevTile = MissionModel.Instance.GetTile(i, j);
				yReference = CalculateY(yk, yb, dx > dy ? i : j);

				bool inAccessible = false;
				uint key = this.CreateKey(origTile, prevTile, yReferenceModded, yReference);
				bool finalTile = (prevTile.Id == tile2.Id);
				// The step into the end tile is always evaluated fresh and never stored in the
				// cache.
				if (finalTile || cachedTiles == null || !cachedTiles.TryGetValue(key, out inAccessible)) {
					inAccessible = this.CheckLoSAccessibility(origTile, prevTile, yReferenceModded, yReference, tile2);
					if (cachedTiles != null && !finalTile) {
					    cachedTiles[key] = inAccessible;
					}
				}

				if (!inAccessible) {
					return false;
				}

				if (finalTile)
					break;
			}

			return true;
		}

		private void CalculateYValues(int x1, int x2, int y1, int y2, out float yk, out float yb) {
			yk = (y2 - y1) / Convert.ToSingle(x2 - x1);
			yb = y1 - yk * x1;
		}

		private int CalculateY(float yk, float yb, int x) {
			// Math.Round rounds halves to even: for y1=0, y2=2 over i 0..4, i=1 gives 0.5, which
			// becomes 0, and i=3 gives 1.5, which becomes 2.
			return Convert.ToInt32(Math.Round((yk * x + yb)));
		}

		private uint CreateKey(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2) {
			// Packs the first Id into the low 14 bits, the second Id from bit 14, and the two
			// heights from bits 28 and 30, all combined by OR.
			return (uint) (tile1.Id | (tile2.Id << 14) | (y1 << 28) | (y2 << 30));
		}

		private bool CheckLoSAccessibility(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2, JAFTileModel endTile) {
			bool finalTile = (tile2.Id == endTile.Id);

			int i1 = tile1.IPos;
			int j1 = tile1.JPos;

			int i2 = tile2.IPos;
			int j2 = tile2.JPos;

			int dx = Math.Abs(i1 - i2);
			int dy = Math.Abs(j1 - j2);

			// Equal offsets on both axes mean a diagonal step, which has to pass a corner instead
			// of a single wall.
			if (dx != dy)
			{
				if (!this.IsAccessibleLoSDirect(tile1, tile2, y1, y2, finalTile))
				{
					return false;
				}
			}
			else
			{
				if (!this.IsAccessibleLoSCorner(tile1, tile2, y1, y2, finalTile))
				{
					return false;
				}
			}
			return true;
		}

		private bool IsAccessibleLoSDirect(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2, bool finalTile) {
			int wallNumber = DirectionHelper.GetWallIndex(tile1, tile2);

			// determine visibility from direct orthogonal sides
			if (y1 == y2) {
				if (tile1.IsWallEnabled(wallNumber,
					y1,
					JAFTileModel.LevelSource,
					JAFTileModel.LOSBlockSource)) {
					return false;
				}
			} else {
				// When the height changes within a step, a wall at either height blocks.
				if (tile1.IsWallEnabled(wallNumber,
						y1,
						JAFTileModel.LevelSource,
						JAFTileModel.LOSBlockSource)
					|| tile1.IsWallEnabled(wallNumber,
						y2,
						JAFTileModel.LevelSource,
						JAFTileModel.LOSBlockSource)) {
					return false;
				}
			}
			return true;
		}

		public bool IsAccessibleLoSCorner(JAFTileModel tile1, JAFTileModel tile2, int y1, int y2, bool finalTile) {
			// corner sides - check for partial walls
			// tile2 - y2 (since target)

			int[] corner1WallNumbers = DirectionHelper.GetCornerWallNumbers(tile1, tile2);
			int[] corner2WallNumbers = DirectionHelper.GetCornerWallNumbers(tile2, tile1);

			bool movementBlocked = true;
			int blockHeight = -1;
			tile1.TestCornerWalls(corner1WallNumbers,
				y1,
				JAFTileModel.LevelSource,
				JAFTileModel.LOSBlockSource,
				out movementBlocked,
				out blockHeight);
			if (movementBlocked) {
				return false;
			}

			movementBlocked = true;
			int blockHeight2 = -1;
			tile2.TestCornerWalls(corner2WallNumbers,
				y2,
				JAFTileModel.LevelSource,
				JAFTileModel.LOSBlockSource,
				out movementBlocked,
				out blockHeight2);
			if (movementBlocked) {
				return false;
			}

			// Even when neither tile is blocked alone, the step is blocked when tile2's reported
			// blockHeight equals the opposite wall number of tile1's blockHeight.
			if (blockHeight != -1 && blockHeight2 != -1 && (blockHeight2 == DirectionHelper.GetOppositeWallNumber(blockHeight))) {
				return false;
			}

			return true;
		}
	}
}
