/*
 * Shows one notification at a time. Display first hides everything through Clear, then shows the
 * container and the upper-cased title, and shows the subtitle only when it is non-empty.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx;
using EvteLio.Tx.Notification;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class NotificationView : MonoBehaviour
    {
        [SerializeField] private UIWidget container;
        [SerializeField] private UILabel titleLabel;
        [SerializeField] private UILabel subtitleLabel;

        private List<UIWidget> activeQuests;

        public void Display(NotificationMessage msg)
        {
            Clear();

            container.gameObject.SetActive(true);
            titleLabel.gameObject.SetActive(true);
            titleLabel.text = msg.Title.ToUpper();
            // An empty subtitle leaves the label hidden by the earlier Clear call.
            if (msg.Subtitle != string.Empty)
            {
                subtitleLabel.gameObject.SetActive(true);
                subtitleLabel.text = msg.Subtitle.ToUpper();
            }
        }

        public void Clear()
        {
            container.gameObject.SetActive(false);
            titleLabel.gameObject.SetActive(false);
            subtitleLabel.gameObject.SetActive(false);
        }
    }
}
