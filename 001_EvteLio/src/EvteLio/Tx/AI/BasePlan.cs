/*
 * Template for one AI decision. Prepare refreshes the plan's view, CreateTasks lists candidate
 * tasks, each task's Process filters itself and fills in its score and commands, and the best
 * surviving task becomes the Decision. Subclasses supply the three abstract steps and may override
 * CheckFinal. When no task is chosen, or the chosen task is final, CheckFinal picks between an
 * EndTurn decision and an Empty one.
 */
using System.Collections.Generic;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// Base of an AI plan: collects the tasks, checks them and picks the best one
	/// </summary>
	public abstract class BasePlan
	{
		public abstract void ResetTurn();

		protected abstract void Prepare();

		protected abstract List<UnitTask> CreateTasks();

		protected BasePlan()
		{
		}

		public AIDecisionHandler AI
		{
			get
			{
				return AIDecisionHandler.Instance;
			}
		}

		public Decision MakeDecision()
		{
			// Runs first because subclasses build their tasks from state refreshed here.
			Prepare();

			List<UnitTask> tasks = CreateTasks();
			List<UnitTask> candidates = GeneratePossibleCandidates(tasks);
			UnitTask best = ChoseTheBestCandidate(candidates);

			// A null best means no task passed Process.
			if (best == null || best.IsFinal)
			{
				if (CheckFinal())
				{
					return Decision.CreateNextTurn();
				}

				// Empty carries no commands and is not an end of turn.
				return Decision.CreateEmpty();
			}

			return best.GetDecision();
		}

		protected virtual bool CheckFinal()
		{
			return true;
		}

		private List<UnitTask> GeneratePossibleCandidates(List<UnitTask> tasks)
		{
			List<UnitTask> candidates = new List<UnitTask>();

			foreach (var task in tasks)
			{
				if (GameAIManager.debugAI)
				{
					global::Debug.LW("Checking task candidate: " + task.ToString());
				}

				// Process both tests the task and sets its score modifier and commands, so only
				// tasks that return true are kept, and each is processed once here.
				if (task.Process())
				{
					candidates.Add(task);

					if (GameAIManager.debugAI)
					{
						global::Debug.LW("Adding task candidate: " + task.ToString());
					}
				}
				else if (GameAIManager.debugAI)
				{
					global::Debug.LW("Task is not suitable: " + task.ToString());
				}
			}

			return candidates;
		}

		private UnitTask ChoseTheBestCandidate(List<UnitTask> candidates)
		{
			if (candidates.Count == 0)
			{
				if (MissionModel.Instance.DebugMode)
				{
					global::Debug.LW("No suitable candidates");
				}

				return null;
			}

			if (MissionModel.Instance.DebugMode)
			{
				global::Debug.LW("Candidates before sorting: ");

				foreach (var candidate in candidates)
				{
					global::Debug.LW(candidate.ToString());
				}
			}

			// Sorts by ascending Order, then ascending GroupID, then descending Score. UnitTask
			// returns 0 and -1 for every task, so in effect the highest Score comes first: an
			// attack scoring 11 goes ahead of a move scoring 2.5 + 0.5.
			candidates.Sort(new CandidateScoreComparer());

			if (MissionModel.Instance.DebugMode)
			{
				global::Debug.LW("Candidates after sorting: ");
			}

			for (int i = 0; i < candidates.Count; i++)
			{
				UnitTask candidate = candidates[i];

				if (MissionModel.Instance.DebugMode)
				{
					global::Debug.LW("#" + i + ": " + candidate.ToString());
				}

				// Only logs the mismatch; the pick below is unchanged.
				if (i > 0 && candidate.Order < candidates[i - 1].Order)
				{
					global::Debug.LogError("AI tasks order violation ! Check the code !");
				}
			}

			return candidates[0];
		}

		/// <summary>
		/// Draws a number in the inclusive range minValue to maxValue; Random.Next excludes its
		/// upper bound, hence the + 1.
		/// </summary>
		private UnitTask ChoseCandidate(List<UnitTask> candidates, int minValue, int maxValue)
		{
			int number = TXI.Random.Next(minValue, maxValue + 1);
			UnitTask candidate = ChoseCandidateByNumber(candidates, number);
			return RandomlyPickCandidate(candidates, candidate);
		}

		private UnitTask ChoseCandidateByNumber(List<UnitTask> candidates, int number)
		{
			int count = 0;
			UnitTask result = candidates[0];

			// From the first candidate, each later candidate with a strictly lower score than the
			// current pick replaces it, up to number times. Example: scores 9, 7, 7, 5 with number
			// 1 stop at the first 7.
			for (int i = 1; i < candidates.Count && count < number; i++)
			{
				UnitTask candidate = candidates[i];

				if (candidate.Score < result.Score)
				{
					result = candidate;
					count++;
				}
			}

			return result;
		}

		private UnitTask RandomlyPickCandidate(List<UnitTask> candidates, UnitTask first)
		{
			List<UnitTask> sameScore = new List<UnitTask>();
			sameScore.Add(first);

			foreach (var candidate in candidates)
			{
				if (candidate != first && first.Score == candidate.Score)
				{
					sameScore.Add(candidate);
				}
			}

			// Picks uniformly among the chosen candidate and all others with exactly the same
			// score.
			int index = TXI.Random.Next(0, sameScore.Count);
			return sameScore[index];
		}

		private class CandidateScoreComparer : IComparer<UnitTask>
		{
			public int Compare(UnitTask ta1, UnitTask ta2)
			{
				if (ta1.Order != ta2.Order)
				{
					return ta1.Order.CompareTo(ta2.Order);
				}

				if (ta1.GroupID != ta2.GroupID)
				{
					return ta1.GroupID.CompareTo(ta2.GroupID);
				}

				// Arguments swapped so higher scores sort first.
				return ta2.Score.CompareTo(ta1.Score);
			}
		}
	}
}
