/*
 * An inspector-configured callback that calls functionName on target by SendMessage and passes
 * this ForwardEvent itself, so the receiver can read sender and parameter. sender is filled only
 * while it is unset, so the first caller or the inspector value stays in place.
 */
using System;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    [Serializable]
    public class ForwardEvent
    {
        public GameObject target;
        public string functionName;
        public UnityEngine.Object sender;
        public string parameter = string.Empty;

        public void Execute()
        {
            Execute(sender);
        }

        public void Execute(UnityEngine.Object sender)
        {
            if (this.sender == null)
            {
                this.sender = sender;
            }

            if (target != null)
            {
                target.SendMessage(functionName, this, SendMessageOptions.RequireReceiver);
            }
        }
    }
}
