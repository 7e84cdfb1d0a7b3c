/*
 * Runs an AI player's turn through a lazily created singleton. Init builds the decision handler.
 * Each time the game reaches the input state for an AI player, AIInputStarted either executes the
 * next queued command from the last decision or starts a coroutine that asks the handler for a new
 * decision. That coroutine polls once per frame until the decision is ready, then PerformDecision
 * queues its commands. An exception, a timeout, a null decision or too many commands ends the turn
 * with an EndTurnCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.AI
{
    public class GameAIManager
    {

        public static readonly bool debugAI = false;

        // Maximum amount of commands AI can perform in one turn - safety switch
        private const int maxCommands = 200;

        /// <summary>
        /// Counts commands executed since the last AITurnPrepare. Only PerformDecision checks it
        /// against maxCommands.
        /// </summary>
        private int commandCounter;

        private static GameAIManager instance;
        private bool aiEnabled;

        private AIDecisionHandler aiHandler;

        /// <summary>
        /// Seconds of accumulated frame time MakeDecision waits before interrupting the handler.
        /// </summary>
        private readonly float decisionSafetyTime = 60f;

        /// <summary>
        /// Commands from the last decision, consumed front first, one per call to AIInputStarted.
        /// </summary>
        private List<DecisionCommand> processedCommands = new List<DecisionCommand>();

        public static GameAIManager Instance
        {
            get
            {
                // Cleanup never clears this field, so the same instance persists and is reused by
                // a later Init.
                if (instance == null)
                {
                    instance = new GameAIManager();
                }

                return instance;
            }
        }

        public bool Enabled
        {
            get { return aiEnabled; }
            set { aiEnabled = value; }
        }

        public AIDecisionHandler AIHandler
        {
            get { return aiHandler; }
        }

        public void Init()
        {
            // Init does nothing while a handler exists. Cleanup nulls the handler so the next Init
            // rebuilds it.
            if (aiHandler != null)
            {
                return;
            }

            aiEnabled = true;

            commandCounter = 0;
            aiHandler = new AIDecisionHandler(new JAFPlan());
            aiHandler.ClearDecision();
            aiHandler.ResetTurn();
        }

        public void AITurnPrepare()
        {
            if (!aiEnabled)
            {
                return;
            }

            // Resetting here makes the command cap apply to each AI turn separately.
            commandCounter = 0;
            aiHandler.ResetTurn();
            TXC.InteractionManager.ClearView();
        }

        public void OnAIInputState()
        {
            Player currentPlayer = TXC.TurnController.GetCurrentPlayer();
            // Proceeds only when AI is enabled, units are displayed and the current player is
            // AI-controlled.
            if (!aiEnabled || MissionModel.Instance.State != CombatState.UnitsDisplayed || !aiHandler.IsAIPlayer(currentPlayer))
            {
                return;
            }

            AIInputStarted();
        }

        public void Cleanup()
        {
            aiHandler = null;
            aiEnabled = false;

            processedCommands.Clear();
            commandCounter = 0;
        }

        private void AIInputStarted()
        {
            // A queued command runs if its entity is not a unit or is a living unit. If that unit
            // died, MakeDecision clears the rest of the queue and decides again.
            bool commandsCompleted = processedCommands.Count > 0;
            JAFUnit currentUnit = null;
            if (commandsCompleted)
            {
                currentUnit = processedCommands[0].Entity as JAFUnit;
            }

            if (commandsCompleted && (currentUnit == null || !currentUnit.IsDead()))
            {
                ProcessNextCommand();
            }
            else
            {
                TXC.GameManager.StartCoroutine(MakeDecision());
            }
        }

        private IEnumerator MakeDecision()
        {
            // Stops a second coroutine from starting while the handler is still deciding.
            if (aiHandler.DecisionMakerCalled)
            {
                yield break;
            }

            if (AIDecisionHandler.Instance.NeedThinkingIndicator)
            {
                AIDecisionHandler.Instance.NeedThinkingIndicator = false;
            }

            float decisionTime = Time.time;

            processedCommands.Clear();

            aiHandler.MakeDecision();
            float decisionTimer = 0f;
            while (!aiHandler.DecisionReady)
            {
                // Yielding a value only waits one frame before checking again.
                yield return 1;

                if (aiHandler.DecisionException != null)
                {
                    Exception e = aiHandler.DecisionException;
                    Debug.LogError("Fatal error in AI code: " + e.Message + " " + e.StackTrace);
                    EmergencyNextTurn();
                    yield break;
                }

                // Because this sums Time.deltaTime, the 60-second limit is measured in scaled game
                // time.
                decisionTimer += Time.deltaTime;
                if (decisionTimer > decisionSafetyTime)
                {
                    aiHandler.Interrupt();
                    Debug.LogError("AI interrupted as safety timer elapsed ! AI probably got to the infinite loop");
                    EmergencyNextTurn();
                    yield break;
                }
            }

            decisionTime = Time.time - decisionTime;
            PerformDecision();
        }

        private void PerformDecision()
        {
            Decision decision = aiHandler.Decision;
            if (decision == null)
            {
                Debug.LogError("Fatal error: AI decision is null!");
                EmergencyNextTurn();
                return;
            }

            // The check uses greater-than, so it trips only once the counter reaches 201.
            if (commandCounter > maxCommands)
            {
                Debug.LogError("Reached more than 200 decisions during AI turn. Something is wrong !?!?");
                EmergencyNextTurn();
                return;
            }

            aiHandler.ClearDecision();

            // A Command decision with no commands falls through to the final branch and ends the
            // turn.
            if (decision.Type == DecisionType.Command && decision.Commands.Count > 0)
            {
                processedCommands = new List<DecisionCommand>(decision.Commands);
                ProcessNextCommand();
            }
            else if (decision.Type == DecisionType.Empty)
            {
                // With the queue empty, this re-entry starts another MakeDecision coroutine.
                AIInputStarted();
            }
            else
            {
                TXC.GameManager.ExecuteCommand(new EndTurnCommand(), MissionModel.Instance);
            }
        }

        private void EmergencyNextTurn()
        {
            aiHandler.ClearDecision();
            TXC.GameManager.ExecuteCommand(new EndTurnCommand(), MissionModel.Instance);
        }

        private void ProcessNextCommand()
        {
            // The queue must be non-empty. Both callers ensure this before calling.
            DecisionCommand command = processedCommands[0];
            processedCommands.RemoveAt(0);

            TXC.GameManager.ExecuteCommand(command.Command, command.Entity);

            commandCounter++;
        }

    }
}
