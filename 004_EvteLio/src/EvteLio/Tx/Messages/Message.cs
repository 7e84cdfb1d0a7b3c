using System;
using System.Collections.Generic;

namespace EvteLio.Tx.Messages
{
	/// <summary>
	/// One message delivered by the MessageBroker: the queue it was sent on, its id inside that
	/// queue, the data dictionary and the sender. Ids are compared by their number, as message ids
	/// count from zero inside their queue.
	/// </summary>
	public class Message
	{
		private readonly int queue;
		private readonly int id;
		private readonly Dictionary<string, object> messageData;
		private readonly object sender;

		public Message(int queue, int id, Dictionary<string, object> messageData, object sender)
		{
			this.queue = queue;
			this.id = id;
			this.messageData = messageData;
			this.sender = sender;
		}

		public int Queue { get { return queue; } }
		public int Id { get { return id; } }
		public Dictionary<string, object> MessageData { get { return messageData; } }
		public object Sender { get { return sender; } }

		/// <summary>
		/// True when this message has the given id (an enum value of the queue's messages).
		/// </summary>
		public bool Is(object messageId)
		{
			return Convert.ToInt32(messageId) == id;
		}
	}

	/// <summary>
	/// Reading values out of a message's data dictionary.
	/// </summary>
	public static class MessageDataExtensions
	{
		/// <summary>
		/// The value stored under key, or defaultValue when the key is missing or holds another type.
		/// </summary>
		public static T Read<T>(this Dictionary<string, object> data, string key, T defaultValue)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value) || !(value is T))
				return defaultValue;
			return (T)value;
		}
	}
}
