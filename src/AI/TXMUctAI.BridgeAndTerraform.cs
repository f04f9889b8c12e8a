/*
 * Drives a UCT tree search with optional RAVE for three kinds of decision: placing a bridge (a
 * pair of integers), choosing a terraform field (an integer) and choosing a terraform colour. Each
 * method has two roles, selected by startNewSearch. When called by the game, it copies the game
 * into gameCopy and calls itself on that copy through aiMessageManager until endEarly reports the
 * search is done, then plays the most visited root move through the saved message manager. When
 * called during the search, it either descends the tree by UCT value or, once it has left the
 * tree, picks random or RAVE-greedy moves, pushing closures onto evaluationActions that back the
 * result up later. All three methods share tree, currNode, simulationPhase, whoMoved and
 * masterMoveChain.
 */
using System;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Map;
using System.Collections.Generic;
using System.Linq;


namespace garvoVo.Logic.TXM.AI
{
    public partial class TXMUctAI : ItxmAI
    {
        /// <summary>
        /// Picks a bridge placement given as a key/value pair. The same master-move code, built by
        /// MasterPlaceBridge with bridgeIndexDict, indexes tree sons, RAVE entries and
        /// saveOneBranch, so all three must agree on it.
        /// </summary>
        public void PlaceBridge(Game game, Player player, ITXMMessageManager messageManager)
        {
            // True only on the outer call from the real game. The loop below sets it false before
            // recursing, so the nested calls take the search branches, and sets it true again once
            // a move is chosen.
            if (startNewSearch)
            {
                // A kept tree already holds visits from the previous decision, so only half the
                // thinking time is granted: with secondsThinkingTime of 10, endTime is 5 seconds
                // after startTime. timeZeroIterations records the root visits at this point and is
                // passed to endEarly.
                startTime = DateTime.UtcNow;
                //use a percent of what normaly needed to evaluate, if tree is saved from last time
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2f);
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    // Without a kept tree the full thinkingTime applies and no earlier visits are
                    // counted.
                    endTime = startTime + thinkingTime;
                    timeZeroIterations = 0;
                }
                // The real message manager is kept so the final choice reaches the game, while the
                // nested calls below send their moves through aiMessageManager.
                normalMessageManager = messageManager;
                //create a tree-search to find the best Action for my player.
                gameOriginal = game;
                // evaluationPlayer is the id used to look the player up again in every fresh copy
                // of the game.
                evaluationPlayer = player.Id;
                //Evaluation Game used for simulation
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                List<KeyValuePair<int, int>> actions = BaseAiLogic.AllPlaceBridgeActions(gameCopy, player);
                // With a single legal move no search runs, but a kept tree is still advanced so it
                // stays in step with the real game.
                if (actions.Count == 1)
                {
                    if (tree != null)
                        {
                            int onlyMove = MasterAction.MasterPlaceBridge(actions[0].Key, actions[0].Value, bridgeIndexDict);
                            // The branch is kept only when the root has a son for this move and
                            // that son's toPlay is the searching player again; otherwise
                            // saveOneBranch gets -1. If the root is null afterwards, the tree is
                            // dropped so the next call builds a new one.
                            if (tree.root.whichSonHadMasterMove(onlyMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(onlyMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                            {
                                tree.saveOneBranch(MasterAction.MasterPlaceBridge(actions[0].Key, actions[0].Value, bridgeIndexDict));
                                currNode = tree.root;
                            }
                            else
                            {
                                tree.saveOneBranch(-1);
                            }
                            if (tree.root == null)
                                tree = null;
                        }
                    // Sent through normalMessageManager, the game's own manager, because this
                    // single move is the real decision.
                    normalMessageManager.RequestCompleteChooseInteger2(actions[0].Key, actions[0].Value, player.Id);
                    return;
                }
                startNewSearch = false;

                // When the search is limited by iterations rather than time, the first check comes
                // after 60 percent of the limit plus one: a limit of 1000 gives 601. In time mode
                // the first check is at 100 root visits. endEarly takes nextCheck by ref and can
                // move it for later checks.
                int nextCheck = useTime ? 100 : (int) (iterationLimit(gameOriginal) * 0.6) + 1;

                bool ready = false;
                // The tree == null condition keeps the loop going when a kept tree was dropped,
                // because the first recursive call creates the tree.
                while (!ready || tree == null)
                {
                    // Each iteration starts inside the tree from a fresh copy of the original
                    // game. game and player are rebound to the copy so nothing in the playout
                    // touches the real state.
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];
                    //START TreeSearch
                    PlaceBridge(gameCopy, player, aiMessageManager);


                    // Runs queued commands until none remain, letting the simulated game continue
                    // from the move requested by the recursive call. The loop spins without
                    // starting anything while a command is still running.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    // The root is never one of the nodes captured in the backup closures, so its
                    // visit count is raised here once per iteration. nextCheck is compared against
                    // this count.
                    tree.root.timesVisited++;
                    GameEnded();
                    // RAVE marks which player and move pairs were already updated in this
                    // iteration; clearing the marks lets the next playout update them again.
                    if (useRave) rave.clearUpdated();
                    if (tree.root.timesVisited >= nextCheck)
                    {
                        // endEarly gets the iteration limit, the time window and the visits
                        // counted at the start, and its result alone ends the loop once a tree
                        // exists.
                        ready = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
                    }
                }
                startNewSearch = true;
                // The real game and player are restored so the chosen move is encoded and sent
                // against the original state.
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // moveToPlay is the same key/value pair the root's sons were built from, so it can
                // be encoded again to find the matching son.
                var moveToPlay = tree.pickFrequentChildInt2Move();
                    //pics the action that leads to the node with the highest number of visits
                    if (tree.root.sons[tree.root.whichSonHadMasterMove(MasterAction.MasterPlaceBridge(moveToPlay.Key, moveToPlay.Value, bridgeIndexDict))].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                    {
                        // Keeping the chosen branch carries its statistics into the next decision;
                        // this is done only when the searching player moves next, otherwise the
                        // tree is cut with -1.
                        tree.saveOneBranch(MasterAction.MasterPlaceBridge(moveToPlay.Key, moveToPlay.Value, bridgeIndexDict));
                        currNode = tree.root;
                    }
                    else
                    {
                        tree.saveOneBranch(-1);
                        // When the branch is not kept, the RAVE counts are scaled by
                        // raveFactorReduction instead of being kept as they are.
                        rave.reduceRaveCountsByFactor(raveFactorReduction);
                    }
                    if (tree.root == null)
                        tree = null;
                    normalMessageManager.RequestCompleteChooseInteger2(moveToPlay.Key, moveToPlay.Value, player.Id);
              
                return;
            }

            //Beginning of the tree search
            if (tree == null)
            {
                // First nested call of a search with no kept tree. The root is created and
                // expanded with every legal move, each stored with its master-move code so sons,
                // RAVE entries and saveOneBranch use the same index.
                this.tree = new UctTree(exploreC, raveK, useRave, game);
                List<KeyValuePair<int, int>> actions = BaseAiLogic.AllPlaceBridgeActions(game, player);
                // An empty move list throws instead of leaving a root with no sons to select from.
                if (actions.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");
                List<int> masterList = new List<int>();
                foreach (var action in actions)
                {
                    masterList.Add(MasterAction.MasterPlaceBridge(action.Key, action.Value, bridgeIndexDict));
                }
                tree.root.createInt2List(actions, masterList);
                // legalReturnType records which kind of move list the node holds; the selection
                // branch checks it before reading int2FromFather.
                tree.root.legalReturnType = UctNode.MoveReturnType.INT2;
                currNode = tree.root;
                // The root's toPlay is set to the searching player's tree index, which the
                // selection branch checks against.
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }
            // simulationPhase is set once selection reaches a node where highestUctSon reports
            // end; from then on, moves are chosen outside the tree.
            if (simulationPhase)
            {
                List<KeyValuePair<int, int>> actions = BaseAiLogic.AllPlaceBridgeActions(game, player);
                // whoMoved is emptied when the playout leaves the tree, so an empty list means
                // this is the first move after the leaf. That leaf, still currNode, is expanded
                // here with its legal moves and its toPlay; later playout moves add no nodes.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (actions.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterList = new List<int>();
                    foreach (var action in actions)
                    {
                        masterList.Add(MasterAction.MasterPlaceBridge(action.Key, action.Value, bridgeIndexDict));
                    }
                    currNode.createInt2List(actions, masterList);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT2;
                }



                //simulation encoproate some greedy choices to simmulate the an experienced opponent
                //with some likelichood a greedy approach is used, so the agent can pick moves more likely that other agents
                int choice = 0;
                // With probability greedyPercent, and only when RAVE is on, the move with the
                // highest RAVE value for this player is taken. The comparison is strict, so ties
                // keep the earliest move: with values 0.4, 0.7 and 0.7 the second move wins. If
                // every value is at or below -9999, index 0 is kept.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float actionValue = -9999f;

                    for (int i = 0; i < actions.Count; i++)
                    {
                        int masterMove = MasterAction.MasterPlaceBridge(actions[i].Key, actions[i].Value, bridgeIndexDict);
                        float currValue = rave.raveActionValues[tree.originalPlayerIndex[player.Id], masterMove];
                        if (currValue >actionValue)
                        {
                            actionValue = currValue;
                            choice = i;
                        }
                    }
                }
                else choice = rand.Next(actions.Count);

                var action2 = actions[choice];
                //START Evaluation
                masterMoveChain.Add(MasterAction.MasterPlaceBridge(action2.Key, action2.Value, bridgeIndexDict));
                // masterMoveChain and whoMoved grow together, one entry per simulated move,
                // holding the move code and the mover's tree index.
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // The closure runs later and reads relativeScores at that time. It uses the last
                // entry of both lists and then removes it, so these closures must run newest first
                // for each one to see its own move. The RAVE update is skipped when
                // raveActionUpdated already marks that pair.
                evaluationActions.Push(() =>
                {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });
                //END Evaluation

                messageManager.RequestCompleteChooseInteger2(action2.Key, action2.Value, player.Id);
            }
            else
            {
                // Throws unless the node holds bridge-pair moves and it is this player's turn,
                // rather than reading a move of the wrong kind or for the wrong player.
                if (currNode.legalReturnType != UctNode.MoveReturnType.INT2)
                    throw new Exception("Wrong return type for my legal move list");
                if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                    throw new Exception("Wrong player trying to play!");

                
                bool end = false;
                // highestUctSon picks a son by UCT score using exploreC, raveK and the RAVE table,
                // and sets end through ref when selection should stop at that son.
                currNode = currNode.highestUctSon(tree.exploreC, ref end, raveK, rave, tree.useRave);
                
                var action2 = currNode.int2FromFather;
                // Leaving the tree starts an empty playout history, which makes the whoMoved.Count
                // check in the simulation branch expand the leaf on the next move.
                if (end)
                {
                    simulationPhase = true;
                    masterMoveChain = new List<int>();
                    whoMoved = new List<int>();
                }

                // currNode is a shared field that later calls overwrite, so the chosen node is
                // captured in a local for the closure.
                UctNode nodecopy = currNode;

                // At backup the node gets the score of whoever picked its move, and its RAVE entry
                // is updated if not already marked. The walk back up uses the shared currNode, not
                // nodecopy, so it relies on the closures running newest first, and it stops at the
                // root.
                evaluationActions.Push(() =>
                {
                    nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                    if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                        rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);

                    if (currNode != tree.root)
                        currNode = currNode.father;
                });


                messageManager.RequestCompleteChooseInteger2(action2.Key, action2.Value, player.Id);
            }
        }

        /// <summary>
        /// Chooses a terraform field as a single integer, using the same search structure as
        /// PlaceBridge. EndOfRound is passed to every legal-move query and to each recursive call,
        /// so every nested call lists moves under the same flag.
        /// </summary>
        public void ChooseTerraformField(Game game, Player player, ITXMMessageManager messageManager, bool EndOfRound)
        {
            // -1 is only a starting value; every path that sends action assigns it first.
            int action = -1;
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                // As in PlaceBridge, a kept tree gets half the thinking time, and its existing
                // root visits are recorded for endEarly.
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2f);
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
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                List<int> actions = BaseAiLogic.AllChooseTerraformFieldActions(gameCopy, player, EndOfRound, true);
                // A single legal field skips the search but still advances or drops the kept tree.
                if (actions.Count == 1)
                {
                    if (tree != null)
                    {
                        // The field's master code takes the game as well as the field id, so it is
                        // computed against the real game here and at the end of the search.
                        int onlyMove = MasterAction.MasterChooseTerraformField(game, actions[0]);
                        if (tree.root.whichSonHadMasterMove(onlyMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(onlyMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(onlyMove);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }
                        if (tree.root == null)
                            tree = null;
                    }
                    normalMessageManager.RequestCompleteChooseInteger(actions[0], player.Id);
                    return;
                }
                ///START TreeSearch

                startNewSearch = false;

                // Uses the same schedule as PlaceBridge: in iteration mode the first check is at
                // 60 percent of iterationLimit plus one, in time mode at 100 root visits.
                int nextCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;

                bool ready = false;
                while (!ready || tree == null)
                {
                    simulationPhase = false;
                    // Each iteration restarts from a copy of the original game, with game and
                    // player rebound to it.
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];
                    //START TreeSearch
                    ChooseTerraformField(gameCopy, player, aiMessageManager, EndOfRound);


                    // Runs simulated commands until the queue is empty before the iteration is
                    // counted.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    // Root visits are counted here, once per iteration, because the backup
                    // closures never hold the root.
                    tree.root.timesVisited++;
                    GameEnded();
                    if (useRave) rave.clearUpdated();
                    if (tree.root.timesVisited >= nextCheck)
                    {
                        ready = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
                    }
                }
                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // pickFrequentChildIntMove returns a field id. It is encoded again to find the
                // root son and to decide whether the branch can be kept for the next decision.
                action = tree.pickFrequentChildIntMove();
                int masteraction = MasterAction.MasterChooseTerraformField(game, action);
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masteraction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(masteraction);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    // Without a kept branch, the RAVE counts are scaled by raveFactorReduction.
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }
                if (tree.root == null)
                    tree = null;
                normalMessageManager.RequestCompleteChooseInteger(action, player.Id);
                ///END TREE SEARCH and enact choice
                return;
            }

            //Beginning of the tree search
            if (tree == null)
            {
                // Root expansion for a new tree: each field id is paired with its master code, and
                // the node is marked as holding integer moves.
                this.tree = new UctTree(exploreC, raveK, useRave, game);
                List<int> actions = BaseAiLogic.AllChooseTerraformFieldActions(game, player, EndOfRound, true);
                if (actions.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");
                List<int> masterList = new List<int>();
                foreach (int act in actions)
                {
                    masterList.Add(MasterAction.MasterChooseTerraformField(game, act));
                }
                tree.root.createIntList(actions, masterList);
                tree.root.legalReturnType = UctNode.MoveReturnType.INT;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }
            if (simulationPhase)
            {
                List<int> actions = BaseAiLogic.AllChooseTerraformFieldActions(game, player, EndOfRound, true);
                // The first move after leaving the tree expands the leaf in currNode; later
                // simulated moves do not.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (actions.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterList = new List<int>();
                    foreach (int act in actions)
                    {
                        masterList.Add(MasterAction.MasterChooseTerraformField(game, act));
                    }
                    currNode.createIntList(actions, masterList);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT;
                }
                //simulation encoproate some greedy choices to simmulate the an experienced opponent
                //with some likelichood a greedy approach is used, so the agent can pick moves more likely that other agents
                int choice = 0;
                // Takes the greedy RAVE pick with probability greedyPercent, otherwise a uniform
                // random field; ties go to the earliest field in the list.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float actionValue = -9999f;

                    for (int i = 0; i < actions.Count; i++)
                    {
                        int masterMove = MasterAction.MasterChooseTerraformField(game, actions[i]);
                        float currValue = rave.raveActionValues[tree.originalPlayerIndex[player.Id], masterMove];
                        if (currValue > actionValue)
                        {
                            actionValue = currValue;
                            choice = i;
                        }
                    }
                }
                else choice = rand.Next(actions.Count);
                action = actions[choice];


                //START Evaluation
                masterMoveChain.Add(MasterAction.MasterChooseTerraformField(game, action));
                // whoMoved and masterMoveChain stay paired by index, one entry per simulated move.
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // Backup closure: updates RAVE for the last pair unless it is already marked, then
                // pops both lists, so the closures must run in reverse order of pushing.
                evaluationActions.Push(() => {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    { rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });
                //END Evaluation

                messageManager.RequestCompleteChooseInteger(actions[choice], player.Id);
            }
            else
            {
                // Checks that the node holds integer moves and that this player is the one to move
                // before reading intFromFather.
                if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
                    throw new Exception("Wrong return type for my legal move list");
                if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                    throw new Exception("Wrong player trying to play!");
                
                bool end = false;
                // Selection by UCT score; end switches the search to simulation and starts empty
                // playout lists.
                currNode = currNode.highestUctSon(tree.exploreC, ref end, raveK, rave, tree.useRave);
                if (end)
                {
                    simulationPhase = true;
                    masterMoveChain = new List<int>();
                    whoMoved = new List<int>();
                }

                action = currNode.intFromFather;

                // Captured because currNode keeps changing before the closure runs.
                UctNode nodecopy = currNode;
                // Backs up the score of the player who picked the move, updates RAVE if unmarked,
                // and walks the shared currNode up one level, stopping at the root.
                evaluationActions.Push(() =>
                {
                    nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                    if(!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);

                    if (currNode != tree.root)
                        currNode = currNode.father;
                });


                messageManager.RequestCompleteChooseInteger(action, player.Id);
            }
        }

        /// <summary>
        /// Chooses the colour to terraform a field into. fieldid, freeshovels and endOfRound are
        /// passed to every legal-move query and to each recursive call, so all nested calls list
        /// colours for the same field and shovel count.
        /// </summary>
        public void ChooseTerraformColor(Game game, Player player, ITXMMessageManager messageManager, int fieldid, int freeshovels, bool endOfRound)
        {
            // FieldColor.None is only a starting value; each path that sends action sets it first.
            FieldColor action = FieldColor.None;
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2f);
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
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                List<FieldColor> actions = BaseAiLogic.AllChooseTerraformColorActions(gameCopy, player, fieldid, freeshovels, endOfRound, true);
                if (actions.Count == 1)
                {
                    if (tree != null)
                    {
                        // The colour's master code is computed from the colour alone, so a colour
                        // maps to the same RAVE entry whichever field is being terraformed.
                        int onlyMove = MasterAction.MasterChooseTerraformColor(actions[0]);
                        if (tree.root.whichSonHadMasterMove(onlyMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(onlyMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(onlyMove);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }
                        if (tree.root == null)
                            tree = null;
                    }
                    normalMessageManager.RequestCompleteChooseColor(actions[0], player.Id);
                    return;
                }
                ///START TreeSearch

                startNewSearch = false;

                // In iteration mode the first check is at 60 percent of the limit plus one; in
                // time mode it comes after 100 root visits.
                int nextCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;

                bool ready = false;
                while (!ready || tree == null)
                {
                    simulationPhase = false;
                    // Every iteration restarts from a fresh copy of the original game, with game
                    // and player pointing at the copy.
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];
                    //START TreeSearch
                    ChooseTerraformColor(gameCopy, player, aiMessageManager, fieldid, freeshovels, endOfRound);


                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    // Counted once per iteration, since no backup closure holds the root.
                    tree.root.timesVisited++;
                    GameEnded();
                    if (useRave) rave.clearUpdated();
                    if (tree.root.timesVisited >= nextCheck)
                    {
                        ready = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
                    }
                }
                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // The most frequently chosen colour at the root is played; its master code locates
                // the son used to decide whether the branch is kept.
                action = tree.pickFrequentChildColorMove();
                int masteraction = MasterAction.MasterChooseTerraformColor(action);
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masteraction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(masteraction);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }
                if (tree.root == null)
                    tree = null;
                normalMessageManager.RequestCompleteChooseColor(action, player.Id);
                ///END TREE SEARCH and enact choice
                return;
            }

            //Beginning of the tree search
            if (tree == null)
            {
                // New tree: the root's sons are colours, marked COLOR so the selection branch
                // reads colorFromFather.
                this.tree = new UctTree(exploreC, raveK, useRave, game);
                List<FieldColor> actions = BaseAiLogic.AllChooseTerraformColorActions(game, player, fieldid, freeshovels, endOfRound, true);
                if (actions.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");
                List<int> masterList = new List<int>();
                foreach (FieldColor act in actions)
                {
                    masterList.Add(MasterAction.MasterChooseTerraformColor(act));
                }
                tree.root.createColorList(actions, masterList);
                tree.root.legalReturnType = UctNode.MoveReturnType.COLOR;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }
            if (simulationPhase)
            {
                List<FieldColor> actions = BaseAiLogic.AllChooseTerraformColorActions(game, player, fieldid, freeshovels, endOfRound, true);
                // An empty whoMoved marks the first move after the leaf, which is expanded here
                // with its legal colours.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (actions.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterList = new List<int>();
                    foreach (FieldColor act in actions)
                    {
                        masterList.Add(MasterAction.MasterChooseTerraformColor(act));
                    }
                    currNode.createColorList(actions, masterList);
                    currNode.legalReturnType = UctNode.MoveReturnType.COLOR;
                }
                //simulation encoproate some greedy choices to simmulate the an experienced opponent
                //with some likelichood a greedy approach is used, so the agent can pick moves more likely that other agents
                int choice = 0;
                // Picks by RAVE value with probability greedyPercent when RAVE is on, otherwise a
                // uniform random colour; the strict comparison keeps the earliest of tied colours.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float actionValue = -9999f;

                    for (int i = 0; i < actions.Count; i++)
                    {
                        int masterMove = MasterAction.MasterChooseTerraformColor(actions[i]);
                        float currValue = rave.raveActionValues[tree.originalPlayerIndex[player.Id], masterMove];
                        if (currValue > actionValue)
                        {
                            actionValue = currValue;
                            choice = i;
                        }
                    }
                }
                else choice = rand.Next(actions.Count);
                action = actions[choice];


                //START Evaluation
                masterMoveChain.Add(MasterAction.MasterChooseTerraformColor(action));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // Updates RAVE for this playout move unless it is already marked, then removes its
                // entries; the closures must run newest first.
                evaluationActions.Push(() => {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                    { rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });
                //END Evaluation

                messageManager.RequestCompleteChooseColor(actions[choice], player.Id);
            }
            else
            {
                // Throws unless the node holds colour moves and it is this player's turn.
                if (currNode.legalReturnType != UctNode.MoveReturnType.COLOR)
                    throw new Exception("Wrong return type for my legal move list");
                if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                    throw new Exception("Wrong player trying to play!");

                bool end = false;
                // end from highestUctSon switches the search to simulation with fresh playout
                // lists.
                currNode = currNode.highestUctSon(tree.exploreC, ref end, raveK, rave, tree.useRave);
                if (end)
                {
                    simulationPhase = true;
                    masterMoveChain = new List<int>();
                    whoMoved = new List<int>();
                }

                action = currNode.colorFromFather;

                UctNode nodecopy = currNode;
                // Same backup as the other selection branches: the node is scored for its mover,
                // RAVE is updated if unmarked, then currNode steps up to its father unless it is
                // the root.
                evaluationActions.Push(() =>
                {
                    nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                    if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                        rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);

                    if (currNode != tree.root)
                        currNode = currNode.father;
                });


                // Sent through the simulated message manager passed into this nested call, not the
                // game's own manager.
                messageManager.RequestCompleteChooseColor(action, player.Id);
            }
        }

    }
}
