using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Pathfinding;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;

namespace EvteLio.Tx
{
	/// <summary>
	/// Scene singleton for the tactical map markings: the tile selector under the cursor, the path
	/// to the hovered tile, the reachable area, the move destinations and the grey-out of enemies
	/// that cannot be attacked. Also holds the prefabs unit views spawn.
	/// </summary>
	public class ViewManager : MonoBehaviour
	{
		/// <summary>
		/// Where views wait while their unit is off the grid.
		/// </summary>
		public static readonly Vector3 FarPosition = new Vector3(-1000f, -1000f, -1000f);

		public static ViewManager Instance { get; private set; }

		public GameObject unitSelectPlanePrefab;
		public GameObject[] bloodSplatterDeathPrefab;
		public GameObject[] fliesDeathPrefab;

		public GameObject tileSelector;
		public GameObject pathMarkerPrefab;
		public GameObject outlineMarkerPrefab;
		public GameObject destinationMarkerPrefab;

		private List<GameObject> pathMarkers = new List<GameObject>();
		private List<GameObject> outlineMarkers = new List<GameObject>();
		private List<GameObject> destinationMarkers = new List<GameObject>();
		private List<JAFUnit> grayedUnits = new List<JAFUnit>();

		public GameObject TileSelector
		{
			get { return tileSelector; }
		}

		void Awake()
		{
			Instance = this;
		}

		public void Init()
		{
			Clear();
		}

		public void Clear()
		{
			ClearBattleTiles();
			ClearDestinations();
			grayedUnits.Clear();
		}

		/// <summary>
		/// Removes the markings an action leaves on the map: path, reach and selector.
		/// </summary>
		public void ClearBattleTiles()
		{
			ClearPath();
			ClearPathOutline();
			DeselectConfirmation();
		}

		public void ClearSelection()
		{
			DeselectConfirmation();
			ClearPath();
			ClearDestinations();
		}

		public void SelectConfirmationTile(JAFTileModel tile)
		{
			if (tileSelector == null)
			{
				return;
			}
			tileSelector.transform.position = tile.View.GetObjectPosition();
			tileSelector.SetActive(true);
		}

		public void DeselectConfirmation()
		{
			if (tileSelector != null)
			{
				tileSelector.SetActive(false);
			}
		}

		/// <summary>
		/// Marks the path the unit would walk to the tile and previews the AP left on its portrait
		/// while in combat.
		/// </summary>
		public void UpdateUnitPathAndAP(JAFUnit unit, JAFTileModel tile)
		{
			ClearPath();
			List<GamePathNode> path = MoveUnitCommand.CalculatePath(unit, unit.Stance, tile);
			var portrait = TXC.GUIManager.UnitsPanel.GetCurrentPortrait();
			if (path.Count < 2)
			{
				if (portrait != null)
				{
					portrait.UpdateAp();
				}
				return;
			}
			for (int i = 1; i < path.Count; i++)
			{
				pathMarkers.Add(CreateMarker(pathMarkerPrefab, "PathMarker", path[i].Tile));
			}
			if (portrait != null)
			{
				if (MissionModel.Instance.IsPhase<CombatPhase>())
				{
					portrait.ShowRemainingAp(path[path.Count - 1].AP);
				}
				else
				{
					portrait.UpdateAp();
				}
			}
		}

		public void ClearPath()
		{
			DestroyMarkers(pathMarkers);
		}

		/// <summary>
		/// Outlines every tile the unit can reach; nodes is null when the unit has no AP.
		/// </summary>
		public void ShowPathOutline(Dictionary<int, WavePathNode> nodes, JAFUnit unit)
		{
			ClearPathOutline();
			if (nodes == null)
			{
				return;
			}
			foreach (var node in nodes.Values)
			{
				if (node.Tile == unit.SafeTile)
				{
					continue;
				}
				outlineMarkers.Add(CreateMarker(outlineMarkerPrefab, "OutlineMarker", node.Tile));
			}
		}

		public void ClearPathOutline()
		{
			DestroyMarkers(outlineMarkers);
		}

		public void SelectMoveDestinationTiles(List<JAFTileModel> tiles)
		{
			ClearDestinations();
			foreach (var tile in tiles)
			{
				destinationMarkers.Add(CreateMarker(destinationMarkerPrefab, "DestinationMarker", tile));
			}
		}

		/// <summary>
		/// Greys out the living enemies of the current unit that are not in the attackable list.
		/// </summary>
		public void SetEnemiesGrayout(List<JAFUnit> attackableEnemies)
		{
			ClearGrayout();
			JAFUnit current = TXC.TurnController.GetCurrentUnit();
			if (current == null)
			{
				return;
			}
			foreach (JAFUnit enemy in MissionModel.Instance.GetAliveUnitsForFaction(current.GetEnemyFaction()))
			{
				if (enemy.View == null || attackableEnemies.Contains(enemy))
				{
					continue;
				}
				enemy.View.Grayout(true);
				grayedUnits.Add(enemy);
			}
		}

		public void ClearGrayout()
		{
			foreach (var unit in grayedUnits)
			{
				if (unit.View != null)
				{
					unit.View.Grayout(false);
				}
			}
			grayedUnits.Clear();
		}

		private void ClearDestinations()
		{
			DestroyMarkers(destinationMarkers);
		}

		private GameObject CreateMarker(GameObject prefab, string markerName, JAFTileModel tile)
		{
			GameObject marker = prefab != null ? Instantiate(prefab) as GameObject : new GameObject();
			marker.name = markerName;
			marker.transform.parent = transform;
			marker.transform.position = tile.View.GetObjectPosition();
			marker.SetActive(true);
			return marker;
		}

		private void DestroyMarkers(List<GameObject> markers)
		{
			foreach (var marker in markers)
			{
				if (marker != null)
				{
					Destroy(marker);
				}
			}
			markers.Clear();
		}
	}
}
