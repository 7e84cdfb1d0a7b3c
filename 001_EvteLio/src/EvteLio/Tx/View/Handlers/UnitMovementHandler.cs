using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Pathfinding;
using EvteLio.Tx.View.Entities;
using UnityEngine;

namespace EvteLio.Tx.View.Handlers
{
	/// <summary>
	/// Walks a unit's view along the path of its MoveUnitCommand one tile at a time. Each tile
	/// reached is reported with NextTile, and the command answers with continue, redirect or
	/// stop; on stop the view settles and the command is finished. A held movement waits until
	/// no other move runs and is then tried again. While it walks, the actor's animator has the
	/// forward speed of a walk, so its walk animation (and the footsteps on it) plays.
	/// </summary>
	public class UnitMovementHandler : MonoBehaviour
	{
		public enum MovementState
		{
			Idle,
			Moving,
			WaitingForTile,
			OnHold
		}

		/// <summary>
		/// World units per second.
		/// </summary>
		public float moveSpeed = 3f;

		private UnitEntityView unitView;
		private List<GamePathNode> path;
		private int targetIndex;
		private MovementState state = MovementState.Idle;
		private JAFTileModel holdTile;

		public MovementState State
		{
			get { return state; }
		}

		public void Init(UnitEntityView unitView)
		{
			this.unitView = unitView;
		}

		/// <summary>
		/// The actor is placed at the root once the view stands on its tile (InitView parks the root
		/// far away and UpdateView then moves it, leaving the actor where it is).
		/// </summary>
		void Start()
		{
			if (unitView.ActorController != null)
			{
				unitView.ActorController.InitHandler(this);
			}
		}

		public UnitEntityView GetUnitView()
		{
			return unitView;
		}

		public void MoveStarted(MoveUnitCommand.MovementStarted message)
		{
			path = message.Path;
			targetIndex = 1;
			StartTile();
		}

		public void MoveContinue(MoveUnitCommand.MovementContinue message)
		{
			targetIndex++;
			StartTile();
		}

		public void MoveRedirected(MoveUnitCommand.MovementRedirected message)
		{
			path = message.Path;
			targetIndex = 1;
			StartTile();
		}

		public void MoveStopped(MoveUnitCommand.MovementStopped message)
		{
			CompleteMovement();
		}

		/// <summary>
		/// Remembers where the command wanted to go, to try again once the way is free.
		/// </summary>
		public void MoveOnHold(MoveUnitCommand.HoldMovement message)
		{
			var command = unitView.Unit.CurrentCommand as MoveUnitCommand;
			if (command == null)
			{
				return;
			}
			holdTile = command.Tile;
			state = MovementState.OnHold;
		}

		public void StopMovementOnHold()
		{
			if (state == MovementState.OnHold)
			{
				state = MovementState.Idle;
			}
			holdTile = null;
		}

		/// <summary>
		/// The tile just reached is reported to the command, which then moves the unit on.
		/// </summary>
		public void SwitchToNextTile()
		{
			state = MovementState.WaitingForTile;
			TXI.CommandManager.SendCommandMessage(unitView.Unit, new MoveUnitCommand.NextTile());
		}

		/// <summary>
		/// Ends the walk: the command is finished and the view placed on its tile. A hold asked for
		/// by the same command stays in force.
		/// </summary>
		public void CompleteMovement()
		{
			if (state != MovementState.OnHold)
			{
				state = MovementState.Idle;
			}
			path = null;
			SetForward(0f);
			TXI.CommandManager.SendCommandMessage(unitView.Unit, new Command.FinishMessage());
			TXC.GameManager.SoftUpdateView(unitView);
		}

		public void Cleanup()
		{
			state = MovementState.Idle;
			path = null;
			holdTile = null;
		}

		private void StartTile()
		{
			if (path == null || targetIndex >= path.Count)
			{
				return;
			}
			state = MovementState.Moving;
			SetForward(1f);
			unitView.SmoothLookAt(path[targetIndex].Tile.View.GetObjectPosition());
		}

		private void SetForward(float speed)
		{
			if (unitView.ActorController != null)
			{
				unitView.ActorController.animator.SetFloat("forward", speed);
			}
		}

		void Update()
		{
			if (state == MovementState.Moving)
			{
				Vector3 target = path[targetIndex].Tile.View.GetObjectPosition();
				transform.position = Vector3.MoveTowards(transform.position, target, moveSpeed * Time.deltaTime);
				if (transform.position == target)
				{
					SwitchToNextTile();
				}
			}
			else if (state == MovementState.OnHold && holdTile != null && unitView.Unit.CurrentCommand == null
			         && TXI.CommandManager.GetRunningCommands<MoveUnitCommand>().Count == 0)
			{
				var tile = holdTile;
				StopMovementOnHold();
				TXC.GameManager.ExecuteCommand(new MoveUnitCommand(tile, false), unitView.Unit);
			}
		}
	}
}
