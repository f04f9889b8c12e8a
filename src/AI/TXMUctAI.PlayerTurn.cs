/*
 * Runs a UCT tree search for three kinds of decision: picking a miracle, taking a turn action, and
 * choosing a building to upgrade. In each method the shared startNewSearch flag chooses between
 * two roles. On the outer call from the real game, the method copies the game and answers forced
 * or shortcut choices directly. Otherwise it calls itself on gameCopy with aiMessageManager and
 * drains the queued commands, so each loop pass is one playout. Inner calls either descend the
 * shared tree with highestUctSon or pick greedy-RAVE or random moves once a leaf expands, and each
 * move pushes a delegate onto evaluationActions that later backs the result into the tree and the
 * RAVE tables. After the loop, the most frequent root child goes to the real message manager and
 * only its subtree is kept for the next decision.
 */
namespace garvoVo.Logic.TXM.AI
{
    using garvoVo.Logic.TXM.Model;
    using garvoVo.Logic.TXM.Model.Actions;
    using garvoVo.BaseLogic.AI;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class TXMUctAI : ItxmAI, IBaseAi
    {
        #region AI Methods

        /// <summary>
        /// Answers a miracle choice with an integer through RequestCompleteChooseInteger. With
        /// startNewSearch true it acts as the search driver. With it false it plays one move of a
        /// playout, either descending the tree or simulating.
        /// </summary>
        public void ChoseMiracle(Game game, Player player, ITXMMessageManager messageManager)
        {
            int moveNum = -1;

            if (startNewSearch)
            {
                // startTime and endTime bound the search and are handed to endEarly together with
                // timeZeroIterations.
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    // A tree kept from the previous decision gets half of secondsThinkingTime,
                    // while a fresh one gets the full thinkingTime. timeZeroIterations records the
                    // root visits the kept tree already carries.
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime/2);
                    timeZeroIterations = tree.root.timesVisited;
                }  
                else
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }


                // These fields persist across the recursive calls. normalMessageManager receives
                // the final answer, gameOriginal is restored after the loop, and evaluationPlayer
                // names whose choice is searched even after player is rebound to the copy.
                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy); // create an original Copy
                aiMessageManager.Ai = this; // give address to aiMessageManager for AI callback
                // Legal choices are listed on the copy, not on the live game.
                List<int> costsOfChoosing = BaseAiLogic.AllChooseMiracleActions(gameCopy, player);

                // With one legal choice no search runs and that choice is sent at once.
                if (costsOfChoosing.Count == 1)
                {
                    // A kept tree is advanced past this forced move. The subtree is kept only when
                    // the root has a son with this master action (whichSonHadMasterMove returns -1
                    // when none does) and that son is again this player's to play. Every other
                    // case calls saveOneBranch(-1).
                    if(tree != null)
                    {
                        int masterCostsOfChoosing = MasterAction.MasterChoseMiracle(costsOfChoosing[0]);
                        
                        // just remembers the subtree we decided on
                        if (tree.root.whichSonHadMasterMove(masterCostsOfChoosing) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterCostsOfChoosing)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(masterCostsOfChoosing);
                            currNode = tree.root;
                        }
                        else
                            tree.saveOneBranch(-1);
                        
                        // If the kept root ends up null the tree is dropped, so the next outer
                        // call builds a new one.
                        if (tree.root == null)
                            tree = null;
                    }

                    normalMessageManager.RequestCompleteChooseInteger(costsOfChoosing[0], player.Id);
                    return;
                }

                //pick greedily, heuristically
                int miracleToPick = -1;
                // Fixed preference lists by faction. ChaosMagicians try 8, 7, 6 and then 11; Yetis
                // try 6 and then 11; every other faction tries 11. All three lists end with 9,
                // taken only if the player does not already own miracle 11. For example, a Yetis
                // player offered 9 and 11 takes 11. The empty else blocks close each inner chain
                // so the following else binds to the faction test; without them it would attach to
                // the innermost if.
                if (player.Faction == FactionType.ChaosMagicians)
                    if (costsOfChoosing.Contains(8))
                        miracleToPick = 8;
                    else if (costsOfChoosing.Contains(7))
                        miracleToPick = 7;
                    else if (costsOfChoosing.Contains(6))
                        miracleToPick = 6;
                    else if (costsOfChoosing.Contains(11))
                        miracleToPick = 11;
                    else if (costsOfChoosing.Contains(9) && !game.AllMiracles[11].Owners.Contains(player.Id))
                        miracleToPick = 9;
                    else
                    { }
                else if (player.Faction == FactionType.Yetis)
                    if (costsOfChoosing.Contains(6))
                        miracleToPick = 6;
                    else if (costsOfChoosing.Contains(11))
                        miracleToPick = 11;
                    else if (costsOfChoosing.Contains(9) && !game.AllMiracles[11].Owners.Contains(player.Id))
                        miracleToPick = 9;
                    else
                    { }
                else
                    if (costsOfChoosing.Contains(11))
                        miracleToPick = 11;
                    else if (costsOfChoosing.Contains(9) && !game.AllMiracles[11].Owners.Contains(player.Id))
                        miracleToPick = 9;
                    else
                    { }


                // A heuristic hit skips the search and advances the kept tree exactly as a forced
                // choice does.
                if (miracleToPick != -1)
                {
                    if (tree != null)
                    {
                        int masterMiracleToPick = MasterAction.MasterChoseMiracle(miracleToPick);

                        // just remembers the subtree we decided on
                        if (tree.root.whichSonHadMasterMove(masterMiracleToPick) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMiracleToPick)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(masterMiracleToPick);
                            currNode = tree.root;
                        }
                        else
                            tree.saveOneBranch(-1);

                        if (tree.root == null)
                            tree = null;
                    }

                    normalMessageManager.RequestCompleteChooseInteger(miracleToPick, player.Id);
                    return;
                }


                // Cleared so the recursive calls below take the inner branch. It is set back to
                // true only after the loop.
                startNewSearch = false;

                // With useTime, the first endEarly check comes after 100 root visits. Otherwise it
                // comes after 60% of iterationLimit plus one; a limit of 1000 gives 601. endEarly
                // takes the limit by reference and may move it for the next check.
                int itLimit = useTime ? 100 : (int)((iterationLimit(gameOriginal) * 0.6)) + 1;
                bool checkCondition = false;
                // tree is null until the first inner call builds it, so at least one playout
                // always runs.
                while (tree == null || !checkCondition)
                {
                    // do simulations
                    simulationPhase = false;
                    // Each playout starts from a fresh copy of the original, in the tree phase.
                    // game and player are rebound to the copy here, which is why they are restored
                    // after the loop.
                    gameOriginal.ValueCopy(gameCopy); // create an original Copy
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];
                    // The recursive call runs with startNewSearch false, so it selects or
                    // simulates one move and queues its request on aiMessageManager.
                    ChoseMiracle(gameCopy, player, aiMessageManager);
                    // Spins until the queue is empty, starting the next command only when none is
                    // running. Commands run here can call back into this AI through
                    // aiMessageManager.Ai.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (aiMessageManager.RunningCommand == false)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                  
                    // Root visits count finished playouts and are compared with itLimit below.
                    tree.root.timesVisited++;
                    GameEnded();

                    // The RAVE delegates skip player/action pairs already flagged as updated.
                    // Clearing the flags after every playout limits each pair to one such update
                    // per playout.
                    if (useRave)
                        rave.clearUpdated();

                    if (tree.root.timesVisited >= itLimit)
                        checkCondition = tree.endEarly(iterationLimit(gameOriginal), ref itLimit, useTime, timeZeroIterations, startTime, endTime);
                }

                // Restored so the next call from the real game starts a new search instead of
                // being treated as a playout move.
                startNewSearch = true;

                // game and player were rebound to the copy inside the loop.
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // map an integer to a move
                moveNum = tree.pickFrequentChildIntMove();

                // Unlike the early exits, the son lookup below has no -1 guard. It relies on the
                // picked move being one of the root's sons.
                int masterMoveNum = MasterAction.MasterChoseMiracle(moveNum);

                // just remembers the subtree we decided on
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterMoveNum)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(masterMoveNum);
                    currNode = tree.root;
                }
                else
                {
                    // When the chosen son is not this player's turn again, no subtree is kept, and
                    // RAVE counts are scaled down by raveFactorReduction.
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }

                if (tree.root == null)
                    tree = null;

                // The answer goes to the real message manager saved at the start, not to
                // aiMessageManager.
                normalMessageManager.RequestCompleteChooseInteger(moveNum, player.Id);
                return;
            }
            else
            {
                // First inner call of a search without a kept tree. It builds the root with one
                // son per legal choice, each paired with its master action id. That id is the key
                // for whichSonHadMasterMove and the RAVE tables.
                if (tree == null)
                {
                    tree = new UctTree(exploreC, raveK, useRave, game);
                    List<int> validActions = BaseAiLogic.AllChooseMiracleActions(game, player);
                    if (validActions.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActions = new List<int>();
                    foreach (int p in validActions)
                        masterActions.Add(MasterAction.MasterChoseMiracle(p));

                    tree.root.createIntList(validActions, masterActions);
                    tree.root.legalReturnType = UctNode.MoveReturnType.INT;

                    currNode = tree.root; // make current node root

                    // originalPlayerIndex turns a player Id into the index used by toPlay,
                    // whoMoved and the RAVE tables.
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                }

                // Simulation phase: the tree has been left, and moves are chosen without building
                // nodes beyond the leaf.
                if (simulationPhase)
                {
                    List<int> validActions = BaseAiLogic.AllChooseMiracleActions(game, player);

                    // An empty whoMoved marks the first move after leaving the tree. Here the leaf
                    // reached by highestUctSon gets its owner and legal move list.
                    if (whoMoved.Count == 0)
                    {
                        currNode.toPlay = tree.originalPlayerIndex[player.Id];

                        if (validActions.Count == 0)
                            throw new Exception("I don't see any legal moves for me to play!");

                        List<int> masterActions = new List<int>();
                        foreach (int p in validActions)
                            masterActions.Add(MasterAction.MasterChoseMiracle(p));

                        // this list is irrelevant, just to keep track of action type
                        currNode.createIntList(validActions, masterActions);
                        currNode.legalReturnType = UctNode.MoveReturnType.INT;
                    }
                    // Stays 0 only if the greedy scan finds no RAVE value above -9999.
                    int i = 0;

                    // greedy pick, in the else is the random pick
                    if (useRave && rand.NextDouble() < greedyPercent)
                    {
                        // With RAVE on and probability greedyPercent, takes the choice with the
                        // highest RAVE value for this player. The strict > keeps the first of
                        // equal values, so values 0.2, 0.7 and 0.5 give i = 1. Otherwise the pick
                        // is uniform over the legal choices.
                        float best = -9999f;
                        for (int j = 0; j < validActions.Count; j++)
                        {
                            int thisMasterAction = MasterAction.MasterChoseMiracle(validActions[j]);
                            float maybeBest = rave.raveActionValues[tree.originalPlayerIndex[player.Id], thisMasterAction];
                            if (maybeBest > best)
                            {
                                best = maybeBest;
                                i = j;
                            }
                        }
                    }
                    else
                        i = rand.Next(validActions.Count);

                    moveNum = validActions[i];

                    // masterMoveChain and whoMoved grow together, so index k holds the k-th
                    // simulated move and the player who made it.
                    masterMoveChain.Add(MasterAction.MasterChoseMiracle(moveNum));
                    whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                    // Deferred so relativeScores is read when the delegate runs, not now. Each
                    // delegate consumes the last entry of both lists. That entry is its own move
                    // only when delegates run in reverse push order.
                    evaluationActions.Push(delegate
                    {
                        if (useRave)
                        {
                            if (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                                rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                        }
                        whoMoved.RemoveAt(whoMoved.Count - 1);
                        masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                    });

                    // Sent on the messageManager passed in, which during a search is
                    // aiMessageManager.
                    messageManager.RequestCompleteChooseInteger(validActions[i], player.Id);
                    return;
                }
                else
                {
                    // Tree phase: the current node must hold integer choices and belong to this
                    // player, otherwise the tree and the game copy disagree and the playout stops
                    // with an exception.
                    if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
                        throw new Exception("Wrong return type for my legal move list");
                    if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                        throw new Exception("Wrong player trying to play!");

                    bool expand = false; // returns true when the node wants to do a random simulation

                    // currNode moves down one level per call. expand comes back true when this son
                    // is where the playout switches to simulation.
                    currNode = currNode.highestUctSon(tree.exploreC, ref expand, raveK, rave, tree.useRave); // expand false in this function

                    // intFromFather is the raw choice that led to this son, which is the form
                    // RequestCompleteChooseInteger takes.
                    moveNum = currNode.intFromFather;

                    if (expand) // description of this can be found in function
                    {
                        // Fresh lists leave whoMoved empty, so the next inner call fills the new
                        // leaf's move list.
                        simulationPhase = true;
                        masterMoveChain = new List<int>(); // get ready to collect the master action chain
                        whoMoved = new List<int>(); // get ready to collect player chain of master actions
                                                    // these two lists are indexed the same, for each action whoMoved[i] makes master action masterMoveChain[i]

                        // for ChoseMiracle
                        // if the choice was 9, then do virtual wins - fixes RAVE problem
                        if(moveNum == 9)
                        {
                            // On expansion, choice 9 gets 30 extra visits and 20 added to
                            // avgValue, and choice 11 gets 30 visits and 30. The stored statistics
                            // of that son then include playouts it never ran.
                            currNode.timesVisited += 30;
                            currNode.avgValue += (20f);
                        }
                            
                        // or if 11, other top value
                        if (moveNum == 11)
                        {
                            currNode.timesVisited += 30;
                            currNode.avgValue += (30f);
                        }
                    }

                    var nodecopy = currNode; // capture the node state when we chose a move (before expanding it fully)
                    // Backs the result into this node for the player who picked it and updates the
                    // matching RAVE entry unless it is already flagged this playout. It then moves
                    // the live currNode field, not nodecopy, one level up. After a descent of two
                    // levels, two such delegates bring currNode back to the root, and the root
                    // check stops it there.
                    evaluationActions.Push(delegate
                    { // in this case we look back up the computation chain and update all of our action sequence evaluated values accordingly
                        nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                        if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                            rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);

                        if (currNode != tree.root)               // has to go from play-leaf to root, for expansion
                            currNode = currNode.father;
                    });

                    messageManager.RequestCompleteChooseInteger(moveNum, player.Id);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the same two-role search for a full turn, where legal moves are TXMActionBase
        /// objects and the result goes through RequestAppropriatePlayerTurnAction. It adds an
        /// OverrideAction shortcut, training-data capture, an evaluation cutoff for early rounds,
        /// and the two-entry minimumCosts constraint set after PriestForWorker or WorkerForCoin
        /// moves.
        /// </summary>
        public void PlayerTurn(Game game, Player player, ITXMMessageManager messageManager)
        {
            TXMActionBase moveTaken = null;
            
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime/2);
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }

                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy); // create an original copy, replaces testGame in this context
                aiMessageManager.Ai = this; // give address to aiMessageManager for AI callback

                // Both entries start at zero before legal actions are listed. Only a
                // PriestForWorker or WorkerForCoin move raises them.
                minimumCosts[1] = minimumCosts[0] = 0;
                // While training, rounds 0 to 4 append each player's inputs, round index, Guid and
                // score to the four historic lists, which stay aligned by index.
                if (trainNet && game.RoundIndex < 5)
                    foreach (KeyValuePair<Guid,Player> pl in game.Players)
                    {
                        historicInputs.Add(createInputs(pl.Value));
                        historicRoundIndex.Add(game.RoundIndex);
                        historicPlayerGuid.Add(pl.Key);
                        historicPlayerScore.Add(pl.Value.Score);
                    }
                
                // The third argument is false here, true in playouts, and RoundIndex == 0 when the
                // root is built.
                List<TXMActionBase> validInitialActions = BaseAiLogic.AllPlayerTurnActions(gameCopy, player, false, false, variantSetup, minimumCosts);

                // With one legal action no search runs and a kept tree is advanced past it as in
                // ChoseMiracle.
                if (validInitialActions.Count == 1)
                {
                    if (tree != null)
                    {
                        int play = MasterAction.MasterPlayerTurn(gameOriginal, player, (validInitialActions[0]));

                        // just remembers the subtree we decided on
                        if (tree.root.whichSonHadMasterMove(play) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(play)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(play);
                            currNode = tree.root;
                        }
                        else
                            tree.saveOneBranch(-1);

                        if (tree.root == null)
                            tree = null;
                    }
                    BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, normalMessageManager, validInitialActions[0], this);
                    return;
                }
                // A non-null override is played without search and advances a kept tree the same
                // way as a forced action.
                TXMActionBase maybeOverride = OverrideAction(game, player);
                if (maybeOverride != null)
                {
                    if (tree != null)
                    {
                        int play = MasterAction.MasterPlayerTurn(gameOriginal, player, maybeOverride);
                        
                        // just remembers the subtree we decided on
                        if (tree.root.whichSonHadMasterMove(play) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(play)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(play);
                            currNode = tree.root;
                        }
                        else
                            tree.saveOneBranch(-1);

                        if (tree.root == null)
                            tree = null;
                    }

                    BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, normalMessageManager, maybeOverride, this);
                    return;
                }


                startNewSearch = false;

                if (tree != null)
                    tree.numSimulations = 0; // since we saved some of the tree, we want to keep around how many simulations we recieved from the root
                
                // Same first check point as in ChoseMiracle: 100 root visits with useTime,
                // otherwise 60% of iterationLimit plus one.
                int iterationLimitCalc = useTime ? 100 : (int)((iterationLimit(gameOriginal) * 0.6)) + 1;
                bool checkCondition = false;
                
                while (tree == null || !checkCondition)
                {
                    // do simulations
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy); // create an original Copy
                    aiMessageManager.Game = gameCopy;
                    // Only player is rebound to the copy here. The game copy is passed to the
                    // recursive call directly.
                    player = gameCopy.Players[evaluationPlayer];

                    // Reset so each playout starts without an exchange constraint left over from
                    // the previous one.
                    minimumCosts[1] = minimumCosts[0] = 0;

                    PlayerTurn(gameCopy, player, aiMessageManager);
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (aiMessageManager.RunningCommand == false)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    
                    tree.root.timesVisited++;
                    // Counts only this search's playouts, since a kept tree had numSimulations
                    // zeroed above.
                    tree.numSimulations++;
                    GameEnded();

                    if (useRave)
                        rave.clearUpdated();

                    if (tree.root.timesVisited >= iterationLimitCalc)
                        checkCondition = tree.endEarly(iterationLimit(gameOriginal), ref iterationLimitCalc, useTime, timeZeroIterations, startTime, endTime);
                }
                startNewSearch = true;
    
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // pick max because greedy
                moveTaken = tree.pickFrequentChildActionMove();

                // As in ChoseMiracle, the son lookup below has no -1 guard and relies on moveTaken
                // coming from the root's sons.
                int masterPlayAction = MasterAction.MasterPlayerTurn(gameOriginal, player, moveTaken);                

                // just remembers the subtree we decided on
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterPlayAction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])          
                {
                    tree.saveOneBranch(masterPlayAction);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                    // reduce rave values by a factor of raveFactorReduction in this case
                }

                if (tree.root == null)
                    tree = null;
                // The chosen action is requested on the real message manager saved at the start.
                BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, normalMessageManager, moveTaken, this);
                return;
            }
            
            else
            {
                if (tree == null)
                {
                    tree = new UctTree(exploreC, raveK, useRave, game);
                    // The root's action list, each action paired with its master action id for
                    // RAVE and subtree lookup.
                    List<TXMActionBase> validActions = BaseAiLogic.AllPlayerTurnActions(game, player, game.RoundIndex == 0, false, variantSetup, minimumCosts);
                    if (validActions.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActions = new List<int>();
                    foreach (TXMActionBase p in validActions)
                        masterActions.Add(MasterAction.MasterPlayerTurn(game, player, p));

                    tree.root.createActionList(validActions, masterActions);
                    tree.root.legalReturnType = UctNode.MoveReturnType.ACTION;

                    currNode = tree.root; // make current node root

                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                }

                if (simulationPhase)
                {
                    // In playouts the third argument is always true.
                    List<TXMActionBase> validActions = BaseAiLogic.AllPlayerTurnActions(game, player, true, false, variantSetup, minimumCosts);

                    if (whoMoved.Count == 0)
                    {
                        currNode.toPlay = tree.originalPlayerIndex[player.Id];

                        // An empty list with no minimum costs set leaves nothing to play. With a
                        // cost set, the list can be empty because of the exchange constraint
                        // alone.
                        if (validActions.Count == 0 && BaseAiLogic.NoMinimumCosts(minimumCosts))
                            throw new Exception("I don't see any legal moves for me to play!");
                        // TrimIllegalExchange is applied to the player, then the turn is replayed
                        // through this method with simulationPhase cleared, so it takes the tree
                        // branch.
                        if (validActions.Count == 0)
                        {
                            // not legal to exchange without at least 1 lose it function 
                            TrimIllegalExchange(player);
                            simulationPhase = false;
                            PlayerTurn(game, player, aiMessageManager);
                            return;
                        }

                        List<int> masterActions = new List<int>();
                        foreach (TXMActionBase p in validActions)
                            masterActions.Add(MasterAction.MasterPlayerTurn(game, player, p));

                        // this list is irrelevant, just to keep track of action type
                        currNode.createActionList(validActions, masterActions);
                        currNode.legalReturnType = UctNode.MoveReturnType.ACTION;
                    }

                    // In rounds 0 to 4 with useEvalFunction set, the playout stops at its first
                    // simulated turn. It is scored by neuralEvalFunction when useNN is set,
                    // otherwise by quickEvaluationFunction. No action is requested, so this call
                    // queues no further command.
                    if (useEvalFunction && game.RoundIndex < 5)
                    { // don't play out the game to get a score

                        if (useNN)
                        {
                            neuralEvalFunction();
                            return;
                        }

                        quickEvaluationFunction();
                        return;
                    }

                    int i = -1; // index of the next action we play
                    // customizedRandomPlayerTurn returns an index into validActions.
                    i = customizedRandomPlayerTurn(validActions, game, player); // randomly chooses next move using heuristics
                    moveTaken = validActions[i];

                    // In the variant setup, after PriestForWorker the next listing needs one
                    // worker more than the player now holds, and after WorkerForCoin one coin
                    // more. For example, 3 workers set minimumCosts[0] to 4. Any other move clears
                    // both entries.
                    if (variantSetup && moveTaken.enumerableNumber == EnumerableActions.PriestForWorker)
                        minimumCosts[0] = player.Ressources[(int)RessourceType.Worker] + 1;
                    else if (variantSetup && moveTaken.enumerableNumber == EnumerableActions.WorkerForCoin)
                        minimumCosts[1] = player.Ressources[(int)RessourceType.Coin] + 1;
                    else
                    {
                        minimumCosts[1] = minimumCosts[0] = 0;
                    }
                        
 
                    // Recorded under the same index in both chains, as in the miracle playouts.
                    masterMoveChain.Add(MasterAction.MasterPlayerTurn(game, player, moveTaken));
                    whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                    // Pops the last move of the chains after its RAVE update, so it depends on the
                    // delegates running in reverse push order.
                    evaluationActions.Push(delegate
                    { // add back up the line for all player's actions
                        if (useRave)
                        {
                            if(!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                                rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                        }
                        whoMoved.RemoveAt(whoMoved.Count - 1); // remove last
                        masterMoveChain.RemoveAt(masterMoveChain.Count - 1);

                    }); // push to go up line of each value

                    // Goes to the messageManager passed in, which during a search is
                    // aiMessageManager.
                    BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, messageManager, moveTaken, this);
                    return;
                }
                else
                {
                    // The node must hold action moves and belong to this player, otherwise the
                    // tree and the copy disagree.
                    if (currNode.legalReturnType != UctNode.MoveReturnType.ACTION)
                        throw new Exception("Wrong return type for my legal move list");
                    if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                        throw new Exception("Wrong player trying to play!");

                    bool expand = false; // returns true when the node wants to do a random simulation
                    
                    // Moves currNode down one level. moveTaken is the action stored on the edge
                    // from the father.
                    currNode = currNode.highestUctSon(tree.exploreC, ref expand, raveK, rave, tree.useRave); // expan false in this function
                    moveTaken = currNode.actionFromFather;

                    // Same minimumCosts update as in playouts, but without the variantSetup test.
                    if (moveTaken.enumerableNumber == EnumerableActions.PriestForWorker)
                        minimumCosts[0] = player.Ressources[(int)RessourceType.Worker] + 1;
                    else if (moveTaken.enumerableNumber == EnumerableActions.WorkerForCoin)
                        minimumCosts[1] = player.Ressources[(int)RessourceType.Coin] + 1;
                    else
                    {
                        minimumCosts[1] = minimumCosts[0] = 0;
                    }

                    // Fresh lists leave whoMoved empty, so the next inner call fills this leaf's
                    // action list.
                    if (expand) // start expanding this node
                    {
                        simulationPhase = true;
                        masterMoveChain = new List<int>(); // get ready to collect the master action chain
                        whoMoved = new List<int>(); // get ready to collect player chain of master actions
                        // these two lists are indexed the same, for each action whoMoved[i] makes master action masterMoveChain[i]
                    }

                    var nodecopy = currNode; // capture the node state when we chose a move (before expanding it fully)
                    // Updates the node and its RAVE entry for the player who picked the move, then
                    // steps the live currNode one level toward the root.
                    evaluationActions.Push(delegate
                    { // in this case we look back up the computation chain and update all of our action sequence evaluated values accordingly
                        nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                        if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                            rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);

                        if (currNode != tree.root)               // has to go from play-leaf to root, for expansion
                            currNode = currNode.father;
                    });

                    BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, messageManager, moveTaken, this);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the same search to choose an upgrade from fromBuilding to toBuilding, answered as
        /// an integer. It has no heuristic shortcut and no virtual wins, and master action ids are
        /// computed with the game passed to MasterChoseBuildingToUpgrade.
        /// </summary>
        public void ChoseBuildingToUpgrade(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player, ITXMMessageManager messageManager)
        {
            int moveNum = -1;
            
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime/2);
                    timeZeroIterations = tree.root.timesVisited;
                    
                }
                else
                {
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }

                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy); // create an original copy, replaces testGame in this context
                aiMessageManager.Ai = this; // give address to aiMessageManager for AI callback

                // Every listing in this method passes true as the last argument.
                List<int> costsOfChoosing = BaseAiLogic.AllChooseBuildingToUpgradeActions(fromBuilding, toBuilding, gameCopy, player, true);
                // With one legal choice it is sent at once, advancing a kept tree under the same
                // son and player checks as the other methods.
                if (costsOfChoosing.Count == 1)
                {
                    if (tree != null)
                    {
                        int play = MasterAction.MasterChoseBuildingToUpgrade(game, costsOfChoosing[0]);
                        
                        // just remembers the subtree we decided on
                        if (tree.root.whichSonHadMasterMove(play) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(play)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(play);
                            currNode = tree.root;
                        }
                        else
                            tree.saveOneBranch(-1);

                        // A null root after saving drops the tree so the next search starts fresh.
                        if (tree.root == null)
                            tree = null;
                    }

                    normalMessageManager.RequestCompleteChooseInteger(costsOfChoosing[0], player.Id);
                    return;
                }


                // From here the recursive calls take the inner branch until the loop ends.
                startNewSearch = false;

                // First endEarly check after 100 root visits with useTime, otherwise after 60% of
                // iterationLimit plus one.
                int itLimit = useTime ? 100 : (int)((iterationLimit(gameOriginal) * 0.6)) + 1;
                bool checkCondition = false;
                while (tree == null || !checkCondition)
                {
                    // do simulations
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy); // create an original Copy
                    // Each playout works on a fresh copy, with game and player rebound to it.
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];

                    ChoseBuildingToUpgrade(fromBuilding, toBuilding, game, player, aiMessageManager);
                    // Runs queued commands one at a time until none are left, as in the other two
                    // methods.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (aiMessageManager.RunningCommand == false)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }

                    tree.root.timesVisited++;
                    GameEnded();

                    // Resets the RAVE updated flags after every playout.
                    if (useRave)
                        rave.clearUpdated();

                    if (tree.root.timesVisited >= itLimit)
                        checkCondition = tree.endEarly(iterationLimit(gameOriginal), ref itLimit, useTime, timeZeroIterations, startTime, endTime);
                }

                startNewSearch = true;

                // game and player point back at the real game before the master id is computed.
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // map an integer to a move
                moveNum = tree.pickFrequentChildIntMove();

                // The son lookup below has no -1 guard and relies on moveNum being one of the
                // root's choices.
                int masterMoveNum = MasterAction.MasterChoseBuildingToUpgrade(game, moveNum);

                // just remembers the subtree we decided on
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterMoveNum)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(masterMoveNum);
                    currNode = tree.root;
                }
                else
                {
                    // No subtree is kept when the chosen son is not this player's turn again, and
                    // RAVE counts are scaled down instead.
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }

                if (tree.root == null)
                    tree = null;

                normalMessageManager.RequestCompleteChooseInteger(moveNum, player.Id);
                return;
            }
            else
            {
                

                // The root gets one son per legal choice when no kept tree exists.
                if (tree == null)
                {
                    tree = new UctTree(exploreC, raveK, useRave, game);
                    List<int> validActions = BaseAiLogic.AllChooseBuildingToUpgradeActions(fromBuilding, toBuilding, game, player, true);
                    if (validActions.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActions = new List<int>();
                    foreach (int p in validActions)
                        masterActions.Add(MasterAction.MasterChoseBuildingToUpgrade(game, p));

                    tree.root.createIntList(validActions, masterActions);
                    tree.root.legalReturnType = UctNode.MoveReturnType.INT;

                    currNode = tree.root; // make current node root

                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                }

                if (simulationPhase)
                {
                    List<int> validActions = BaseAiLogic.AllChooseBuildingToUpgradeActions(fromBuilding, toBuilding, game, player, true);

                    // First simulated move: the leaf reached by highestUctSon gets its owner and
                    // choice list.
                    if (whoMoved.Count == 0)
                    {
                        currNode.toPlay = tree.originalPlayerIndex[player.Id];

                        if (validActions.Count == 0)
                            throw new Exception("I don't see any legal moves for me to play!");

                        List<int> masterActions = new List<int>();
                        foreach (int p in validActions)
                            masterActions.Add(MasterAction.MasterChoseBuildingToUpgrade(game, p));

                        // this list is irrelevant, just to keep track of action type
                        currNode.createIntList(validActions, masterActions);
                        currNode.legalReturnType = UctNode.MoveReturnType.INT;
                    }
                    int i = 0;

                    // Greedy pick by highest RAVE value with probability greedyPercent, otherwise
                    // uniform random; ties keep the first choice.
                    if (useRave && rand.NextDouble() < greedyPercent)
                    {
                        float best = -9999f;
                        for (int j = 0; j < validActions.Count; j++)
                        {
                            int thisMasterAction = MasterAction.MasterChoseBuildingToUpgrade(game, validActions[j]);
                            float maybeBest = rave.raveActionValues[tree.originalPlayerIndex[player.Id], thisMasterAction];
                            if (maybeBest > best)
                            {
                                best = maybeBest;
                                i = j;
                            }
                        }
                    }
                    else
                        i = rand.Next(validActions.Count);

                    moveNum = validActions[i];

                    masterMoveChain.Add(MasterAction.MasterChoseBuildingToUpgrade(game, moveNum));
                    whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                    // Deferred RAVE update for the last simulated move, which then pops both
                    // chains.
                    evaluationActions.Push(delegate
                    {
                        if (useRave)
                        {
                            if (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                                rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                        }
                        whoMoved.RemoveAt(whoMoved.Count - 1);
                        masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                    });

                    messageManager.RequestCompleteChooseInteger(validActions[i], player.Id);
                    return;
                }
                else
                {
                    // The node must hold integer choices and belong to this player, otherwise the
                    // playout stops with an exception.
                    if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
                        throw new Exception("Wrong return type for my legal move list");
                    if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                        throw new Exception("Wrong player trying to play!");

                    bool expand = false; // returns true when the node wants to do a random simulation

                    // Descends one level. expand comes back true where the playout switches to
                    // simulation.
                    currNode = currNode.highestUctSon(tree.exploreC, ref expand, raveK, rave, tree.useRave); // expand false in this function

                    moveNum = currNode.intFromFather;

                    if (expand) // description of this can be found in function
                    {
                        // Starting simulation with empty chains makes the next inner call fill the
                        // leaf's choice list.
                        simulationPhase = true;
                        masterMoveChain = new List<int>(); // get ready to collect the master action chain
                        whoMoved = new List<int>(); // get ready to collect player chain of master actions
                                                    // these two lists are indexed the same, for each action whoMoved[i] makes master action masterMoveChain[i]
                    }

                    var nodecopy = currNode; // capture the node state when we chose a move (before expanding it fully)
                    // Backs the result into this node and its RAVE entry, then steps the live
                    // currNode one level toward the root.
                    evaluationActions.Push(delegate
                    { // in this case we look back up the computation chain and update all of our action sequence evaluated values accordingly
                        nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                        if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                            rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);

                        if (currNode != tree.root)               // has to go from play-leaf to root, for expansion
                            currNode = currNode.father;
                    });

                    // The raw choice from the edge is sent on the playout's message manager.
                    messageManager.RequestCompleteChooseInteger(moveNum, player.Id);
                    return;
                }
            }
        }

        #endregion
    }
}
