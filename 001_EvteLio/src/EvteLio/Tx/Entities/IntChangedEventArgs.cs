/*
 * Event arguments that carry one integer value to event handlers.
 */
using System;

namespace EvteLio.Tx.Entities
{
	public class IntChangedEventArgs : EventArgs
	{
		public int value;

		public IntChangedEventArgs(int value)
		{
			this.value = value;
		}	
	}
}
