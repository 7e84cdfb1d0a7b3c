/*
 * Ends the turn through CombatPhaseManager, then advances TXC.TurnController in a callback and
 * sends TurnEnded to the client.
 */
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Combat;

namespace EvteLio.Tx.Commands
{
    public class EndTurnCommand : Command
    {
        public EndTurnCommand()
        {
        }

        protected override void StartCommand()
        {
			CombatPhaseManager.Instance.TryEndTurn(new CombatPhaseManager.EndTurnDelegate(FinishEndTurn));
        }

		/// <summary>
		/// Runs only when CombatPhaseManager invokes the delegate passed in StartCommand.
		/// </summary>
		private void FinishEndTurn()
		{
			if (CombatPhaseManager.Instance.TryStopCombatPhase())
			{
				TXC.TurnController.EndTurn();
			}
			TXC.TurnController.EndTurn();
			SendClientMessage(new TurnEnded());
		}

        public class TurnEnded : ClientMessage
        {
            public TurnEnded()
            {
            }
        }
    }
}
