 /*
  * Draws the quest list in two NGUI sections, one for mandatory quests and one for optional
  * quests. Each call to UpdateGui first calls Clear. It then builds one widget per quest, with a
  * title label and a label for each goal that is no longer New. Anchors chain each label and each
  * quest below the one before it. Awake must run before Clear or UpdateGui, because it creates the
  * list those methods use.
  */
 using UnityEngine;
using EvteLio.Tx.Quest;
using EvteLio.Tx;
using System;
using System.Collections.Generic;

namespace EvteLio.JAF.UI
{
	public class QuestView : MonoBehaviour
	{
		#region Fields

		[SerializeField]
		private UIWidget container = null;

		[SerializeField]
		private UIWidget primaryQuestContainer = null;

		[SerializeField]
		private UILabel primaryQuestLabel = null;

		[SerializeField]
		private UIWidget secondaryQuestContainer = null;

		[SerializeField]
		private UILabel secondaryQuestLabel = null;

		[SerializeField]
		private GameObject labelPrefab = null;

		/// <summary>
		/// Records every quest widget UpdateGui creates so that Clear can destroy them. Stays null
		/// until Awake runs.
		/// </summary>
		private List<UIWidget> activeQuests = null;

		#endregion

		#region Methods

		public void UpdateGui(List<Quest> quests)
		{
			Clear();
			// Shadows the field of the same name. Holds the last mandatory quest placed, so the
			// next mandatory quest's top anchors to its bottom. secondaryContainer does the same
			// for optional quests.
			Transform container = null;
			Transform secondaryContainer = null;
			foreach (Quest quest in quests)
			{
				// Sums the shown goals' heights as negative values. Two 25-high goals give -50.
				int count = 0;
				Transform parent = null;
				UIWidget containerWidget = null;

				if (quest.QType == QuestType.Mandatory)
				{
					primaryQuestContainer.gameObject.SetActive(true);
					primaryQuestLabel.gameObject.SetActive(true);
					containerWidget = primaryQuestContainer;
					parent = container;
				}
				else if (quest.QType == QuestType.Optional)
				{
					secondaryQuestContainer.gameObject.SetActive(true);
					secondaryQuestLabel.gameObject.SetActive(true);
					containerWidget = secondaryQuestContainer;
					parent = secondaryContainer;
				}

				// The quest widget is pinned to the left and right of its section, and its top to the
				// section top or to the previous quest of the same type. Its bottom is anchored once
				// its goals are laid out.
				UIWidget questWidget = NGUITools.AddWidget<UIWidget>(containerWidget.gameObject);
				questWidget.gameObject.name = quest.QuestID;
				questWidget.leftAnchor.target = questWidget.rightAnchor.target = questWidget.topAnchor.target = containerWidget.transform;
				questWidget.leftAnchor.relative	= 0f;
				questWidget.topAnchor.relative = questWidget.rightAnchor.relative = 1f;
				questWidget.leftAnchor.absolute = questWidget.rightAnchor.absolute = questWidget.topAnchor.absolute = 0;
				// Relative 0 on a previous quest moves the top to that quest's bottom edge instead
				// of the section's top.
				if (parent != null)
				{
					questWidget.topAnchor.target = parent;
					questWidget.topAnchor.relative = 0f;
				}
				
				if (!activeQuests.Contains(questWidget))
				{
					activeQuests.Add(questWidget);
				}

				UILabel titleLabel = NGUITools.AddChild(questWidget.gameObject, labelPrefab).GetComponent<UILabel>();
				titleLabel.text = quest.Title.ToUpper();
				titleLabel.gameObject.name = quest.Title;
				titleLabel.leftAnchor.target = titleLabel.rightAnchor.target = titleLabel.topAnchor.target = titleLabel.bottomAnchor.target = questWidget.transform;
				titleLabel.topAnchor.relative = titleLabel.bottomAnchor.relative = titleLabel.rightAnchor.relative = 1f;
				titleLabel.leftAnchor.relative = 0f;
				titleLabel.topAnchor.absolute = titleLabel.rightAnchor.absolute = 0;
				titleLabel.leftAnchor.absolute = 0;
				// Both edges are relative 1 to the quest top, so an offset of -25 makes the title
				// 25 units high.
				titleLabel.bottomAnchor.absolute = -25;
				

				// From here on, parent is the last label placed, and each goal label hangs from
				// it.
				parent = titleLabel.transform;
				
				foreach (QuestGoal goal in quest.Goals)
				{
					// Goals still in the New state get no label.
					if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.New)
					{
						continue;
					}
					UILabel goalLabel = NGUITools.AddChild(questWidget.gameObject, labelPrefab).GetComponent<UILabel>();
					goalLabel.gameObject.name = goal.QuestGoalID;
					goalLabel.leftAnchor.target = goalLabel.topAnchor.target = goalLabel.rightAnchor.target = goalLabel.bottomAnchor.target = parent;
					// Top and bottom sit at relative 0 of the previous label, which puts this
					// label right under it. The -25 bottom offset makes it 25 high and as wide as
					// that label.
					goalLabel.leftAnchor.relative = goalLabel.topAnchor.relative = goalLabel.bottomAnchor.relative = 0f;
					goalLabel.rightAnchor.relative = 1f;
					goalLabel.rightAnchor.absolute = goalLabel.topAnchor.absolute = goalLabel.leftAnchor.absolute = 0;
					goalLabel.bottomAnchor.absolute = -25;
					// Active goals get " - " and Completed goals get " + ". Any other state gets
					// no prefix.
					string textPrefix = string.Empty;
					if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.Active)
					{
						textPrefix += " - "; 
					}

					if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.Completed)
					{
						textPrefix += " + ";
					}

					textPrefix += goal.Title;

					goalLabel.text = textPrefix.ToUpper();
					
					parent = goalLabel.transform;
					count -= goalLabel.height;
				}
				// Anchors the quest's bottom to the last label, so its height covers the title and
				// every shown goal.
				questWidget.bottomAnchor.target = parent;
				questWidget.bottomAnchor.relative = 0f;
				questWidget.bottomAnchor.absolute = 0;
				// Becomes the top anchor for the next quest of the same type.
				parent = questWidget.transform;
				if (quest.QType == QuestType.Mandatory)
				{
					container = parent;
				}
				else if (quest.QType == QuestType.Optional)
				{
					secondaryContainer = parent;
				}
				// With two 25-high goals and a 25-high title this is -50 - 25 = -75. Each quest
				// adds to it, so the value spans all quests placed in that section.
				containerWidget.bottomAnchor.absolute += count - titleLabel.height;
			}
		}

		/// <summary>
		/// Resets both section bottom offsets to 0 so that UpdateGui's sums start fresh. Hides both
		/// sections until a quest of that type shows them again.
		/// </summary>
		public void Clear()
		{
			foreach (UIWidget widget in activeQuests)
			{
				Destroy(widget.gameObject);
			}

			activeQuests.Clear();
			primaryQuestContainer.bottomAnchor.absolute = 0;
			secondaryQuestContainer.bottomAnchor.absolute = 0;
			primaryQuestLabel.gameObject.SetActive(false);
			secondaryQuestContainer.gameObject.SetActive(false);
			primaryQuestContainer.gameObject.SetActive(false);
			secondaryQuestLabel.gameObject.SetActive(false);
		}


		private void Awake()
		{
			activeQuests = new List<UIWidget>();
		}

		/// <summary>
		/// Runs after Awake has created the list, so both sections start hidden.
		/// </summary>
		private void Start()
		{
			Clear();
		}
		#endregion
	}
}
