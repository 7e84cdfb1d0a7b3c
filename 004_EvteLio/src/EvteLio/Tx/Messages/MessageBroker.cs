using System;
using System.Collections.Generic;

namespace EvteLio.Tx.Messages
{
	/// <summary>
	/// Delivers messages to subscribers. Queues are the values of the enum types given to Init;
	/// a subscriber listens on one queue for a list of message ids. Send delivers at once, in
	/// the order the subscribers were added.
	/// </summary>
	public class MessageBroker
	{
		private class Subscriber
		{
			public List<int> MessageIds;
			public MessageDelegate Handler;
		}

		private static MessageBroker instance;

		private readonly HashSet<int> registeredQueues = new HashSet<int>();
		private readonly Dictionary<int, List<Subscriber>> subscribers = new Dictionary<int, List<Subscriber>>();

		public static MessageBroker Instance
		{
			get
			{
				if (instance == null)
					instance = new MessageBroker();
				return instance;
			}
		}

		/// <summary>
		/// Registers every value of each enum type as a queue. Subscribers already added stay.
		/// </summary>
		public void Init(params Type[] queueTypes)
		{
			foreach (Type queueType in queueTypes)
			{
				foreach (object queue in Enum.GetValues(queueType))
					registeredQueues.Add(Convert.ToInt32(queue));
			}
		}

		public void AddSubscriber(object queue, List<object> messageIds, MessageDelegate handler)
		{
			List<Subscriber> list;
			int queueId = Convert.ToInt32(queue);
			if (!subscribers.TryGetValue(queueId, out list))
			{
				list = new List<Subscriber>();
				subscribers[queueId] = list;
			}
			List<int> ids = new List<int>();
			foreach (object id in messageIds)
				ids.Add(Convert.ToInt32(id));
			list.Add(new Subscriber() { MessageIds = ids, Handler = handler });
		}

		/// <summary>
		/// Removes the handler from every queue it listens on.
		/// </summary>
		public void RemoveSubscriber(MessageDelegate handler)
		{
			foreach (List<Subscriber> list in subscribers.Values)
				list.RemoveAll(s => s.Handler == handler);
		}

		public void Send(object queue, object messageId, Dictionary<string, object> data)
		{
			Send(queue, messageId, data, null);
		}

		public void Send(object queue, object messageId, Dictionary<string, object> data, object sender)
		{
			int queueId = Convert.ToInt32(queue);
			if (!registeredQueues.Contains(queueId))
			{
				Debug.LogError("MessageBroker: message " + messageId + " sent to unregistered queue " + queue);
				return;
			}

			List<Subscriber> list;
			if (!subscribers.TryGetValue(queueId, out list))
				return;

			Message message = new Message(queueId, Convert.ToInt32(messageId), data, sender);
			// A copy, so handlers may subscribe or unsubscribe while the message is delivered.
			foreach (Subscriber subscriber in list.ToArray())
			{
				if (subscriber.MessageIds.Contains(message.Id))
					subscriber.Handler(message);
			}
		}
	}
}
