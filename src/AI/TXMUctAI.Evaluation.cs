/*
 * Runs a Monte Carlo tree search (UCT, optionally with RAVE statistics) for the AI, plus the
 * scoring and playout helpers that search uses. The Riverwalker house-placement decision is the
 * entry point shown: the outer call repeatedly copies the real game into gameCopy, replays it
 * through aiMessageManager, and re-enters the same method to walk the tree and then play random or
 * RAVE-greedy simulation moves. Each step pushes an undo-and-backup closure onto
 * evaluationActions. GameEnded or an evaluation function later centres every player's score on the
 * mean and pops those closures, walking currNode back to the root. The shared fields tree,
 * currNode, simulationPhase, whoMoved, masterMoveChain, relativeScores and alreadyScored carry
 * state between these calls, and alreadyScored stops a playout from being scored twice.
 */
using System;
using System.Linq;
using garvoVo.Logic.TXM.AI;
using System.Collections.Generic;
using garvoVo.BaseLogic.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;


namespace garvoVo.Logic.TXM.AI
{
    public partial class TXMUctAI : ItxmAI, IBaseAi

    {

        /// <summary>
        /// Has two roles, chosen by startNewSearch: as the outer call it runs the whole search and
        /// answers the real message manager; as an inner call during a playout it picks one move
        /// for gameCopy, either by UCT selection in the tree or by simulation policy.
        /// </summary>
        public void RiverwalkerPlaceHouse(Game game, Player player, Model.ITXMMessageManager messageManager)
        {
            int moveToReturn = -1;
            // True only for the call from the real game; it is set false before the search loop,
            // so the recursive calls made inside the loop take the lower branches.
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;

                // A fresh search gets the full thinkingTime, while a reused subtree gets half of
                // secondsThinkingTime. Its current root visit count is stored as the baseline that
                // endEarly measures progress against.
                if (tree == null)
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }
                else
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime/2);
                    timeZeroIterations = tree.root.timesVisited;
                }

                
                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;

                // Every playout runs on gameCopy, so the real game is never changed by the search.
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;
                List<int> legalMoves = BaseAiLogic.AllRiverwalkerPlaceHouseActions(gameCopy, player);
                // With one legal move no search is needed; the tree is still pruned so that the
                // next decision can reuse the subtree under that move.
                if (legalMoves.Count == 1)
                {
                    if (tree != null)
                    {
                        int theMove = MasterAction.MasterRiverwalkerPlaceHouse(game, legalMoves[0]);
                        // The subtree is kept only if the son for this move exists and it is again
                        // this player's turn there; otherwise saveOneBranch(-1) discards it.
                        if (tree.root.whichSonHadMasterMove(theMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(theMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(theMove);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }
                        // saveOneBranch can leave an empty root; setting tree to null makes the
                        // next search build a new one.
                        if (tree.root == null) tree = null;
                    }
                    normalMessageManager.RequestCompleteChooseInteger(legalMoves[0], player.Id);
                    return;
                }
                else
                {
                    startNewSearch = false;
                }

                // With useTime the stop test starts after 100 root visits; otherwise it starts at
                // 60% of the iteration limit, e.g. a limit of 1000 gives (int)600 + 1 = 601.
                // endEarly may raise timeCheck through ref to delay the next test.
                int timeCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6)+1;
                bool goodEnough = false;
                // tree is null before the first iteration because the recursive call creates it,
                // so the loop always runs at least once.
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    // Each iteration restarts from a fresh copy of the real game and from outside
                    // simulation mode, so the descent begins at the root.
                    gameOriginal.ValueCopy(gameCopy);

                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];
                    // This inner call sees startNewSearch false and chooses the first move of the
                    // playout, either a tree move or a simulation move.
                    RiverwalkerPlaceHouse(gameCopy, player, aiMessageManager);

                    // Drains the queued commands so the copied game plays to its end; further AI
                    // decisions along the way re-enter the search through aiMessageManager.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand) aiMessageManager.RunNextQueuedCommand();
                    }
                    // The backup closures update only the sons that were chosen, so the root's
                    // visit count is raised here; the timeCheck test and endEarly read it.
                    tree.root.timesVisited++;

                    // Scores the finished playout and pops every backup closure, unless an
                    // evaluation function already did this.
                    GameEnded();
                    // The RAVE updated flags let each player/action pair be updated once per
                    // playout, so they are cleared before the next one.
                    if (useRave) rave.clearUpdated();
                    if (tree.root.timesVisited >= timeCheck)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref timeCheck, useTime, timeZeroIterations, startTime, endTime);
                    }

                }
                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // The answer is the root's most frequently chosen son.
                moveToReturn = tree.pickFrequentChildIntMove();

                int masterMoveToReturn = MasterAction.MasterRiverwalkerPlaceHouse(game, moveToReturn);
                // Keeps the chosen subtree for the next decision only if it is this player's turn
                // again there. Otherwise the tree is dropped and the RAVE counts are scaled down
                // by raveFactorReduction.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterMoveToReturn)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(masterMoveToReturn);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }
                if (tree.root == null) tree = null;
                // Reports the move through the real message manager saved at the start, not the
                // AI's internal one.
                normalMessageManager.RequestCompleteChooseInteger(moveToReturn, player.Id);
                return;
            }
            // First inner call of a new search: the root is built from every legal placement, each
            // paired with its master-action number.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<int> allMoves = BaseAiLogic.AllRiverwalkerPlaceHouseActions(game, player);

                if (allMoves.Count == 0) throw new Exception("I don't see any legal moves for me to play!");

                List<int> masterMoves = new List<int>();
                foreach (int move in allMoves) masterMoves.Add(MasterAction.MasterRiverwalkerPlaceHouse(game, move));
                tree.root.createIntList(allMoves, masterMoves);
                tree.root.legalReturnType = UctNode.MoveReturnType.INT;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }


            // Once the descent has passed a new leaf, moves come from the playout policy and no
            // more tree nodes are selected.
            if (simulationPhase)
            {

                List<int> allMoves = BaseAiLogic.AllRiverwalkerPlaceHouseActions(game, player);

                // whoMoved is emptied when simulation begins, so an empty list marks the first
                // simulated move. That move's node, currNode, gets its son list here so a later
                // descent can expand it.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (allMoves.Count == 0) throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterMoves = new List<int>();
                    foreach (int move in allMoves)
                        masterMoves.Add(MasterAction.MasterRiverwalkerPlaceHouse(game, move));
                    currNode.createIntList(allMoves, masterMoves);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT;
                }
                int randomIndex = 0;
                // With probability greedyPercent the move with the highest RAVE value for this
                // player is taken, and the first move wins a tie; otherwise the move is uniform
                // random. The -9999 start lets any stored value win.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float bestValue = -9999;
                    for (int i = 0; i < allMoves.Count; i++)
                    {
                        int mm = MasterAction.MasterRiverwalkerPlaceHouse(game, allMoves[i]);
                        float thisValue = rave.raveActionValues[tree.originalPlayerIndex[player.Id], mm];
                        if (thisValue > bestValue)
                        {
                            bestValue = thisValue;
                            randomIndex = i;
                        }

                    }

                }
                else
                {
                    randomIndex = rand.Next(allMoves.Count);
                }
                moveToReturn = allMoves[randomIndex];
                // The master move and the mover are recorded so the closure below can credit that
                // pair in RAVE and then pop both lists in step with the stack.
                masterMoveChain.Add(MasterAction.MasterRiverwalkerPlaceHouse(game, moveToReturn));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                evaluationActions.Push(() =>
                {

                    // The updated flag limits each player/action pair to one RAVE update per
                    // playout, even if the same move recurs during the simulation.
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });
                messageManager.RequestCompleteChooseInteger(allMoves[randomIndex], player.Id);
                return;
            }

            // These checks guard against the tree falling out of step with the game: the node must
            // expect an integer answer and the matching player.
            if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
                throw new Exception("Wrong return type for my legal move list");
            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                throw new Exception("Wrong player trying to play!");
            bool needsToSimulate = false;

            // Picks the son with the best UCT score, blended with RAVE if it is used.
            // needsToSimulate comes back true when the descent should switch to the playout policy
            // from here.
            currNode = currNode.highestUctSon(tree.exploreC, ref needsToSimulate, raveK, rave, tree.useRave);
            moveToReturn = currNode.intFromFather;
            // Starting simulation resets the move chains, which is what the whoMoved.Count == 0
            // test above relies on.
            if (needsToSimulate)
            {
                simulationPhase = true;
                masterMoveChain = new List<int>();
                whoMoved = new List<int>();
            }


            // The chosen node is captured in a local because currNode keeps moving before the
            // closure runs.
            UctNode nodecopy = currNode;
            evaluationActions.Push(() =>
            {
                // Credits the node with the relative score of the player who chose its move, then
                // updates RAVE once for that pair.
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);

                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }
                // Closures pop deepest first, so each tree closure steps the shared cursor one
                // level up; after all of them currNode is back at the root, which GameEnded
                // checks.
                if (currNode != tree.root) currNode = currNode.father;
            }
                );
            
            messageManager.RequestCompleteChooseInteger(moveToReturn, player.Id);
            return;

        }



        /// <summary>
        /// Scores a finished playout from real final scores, then runs all the pending backups.
        /// </summary>
        public void GameEnded()
        {
            // An evaluation function that scored the playout early sets alreadyScored; the flag is
            // consumed here so the backups are not applied twice.
            if (alreadyScored)
            {
                alreadyScored = false;
                return;
            }
            // Scores are made relative to the mean so that they sum to zero. For example, totals
            // of 100, 80 and 60 have a mean of 80 and become +20, 0 and -20.
            float relSum = 0f;
            foreach (KeyValuePair<Guid, int> sort in tree.originalPlayerIndex)
            {
                relativeScores[sort.Value] = gameCopy.Players[sort.Key].ScoreDetail.TotalScore;
                relSum += relativeScores[sort.Value];
            }
            relSum /= tree.originalPlayerIndex.Count;
            foreach (KeyValuePair<Guid, int> sort in tree.originalPlayerIndex)
            {
                relativeScores[sort.Value] -= relSum;
            }
            // Pops the closures in reverse push order: simulation moves first, then tree nodes
            // from the deepest upward.
            while (evaluationActions.Count > 0)
            {
                evaluationActions.Pop()();
            }
            if (currNode != tree.root) throw new Exception("Not at root!");
        }
        #region Evaluation Functions
        /// <summary>
        /// Estimates each player's final standing mid-game with a weighted heuristic instead of
        /// playing to the end, then backs up the results and sets alreadyScored.
        /// </summary>
        public void quickEvaluationFunction()
        {
            float relSum = 0f;
            foreach (KeyValuePair<Guid, int> sort in tree.originalPlayerIndex)
            {
                Player plr = gameCopy.Players[sort.Key];
                // The starting offset depends on faction, and the hand-tuned weights below value
                // each resource, building and position feature.
                float thisScore = plr.Faction == FactionType.Darklings ? -58 : -68;
                // The power of 0.8 gives diminishing returns for coins and workers; for example,
                // 10 coins give 0.5 × 10^0.8 ≈ 3.15.
                thisScore += 0.5f * (float)Math.Pow(plr.Ressources[(int)RessourceType.Coin], 0.8);
                thisScore += 1.6f * (float)Math.Pow(plr.Ressources[(int)RessourceType.Worker], 0.8);
                thisScore += 2.2f * plr.Ressources[(int)RessourceType.Priest];
                thisScore += 0.38f * plr.Ressources[(int)RessourceType.ManaPool2];
                thisScore += 0.76f * plr.Ressources[(int)RessourceType.ManaPool3];
                thisScore += 15 * plr.Ressources[(int)RessourceType.Bridge];
                thisScore += 20 * plr.Ressources[(int)RessourceType.TradeHouse];
                thisScore += 30.4f * plr.Ressources[(int)RessourceType.Castle];
                thisScore += 24.7f * plr.Ressources[(int)RessourceType.Temple];
                thisScore += 28 * plr.Ressources[(int)RessourceType.Sanctuary];
                thisScore += 0 * plr.Ressources[(int)RessourceType.Key];// too random
                // Priests get an extra bonus on priests held plus priests left, capped at 5.
                thisScore += 1.6f * Math.Min(5, plr.Ressources[(int)RessourceType.Priest] + plr.Ressources[(int)RessourceType.PriestsLeft] );
                thisScore += 5 * plr.CurrentBoat;
                // A lower shovel cost scores more: cost 1 adds 6, cost 2 adds 3, cost 3 adds 0,
                // and a cost of 0 or below adds nothing.
                if (plr.ShovelWorkerCost > 0) thisScore += 3 * (3 - plr.ShovelWorkerCost);
                int totalPower = plr.Ressources[(int)RessourceType.ManaPool1] + plr.Ressources[(int)RessourceType.ManaPool2] + plr.Ressources[(int)RessourceType.ManaPool3];
                // Only a total power below 6 is penalised; for example, 4 tokens give 0.51 × -2 =
                // -1.02.
                if (totalPower < 6)
                {
                    thisScore += 0.51f * (totalPower - 6);
                }
                for (RessourceType i = RessourceType.CultFire; i <= RessourceType.CultAir; ++i)
                {
                    thisScore += 0.31f * plr.Ressources[(int)i]; //having advanced cult is good!
                }

                // Reads the end-round resource of the current and the next round; both
                // EndRoundActions must be EarnRessourcePerRessourceAction, and RoundIndex + 1 must
                // be a valid round.
                thisScore += 0.36f * plr.Ressources[(int)((EarnRessourcePerRessourceAction)gameCopy.Rounds[gameCopy.RoundIndex].EndRoundAction).RessourceType];
                thisScore += 0.24f * plr.Ressources[(int)((EarnRessourcePerRessourceAction)gameCopy.Rounds[gameCopy.RoundIndex + 1].EndRoundAction).RessourceType];
                // Each unused extra action adds a fixed value by type; exhausted actions add
                // nothing.
                foreach (TXMActionBase act in plr.AdditionalActions)
                {
                    if (!act.Exhausted)
                    {
                        if (act.Type == ActionType.Terraform) thisScore += 3.5f;
                        else if (act.Type == ActionType.EarnChosenCult) thisScore += 0.6f;
                        else if (act.Marker == MarkerType.FactionAction) thisScore += 0.6f;
                    }
                }
                // Holds a fixed value for each miracle index; only indices 4 to 11 are read.
                float[] miracleHypothesisValue = { 0f, 0f, 0f, 0f, 0.5f, 1f, 1.9f, 1.6f, 2.3f, 1.5f, 2.6f, 3f };
                for (int i = 4; i < 12; ++i)
                {
                    if (gameCopy.AllMiracles[i].Owners.Contains(plr.Id)) thisScore += miracleHypothesisValue[i];
                }
                if (plr.HasPassed) thisScore -= 1;
                int possibleMoves = 0;
                int incompleteMoves = 0;
                // Fields in range that need 0 terraform steps count as buildable and those needing
                // 1 count as nearly buildable. A Volcano home counts every open field in range as
                // nearly buildable.
                if (plr.Homefield != FieldColor.Volcano)
                {

                    foreach (int x in plr.OpenFieldsInRange)
                    {
                        int steps = MapController.GetTerraformSteps(plr.Homefield, gameCopy.Map.FieldsAsList[x].Color, gameCopy);
                        if (steps == 1) incompleteMoves++;
                        else if (steps == 0) possibleMoves += 1;
                    }
                }
                else
                {
                    incompleteMoves = plr.OpenFieldsInRange.Count;
                }
                thisScore += 0.5f * incompleteMoves;
                thisScore += 4.75f * possibleMoves;
                thisScore += 1.0f * MapController.UpgradableNeighbors(gameCopy, plr);
                // The heuristic part is scaled by 1.2^(5 - RoundIndex), so it weighs about 2.49
                // times in round 0 and 1 time in round 5. The actual score is added after scaling.
                float discountFactor = (5 - gameCopy.RoundIndex);
                float interest = (float)Math.Pow(1.2, discountFactor);
                thisScore *= interest;
                thisScore += plr.Score;

                // A player who has not yet passed also gets the points their round scroll would
                // give on passing.
                if (!plr.HasPassed) foreach (EarnScorePerRessourceAction pascore in gameCopy.RoundScrolls[plr.CurrentRoundScrollIndex].PassActions)
                {
                    thisScore += pascore.Amount * plr.Ressources[(int)pascore.RessourceType];
                }
                relativeScores[sort.Value] = thisScore;
                relSum += thisScore;
            }
            relSum /= tree.originalPlayerIndex.Count;
            foreach (KeyValuePair<Guid, int> sort in tree.originalPlayerIndex)
            {
                relativeScores[sort.Value] -= relSum;
            }
            while (evaluationActions.Count > 0)
            {
                evaluationActions.Pop()();
            }
            if (currNode != tree.root) throw new Exception("Not at root!");
            // Tells the GameEnded call that follows to skip its own scoring and backup.
            alreadyScored = true;
        }
        /// <summary>
        /// One network per round index, so RoundIndex must be 0 to 4 when neuralEvalFunction runs.
        /// These static fields are shared by every instance.
        /// </summary>
        public static Neural_Network.NeuralNet[] evalNet = new Neural_Network.NeuralNet[5];
        public static List<float[]> historicInputs = new List<float[]>();
        public static List<int> historicRoundIndex = new List<int>();
        public static List<float> historicPlayerScore = new List<float>();
        public static List<Guid> historicPlayerGuid = new List<Guid>();
        /// <summary>
        /// Same role as quickEvaluationFunction, but the estimate comes from the network for the
        /// current round, fed by createInputs.
        /// </summary>
        public void neuralEvalFunction()
        {
            float relSum = 0f;
            foreach (KeyValuePair<Guid, int> sort in tree.originalPlayerIndex)
            {
                Player plr = gameCopy.Players[sort.Key];
                float[] thisInput = createInputs(plr);
                evalNet[gameCopy.RoundIndex].setInputs(thisInput);
                evalNet[gameCopy.RoundIndex].refreshAll();
                // The network output is scaled by 20, and the current score plus 20 for each round
                // before round 5 is added; round 2, for example, adds 60.
                relativeScores[sort.Value] = evalNet[gameCopy.RoundIndex].outputs[0].output * 20f;

                relativeScores[sort.Value] += plr.Score + 20 * (5 - gameCopy.RoundIndex);
                relSum += relativeScores[sort.Value];
            }
            relSum /= tree.originalPlayerIndex.Count;
            foreach (KeyValuePair<Guid, int> sort in tree.originalPlayerIndex)
            {
                relativeScores[sort.Value] -= relSum;
            }
            while (evaluationActions.Count > 0)
            {
                evaluationActions.Pop()();
            }
            if (currNode != tree.root) throw new Exception("Not at root!");
            alreadyScored = true;
        }
        #endregion
        /// <summary>
        /// Undoes a resource exchange chosen at currNode, removes that son from its father and
        /// moves currNode up one level. It may be called only when the move into currNode was
        /// PriestForWorker or WorkerForCoin; anything else throws.
        /// </summary>
        private void TrimIllegalExchange(Player player)
        {
            UctNode fatherNode = currNode.father;
            if (currNode.actionFromFather.enumerableNumber == EnumerableActions.PriestForWorker)
            {
                player.Ressources[(int)RessourceType.Priest]++;
                player.Ressources[(int)RessourceType.Worker]--;
            }
            else if (currNode.actionFromFather.enumerableNumber == EnumerableActions.WorkerForCoin)
            {
                player.Ressources[(int)RessourceType.Worker]++;
                player.Ressources[(int)RessourceType.Coin]--;
            }
            else throw new Exception("Should only be here with exchange action");
            // The son is removed by its master action, so it is not offered again from the father.
            fatherNode.deleteSonWithMove(currNode.masterActionFromFather);
            currNode = fatherNode;
        }


        /// <summary>
        /// Returns the id of the opponent with the highest average relative score at the root.
        /// Guid.Empty is returned when there is no tree or no opponent beats -9999.
        /// </summary>
        private Guid StrongestOpponentIndex()
        {
            if (tree == null) return Guid.Empty;
            float strongestOpponentScore = -9999f;
            Guid rtrn = Guid.Empty;
            foreach (KeyValuePair<Guid, int> oplrs in tree.originalPlayerIndex)
            {
                if (oplrs.Key == evaluationPlayer) continue;
                int opind = oplrs.Value;
                if (tree.root.allAvgRelativeScores[opind] > strongestOpponentScore)
                {
                    strongestOpponentScore = tree.root.allAvgRelativeScores[opind];
                    rtrn = oplrs.Key;
                }
            }
            return rtrn;
        }
        /// <summary>
        /// Builds the 137-value input vector for the network. Most values are centred and scaled
        /// near -1 to 1; for example, 15 coins give 0.1 × (15 - 10) = 0.5.
        /// </summary>
        private float[] createInputs(Player player)
        {
            float[] inputs = new float[137];
            inputs[(int)player.Faction] = 1f; //0-19 faction inputs

            // i fills the running block from index 20 on, and later features use fixed indices
            // from 41, so this block must end before 41.
            int i = 20;

            inputs[i++] = 0.1f * (player.Ressources[(int)RessourceType.Coin] - 10);
            inputs[i++] = 0.16667f * (player.Ressources[(int)RessourceType.Worker] - 6);
            inputs[i++] = 0.5f * (player.Ressources[(int)RessourceType.Priest] - 2);
            inputs[i++] = 0.16667f * (player.Ressources[(int)RessourceType.ManaPool2] - 6);
            inputs[i++] = 0.16667f * (player.Ressources[(int)RessourceType.ManaPool3] - 6);
            inputs[i++] = 0.25f * (player.Ressources[(int)RessourceType.Bridge] - 4);
            inputs[i++] = 0.5f * (player.Ressources[(int)RessourceType.TradeHouse] - 2);
            inputs[i++] = 2 * player.Ressources[(int)RessourceType.Castle] - 1;
            inputs[i++] = 0.66667f * (player.Ressources[(int)RessourceType.Temple] - 1.5f);
            inputs[i++] = 2 * player.Ressources[(int)RessourceType.Sanctuary] - 1;
            inputs[i++] = player.Ressources[(int)RessourceType.Key] - 1;
            inputs[i++] = 0.28571f * (player.Ressources[(int)RessourceType.PriestsLeft] - 3.5f);
            inputs[i++] = 0.66667f * (player.CurrentBoat - 1.5f);
            // A shovel cost of 1 gives 1 and a cost of 2 gives 0; a cost of 0 or below gives 0.
            inputs[i++] = player.ShovelWorkerCost > 0 ? 2 - player.ShovelWorkerCost : 0;
            int totalPower = player.Ressources[(int)RessourceType.ManaPool1] + player.Ressources[(int)RessourceType.ManaPool2] + player.Ressources[(int)RessourceType.ManaPool3];
            // Power is capped at 8, so a total of 12 gives 0.25 × (8 - 4) = 1.
            inputs[i++] = 0.25f * (Math.Min(8, totalPower) - 4);

            // One value per cult track from CultFire to CultAir, taken from the player's ranking
            // against the others on that track.
            for (RessourceType j = RessourceType.CultFire; j <= RessourceType.CultAir; ++j)
            {
                int rankComp = BaseAiLogic.relativeCultRanking(gameCopy, player, j);
                inputs[i++] = 0.33333f * (rankComp + 1);
            }
            inputs[i++] = 0.2f * (player.Ressources[(int)((EarnRessourcePerRessourceAction)gameCopy.Rounds[gameCopy.RoundIndex].EndRoundAction).RessourceType] - 5);
            inputs[i++] = 0.2f * (player.Ressources[(int)((EarnRessourcePerRessourceAction)gameCopy.Rounds[gameCopy.RoundIndex + 1].EndRoundAction).RessourceType] - 5);
            // Fixed slots 41 to 43 count the unused Terraform, EarnChosenCult and faction actions.
            foreach (TXMActionBase act in player.AdditionalActions)
            {
                if (!act.Exhausted)
                {
                    if (act.Type == ActionType.Terraform) inputs[41]++;
                    else if (act.Type == ActionType.EarnChosenCult) inputs[42]++;
                    else if (act.Marker == MarkerType.FactionAction) inputs[43]++;

                }
            }

            // Miracles 4 to 11 map one-hot onto slots 44 to 51.
            for (int j = 4; j < 12; ++j)
            {
                if (gameCopy.AllMiracles[j].Owners.Contains(player.Id)) inputs[40 + j] = 1f;
            }
            // Round scrolls the player owns set slot 52 + Type.
            foreach (RoundScroll rs in gameCopy.RoundScrolls)
            {
                if (rs.CurrentOwner == player.Id) inputs[52 + rs.Type] = 1f;
            }
            if (player.HasPassed) inputs[61] = 1f;
            // The additional scoring type is one-hot from slot 62. Slots 67 to 69 then hold that
            // type's measure, centred on 5 and scaled by 0.2.
            inputs[62 + (int)gameCopy.AdditionalScoringType] = 1f;
            switch (gameCopy.AdditionalScoringType)
            {
                case AdditionalScoringType.BiggestDistance: inputs[67] = 0.2f * (MapController.GetBiggestDistance(gameCopy.Map, player) - 5); break;
                case AdditionalScoringType.SanctuaryCastleDistance:
                    int distance = MapController.GetSanctuaryCastleDistance(gameCopy.Map, player);
                    inputs[67] = 0.2f * (distance - 5);
                    // A distance of 0 is split by whether the player has both a sanctuary and a
                    // castle, setting slot 68 or slot 69.
                    if (distance == 0)
                    {
                        if (player.Ressources[(int)RessourceType.Sanctuary] > 0 && player.Ressources[(int)RessourceType.Castle] > 0) inputs[68] = 1;
                        else inputs[69] = 1;
                    }
                    break;
                case AdditionalScoringType.Outposts: inputs[67] = 0.2f * (MapController.GetOutposts(gameCopy.Map, player) - 5); break;
                case AdditionalScoringType.Settlements: inputs[67] = 0.2f * (MapController.GetSettlements(gameCopy.Map, player) - 5); break;
                default: break;
            }
            // Gives the network the search budget on a log scale; 2000 iterations give ln(2000) ≈
            // 7.6, so the input is about 0.
            inputs[70] = (float)(Math.Log(maxIterations) - 7.6) / 2.3f;
            foreach (KeyValuePair<Guid, Player> plrS in gameCopy.Players)
            {

                // For each opponent, adds 1 to a cell of an 8×8 grid, at slots 71 to 134, indexed
                // by the player's home colour and the opponent's.
                if (player.Id != plrS.Key)
                {
                    // Home values 8 and 10 are replaced by the game's ColorToIce and
                    // ColorToColorless, and any other value of 7 or more folds to 7, so the index
                    // fits one grid row.
                    int plrHomeIndex = (int)player.Homefield;
                    if (plrHomeIndex == 8) plrHomeIndex = (int)gameCopy.ColorToIce;
                    else if (plrHomeIndex == 10) plrHomeIndex = (int)gameCopy.ColorToColorless;
                    else if (plrHomeIndex >= 7) plrHomeIndex = 7;
                    int opHomeIndex = (int)gameCopy.Players[plrS.Key].Homefield;
                    if (opHomeIndex == 8) opHomeIndex = (int)gameCopy.ColorToIce;
                    else if (opHomeIndex == 10) opHomeIndex = (int)gameCopy.ColorToColorless;
                    else if (opHomeIndex >= 7) opHomeIndex = 7;
                    inputs[71 + 8 * plrHomeIndex + opHomeIndex]++;
                }
            }
            int possibleMoves = 0;
            int incompleteMoves = 0;
            // Counts buildable and nearly buildable fields as quickEvaluationFunction does. Here a
            // Volcano home leaves both counts at 0.
            if (player.Homefield != FieldColor.Volcano)
            {

                foreach (int x in player.OpenFieldsInRange)
                {
                    int steps = MapController.GetTerraformSteps(player.Homefield, gameCopy.Map.FieldsAsList[x].Color, gameCopy);
                    if (steps == 1) incompleteMoves++;
                    else if (steps == 0) possibleMoves += 1;
                }
            }
            // Both inputs are centred: 3 nearly buildable fields give 0, and 1 buildable field
            // gives 0.
            inputs[135] = 0.33333f * incompleteMoves - 1;
            inputs[136] = possibleMoves-1;
            return inputs;
        }
        #region Move Data 
        private void rewardOrPunishCertainMoves(TXMActionBase selectedAct, Game game, Player player)
        {

        }
        /// <summary>
        /// Playout policy for a full turn; it returns an index into allMoves. Power actions 5, then
        /// 4, come first; then faction build priorities; then the RAVE-greedy or random choice.
        /// </summary>
        private int customizedRandomPlayerTurn(List<TXMActionBase> allMoves, Game game, Player player)
        {
            
            if (allMoves.Contains(game.PowerActions[5])) return allMoves.IndexOf(game.PowerActions[5]);
            if (allMoves.Contains(game.PowerActions[4])) return allMoves.IndexOf(game.PowerActions[4]);
            // For these factions, a castle is built first, and a trade house is built when there
            // is no castle yet, no trade house, and no castle move among the legal moves.
            if (player.Faction == FactionType.Swarmlings || player.Faction == FactionType.Giants || player.Faction == FactionType.Alchemists || player.Faction == FactionType.Darklings ||player.Faction == FactionType.Yetis)
            {
                if (player.Ressources[(int)RessourceType.Castle] == 0)
                {
                    if (allMoves.Contains(player.BuildCastleAction)) return allMoves.IndexOf(player.BuildCastleAction);
                    else if (player.Ressources[(int)RessourceType.TradeHouse] == 0 && allMoves.Contains(player.BuildTradeHouseAction)) return allMoves.IndexOf(player.BuildTradeHouseAction);
                }
            }
            else if (player.Faction == FactionType.ChaosMagicians)
            {
                if (player.Ressources[(int)RessourceType.Sanctuary] == 0)
                {
                    // The sanctuary is taken only in rounds whose Type is 4 or 7. Otherwise, while
                    // there is no temple, a temple comes first, then a trade house.
                    if (allMoves.Contains(player.BuildSanctuaryAction) && (game.Rounds[game.RoundIndex].Type == 4 || game.Rounds[game.RoundIndex].Type == 7))
                        return allMoves.IndexOf(player.BuildSanctuaryAction);
                    else if (player.Ressources[(int)RessourceType.Temple] == 0)
                    {
                        if (allMoves.Contains(player.BuildTempleAction)) return allMoves.IndexOf(player.BuildTempleAction);
                        else if (player.Ressources[(int)RessourceType.TradeHouse] == 0 && allMoves.Contains(player.BuildTradeHouseAction)) return allMoves.IndexOf(player.BuildTradeHouseAction);
                    }

                }
            }
            


            int randomIndex = 0;
            // Same greedy or random choice as in the simulation branch above. With an empty list,
            // Random.Next(0) returns 0.
            if (useRave && rand.NextDouble() < greedyPercent)
            {
                float bestValue = -9999;
                for (int i = 0; i < allMoves.Count; i++)
                {
                    int mm = MasterAction.MasterPlayerTurn(game, player, allMoves[i]);
                    float thisValue = rave.raveActionValues[tree.originalPlayerIndex[player.Id], mm];
                    if (thisValue > bestValue)
                    {
                        bestValue = thisValue;
                        randomIndex = i;
                    }

                }

            }
            else
            {
                randomIndex = rand.Next(allMoves.Count); //otherwise random
            }
            return randomIndex;
        }
        /// <summary>
        /// Returns power action 3 when the player is short of coins, or null if no override
        /// applies.
        /// </summary>
        private TXMActionBase OverrideAction(Game game, Player player)
        {
            // Counts power tokens above 6, never below 0: 9 tokens give 3, and 4 tokens give 0.
            int spareTokens = Math.Max(0, (player.Ressources[(int)RessourceType.ManaPool1] + player.Ressources[(int)RessourceType.ManaPool2] + player.Ressources[(int)RessourceType.ManaPool3]) - 6);
            int coins = player.Ressources[(int)RessourceType.Coin];
            int workers = player.Ressources[(int)RessourceType.Worker];
            // Never applies in the first round.
            if (game.RoundIndex > 0)
            {
                // Short of coins means fewer than 10, or fewer than twice the workers; for
                // example, 12 coins with 7 workers gives 12 < 14.
                if (coins < 10 || coins < workers * 2)
                {
                    // The action must be unused, meet all of its preconditions and not be judged
                    // usually bad given the spare tokens.
                    if (!game.PowerActions[3].Exhausted && PreconditionController.CheckAllPreconditions(game.PowerActions[3], game, player)
                     && !BaseAiLogic.usuallyBad(game, spareTokens, true))
                    {
                        return game.PowerActions[3];
                    }
                }
            }

            return null;
        }


        #endregion



        /// <summary>
        /// Seeds the RAVE value and count tables with priors for each player, before any playout
        /// has run. Players are indexed in PlayerGuidsSorted order.
        /// </summary>
        private void modifyStartingRave(RAVE rave,Game game)
        {
            for (int i = 0; i < game.Players.Count; ++i)
            {
                Player plr = game.Players[game.PlayerGuidsSorted[i]];
                rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, game.PowerActions[4])] = 10;
                rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, game.PowerActions[4])] = 50;
                rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, game.PowerActions[5])] = 15;
                rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, game.PowerActions[5])] = 50;
                // Every exchange action except BurnPower starts with a negative value.
                foreach (TXMActionBase act in game.ExchangeActions)
                {
                    if (act.enumerableNumber == EnumerableActions.BurnPower) continue;
                    rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, act)] = -5;
                    rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, act)] = 50;
                }
                // Mirrors the build priorities of customizedRandomPlayerTurn, so the playout
                // policy and the RAVE priors favour the same buildings.
                if (plr.Faction == FactionType.Swarmlings || plr.Faction == FactionType.Giants || plr.Faction == FactionType.Alchemists || (plr.Faction == FactionType.Darklings) ||plr.Faction==FactionType.Yetis)
                {
                    if (plr.Ressources[(int)RessourceType.Castle] == 0)
                    {
                        rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildCastleAction)] = 15;
                        rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildCastleAction)] = 50;
                        if (plr.Ressources[(int)RessourceType.TradeHouse] == 0)
                        {
                            rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildTradeHouseAction)] = 10;
                            rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildTradeHouseAction)] = 50;
                        }
                    }
                }
                else if (plr.Faction == FactionType.ChaosMagicians)
                {
                    if (plr.Ressources[(int)RessourceType.Sanctuary] == 0)
                    {
                        rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildSanctuaryAction)] = 15;
                        rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildSanctuaryAction)] = 50;
                        if (plr.Ressources[(int)RessourceType.Temple] == 0)
                        {
                            rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildTempleAction)] = 10;
                            rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildTempleAction)] = 50;
                            if (plr.Ressources[(int)RessourceType.TradeHouse] == 0)
                            {
                                rave.raveActionValues[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildTradeHouseAction)] = 10;
                                rave.raveActionCount[i, MasterAction.MasterPlayerTurn(game, plr, plr.BuildTradeHouseAction)] = 50;
                            }
                        }
                    }
                }
                else if (plr.Ressources[(int)RessourceType.TradeHouse] == 0)
                {
                    // Other factions without a trade house give the general upgrade-building
                    // master action a starting bonus.
                    rave.raveActionValues[i, (int)MasterAction.MasterActionNum.UpgradeBuildingAction] = 10; //start bonus to trade houses
                    rave.raveActionCount[i, (int)MasterAction.MasterActionNum.UpgradeBuildingAction] = 50; //start bonus to trade houses
                }

            }
        }
    }
}
