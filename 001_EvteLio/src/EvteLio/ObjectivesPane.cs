/*
 * Rebuilds the objectives list from scratch on each UpdateGui call. Mandatory quests go into the
 * primary container and optional ones into the secondary. Each quest is a widget holding a title
 * label and one label for each goal that has left the New state. Everything is placed with NGUI
 * anchors, with each element hanging below the previous one, and each container's bottom offset is
 * pushed down as content is added. UpdateGui calls Clear first, so repeated calls leave no
 * duplicates. Awake must run before either method.
 */
using UnityEngine;
using System.Collections.Generic;
using EvteLio.Tx.Quest;
using EvteLio.Tx;

namespace EvteLio
{
    public class ObjectivesPane : MonoBehaviour
    {
        [SerializeField]
        private UIWidget container;

        [SerializeField]
        private UIWidget primaryQuestContainer;

        [SerializeField]
        private UILabel primaryQuestLabel;

        [SerializeField]
        private UIWidget secondaryQuestContainer;

        [SerializeField]
        private UILabel secondaryQuestLabel;

        [SerializeField]
        private GameObject labelPrefab;
        /// <summary>
        /// Quest widgets created by UpdateGui, kept so Clear can destroy them; the title and goal
        /// labels are their children and are destroyed with them.
        /// </summary>
        private List<UIWidget> activeQuests;

        void Awake()
        {
            activeQuests = new List<UIWidget>();
        }

        public void UpdateGui(List<Quest> quests)
        {
            Clear();
            // The last quest widget placed in each container, so the next quest of the same type
            // can be anchored below it; null until the first quest of that type is placed.
            Transform pQTrans = null;
            Transform sQTrans = null;
            foreach (Quest quest in quests)
            {
                int height = 0;
                Transform parent = null;
                UIWidget questContainer = null;
                if (quest.QType == QuestType.Mandatory)
                {

                    primaryQuestContainer.gameObject.SetActive(true);
                    primaryQuestLabel.gameObject.SetActive(true);
                    questContainer = primaryQuestContainer;
                    parent = pQTrans;
                }
                else if (quest.QType == QuestType.Optional)
                {
                    secondaryQuestContainer.gameObject.SetActive(true);
                    secondaryQuestLabel.gameObject.SetActive(true);
                    questContainer = secondaryQuestContainer;
                    parent = sQTrans;
                }
                UIWidget widget = NGUITools.AddWidget<UIWidget>(questContainer.gameObject);
                widget.gameObject.name = quest.QuestID;
                // The widget stretches to the container's width and hangs from its top, or from the
                // previous quest's bottom. Its bottom is anchored later, once the goal labels exist.
                widget.leftAnchor.target = widget.rightAnchor.target = widget.topAnchor.target = questContainer.transform;
                widget.leftAnchor.relative = 0.0f;
                widget.topAnchor.relative = widget.rightAnchor.relative = 1.0f;
                widget.leftAnchor.absolute = widget.rightAnchor.absolute = widget.topAnchor.absolute = 0;
                // For the second and later quests in a container, the top edge is moved to the
                // previous quest widget's bottom (relative 0 is the target's bottom edge).
                if (parent != null)
                {
                    widget.topAnchor.target = parent;
                    widget.topAnchor.relative = 0.0f;
                }
                if (!activeQuests.Contains(widget))
                {
                    activeQuests.Add(widget);
                }
                UILabel titleLabel = NGUITools.AddChild(widget.gameObject, labelPrefab).GetComponent<UILabel>();
                titleLabel.text = quest.Title.ToUpper();
                titleLabel.gameObject.name = quest.Title;
                // The title spans the widget's full width and its top 25 px: the top sits at the
                // widget's top and the bottom 25 px below it.
                titleLabel.leftAnchor.target = titleLabel.rightAnchor.target = titleLabel.topAnchor.target = titleLabel.bottomAnchor.target = widget.transform;
                titleLabel.topAnchor.relative = titleLabel.bottomAnchor.relative = titleLabel.rightAnchor.relative = 1.0f;
                titleLabel.leftAnchor.relative = 0.0f;
                titleLabel.topAnchor.absolute = titleLabel.rightAnchor.absolute = 0;
                titleLabel.leftAnchor.absolute = 0;
                titleLabel.bottomAnchor.absolute = -25;
                // From here on, parent tracks the lowest element placed for this quest, so each
                // goal label hangs below the one before it.
                parent = titleLabel.transform;

                foreach (QuestGoal goal in quest.Goals)
                {
                    // Goals still New are not shown at all. Active goals get a " - " prefix,
                    // Completed goals a " + " prefix, and any other state no prefix.
                    if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.New)
                    {
                        continue;
                    }
                    UILabel goalLabel = NGUITools.AddChild(widget.gameObject, labelPrefab).GetComponent<UILabel>();
                    goalLabel.gameObject.name = goal.QuestGoalID;
                    // Each goal label is anchored entirely to the previous element: its top sits
                    // at that element's bottom, its bottom 25 px lower, and it spans the full
                    // width.
                    goalLabel.leftAnchor.target = goalLabel.topAnchor.target = goalLabel.rightAnchor.target = goalLabel.bottomAnchor.target = parent;
                    goalLabel.leftAnchor.relative = goalLabel.topAnchor.relative = goalLabel.bottomAnchor.relative = 0.0f;
                    goalLabel.rightAnchor.relative = 1.0f;
                    goalLabel.rightAnchor.absolute = goalLabel.topAnchor.absolute = goalLabel.leftAnchor.absolute = 0;
                    goalLabel.bottomAnchor.absolute = -25;
                    string new_text = string.Empty;
                    if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.Active)
                    {
                        new_text += " - ";
                    }
                    if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.Completed)
                    {
                        new_text += " + ";
                    }
                    new_text += goal.Title;
                    goalLabel.text = new_text.ToUpper();
                    parent = goalLabel.transform;
                    // height builds up as a negative number, one label height for each goal shown.
                    height -= goalLabel.height;
                }
                // Now that the last label exists, the widget's bottom is tied to it, so the widget
                // spans the title plus all shown goals.
                widget.bottomAnchor.target = parent;
                widget.bottomAnchor.relative = 0.0f;
                widget.bottomAnchor.absolute = 0;
                parent = widget.transform;
                // Records this widget as the anchor for the next quest of the same type; any quest
                // that is not Mandatory is tracked with the secondary container.
                if (quest.QType == QuestType.Mandatory)
                {
                    pQTrans = parent;
                }
                else
                {
                    sQTrans = parent;
                }
                // The container grows downward by the goals' height plus the title. With two 25 px
                // goals and a 25 px title, the value is -75. A later quest in the same container
                // adds its own height to this value.
                questContainer.bottomAnchor.absolute += height - titleLabel.height;
            }
        }

        public void Clear()
        {
            foreach (UIWidget widget in activeQuests)
            {
                Destroy(widget.gameObject);
            }
            activeQuests.Clear();
            // Resetting the bottom offsets undoes the growth that UpdateGui added, so the next
            // rebuild starts from zero.
            primaryQuestContainer.bottomAnchor.absolute = 0;
            secondaryQuestContainer.bottomAnchor.absolute = 0;
            primaryQuestContainer.gameObject.SetActive(false);
            secondaryQuestContainer.gameObject.SetActive(false);
            primaryQuestLabel.gameObject.SetActive(false);
            secondaryQuestLabel.gameObject.SetActive(false);
        }
    }
}
