/*
 * Decides whether a shot between two grid tiles is blocked by walls. MayIShoot orders the
 * endpoints by column, then traces the straight line between tile centres: each column boundary it
 * crosses is checked for a vertical wall and each row boundary for a horizontal wall, with GetI
 * and GetJ finding where the line crosses. Crossings that land exactly on a grid corner are left
 * to TestIntersectionPoints, and TestCorner then checks the two endpoint tiles for particular wall
 * pairs. WeaponHelper passes tile coordinates to the shared ShotFinder instance.
 */
using System;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace GarroTix.NetworkedCombatSystem
{
	public class ShotFinder
	{
		private static ShotFinder instance = null;

		public ShotFinder ()
		{
		}

		public static ShotFinder Instance {
			get {
				if (instance == null)
					instance = new ShotFinder ();
				return instance;
			}
		}

		public bool MayIShoot(int i1, int j1, int i2, int j2){
			GameModel model = GameModel.Instance;

			int temp;
			// Swapping both coordinates puts the lower column first, so the column loop and GetI
			// always step with j1 <= j2.
			if (j1 > j2) {
				temp = i1;
				i1 = i2;
				i2 = temp;
				temp = j1;
				j1 = j2;
				j2 = temp;
			}

			bool inPoint = false;
			// Runs once per column boundary; when j1 == j2 it does not run, which also keeps GetI
			// from dividing by zero.
			for (int j = j1; j < j2; j++) {
				int i = GetI (i1, j1, i2, j2, j, out inPoint);
				if (!inPoint && GetVerticalWall (i, j, 1, model))
					return false;
			}

			// Rows are walked in the direction of travel, testing Top walls when i increases and
			// Bottom walls when it decreases.
			if (i2 > i1) {
				for (int i = i1; i < i2; i++) {
					int j = GetJ (i1, j1, i2, j2, i, out inPoint);
					if (!inPoint && GetHorizontalWall (i, j, 1, model))
						return false;
				}
			} else {
				for (int i = i1; i > i2; i--) {
					int j = GetJ (i1, j1, i2, j2, i, out inPoint);
					if (!inPoint && GetHorizontalWall (i, j, -1, model))
						return false;
				}
			}

			if (!TestIntersectionPoints (i1, j1, i2, j2, model))
				return false;

			if (!TestCorner (i1, j1, i2, j2, model))
				return false;

			return true;
		}

		public bool TestIntersectionPoints(int i1, int j1, int i2, int j2, GameModel model){

			bool inPoint = false;
			for (int j = j1; j < j2; j++) {
				int i = GetI (i1, j1, i2, j2, j, out inPoint);
				if (inPoint)
					if (!TestIntersectionOnePoint (i1, j1, i2, j2, i, j + 1, model))
						return false;
			}

			return true;

		}

		/// <summary>
		/// Counts the walls meeting at the corner: zero or one lets the shot pass, three or four
		/// blocks it. With exactly two, opposite walls (0 and 2, or 1 and 3) always block, and
		/// which adjacent pairs block depends on whether i rises: 0-3 and 1-2 when it does, 0-1 and
		/// 3-2 otherwise.
		/// </summary>
		public bool TestIntersectionOnePoint(int i1, int j1, int i2, int j2, int point_i, int point_j, GameModel model){
			bool wall1 = GetWallInPoint (point_i, point_j, 0, model);
			bool wall2 = GetWallInPoint (point_i, point_j, 1, model);
			bool wall3 = GetWallInPoint (point_i, point_j, 2, model);
			bool wall4 = GetWallInPoint (point_i, point_j, 3, model);

			int sum = (wall1 ? 1 : 0) + (wall2 ? 1 : 0) + (wall3 ? 1 : 0) + (wall4 ? 1 : 0);
			if (sum == 0 || sum == 1)
				return true;
			if (sum == 3 || sum == 4)
				return false;

			if (wall1) {
				if (wall3)
					return false;
			}
			if (wall2) {
				if (wall4)
					return false;
			}
			if (i2 > i1) {
				if (wall1) {
					if (wall4)
						return false;
				}
				if (wall2) {
					if (wall3)
						return false;
				}
			} else {
				if (wall1) {
					if (wall2)
						return false;
				}
				if (wall4) {
					if (wall3)
						return false;
				}
			}
			return true;

		}

		/// <summary>
		/// Maps wall index 0 to 3 at corner (k, p) to a wall of a tile around it: 0 and 2 are Left
		/// walls of column p-1 at rows k-1 and k, 1 and 3 are Top walls of row k-1 at columns p and
		/// p-1; any other number gives false.
		/// </summary>
		public bool GetWallInPoint(int k, int p, int number, GameModel model){
			if (number == 0)
				return GetVerticalWall (k - 1, p - 1, 1, model);
			if (number == 2)
				return GetVerticalWall (k, p - 1, 1, model);
			if (number == 1)
				return GetHorizontalWall (k - 1, p, 1, model);
			if (number == 3)
				return GetHorizontalWall (k - 1, p - 1, 1, model);
			return false;
		}



		/// <summary>
		/// Blocks when the start or end tile has a particular pair of walls, the pair chosen by
		/// whether i rises; for example, with i rising, a start tile with both Left and Top walls.
		/// </summary>
		private bool TestCorner(int i1, int j1, int i2, int j2, GameModel model){
			if (i2 > i1) {
				if (GetVerticalWall (i2, j2, -1, model) && GetHorizontalWall (i2, j2, -1, model))
					return false;
				if (GetVerticalWall (i1, j1, 1, model) && GetHorizontalWall (i1, j1, 1, model))
					return false;
			} else {
				if (GetVerticalWall (i2, j2, -1, model) && GetHorizontalWall (i2, j2, 1, model))
					return false;
				if (GetVerticalWall (i1, j1, 1, model) && GetHorizontalWall (i1, j1, -1, model))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Same interpolation as GetI but across rows; the boundary used is i + 1 when i rises and
		/// i itself when it falls.
		/// </summary>
		public int GetJ(int i1, int j1, int i2, int j2, int i, out bool intersectInPoint){
			double jRel1 = j1 + 0.5;
			double iRel1 = i1 + 0.5;
			double jRel2 = j2 + 0.5;
			double iRel2 = i2 + 0.5;

			double newI = i;

			if (i2 > i1)
				newI = i + 1f;

			double newJ = jRel1 + (jRel2 - jRel1) * (newI - iRel1) / (iRel2 - iRel1);

			double delta = System.Math.Floor (newJ);
			if (System.Math.Abs (newJ - delta) < 0.00001)
				intersectInPoint = true;
			else
				intersectInPoint = false;
			
			return (int)newJ;
		}

		/// <summary>
		/// Interpolates the line between tile centres (each coordinate + 0.5) at the boundary past
		/// column j and truncates to a row. From (0,0) to (2,4): j = 0 gives 0.75, row 0; j = 1
		/// gives 1.25, row 1. A value within 0.00001 of a whole number, as from (0,0) to (2,2) at j
		/// = 0 giving exactly 1.0, sets intersectInPoint.
		/// </summary>
		public int GetI(int i1, int j1, int i2, int j2, int j, out bool intersectInPoint){
			double jRel1 = j1 + 0.5;
			double iRel1 = i1 + 0.5;
			double jRel2 = j2 + 0.5;
			double iRel2 = i2 + 0.5;

			double newJ = j;

			if (j2 > j1)
				newJ = j + 1f;

			double newI = iRel1 + (iRel2 - iRel1) * (newJ - jRel1) / (jRel2 - jRel1);

			double delta = System.Math.Floor (newI);
			if (System.Math.Abs (newI - delta) < 0.00001)
				intersectInPoint = true;
			else
				intersectInPoint = false;

			return (int)newI;
		}

		/// <summary>
		/// A missing tile counts as a wall, so the shot is blocked; dj &gt; 0 tests the Left wall,
		/// otherwise the Right.
		/// </summary>
		private bool GetVerticalWall(int i, int j, int dj, GameModel model)
		{
			TileModel tile1 = model.GetTile(i, j);
			if (tile1 == null)
				return true;
			bool hasWall = dj > 0 ? tile1.TestWall(TileWallPlace.Left) : tile1.TestWall(TileWallPlace.Right);
			return hasWall;
		}

		private bool GetHorizontalWall(int i, int j, int di, GameModel model)
		{
			TileModel tile1 = model.GetTile (i, j);
			if (tile1 == null)
				return true;
			bool hasWall = di > 0 ? tile1.TestWall (TileWallPlace.Top) : tile1.TestWall (TileWallPlace.Bottom);
			return hasWall;
		}
	}


	static public class WeaponHelper
	{
		/// <summary>
		/// Uses the unit's SafeTile as the shot's origin.
		/// </summary>
		static public bool IsShotPossible(GameUnit unit, TileModel tileModel)
		{
			bool res = IsShotPossible (unit.SafeTile, tileModel);
			return res;
		}
		static public bool IsShotPossible(TileModel tile1, TileModel tile2)
		{
			return ShotFinder.Instance.MayIShoot (tile1.IPos, tile1.JPos, tile2.IPos, tile2.JPos);
		}
	}
}
