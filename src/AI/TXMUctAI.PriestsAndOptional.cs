using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Preconditions;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.Tools;

namespace garvoVo.Logic.TXM.AI
{
    public partial class TXMUctAI
    {
        #region Messages
        /// <summary>
        /// Answers a yes/no optional decision identified by locaString and locaValue, replying
        /// through RequestCompleteChooseBoolean. Entered from the real game with startNewSearch
        /// set, it drives the whole search. Entered again from the search loop with the copied game
        /// and aiMessageManager, it makes a single tree or playout decision and returns.
        /// </summary>
        public void Optional(string locaString, int locaValue, Game game, Player player, ITXMMessageManager messageManager)
        {
            bool choose = false;
            bool goodEnough;
            // Only the outermost call sees startNewSearch true. It is cleared before the loop, so
            // nested calls fall through to the tree code further down, and it is set again once
            // the answer is known.
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    // A tree kept from an earlier decision already holds visits, so the search
                    // gets half of secondsThinkingTime (10 seconds gives 5). A fresh tree gets the
                    // full thinkingTime.
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2);
                    // Stores the visits the reused root already has, so endEarly can tell how many
                    // iterations this search itself added.
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }
                normalMessageManager = messageManager;
                this.gameOriginal = game;
                this.evaluationPlayer = player.Id;
                // gameOriginal is never played on; every playout runs on gameCopy, which is
                // refilled from it here and at the top of each iteration.
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                //for quick choices
                if (locaString == "Optional_EarnNeighboringMana")
                {
                    // Looks up the faction of whoever owns the field at index locaValue.
                    FactionType factionType = game.Players[game.Map.FieldsAsList[locaValue].Owner].Faction;

                    // neighbourGains is true only when the round is not already granting mana and
                    // that owner plays Cultists or Shapeshifters.
                    bool neighbourGains = !game.RoundDescription.AlreadyGettingMana && (factionType == FactionType.Cultists || factionType == FactionType.Shapeshifters);
                    // The cost is one more than the Amount of the pending action's first
                    // precondition, read as a MinScorePrecondition: an Amount of 3 gives power 4.
                    int power = 1 + (game.RoundDescription.ActionToComplete.Preconditions[0] as MinScorePrecondition).Amount;
                    // When easyAccept agrees, the answer is true with no search, but a kept tree
                    // must still be moved past this decision.
                    if (BaseAiLogic.easyAccept(gameOriginal, player, power, neighbourGains))
                    {
                        if (tree != null)
                        {
                            int chosenMaster = MasterAction.MasterOptional(locaString, locaValue, gameOriginal, player, true);
                            // This move did not come from the tree, so the root may have no son
                            // for it (whichSonHadMasterMove gives -1). The subtree is kept only
                            // when that son exists and the evaluating player is the one to move
                            // there.
                            if (tree.root.whichSonHadMasterMove(chosenMaster) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(chosenMaster)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                            {
                                tree.saveOneBranch(chosenMaster);
                                currNode = tree.root;
                            }
                            else
                            {
                                // saveOneBranch(-1) keeps no son. If the root ends up null, the
                                // tree is dropped and the next request builds a new one.
                                tree.saveOneBranch(-1);
                            }
                            if (tree.root == null)
                            {
                                tree = null;
                            }
                        }
                        normalMessageManager.RequestCompleteChooseBoolean(true, player.Id);
                        return;
                    }
                }

                startNewSearch = false;
                // The search may stop only after minIterates root visits: 100 when running on
                // time, otherwise 60 percent of the iteration limit plus one, so a limit of 1000
                // gives 601.
                int minIterates = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;

                goodEnough = false;
                // The first pass always runs, because the tree may still be null and only the
                // nested call builds it.
                while ( tree == null || (!goodEnough))
                {
                    simulationPhase = false;
                    // Each iteration restarts from a fresh copy of the real game and clears
                    // simulationPhase, so the playout begins with tree selection at the root.
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;

                    player = game.Players[evaluationPlayer];

                    // This nested call, made with startNewSearch false, takes the playout's first
                    // decision on the copy; the commands queued on aiMessageManager then carry the
                    // copied game on.
                    Optional(locaString, locaValue, gameCopy, player, aiMessageManager);

                    // Drains the command queue, starting the next command only when none is
                    // running, so the loop spins while one is in progress.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }

                    // Each playout adds one visit at the root; minIterates and endEarly are
                    // compared against this count.
                    tree.root.timesVisited++;

                    GameEnded();

                    if (useRave)
                    {
                        // Resets the per-playout RAVE flags so the next playout can credit every
                        // player and action pair again.
                        rave.clearUpdated();
                    }

                    if (tree.root.timesVisited >= minIterates)
                    {
                        // endEarly receives the iteration limit, the time window and the starting
                        // visit count, and may change minIterates through the ref parameter before
                        // the next check.
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref minIterates, useTime, timeZeroIterations, startTime, endTime);
                    }    
                }

                startNewSearch = true;
                
                // game and player point back to the real game, so the reply carries the real
                // player's id.
                game = gameOriginal; 
                player = game.Players[evaluationPlayer];

                // The answer is taken from the root's sons, so it is always one of the moves the
                // tree holds.
                choose = tree.pickFrequentChildBoolMove();
                int chosenMaster2 = MasterAction.MasterOptional(locaString, locaValue, gameOriginal, player, choose);
                // No -1 check is needed here because the move came from the root. The chosen son's
                // subtree is kept only if the evaluating player is to move there; otherwise
                // nothing is kept and the RAVE counts are scaled by raveFactorReduction.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(chosenMaster2)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(chosenMaster2);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    //also reduce values in rave ....

                    rave.reduceRaveCountsByFactor(raveFactorReduction); 
                }
                if (tree.root == null)
                {
                    tree = null;
                }


                normalMessageManager.RequestCompleteChooseBoolean(choose, player.Id);
                return;
            }

            
            // Building the tree beginning by the root
            if (tree == null)
            {
                // Reached only in a nested call, on the first iteration or after the tree was
                // dropped; the root is built from the copied game.
                tree = new UctTree(exploreC, raveK, useRave, game);
                // Lists every legal answer to this prompt. With none, the search has nothing to
                // expand and throws.
                List<bool> allOptionalMoves = BaseAiLogic.AllOptionalActions(locaString, locaValue, game, player, true);
                if (allOptionalMoves.Count == 0)
                {
                    throw new Exception("I don't see any legal moves for me to play!");
                }

                // Each answer is mapped, in the same order, to its integer master id, by which
                // sons are found and the RAVE tables are indexed.
                List<int> allMasterOptionalMoves = new List<int>();
                foreach (bool action in allOptionalMoves)
                {
                    allMasterOptionalMoves.Add(MasterAction.MasterOptional(locaString, locaValue, game, player, action));
                }

                tree.root.createBoolList(allOptionalMoves, allMasterOptionalMoves);
                tree.root.legalReturnType = UctNode.MoveReturnType.BOOL;

                currNode = tree.root;
                // The root records whose turn it is, as the tree's own player index for player.Id.
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }
         
            // simulationPhase turns true once selection reaches a new node. From then on, moves
            // are picked without consulting the tree.
            if (simulationPhase)
            {
                List<bool> allOptionalActions = BaseAiLogic.AllOptionalActions(locaString, locaValue, game, player, true);
                // An empty whoMoved means this is the first decision after the new node was
                // reached, because whoMoved was just replaced by an empty list. That node gets its
                // player and legal moves here, so later iterations can descend into it.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (allOptionalActions.Count == 0)
                    {
                        throw new Exception("I don't see any legal moves for me to play!");
                    }
                    List<int> allMasterOptionalMoves = new List<int>();
                    foreach (bool action in allOptionalActions)
                    {
                        allMasterOptionalMoves.Add(MasterAction.MasterOptional(locaString, locaValue, game, player, action));
                    }

                    currNode.createBoolList(allOptionalActions, allMasterOptionalMoves);
                    currNode.legalReturnType = UctNode.MoveReturnType.BOOL;

                }

                //for quick choices
                if (locaString == "Optional_EarnNeighboringMana")
                {
                    FactionType factionType = game.Players[game.Map.FieldsAsList[locaValue].Owner].Faction;
                    bool neighbourGains = !game.RoundDescription.AlreadyGettingMana && (factionType == FactionType.Cultists || factionType == FactionType.Shapeshifters);
                    int power = 1 + (game.RoundDescription.ActionToComplete.Preconditions[0] as MinScorePrecondition).Amount;
                    if (BaseAiLogic.easyAccept(game, player, power, neighbourGains))
                    {
                        choose = true;
                    }
                    else
                    {
                        choose = allOptionalActions[rand.Next(allOptionalActions.Count)];
                    }
                }
                else
                {
                    int actionIndex = 0;

                    /* choose uniformly at random with p = 1-greedyPercent. Simple strategy for greedyPercent == 0 */
                    if (useRave && (rand.NextDouble() < greedyPercent))
                    {
                        // The best value starts at -9999. The strict comparison keeps the first of
                        // equal values, and actionIndex stays 0 if no value is higher.
                        float bestValueSoFar = -9999;

                        for (int j = 0; j < allOptionalActions.Count; j++)
                        {
                            int intAction = MasterAction.MasterOptional(locaString, locaValue, game, player, allOptionalActions[j]);
                            // RAVE values are stored per tree player index and master action id.
                            float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], intAction];

                            if (value > bestValueSoFar)
                            {
                                bestValueSoFar = value;
                                actionIndex = j;
                            }

                        }
                    }
                    else
                    {
                        actionIndex = rand.Next(allOptionalActions.Count);
                    }
                    choose = allOptionalActions[actionIndex];
                }



                // The playout's moves and movers are kept as parallel lists, so the delegate below
                // can credit this move afterwards.
                masterMoveChain.Add(MasterAction.MasterOptional(locaString, locaValue, game, player, choose));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                // The delegate reads whatever entries are last in whoMoved and masterMoveChain
                // when it runs, so it matches this move only if delegates run in reverse order of
                // pushing.
                evaluationActions.Push(delegate()
                {
                    // raveActionUpdated lets each player and action pair be credited once per
                    // playout; later occurrences are skipped until clearUpdated resets the flags.
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    // Popping the entries hands the next delegate the move made before this one.
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseBoolean(choose, player.Id);
                return;
            }
            else
            {
                
                // In the tree part, the current node must have been built for a boolean prompt and
                // for this player. A mismatch means the copied game and the tree are out of step,
                // and the search stops with an exception.
                if (currNode.legalReturnType != UctNode.MoveReturnType.BOOL)
                {
                    throw new Exception("Wrong return type for my legal move list");
                }

                if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                {
                    throw new Exception("Wrong player trying to play!");
                }

                bool newNodeFound = false;
                // highestUctSon scores the sons using exploreC and, with RAVE on, raveK and the
                // RAVE table. It sets newNodeFound to report that a newly reached son was
                // returned.
                currNode = currNode.highestUctSon(tree.exploreC, ref newNodeFound, raveK, rave, tree.useRave);

                choose = currNode.boolFromFather;

                // After reaching a new node, the rest of the playout is simulated, with fresh move
                // lists for the simulation delegates.
                if (newNodeFound)
                {
                    simulationPhase = true;
                    masterMoveChain = new List<int>();
                    whoMoved = new List<int>();
                }

                // The delegate captures a local copy because currNode is a field that keeps moving
                // while the playout continues.
                UctNode nodecopy = currNode;
                evaluationActions.Push(
                    delegate()
                    {
                        // The node is credited with the relative score of the player who picked
                        // the move leading to it; the RAVE entry for that move is credited once
                        // per playout.
                        nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                        if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                        {
                            rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                        }
                        // Each delegate steps currNode back toward the root, so once all of a
                        // playout's tree delegates have run it is at the root again. The check
                        // stops it from going above the root.
                        if (currNode != tree.root)
                        {
                            currNode = currNode.father;
                        }
                       
                    }
                    );

                messageManager.RequestCompleteChooseBoolean(choose, player.Id);
                return;
            }

        }
        /// <summary>
        /// Chooses the resource on which a priest is placed for a cult, replying through
        /// RequestCompleteChooseRessource. It follows the same search scheme as Optional, with
        /// RessourceType choices in place of booleans and with the only shortcut being a single
        /// legal option.
        /// </summary>
        public void PlacePriestForCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            RessourceType ressChosen;
            bool goodEnough;

            #region before: only one element possible
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;

                if (tree != null)
                {
                    
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2);
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }
                normalMessageManager = messageManager;
                this.gameOriginal = game;
                this.evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                // The options are read from the fresh copy; with exactly one option, the answer is
                // given without a search.
                List<RessourceType> allPlacePriestForCult = BaseAiLogic.AllPlacePriestForCultActions(gameCopy, player);

                //only one action -> don't waste time ....
                if (allPlacePriestForCult.Count == 1)
                {
                    // Even a forced move must advance a kept tree. The matching son is kept only
                    // if it exists and the evaluating player moves there.
                    if (tree != null)
                    {
                        int chosenMaster = MasterAction.MasterPlacePriestForCult(allPlacePriestForCult[0]);
                        if (tree.root.whichSonHadMasterMove(chosenMaster) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(chosenMaster)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(chosenMaster);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }

                    normalMessageManager.RequestCompleteChooseRessource(allPlacePriestForCult[0], player.Id);
                    return;
                }

                startNewSearch = false;
                // Same minimum as in Optional: 100 on time, otherwise 60 percent of the iteration
                // limit plus one.
                int minIterates = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;

                goodEnough = false;
                while (tree == null || (!goodEnough))
                {
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;

                    player = game.Players[evaluationPlayer];

                    // The nested call on the copy makes this playout's first decision, and the
                    // queued commands then carry the game on.
                    PlacePriestForCult(gameCopy, player, aiMessageManager);

                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }

                    // One root visit per playout, counted toward minIterates and endEarly.
                    tree.root.timesVisited++;

                    GameEnded();

                    if (useRave)
                    {
                        rave.clearUpdated();
                    }

                    if (tree.root.timesVisited >= minIterates)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref minIterates, useTime, timeZeroIterations, startTime, endTime);
                    }             
                }

                startNewSearch = true;
                
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // The root's sons are resource moves here, so the resource variant of the pick is
                // used.
                ressChosen = tree.pickFrequentChildResourceMove();
                int chosenMaster2 = MasterAction.MasterPlacePriestForCult(ressChosen);
                // The chosen son's subtree is kept only if the evaluating player moves there;
                // otherwise it is dropped and the RAVE counts are scaled by raveFactorReduction.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(chosenMaster2)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(chosenMaster2);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    //also reduce values in rave ....

                    rave.reduceRaveCountsByFactor(raveFactorReduction); 
                }
                if (tree.root == null)
                {
                    tree = null;
                }

                normalMessageManager.RequestCompleteChooseRessource(ressChosen, player.Id);
                return;
            }
            #endregion

            #region Building the tree beginning by the root
            // On the first nested call, builds the root with resource sons and their master ids in
            // matching order.
            if (tree == null) 
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<RessourceType> allPlacePriestForCult = BaseAiLogic.AllPlacePriestForCultActions(game, player);
                if (allPlacePriestForCult.Count == 0)
                {
                    throw new Exception("I don't see any legal moves for me to play!");
                }
                List<int> allMasterPlacePriestForCult = new List<int>();
                foreach (RessourceType action in allPlacePriestForCult)
                {
                    allMasterPlacePriestForCult.Add(MasterAction.MasterPlacePriestForCult(action));
                }

                tree.root.createResourceTypeList(allPlacePriestForCult, allMasterPlacePriestForCult);
                tree.root.legalReturnType = UctNode.MoveReturnType.RESOURCE;

                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }
            #endregion

            if (simulationPhase)
            {
                // In simulation, the options come from the playout's current game, not from the
                // tree.
                List<RessourceType> allPlacePriestForCult = BaseAiLogic.AllPlacePriestForCultActions(game, player);
                // The first decision after expansion gives the new node its player and resource
                // moves.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];

                    if (allPlacePriestForCult.Count == 0)
                    {
                        throw new Exception("I don't see any legal moves for me to play!");
                    }

                    List<int> allMasterPlacePriestForCult = new List<int>();

                    foreach (RessourceType action in allPlacePriestForCult)
                    {
                        allMasterPlacePriestForCult.Add(MasterAction.MasterPlacePriestForCult(action));
                    }

                    currNode.createResourceTypeList(allPlacePriestForCult, allMasterPlacePriestForCult);
                    currNode.legalReturnType = UctNode.MoveReturnType.RESOURCE;

                }

                int actionIndex = 0;

                /* choose uniformly at random with p = 1-greedyPercent. Simple strategy for greedyPercent == 0 */
                if (useRave && (rand.NextDouble() < greedyPercent))
                {
                    // Greedy pick by highest RAVE value for this player; ties keep the earliest
                    // option, and index 0 is the fallback.
                    float bestValueSoFar = -9999;

                    for (int j = 0; j < allPlacePriestForCult.Count; j++)
                    {
                        int intAction = MasterAction.MasterPlacePriestForCult(allPlacePriestForCult[j]);
                        float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], intAction];

                        if (value > bestValueSoFar)
                        {
                            bestValueSoFar = value;
                            actionIndex = j;
                        }
                    }
                }
                else
                {
                    actionIndex = rand.Next(allPlacePriestForCult.Count);
                }

                // ressChosen and allPlacePriestForCult[actionIndex] name the same element, so the
                // reply below matches what was recorded.
                ressChosen = allPlacePriestForCult[actionIndex];
   
                
                masterMoveChain.Add(MasterAction.MasterPlacePriestForCult(ressChosen));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                // Same last-entry delegate as in Optional: credits RAVE once per playout, then
                // pops both lists.
                evaluationActions.Push(delegate()
                {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseRessource(allPlacePriestForCult[actionIndex], player.Id);
                return;
            }
            else
            {

                // The node must hold resource moves for this player; a boolean node reaching this
                // handler throws.
                if (currNode.legalReturnType != UctNode.MoveReturnType.RESOURCE)
                {

                    throw new Exception("Wrong return type for my legal move list");
                }

                if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                {
                    throw new Exception("Wrong player trying to play!");
                }

                bool newNodeFound = false;
                currNode = currNode.highestUctSon(tree.exploreC, ref newNodeFound, raveK, rave, tree.useRave);

                // The answer is the resource stored on the edge from the father to the chosen son.
                ressChosen = currNode.resourceTypeFromFather;

                if (newNodeFound)
                {
                    simulationPhase = true;
                    masterMoveChain = new List<int>();
                    whoMoved = new List<int>();
                }

                // Local copy for the delegate, because currNode keeps changing.
                UctNode nodecopy = currNode;
                evaluationActions.Push(
                    delegate()
                    {
                        nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                        if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                        {
                            rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                        }
                        // Walks currNode one step back, never past the root.
                        if (currNode != tree.root)
                        {
                            currNode = currNode.father;
                        }                   
                    }
                    );

                messageManager.RequestCompleteChooseRessource(ressChosen, player.Id);
                return;
            }
            
            
        }
        /// <summary>
        /// Chooses the resource for which a priest is spent on a cult. It is built like
        /// PlacePriestForCult but draws its options from AllSpendPriestForCultActions and its ids
        /// from MasterSpendPriestForCult.
        /// </summary>
        public void SpendPriestForCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            RessourceType ressChosen;
            bool goodEnough;

            #region before: only one element possible
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;

                if (tree != null)
                {

                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2);
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }
                normalMessageManager = messageManager;
                this.gameOriginal = game;
                this.evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                // The spend options are read from the fresh copy; with exactly one, the search is
                // skipped.
                List<RessourceType> allSpendPriestForCult = BaseAiLogic.AllSpendPriestForCultActions(gameCopy, player);

                //only one action -> don't waste time ....
                if (allSpendPriestForCult.Count == 1)
                {
                    // A forced move still advances a kept tree, keeping the matching son only when
                    // it exists and the evaluating player moves there.
                    if (tree != null)
                    {
                        int chosenMaster = MasterAction.MasterSpendPriestForCult(allSpendPriestForCult[0]);
                        if (tree.root.whichSonHadMasterMove(chosenMaster) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(chosenMaster)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(chosenMaster);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }
                    normalMessageManager.RequestCompleteChooseRessource(allSpendPriestForCult[0], player.Id);
                    return;
                }

                startNewSearch = false;
                // Minimum root visits before endEarly is asked: 100 on time, otherwise 60 percent
                // of the limit plus one.
                int minIterates = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;

                goodEnough = false;
                while (tree == null || (!goodEnough))
                {
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;

                    player = game.Players[evaluationPlayer];

                    // The nested call on the copy takes this playout's first decision.
                    SpendPriestForCult(gameCopy, player, aiMessageManager);

                    // Runs queued commands one at a time until the queue is empty.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }

                    tree.root.timesVisited++;

                    GameEnded();

                    if (useRave)
                    {
                        rave.clearUpdated();
                    }

                    if (tree.root.timesVisited >= minIterates)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref minIterates, useTime, timeZeroIterations, startTime, endTime);
                    }

                }

                startNewSearch = true;
                
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // The root holds resource moves, so the resource pick is used.
                ressChosen = tree.pickFrequentChildResourceMove();
                int chosenMaster2 = MasterAction.MasterSpendPriestForCult(ressChosen);
                // The subtree is kept only for the evaluating player's turn; otherwise it is
                // dropped and the RAVE counts are scaled.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(chosenMaster2)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(chosenMaster2);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    //also reduce values in rave ....

                    rave.reduceRaveCountsByFactor(raveFactorReduction); 
                }
                if (tree.root == null)
                {
                    tree = null;
                }

                normalMessageManager.RequestCompleteChooseRessource(ressChosen, player.Id);
                return;
            }
            #endregion

            #region Building the tree beginning by the root
            // The root is built on the first nested call from the spend options, with their ids in
            // matching order.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<RessourceType> allSpendPriestForCult = BaseAiLogic.AllSpendPriestForCultActions(game, player);
                if (allSpendPriestForCult.Count == 0)
                {
                    throw new Exception("I don't see any legal moves for me to play!");
                }
                List<int> allMasterSpendPriestForCult = new List<int>();
                foreach (RessourceType action in allSpendPriestForCult)
                {
                    allMasterSpendPriestForCult.Add(MasterAction.MasterSpendPriestForCult(action));
                }

                tree.root.createResourceTypeList(allSpendPriestForCult, allMasterSpendPriestForCult);
                tree.root.legalReturnType = UctNode.MoveReturnType.RESOURCE;

                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }
            #endregion

            if (simulationPhase)
            {
                // Options are recomputed from the playout's game; the node after expansion
                // receives them below.
                List<RessourceType> allSpendPriestForCult = BaseAiLogic.AllSpendPriestForCultActions(game, player);
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];

                    if (allSpendPriestForCult.Count == 0)
                    {
                        throw new Exception("I don't see any legal moves for me to play!");
                    }

                    List<int> allMasterSpendPriestForCult = new List<int>();

                    foreach (RessourceType action in allSpendPriestForCult)
                    {
                        allMasterSpendPriestForCult.Add(MasterAction.MasterSpendPriestForCult(action));
                    }

                    currNode.createResourceTypeList(allSpendPriestForCult, allMasterSpendPriestForCult);
                    currNode.legalReturnType = UctNode.MoveReturnType.RESOURCE;
                }


                int actionIndex = 0;
              
                /* choose uniformly at random with p = 1-greedyPercent. Simple strategy for greedyPercent == 0 */
                if (useRave && (rand.NextDouble() < greedyPercent))
                {
                    // With probability greedyPercent and RAVE on, takes the first option with the
                    // highest RAVE value for this player.
                    float bestValueSoFar = -9999;

                    for (int j = 0; j < allSpendPriestForCult.Count; j++)
                    {
                        int intAction = MasterAction.MasterSpendPriestForCult(allSpendPriestForCult[j]);
                        float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], intAction];

                        if (value > bestValueSoFar)
                        {
                            bestValueSoFar = value;
                            actionIndex = j;
                        }
                    }
                }
                else
                {
                     actionIndex = rand.Next(allSpendPriestForCult.Count); 
                }

                // ressChosen is the same element sent in the reply.
                ressChosen = allSpendPriestForCult[actionIndex];
   
                
                masterMoveChain.Add(MasterAction.MasterSpendPriestForCult(ressChosen));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                // Credits the last recorded move once per playout, then pops the parallel lists.
                evaluationActions.Push(delegate()
                {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseRessource(allSpendPriestForCult[actionIndex], player.Id);
                return;
            }
            else
            {

                // The node must hold resource moves for this player, or the search stops with an
                // exception.
                if (currNode.legalReturnType != UctNode.MoveReturnType.RESOURCE)
                {

                    throw new Exception("Wrong return type for my legal move list");
                }

                if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                {
                    throw new Exception("Wrong player trying to play!");
                }

                bool newNodeFound = false;
                // UCT selection among the sons; newNodeFound switches the playout to simulation.
                currNode = currNode.highestUctSon(tree.exploreC, ref newNodeFound, raveK, rave, tree.useRave);

                ressChosen = currNode.resourceTypeFromFather;

                if (newNodeFound)
                {
                    simulationPhase = true;
                    masterMoveChain = new List<int>();
                    whoMoved = new List<int>();
                }

                // The local copy fixes the node for the delegate while currNode moves on.
                UctNode nodecopy = currNode;
                evaluationActions.Push(
                    delegate()
                    {
                        nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                        if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                        {
                            rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                        }
                        // Steps currNode back toward the root, stopping at the root.
                        if (currNode != tree.root)
                        {
                            currNode = currNode.father;
                        }
                    }
                    );

                // Replies with the resource on the edge to the selected son.
                messageManager.RequestCompleteChooseRessource(ressChosen, player.Id);
                return;
            }
        }
        #endregion

    }
}
