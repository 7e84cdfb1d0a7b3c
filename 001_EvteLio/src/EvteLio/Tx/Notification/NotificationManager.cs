using System.Collections.Generic;
using UnityEngine;

namespace EvteLio.Tx.Notification
{
    /// <summary>
    /// Queues notifications and shows them one after another on the GUI's NotificationView, each for a few
    /// seconds of unscaled frame time (stories stop the game clock). Update is called every frame by GUIManager.
    /// </summary>
    public class NotificationManager
    {
        private const float DisplayTime = 3f;

        private Queue<NotificationMessage> messages = new Queue<NotificationMessage>();
        private NotificationMessage current = null;
        private float shownAt;

        public void Display(string title, string text)
        {
            messages.Enqueue(new NotificationMessage(title, text));
        }

        public void Update()
        {
            if (current != null && Time.unscaledTime - shownAt < DisplayTime)
            {
                return;
            }

            if (messages.Count > 0)
            {
                current = messages.Dequeue();
                shownAt = Time.unscaledTime;
                TXC.GUIManager.NotificationView.Display(current);
            }
            else if (current != null)
            {
                current = null;
                TXC.GUIManager.NotificationView.Clear();
            }
        }
    }
}
