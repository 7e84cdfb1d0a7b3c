/*
 * Keeps the loaded NPC and enemy name-and-response lists and hands out random entries, each name
 * at most once. Init must run before anything else: it creates the lists and assignment maps,
 * loads both files through RandomNameResponseLoader, marks every name unassigned and then calls
 * LoadAssignments. The getters pick random indexes and claim the first unassigned name they hit,
 * giving up with null after 1000 misses. The find methods are linear scans by exact name.
 */
using UnityEngine;
using System.Collections.Generic;
using EvteLio.Tx;
using static EvteLio.Tx.TXC;
using System.Linq;

namespace EvteLio.Tx
{
    public class RandomNameResponseManager {

        List<RandomNameResponse> npcNameResponses; 
        List<RandomNameResponse> enemyNameResponses;
        /// <summary>
        /// Maps each loaded name to whether a getter has already handed it out. Keys match the list
        /// names one for one because the loader drops duplicates, which keeps the Add calls in Init
        /// from throwing.
        /// </summary>
        Dictionary<string, bool> npcAssignment;
        Dictionary<string, bool> enemyAssignment;

        public RandomNameResponseManager(){}

        public void Init()
        {
            npcNameResponses = new List<RandomNameResponse>();
            npcAssignment = new Dictionary<string, bool>();
            enemyNameResponses = new List<RandomNameResponse>();
            enemyAssignment = new Dictionary<string, bool>();

            // Load NPC and Enemy Names and Responses
            RandomNameResponseLoader loader = new RandomNameResponseLoader();
            npcNameResponses = loader.LoadNPCNames();
            enemyNameResponses = loader.LoadEnemyNames();

            // Initialize Name Assignment Tracker to all false
            foreach (RandomNameResponse rnr in npcNameResponses) {
                npcAssignment.Add(rnr.Name,false);
            }
            foreach (RandomNameResponse rnr in enemyNameResponses)
            {
                enemyAssignment.Add(rnr.Name,false);
            }

            // Load names that have already been assigned
            LoadAssignments();
        }

        private void LoadAssignments()
        {
        }

        private void SaveAssignments()
        {
        }

        public RandomNameResponse FindNPCByName(string name)
        {
            foreach (RandomNameResponse rnr in npcNameResponses)
            {
                if (rnr.Name.Equals(name))
                {
                    return rnr;
                }

            }
            return null;
        }

        public RandomNameResponse FindEnemyByName(string name)
        {
            foreach (RandomNameResponse rnr in enemyNameResponses)
            {
                if (rnr.Name.Equals(name))
                {
                    return rnr;
                }
            }
            return null;
        }

        public RandomNameResponse GetRandomNPC()
        {
            System.Random r = new System.Random();
            int maxTries = 1000;
            RandomNameResponse rnr = null;

            // Precondition: the list is non-empty, since Next(0) returns 0 and indexing an empty
            // list throws. With 3 names and 2 already claimed, each try hits the free one with
            // probability 1/3, so it is almost surely found; once all names are claimed the loop
            // spends all 1000 tries and returns null.
            for (; maxTries > 0; maxTries--)
            {
                rnr = npcNameResponses[r.Next(npcNameResponses.Count)];
                if (!npcAssignment[rnr.Name])
                {
                    npcAssignment[rnr.Name] = true;
                    return rnr;
                }
            }   

            return null;
        }

        public RandomNameResponse GetRandomEnemy()
        {
            System.Random r = new System.Random();
            int maxTries = 1000;
            RandomNameResponse rnr = null;

            for (; maxTries > 0; maxTries--)
            {
                // This uses the same claiming scheme as GetRandomNPC, applied to the enemy list
                // and its assignment map.
                rnr = enemyNameResponses[r.Next(enemyNameResponses.Count)];
                if (!enemyAssignment[rnr.Name])
                {
                    enemyAssignment[rnr.Name] = true;
                    return rnr;
                }
            }

            return null;
        }

    }
}
