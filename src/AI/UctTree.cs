using System;
using System.Collections.Generic;
using System.Linq;

using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.AI
{
    /// <summary>
    /// Owns the search root and constants, and maps each player's Guid to the index used for toPlay
    /// and for RAVE table rows.
    /// </summary>
    public class UctTree
    {
        private int owner;
        public UctNode root;
        public int numSimulations;
        public float exploreC;
        public float raveK;
        public bool useRave;
        private readonly float P_SECOND = 0.5f;
        /// <summary>
        /// Indices follow PlayerGuidsSorted order. Duplicate Guids make Dictionary.Add throw.
        /// </summary>
        public Dictionary<Guid, int> originalPlayerIndex;

        public UctTree(float expConst, float raveKparam, bool r, Game realGame)
        {
            root = new UctNode(null);
            numSimulations = 0;
            exploreC = expConst;
            raveK = raveKparam;
            useRave = r;
            originalPlayerIndex = new Dictionary<Guid, int>();
            for (int i = 0; i < realGame.Players.Count; i++)
            {
                originalPlayerIndex.Add(realGame.PlayerGuidsSorted[i], i);
            }

            // The root's player is whoever is to move in the real game when the tree is built.
            owner = originalPlayerIndex[realGame.GetCurrentPlayer()];
            root.toPlay = owner;
        }

        #region Decide move

        /// <summary>
        /// Picks the most visited root son, keeping the first one on ties. Throws when no son has
        /// any visits.
        /// </summary>
        public int pickFrequentChildMasterMove()
        {
            int maxVisits = 0;
            int masterBestMove = -1;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    masterBestMove = child.masterActionFromFather;
                    maxVisits = timesVisits;
                }
            }
            if (masterBestMove == -1)
            {
                throw new Exception("Can't find best move");
            }
            return masterBestMove;
        }

        /// <summary>
        /// Above 900 the temperature is treated as infinite and a uniform pick is made over all
        /// legal moves, including unexpanded ones. Below 0.01 the pick is the most visited son.
        /// Otherwise sons are sampled with weight (visits/max)^(1/T). Example: 100 and 25 visits at
        /// T = 0.5 give weights 1 and 0.0625.
        /// </summary>
        public int pickTemperatureMasterMove(float temperature, CoreClrRandom rand)
        {
            //"Temperature" (0 = deterministic, 1 = proption to visits):
            if (temperature > 900.0f) //INF
            {
                return root.masterActionList[rand.Next(root.masterActionList.Count)];
            }
            if (temperature < 0.01)
            {
                return pickFrequentChildMasterMove();
            }
            // Dividing by the largest count keeps every base at or below 1, so a small T cannot
            // overflow. Max throws when root has no sons.
            int maxVisits = root.sons.Max(child => child.timesVisited);
            double total = 0;
            foreach (UctNode child in root.sons)
            {
                total += Math.Pow((double)child.timesVisited / maxVisits, 1 / temperature);
            }
            double randomNum = rand.NextDouble() * total;
            foreach (UctNode child in root.sons)
            {
                double weight = Math.Pow((double)child.timesVisited / maxVisits, 1 / temperature);
                if (randomNum < weight)
                {
                    return child.masterActionFromFather;
                }
                randomNum -= weight;
            }
            // Only reached if rounding leaves randomNum at or above the final weight.
            throw new Exception("Can't find best move");
        }

        /// <summary>
        /// Throws when no son was visited or when the chosen son carries no action.
        /// </summary>
        public TXMActionBase pickFrequentChildActionMove()
        {
            int maxVisits = 0;
            TXMActionBase bestMove = null;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.actionFromFather;
                    maxVisits = timesVisits;
                }
            }
            if (bestMove == null)
            {
                throw new Exception("Can't find best move");
            }
            return bestMove;
        }
        public int pickFrequentChildIntMove()
        {
            int maxVisits = 0;
            // -1 doubles as the not-found marker, so a real int move of -1 also throws.
            int bestMove = -1;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.intFromFather;
                    maxVisits = timesVisits;
                }
            }
            if (bestMove == -1)
            {
                throw new Exception("Can't find best move");
            }
            return bestMove;
        }
        /// <summary>
        /// Has no not-found marker. With no visited son it returns false.
        /// </summary>
        public bool pickFrequentChildBoolMove()
        {
            int maxVisits = 0;
            bool bestMove = false;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.boolFromFather;
                    maxVisits = timesVisits;
                }
            }
            return bestMove;
        }
        public FieldColor pickFrequentChildColorMove()
        {
            int maxVisits = 0;
            // None is the not-found marker, so it can never be returned as a move.
            FieldColor bestMove = FieldColor.None;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.colorFromFather;
                    maxVisits = timesVisits;
                }
            }
            if (bestMove == FieldColor.None)
            {
                throw new Exception("Can't find best move");
            }
            return bestMove;
        }
        public FactionType pickFrequentChildFactionMove()
        {
            int maxVisits = 0;
            FactionType bestMove = FactionType.None;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.factionTypeFromFather;
                    maxVisits = timesVisits;
                }
            }
            if (bestMove == FactionType.None)
            {
                throw new Exception("Can't find best move");
            }
            return bestMove;
        }
        public RessourceType pickFrequentChildResourceMove()
        {
            int maxVisits = 0;
            // AnyCult is the not-found marker, so it can never be returned as a move.
            RessourceType bestMove = RessourceType.AnyCult;
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.resourceTypeFromFather;
                    maxVisits = timesVisits;
                }
            }
            if (bestMove == RessourceType.AnyCult)
            {
                throw new Exception("Can't find best move");
            }
            return bestMove;
        }

        public KeyValuePair<int, int> pickFrequentChildInt2Move()
        {
            int maxVisits = 0;
            // A Key of -1 is the not-found marker.
            KeyValuePair<int, int> bestMove = new KeyValuePair<int, int>(-1, -1);
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > maxVisits)
                {
                    bestMove = child.int2FromFather;
                    maxVisits = timesVisits;
                }
            }
            if (bestMove.Key == -1)
            {
                throw new Exception("Can't find best move");
            }
            return bestMove;
        }
        #endregion Decide move

        #region Dev help

        /// <summary>
        /// Print the final statistics for the move (prior player)
        /// </summary>
        public void printFinalUctSummary()
        {
            for (int i = 0; i < root.sons.Count; ++i)
            {
                UctNode childNode = root.sons[i];

                Console.Write("MOVE: {0}", childNode.masterActionFromFather);
                Console.Write("\tTIMES VISITED: {0}\tAVERAGE RESULT: {1}", childNode.timesVisited, childNode.avgValue);
                Console.WriteLine("\tPRIOR: {0}", root.priorProbabilities[i]);
            }
            Console.WriteLine("");
        }

        public void printFinalUctSummary(RAVE rave)
        {
            foreach (UctNode childNode in root.sons)
            {
                Console.Write("MOVE: {0}", childNode.masterActionFromFather);
                Console.Write("\tTIMES VISITED: {0}\tAVERAGE RESULT: {1}", childNode.timesVisited, childNode.avgValue);
                Console.WriteLine("\tRAVE: {0}", rave.raveActionValues[owner, childNode.masterActionFromFather]);
                foreach (UctNode subChildNode in childNode.sons)
                {
                    Console.Write("\tSUBMOVE: {0}", subChildNode.masterActionFromFather);
                    Console.Write("\tTIMES VISITED: {0}\tAVERAGE RESULT: {1}", subChildNode.timesVisited, subChildNode.avgValue);
                    Console.WriteLine("\tRAVE: {0}", rave.raveActionValues[childNode.toPlay, subChildNode.masterActionFromFather]);
                }
            }
        }

        public void printUctTree(int currDepth, UctNode fromNode, RAVE rave)
        {

            foreach (UctNode childNode in fromNode.sons)
            {
                for (int i = 0; i < currDepth; i++)
                {
                    Console.Write("   ");
                }
                Console.Write("MOVE: {0}", childNode.masterActionFromFather);
                Console.Write("\tTIMES VISITED: {0}\tAVERAGE RESULT: {1}", childNode.timesVisited, childNode.avgValue);
                Console.WriteLine("\tRAVE: {0}", rave.raveActionValues[fromNode.toPlay, childNode.masterActionFromFather]);
                printUctTree(currDepth + 1, childNode, rave);
            }
        }

        /// <summary>
        /// Prints root-first. node must be a strict descendant of root, since path[0] is read.
        /// </summary>
        public void printPath(UctNode node)
        {
            List<int> path = new List<int>();
            while (node != root)
            {
                path.Add(node.masterActionFromFather);
                node = node.father;
            }
            for (int i = path.Count - 1; i > 0; --i)
            {
                Console.Write("{0} . ", path[i]);
            }
            Console.WriteLine("{0}", path[0]);
        }

        #endregion Dev help

        /// <summary>
        /// Replace the root with a prior move. If it doesn't exist, make a new root.
        /// </summary>
        /// <param name="masterAction"></param>
        public void saveOneBranch(int masterAction)
        {
            int size = root.sons.Count;
            int delIndex = 0;
            for (int i = 0; i < size; ++i)
            {
                if (root.sons[delIndex].masterActionFromFather == masterAction)
                {
                    delIndex = 1;
                    continue;
                }
                root.sons[delIndex].deleteAllSons();
                root.sons.Remove(root.sons[delIndex]);
            }

            // The surviving son becomes root. It is detached from its father and its incoming move
            // is cleared, so walks up the tree stop there.
            if (root.sons.Count == 1) // Don't count no son as one of the children, which can happen if its the last card to play
            {
                root = root.sons[0];
                root.father = null;
                root.fatherReturnType = UctNode.MoveReturnType.NONE;
                root.masterActionFromFather = -1;
            }
            else if (masterAction == -1)
            {
                // The caller must build a new root when this is null.
                root = null; // No hope, let's make a new root (we shouldn't ever be here).
            }
            else
            {
                throw new Exception("Couldn't find move or has duplicate move");
            }
            if (root != null)
            {
                // A root with no player set, or one not fully expanded, is passed through again
                // with -1. That deletes every son not reached by move -1, so unless exactly one
                // such son exists the root becomes null.
                if (root.toPlay < 0 || root.sons.Count < root.masterActionList.Count)
                {
                    //Something happened when this node has no sons, but we still are supposed to keep doing stuff with it.
                    //This happens when we call it on an ending move (one of the moves to reach the end)
                    saveOneBranch(-1); // This should check for an undropped move, and then loop around again
                }
            }
        }

        /// <summary>
        /// Helps speed up the tree search (done at the end of a game) by evaluating if it found a clear best move (after 50,000 visits)
        /// </summary>
        /// <param name="maxSimulations"> Only accurate if we don't use time or at the end of the time </param>
        /// <param name="nextCheck"> The simulation to check on next (and will be the root visit count, not the tree visits) </param>
        /// <param name="useTime"> Should we use time to determine when to stop </param>
        /// <param name="timeZeroIterations"> The amount of visits at time zero (need it to estimate) </param>
        /// <param name="startTime"> The original start time we were thinking</param>
        /// <param name="endTime"> The currently estimated end time</param>
        /// <returns></returns>
        public bool endEarly(int maxSimulations, ref int nextCheck, bool useTime, int timeZeroIterations, DateTime startTime, DateTime endTime)
        {
            if (useTime)
            {
                // Seconds elapsed since thinking started, measured against the 15 second hard
                // stop.
                double checkNow = (DateTime.UtcNow - startTime).TotalSeconds;
                if (checkNow > 15.0)
                {
                    //Just quit (we will be losing time assuming at least one cell is incomplete)
                    return true;
                }
                // The planned length of this search, used to estimate the visit budget from the
                // visit rate so far.
                double totalTime = (endTime - startTime).TotalSeconds;
                //Add some slack so that we end a little early if limited by time;
                double percentOfTime = Math.Max(0.2, checkNow / totalTime);
                maxSimulations = (int)((root.timesVisited - timeZeroIterations)/ percentOfTime);
            }

            // 50000 root visits is an absolute cap whatever the budget.
            if (root.timesVisited > Math.Min(50000, maxSimulations))
            {
                return true;
            }

            //see if we have a clear-ish path to the end (most visited node compared to second most visited node 'good enough' for now)
            int max = 0;
            int secondMax = 0;
            int bestMove = -1;

            // Tracks the two highest visit counts among the root sons.
            foreach (UctNode child in root.sons)
            {
                int timesVisits = child.timesVisited;
                if (timesVisits > max)
                {
                    secondMax = max;
                    bestMove = child.masterActionFromFather;
                    max = timesVisits;
                }
                else if (timesVisits > secondMax)
                {
                    secondMax = timesVisits;
                }
            }

            // With R remaining simulations and gap = max - secondMax, this is 1.1*(0.5 -
            // gap/R)/1.5. It is at most zero when gap is at least R/2. Example: gap 2000 with R
            // 3000 stops the search. Gap 2000 with R 10000 gives 0.22.
            float zFactor = 1.1f * (P_SECOND - ((float)(max - secondMax) / ((float)(maxSimulations - root.timesVisited)))) / (1 + P_SECOND);
            if (zFactor <= 0f)
            {
                //We won't be able to do any late catch up
                return true;
            }
            // The next check is due after that fraction of the remaining budget has run, counted
            // in root visits. Example: 0.22 of 10000 gives the current visits plus 2201.
            nextCheck = (int)(root.timesVisited + zFactor * (maxSimulations - root.timesVisited) + 1);
            return false;
        }
    }
}
