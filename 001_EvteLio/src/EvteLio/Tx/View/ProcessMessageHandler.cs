/*
 * Base for view-side message dispatch. Subclasses register one typed handler per message class in
 * Init, and ProcessMessage calls the handler stored for the message's exact runtime type.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.View
{
	public abstract class ProcessMessageHandler
	{
		public delegate void CastedMessageDelegate<T>(Entity entity, T message) where T : ClientMessage;
		public delegate void ClientMessageDelegate(Entity entity, ClientMessage message);

		protected Dictionary<Type, ClientMessageDelegate> messageDelegates = new Dictionary<Type, ClientMessageDelegate>();

		public ProcessMessageHandler()
		{
			// Init runs from this base constructor, so it runs before the body of any subclass
			// constructor.
			this.Init();
		}

		protected abstract void Init();

		protected void AddHandler<T>(CastedMessageDelegate<T> handler) where T : ClientMessage
		{
			// Lookup is by exact type, so the as-cast in this wrapper always gets a T.
			messageDelegates[typeof (T)] = (entity, message) => handler(entity, message as T);
		}

		public void ProcessMessage(Entity entity, ClientMessage message)
		{
			ClientMessageDelegate messageDelegate;
			// A subclass of a registered message type finds no handler, because GetType is matched
			// exactly.
			Type messageType = message.GetType();

			if (!messageDelegates.TryGetValue(messageType, out messageDelegate))
			{
				Debug.LogError("Cannot find a message handler for message: " + messageType.FullName);
				return;
			}
			messageDelegate(entity, message);
		}
	}
}
