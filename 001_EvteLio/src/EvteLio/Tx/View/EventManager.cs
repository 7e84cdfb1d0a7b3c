/*
 * Routes each client message to a handler chosen by the entity's exact runtime type. Init
 * registers handlers for MissionModel and JAFUnit. ProcessMessage forwards to the matching
 * handler, or logs an error when none is found.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.View;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.View {
	public class EventManager {
		private Dictionary<Type, ProcessMessageHandler> messageHandlers = new Dictionary<Type, ProcessMessageHandler>();
	
		public EventManager() {
		}
		
		private void AddHandler<T>(ProcessMessageHandler handler) where T: Entity {
			// The indexer replaces any handler already registered for that type.
			messageHandlers[typeof(T)] = handler;
		}

		public void Init() {
			AddHandler<MissionModel>(new MissionModelMessageHandler());
			AddHandler<JAFUnit>(new JAFUnitMessageHandler());
		}
		
		public void Clear() {
			messageHandlers.Clear();
		}
		
		public void ProcessMessage(Entity entity, ClientMessage message) {
			ProcessMessageHandler handler;
			// GetType gives the exact type, so subclasses of a registered type find no handler.
			Type t = ((object)entity).GetType();
			if(! messageHandlers.TryGetValue(t, out handler)) {
				Debug.LogError("Cannot find the messages handler for entity type: " + t.FullName);
				return;
			}
			handler.ProcessMessage(entity, message);
		}
	}
}
