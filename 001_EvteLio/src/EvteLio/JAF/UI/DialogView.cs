/*
 * Drives a conversation panel. ShowDialog shows the current node's text and passes its outgoing
 * links to SetResponses, which builds a stack of choice buttons from linkPrefab under
 * linksContainer. Each button carries a ForwardEvent whose parameter is
 * "autoClose,conversationID,dialogID". OnButtonClick parses that string and either moves
 * TXC.DialogManager to the chosen node at once, or first shows the node's text for actionTextTimer
 * seconds through ShowText. SetDialogNPC loads the portrait frames that FixedUpdate cycles. Clear
 * runs at the start of every display, so buttons from the previous node never survive.
 */
using System.Collections.Generic;
using EvteLio.Tx;
using EvteLio.Tx.Dialog;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class DialogView : MonoBehaviour
    {
        [SerializeField]
        private int buttonHeight = 50;
        [SerializeField]
        private UIWidget container;
        [SerializeField]
        private UILabel speakerDialog;
        [SerializeField]
        private UILabel playerDialog;
        [SerializeField]
        private UITexture speakerPortrait;
        [SerializeField]
        private UIWidget linksContainer;
        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private GameObject linkPrefab;
        [SerializeField]
        private float actionTextTimer = 2f;
        /// <summary>
        /// Holds the buttons built by SetResponses, keyed by the target dialog ID, so Clear can
        /// destroy them; Dictionary.Add throws if two links in one call share a DialogID.
        /// </summary>
        private Dictionary<int, GameObject> buttons;
        private Dialog currentDialog;
        public int animatedPortraitFps = 1;
        /// <summary>
        /// Holds the last portrait frame index shown; -1 makes the next FixedUpdate assign a
        /// texture even if the computed index has not changed.
        /// </summary>
        private int oldIndex = -1;
        private List<Texture> portraitTextures;
        /// <summary>
        /// When null, FixedUpdate skips the portrait animation entirely.
        /// </summary>
        private PlayerUnit currentNpc;
        private void Awake()
        {
            buttons = new Dictionary<int, GameObject>();
        }

        private void Clear()
        {
            oldIndex = -1;
            playerDialog.text = string.Empty;
            speakerDialog.text = string.Empty;
            // Returns the player label to ShrinkContent at zero height; ShowDialog and ShowText
            // switch it to ResizeHeight only when player text is shown.
            playerDialog.overflowMethod = UILabel.Overflow.ShrinkContent;
            playerDialog.height = 0;
            nextButton.gameObject.SetActive(false);
            if (buttons.Count > 0)
            {
                foreach (GameObject button in buttons.Values)
                {
                    Destroy(button);
                }
                buttons.Clear();
            }
        }

        private void FixedUpdate()
        {
            if (currentNpc == null) return;
            // Picks the frame from time since level load, for example fps 1, three textures, 7.4
            // s: (int)7.4 = 7, and 7 % 3 = 1. A non-null currentNpc always comes with at least one
            // texture from SetDialogNPC, so the divisor is never zero.
            int index = (int)(Time.timeSinceLevelLoad * animatedPortraitFps) % portraitTextures.Count;
            // Assigns the texture only when the frame index changes, not on every physics step.
            if (index != oldIndex)
            {
                oldIndex = index;
                speakerPortrait.mainTexture = portraitTextures[index];
            }
        }

        public void HideDialog(bool animate)
        {
            Clear();
            container.gameObject.SetActive(false);
        }

        /// <summary>
        /// Loads every AnimatedIcons entry as a frame, or the single Icon when there are none, and
        /// shows the first frame at once; a null npc leaves an empty list and stops the animation.
        /// </summary>
        public void SetDialogNPC(PlayerUnit npc)
        {
            currentNpc = npc;
            portraitTextures = new List<Texture>();

            if (npc == null) return;
            if (npc.AnimatedIcons.Count > 0)
            {
                foreach (var icon in npc.AnimatedIcons)
                    portraitTextures.Add(TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + icon));
            }
            else
                portraitTextures.Add(TXC.AssetManager.GetAsset<Texture2D>("AssetBundleIncludes/UnitPortraits/" + npc.Icon));
            speakerPortrait.mainTexture = portraitTextures[0];
        }

        public void ShowDialog(Dialog dialog, List<DialogLink> links)
        {
            if (container.gameObject.activeInHierarchy == false)
            {
                container.gameObject.SetActive(true);
            }

            Clear();

            // NPC text goes to speakerDialog. Player nodes show text only when they are of type
            // Dialog; other player node types leave both labels empty here.
            if (dialog.Speaker == DialogSpeaker.NPC)
            {
                speakerDialog.text = dialog.Text.ToUpper();
                playerDialog.overflowMethod = UILabel.Overflow.ShrinkContent;
                playerDialog.height = 0;
            }
            else if (dialog.Speaker == DialogSpeaker.Player)
            {
                if (dialog.NodeType == DialogNodeType.Dialog)
                {
                    playerDialog.overflowMethod = UILabel.Overflow.ResizeHeight;
                    playerDialog.height = 0;
                    playerDialog.text = dialog.Text.ToUpper();
                }
            }

            // currentDialog must be set before SetResponses, because its single-link branch
            // compares the link target against this node's DialogID.
            currentDialog = dialog;

            SetResponses(links);
        }

        public void SetResponses(List<DialogLink> links)
        {
            // Each new button is anchored to lastTransform, which starts at the container and then
            // moves to the previous button, giving a vertical stack.
            Transform lastTransform = linksContainer.transform;
            // With exactly one link, the target node decides what happens: a button for a player
            // action or player line, the Next button, or an automatic advance. With zero links the
            // loop below simply adds nothing.
            if (links.Count == 1)
            {
                Dialog dialogNode = TXC.DialogManager.FindDialogByID(links[0].ConversationID, links[0].DialogID);
               
                
                var button = NGUITools.AddChild(linksContainer.gameObject, linkPrefab).GetComponent<Button>();
                
                
                var widget = button.GetComponent<UIWidget>();
                var label = button.GetComponentInChildren<UILabel>();
                UISprite frame = button.transform.FindChild("Background").GetComponent<UISprite>();
                ForwardEvent evt = new ForwardEvent();
                // Convert.ToString on a bool yields "True" or "False", which matches the literal
                // that OnButtonClick tests. For example, a node with Text "Door opens" and
                // DialogID 12 becomes "True,<conv>,12".
                if (dialogNode.Speaker == DialogSpeaker.Player && dialogNode.NodeType == DialogNodeType.Action)
                {
                    label.alignment = NGUIText.Alignment.Center;
                    label.text = "[ " + dialogNode.ActionText.ToUpper() + " ]";
                    var autoClose = System.Convert.ToString(dialogNode.Text != string.Empty);
                    evt.parameter = autoClose+ "," + dialogNode.ConversationID + "," + dialogNode.DialogID;
                }
                else if (dialogNode.Speaker == DialogSpeaker.Player && dialogNode.NodeType == DialogNodeType.Dialog)
                {
                    // A player line is never auto-closed, so its parameter always starts with
                    // "False".
                    label.text = "'" + dialogNode.Text.ToUpper() + "'";
                    label.alignment = NGUIText.Alignment.Left;
                    evt.parameter = "False,"+dialogNode.ConversationID + "," + dialogNode.DialogID;
                }
                else
                {
                    // No choice button is kept for other nodes. A player node with the same ID as
                    // the current one wires the Next button to that node instead. Any other node,
                    // such as an NPC reply, makes the manager move to it immediately without
                    // waiting for a click.
                    if (dialogNode.Speaker == DialogSpeaker.Player && dialogNode.DialogID == currentDialog.DialogID)
                    {
                        Destroy(button.gameObject);
                        evt.parameter = "False," + dialogNode.ConversationID + "," + dialogNode.DialogID;
                        evt.functionName = "OnButtonClick";
                        evt.target = gameObject;

                        nextButton.gameObject.SetActive(true);

                        nextButton.onButtonUp = evt;
                        return;
                    }
                    else
                    {
                        Destroy(button.gameObject);
                        TXC.DialogManager.SetCurrent(dialogNode.ConversationID, dialogNode.DialogID);
                    }
                    return;
                }
                buttons.Add(dialogNode.DialogID, button.gameObject);

                evt.functionName = "OnButtonClick";
                evt.target = gameObject;
                button.onButtonUp = evt;

                // The single button spans the container's width and hangs from its top edge.
                // Bottom is top minus buttonHeight, so with 50 the button is 50 units tall.
                widget.leftAnchor.relative = 0f;
                widget.rightAnchor.target =
                widget.bottomAnchor.target =
                widget.topAnchor.target =
                widget.leftAnchor.target = lastTransform;

                widget.rightAnchor.relative =
                    widget.bottomAnchor.relative =
                        widget.topAnchor.relative = 1f;

                widget.leftAnchor.absolute =
                    widget.rightAnchor.absolute =
                        widget.topAnchor.absolute = 0;

                widget.bottomAnchor.absolute = -buttonHeight;
                    
            }
            else
            {
                bool isFirst = true;
                foreach (var link in links)
                {
                    var button = NGUITools.AddChild(linksContainer.gameObject, linkPrefab).GetComponent<Button>();
                    var widget = button.GetComponent<UIWidget>();
                    var label = button.GetComponentInChildren<UILabel>();
                    UISprite frame = button.transform.FindChild("Background").GetComponent<UISprite>();
                    buttons.Add(link.DialogID, button.gameObject);
                    widget.topAnchor.target =
                    widget.leftAnchor.target =
                    widget.rightAnchor.target =
                    widget.bottomAnchor.target = lastTransform;
                    // The first button is placed like the single-link button, inside the top of
                    // the container.
                    if (isFirst)
                    {
                        widget.leftAnchor.relative = 0f;

                        widget.rightAnchor.relative =
                            widget.bottomAnchor.relative =
                                widget.topAnchor.relative = 1f;

                        isFirst = false;

                        widget.topAnchor.absolute = 0;
                        widget.bottomAnchor.absolute = -buttonHeight;
                    }
                    else
                    {
                        // Later buttons hang from the previous button's bottom edge (relative 0)
                        // and keep its width. With buttonHeight 50, the top sits 20 units below
                        // that edge and the bottom 70 units below it.
                        widget.leftAnchor.relative =
                            widget.bottomAnchor.relative =
                                widget.topAnchor.relative = 0f;

                        widget.rightAnchor.relative = 1f;

                        widget.topAnchor.absolute = -20;
                        widget.bottomAnchor.absolute = -(buttonHeight + 20);
                    }
                    widget.leftAnchor.absolute = 
                        widget.rightAnchor.absolute = 0;

                    var dialog = TXC.DialogManager.FindDialogByID(link.ConversationID, link.DialogID);

                    var evt = new ForwardEvent();
                    // In this branch the label and parameter are chosen by NodeType alone,
                    // whatever the Speaker is.
                    if (dialog.NodeType == DialogNodeType.Dialog)
                    {
                        label.text = "'" + dialog.Text.ToUpper() + "'";
                        label.alignment = NGUIText.Alignment.Left;
                        evt.parameter = "False,"+dialog.ConversationID + "," + dialog.DialogID;
                    }
                    else if (dialog.NodeType == DialogNodeType.Action)
                    {
                        label.text = "[ " + dialog.ActionText.ToUpper() + " ]";
                        label.alignment = NGUIText.Alignment.Center;
                        var autoClose = System.Convert.ToString(dialog.Text != string.Empty);
                        evt.parameter = autoClose + "," + dialog.ConversationID + "," + dialog.DialogID;
                    }
                    evt.functionName = "OnButtonClick";
                    evt.target = gameObject;

                    button.onButtonUp = evt;

                    // Advances the anchor so the next button stacks below this one.
                    lastTransform = widget.transform;
                }
            }
        }

        void OnButtonClick(ForwardEvent e)
        {
            var parameters = e.parameter.Split(new string[] { "," }, System.StringSplitOptions.None);
            // "True" means the node has text to show first. ShowText runs as a coroutine on
            // TXC.GameManager, so its lifetime is tied to that object rather than to this view.
            if (parameters[0] == "True")
            {
                Dialog dialog = TXC.DialogManager.FindDialogByID(parameters[1], System.Convert.ToInt32(parameters[2]));
                TXC.GameManager.StartCoroutine(ShowText(dialog.Text, dialog.ConversationID, dialog.DialogID));
            }
            else
            {
                int dialogID = System.Convert.ToInt32(parameters[2]);
                TXC.DialogManager.SetCurrent(parameters[1], dialogID);
            }
        }

        /// <summary>
        /// Clear removes the buttons so no other choice can be clicked during the wait. The manager
        /// advances only after actionTextTimer seconds have passed.
        /// </summary>
        System.Collections.IEnumerator ShowText(string textToShow, string nextConversationId, int nextDialogId)
        {
            Clear();
            playerDialog.overflowMethod = UILabel.Overflow.ResizeHeight;
            playerDialog.text = textToShow.ToUpper();
            
            yield return new WaitForSeconds(actionTextTimer);

            TXC.DialogManager.SetCurrent(nextConversationId, nextDialogId);
        }
    }
}
