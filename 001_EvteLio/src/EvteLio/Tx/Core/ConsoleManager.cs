/*
 * A text console that maps lowercase command words to handlers and runs them against the mission
 * state. The single instance builds its command table on first access. Execute splits the input
 * line on spaces, looks up the first word and passes the full split array to the handler, so
 * arguments[0] is the command name itself. Unit-targeting handlers read alive units from
 * MissionModel and the current unit from the turn controller, then hand a CheatCommand to the game
 * manager. Toggle handlers flip a flag in MissionModel.Instance.Cheats and log the new value.
 */
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace EvteLio.Tx.Core
{
    public class ConsoleManager
    {
        /// <summary>
        /// Handlers receive the whole split input, with the command name included.
        /// </summary>
        delegate void CommandDelegate(string[] arguments);
        private Dictionary<string, CommandDelegate> commands;

        private ConsoleManager()
        {
            Init();
        }
        private static ConsoleManager instance = null;
        /// <summary>
        /// The instance is created on first read and reused afterwards, so the table in Init is
        /// filled only once.
        /// </summary>
        public static ConsoleManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConsoleManager();
                }

                return instance;
            }
        }
        private void Init()
        {
            commands = new Dictionary<string, CommandDelegate>();

            // Both checks below return before any command is built, so nothing is executed when
            // there are no targets or when no unit is currently taking its turn.
            commands["killemall"] = (arguments) =>
            {
                ArrayList enemyUnits = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Opposition);
                if (enemyUnits.Count == 0)
                {
                    Debug.LW("All enemies are already dead");
                    return;
                }

                JAFUnit unit = TXC.TurnController.GetCurrentUnit();
                if (unit == null)
                {
                    Debug.LogError("Current unit is null");
                    return;
                }

                CheatCommand cmd = new CheatCommand(CheatType.KillEmAll);
                cmd.Enemies = enemyUnits;
                TXC.GameManager.ExecuteCommand(cmd, unit);
            };

            // This follows the same flow as killemall, but the unit list handed to the command
            // comes from the friendly faction.
            commands["iddqd"] = (arguments) =>
            {
                ArrayList friendUnits = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Friendly);
                if (friendUnits.Count == 0)
                {
                    Debug.LW("All your units are already dead");
                    return;
                }

                JAFUnit unit = TXC.TurnController.GetCurrentUnit();
                if (unit == null)
                {
                    Debug.LogError("Current unit is null");
                    return;
                }

                CheatCommand cmd = new CheatCommand(CheatType.KillEmAll);
                cmd.Enemies = friendUnits;
                TXC.GameManager.ExecuteCommand(cmd, unit);
            };

            commands["map"] = (arguments) =>
            {
                // A length of 1 means only the command word was typed, and any words after
                // arguments[1] are ignored.
                if (arguments.Length == 1)
                {
                    Debug.LogError("Need a map name");
                    return;
                }

                string sectorName = arguments[1];

                LoadingScreen.Instance.LoadSector(sectorName);
            };

            commands["devilcommander"] = (arguments) =>
            {
                MissionModel.Instance.Cheats.DevilCommander = !MissionModel.Instance.Cheats.DevilCommander;
                Debug.LW("Devil commander mode: " + MissionModel.Instance.Cheats.DevilCommander);

                // After the toggle, each alive friendly unit is reset with ResetIAP(false), and
                // then the game manager's view is updated.
                ArrayList friendUnits = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Friendly);
                foreach (JAFUnit unit in friendUnits)
                {
                    unit.ResetIAP(false);
                }

                TXC.GameManager.UpdateView();
            };

            commands["alwayshit"] = (arguments) =>
            {
                MissionModel.Instance.Cheats.AlwaysHit = !MissionModel.Instance.Cheats.AlwaysHit;
                Debug.LW("Always hit enemies mode: " + MissionModel.Instance.Cheats.AlwaysHit);
            };

            commands["blindenemies"] = (arguments) =>
            {
                MissionModel.Instance.Cheats.EnemiesBlind = !MissionModel.Instance.Cheats.EnemiesBlind;
                Debug.LW("Blind enemies mode: " + MissionModel.Instance.Cheats.EnemiesBlind);
            };

            commands["oneshotkill"] = (arguments) =>
            {
                MissionModel.Instance.Cheats.OneShotKill = !MissionModel.Instance.Cheats.OneShotKill;
                Debug.LW("Kill enemies by one shot mode: " + MissionModel.Instance.Cheats.OneShotKill);
            };

            commands["megavision"] = (arguments) =>
            {
                MissionModel.Instance.Cheats.Megavision = !MissionModel.Instance.Cheats.Megavision;
                Debug.LW("All enemies visible mode: " + MissionModel.Instance.Cheats.Megavision);
                TXC.GameManager.UpdateView();
            };

            commands["save"] = (arguments) =>
            {
                TXC.SavePersistedData();
            };
        }

        public bool Execute(string command)
        {
            // For example, "Map  Desert" splits into "Map", "", "Desert". Only the name is
            // lowercased to "map", and the handler then sees an empty arguments[1]. Unknown names
            // return false without running anything.
            string[] args = command.Split(' ');
            string commandName = args[0].ToLower();
            CommandDelegate commandMethod;
            if (commands.TryGetValue(commandName, out commandMethod))
            {
                commandMethod(args);
                return true;
            }

            return false;
        }
    }
}
