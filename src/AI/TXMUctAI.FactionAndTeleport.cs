/*
 * Chooses a faction, a teleport tile, a mermaid city connection tile, or a resource to pay to a
 * chosen cult, by running a UCT tree search with optional RAVE values. Each method works in two
 * modes. A top-level call (startNewSearch true) snapshots the game, answers at once for shortcut
 * or forced cases, and otherwise loops: it copies gameOriginal into gameCopy, calls itself, and
 * drains aiMessageManager until endEarly reports the search is good enough. The nested calls
 * either build the tree root, pick playout moves from RAVE values or at random, or descend by
 * highestUctSon. Each pushes a closure onto evaluationActions that later credits relativeScores to
 * tree nodes and RAVE entries. The shared fields tree, currNode, simulationPhase, whoMoved and
 * masterMoveChain carry state between these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;

namespace garvoVo.Logic.TXM.AI
{
    public partial class TXMUctAI : ItxmAI, garvoVo.BaseLogic.AI.IBaseAi
    {
        /// <summary>
        /// The top-level call sends its final answer through the caller's message manager. Nested
        /// calls made during the search each perform one tree or playout step and answer through
        /// aiMessageManager.
        /// </summary>
        public void ChooseFaction(Game game, Player player, ITXMMessageManager messageManager)
        {
            // This is only a starting value: each path that sends a request assigns faction first.
            FactionType faction = FactionType.None;

            if (startNewSearch)
            {
                // A reused tree gets half of secondsThinkingTime, so 10 seconds gives an endTime 5
                // seconds after startTime. timeZeroIterations keeps the root visits carried over,
                // for example 250, and is passed to endEarly.
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime.Add(TimeSpan.FromSeconds(secondsThinkingTime / 2.0));
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime.Add(thinkingTime);
                    timeZeroIterations = 0;
                }

                // The caller's manager is kept to send the final answer. gameOriginal stays
                // untouched, while every iteration works on gameCopy, which ValueCopy refreshes
                // from it.
                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                // The list is built from the fresh copy, so the shortcut branches below see the
                // same position as the search would.
                List<FactionType> allFactionActions = BaseAiLogic.AllChooseFactionActions(gameCopy, player);

                if (pickRandomFaction)
                {
                    // Uniform random choice among the legal factions, with no search at all.
                    faction = allFactionActions[rand.Next(allFactionActions.Count)];

                    // A kept tree is pruned to the chosen move's subtree only if that son exists
                    // and the next node is again this player's turn. whichSonHadMasterMove returns
                    // -1 when no son matches, which is checked before indexing sons.
                    if (tree != null)//Save this one branch of the tree
                    {
                        int saveAction = MasterAction.MasterChooseFaction(faction);
                        if (tree.root.whichSonHadMasterMove(saveAction) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(saveAction)].toPlay ==
                                    tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(saveAction);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }

                        // If pruning left no root, the whole tree is dropped so the next decision
                        // builds a fresh one.
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }

                    // Shortcut answers go to the caller's manager, not aiMessageManager, and
                    // startNewSearch stays true.
                    normalMessageManager.RequestCompleteChooseFaction(faction, player.Id);
                    return;
                }

                if (pickFactionLikeHuman)
                {
                    // Receives the original game, not the copy, together with manualFactionType.
                    faction = BaseAiLogic.chooseFactionLikeHuman(game, player, allFactionActions, manualFactionType);

                    if (tree != null)//Save this one branch of the tree
                    {
                        int saveAction = MasterAction.MasterChooseFaction(faction);
                        if (tree.root.whichSonHadMasterMove(saveAction) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(saveAction)].toPlay ==
                                    tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(saveAction);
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

                    normalMessageManager.RequestCompleteChooseFaction(faction, player.Id);
                    return;
                }

                // Cleared before the loop so the nested calls skip this block and do single search
                // steps; it is restored once the search ends.
                startNewSearch = false;
                // With useTime the first endEarly check comes after 100 root visits. Otherwise an
                // iterationLimit of 1000 gives (int)(1000*0.6)+1 = 601.
                int ItrCounter = useTime ? 100 : (int)(iterationLimit(gameOriginal)*0.6) + 1;
                bool goodEnough = false;
                // tree may be null on the first pass; the nested call builds it, so the loop
                // body's later uses of tree.root rely on that.
                while (tree == null || !goodEnough)
                {
                    // Each iteration restarts in the tree phase from a fresh copy of the real
                    // game, and player is re-bound to the copy's player object.
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];

                    // This re-entrant call makes one selection step (or one playout move) and
                    // queues its answer on aiMessageManager, which then drives the rest of the
                    // simulated game.
                    ChooseFaction(gameCopy, player, aiMessageManager);

                    // Commands queued by the simulated game are run one at a time until none
                    // remain; RunningCommand gating prevents starting a command while another is
                    // in progress.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                            aiMessageManager.RunNextQueuedCommand();
                    }

                    // The pushed closures update the sons chosen below the root, so the root's own
                    // visit count is raised here once per iteration.
                    tree.root.timesVisited++;

                    GameEnded();

                    // This resets the raveActionUpdated flags that the closures test before
                    // calling updateRave, so they start each iteration unset.
                    if (useRave)
                        rave.clearUpdated();


                    // endEarly is consulted only once root visits reach ItrCounter. It receives
                    // ItrCounter by ref, so it can move the next checkpoint.
                    if (tree.root.timesVisited >= ItrCounter)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref ItrCounter, useTime, timeZeroIterations, startTime, endTime);
                    }
                }

                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // The answer is taken from the finished tree, then mapped back to its master
                // action to find the son to keep.
                faction = tree.pickFrequentChildFactionMove();
                int updateAction = MasterAction.MasterChooseFaction(faction);
                // Same keep-or-discard rule as the shortcut paths. Here the discard path also
                // calls reduceRaveCountsByFactor with raveFactorReduction, which the shortcut
                // paths do not.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(updateAction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(updateAction);
                    currNode = tree.root;
                }

                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }

                if (tree.root == null)
                {
                    tree = null;
                }

                normalMessageManager.RequestCompleteChooseFaction(faction, player.Id);
                return;

            }

            // First nested call after the tree was dropped: the root gets the legal factions plus
            // a parallel list of their master action codes, is tagged FACTION, and belongs to this
            // player's tree index. An empty legal list throws.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<FactionType> ActionList = BaseAiLogic.AllChooseFactionActions(game, player);
                if (ActionList.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");

                List<int> masterActionList = new List<int>();
                foreach (FactionType action in ActionList)
                {
                    masterActionList.Add(MasterAction.MasterChooseFaction(action));
                }

                tree.root.createFactionTypeList(ActionList, masterActionList);
                tree.root.legalReturnType = UctNode.MoveReturnType.FACTION;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }

            // Past the leaf reached by selection no nodes are created or updated; only RAVE
            // statistics record playout moves.
            if (simulationPhase)//When we are in simulation phase we don't care for the nodes in the tree
            {
                List<FactionType> ActionList = BaseAiLogic.AllChooseFactionActions(game, player);

                // An empty whoMoved marks the first playout decision. currNode is then the leaf
                // selection stopped at, and it is expanded here with the legal moves so a later
                // iteration can descend from it.
                if (whoMoved.Count == 0)//Just start of simulation phase
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (ActionList.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActionList = new List<int>();
                    foreach (FactionType action in ActionList)
                    {
                        masterActionList.Add(MasterAction.MasterChooseFaction(action));
                    }

                    currNode.createFactionTypeList(ActionList, masterActionList);
                    currNode.legalReturnType = UctNode.MoveReturnType.FACTION;
                }

                // With probability greedyPercent the move with the highest RAVE value for this
                // player's tree index is taken. The strict > keeps the first of equal values, so
                // [0.2, 0.5, 0.5] picks index 1. Otherwise the pick is uniform.
                int picker = 0;
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float highestVal = -9999;
                    for (int i = 0; i < ActionList.Count; ++i)
                    {
                        int master = MasterAction.MasterChooseFaction(ActionList[i]);
                        float val = rave.raveActionValues[tree.originalPlayerIndex[player.Id],master];
                        if (val > highestVal)
                        {
                            highestVal = val;
                            picker = i;
                        }
                    }
                }
                else
                    picker = rand.Next(ActionList.Count);

                faction = ActionList[picker];
                // The master action and the mover's tree index are recorded so the closure pushed
                // next can credit this playout move in RAVE.
                masterMoveChain.Add(MasterAction.MasterChooseFaction(faction));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // The closure reads whoMoved.Last() and masterMoveChain.Last() when it runs,
                // instead of capturing them now. It pairs with its own move only if the closures
                // run in reverse push order, each removing the entries it used.
                evaluationActions.Push(() =>
                {
                    if (useRave && (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()]))
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                // Playout answers go through the manager passed in, which during a search is
                // aiMessageManager.
                messageManager.RequestCompleteChooseFaction(ActionList[picker], player.Id);
                return;

            }


            // Guards that the node's legal list was built for a faction choice; for example, a
            // node expanded for a teleport tile would throw here.
            if (currNode.legalReturnType != UctNode.MoveReturnType.FACTION)
                throw new Exception("Wrong return type for my legal move list");

            // The node must belong to the player asked to move, mapped through originalPlayerIndex
            // from player Id to tree index.
            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                throw new Exception("Wrong player trying to play!");


            bool performedPlayoutMove = false;

            //This is the main select of a move (goes until a unexplored node is found, and then start transition to
            //simulation phase)
            //Important to remeber that the move which leads to a new play out move will not be put on the master action stack.
            currNode = currNode.highestUctSon(tree.exploreC, ref performedPlayoutMove, raveK, rave, tree.useRave);
            // The chosen son carries the faction that leads to it.
            faction = currNode.factionTypeFromFather;

            // When selection reached an unexplored move, later decisions switch to playout, and
            // the fresh lists make whoMoved.Count zero for the first playout decision.
            if (performedPlayoutMove)
            {
                simulationPhase = true;
                masterMoveChain = new List<int>();
                whoMoved = new List<int>();
            }

            // A local copy is captured because the currNode field is reassigned by later steps and
            // by other closures, while this closure must update the node chosen here.
            UctNode nodecopy = currNode;
            evaluationActions.Push(() =>
            {
                // The node is credited with the relative score of whoever picked the move leading
                // to it. Its RAVE entry is updated only if not yet flagged this iteration.
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }

                // Backing up walks currNode toward the root, one father per closure, and stops at
                // the root.
                if (currNode != tree.root)
                {
                    currNode = currNode.father;
                }
            });
            messageManager.RequestCompleteChooseFaction(faction, player.Id);
        }

        /// <summary>
        /// Same two-mode search as the faction choice, but over legal teleport tiles, answered as
        /// integers with ChooseInteger requests. The first call runs the search; nested calls each
        /// do one step.
        /// </summary>
        public void Teleport(Game game, Player player, ITXMMessageManager messageManager)
        {
            // This is only a starting value: each path that sends a request assigns tile first or
            // sends a list entry.
            int tile = -1;

            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    // Reused tree: half of secondsThinkingTime, with the inherited root visits
                    // noted for endEarly. Fresh tree: the full thinkingTime.
                    endTime = startTime.Add(TimeSpan.FromSeconds(secondsThinkingTime / 2.0));
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime.Add(thinkingTime);
                    timeZeroIterations = 0;
                }

                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                // Teleport master action codes depend on the game (MasterTeleport takes it), so
                // the codes are always computed against the game current at that point.
                List<int> allTeleportActions = BaseAiLogic.AllTeleportActions(gameCopy, player);

                // Exactly one legal tile is sent without searching. An empty list does not match
                // this case; the search then runs, and a nested call that must build a new tree
                // throws on the empty list.
                if (allTeleportActions.Count == 1)//forced move (don't look)
                {
                    // Pruning to the forced tile's subtree follows the same rule: the son must
                    // exist and the next node must again be this player's turn, or the tree is cut
                    // with -1.
                    if (tree != null)//Save this one branch of the tree
                    {
                        int saveAction = MasterAction.MasterTeleport(game, allTeleportActions[0]);
                        if (tree.root.whichSonHadMasterMove(saveAction) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(saveAction)].toPlay ==
                                    tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(saveAction);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);
                        }

                        // A null root after pruning means nothing was kept, so tree is cleared and
                        // rebuilt on the next search.
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }

                    normalMessageManager.RequestCompleteChooseInteger(allTeleportActions[0], player.Id);
                    return;
                }

                // Nested calls must see false here, otherwise each would start its own search
                // loop.
                startNewSearch = false;
                // For example, with useTime false and an iterationLimit of 200, the first endEarly
                // check comes at (int)120.0+1 = 121 root visits.
                int ItrCounter = useTime ? 100 : (int)(iterationLimit(gameOriginal)*0.6) + 1;
                bool goodEnough = false;
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    // Each iteration starts from a fresh value copy, so moves played in the
                    // previous simulation are gone.
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];

                    Teleport(gameCopy, player, aiMessageManager);
                    // Runs the simulated game forward until no queued command is left.
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                            aiMessageManager.RunNextQueuedCommand();
                    }

                    // Once per iteration: the root has no closure of its own updating it.
                    tree.root.timesVisited++;

                    GameEnded();

                    if (useRave)
                        rave.clearUpdated();


                    // endEarly may lower or raise ItrCounter through ref before the next check.
                    if (tree.root.timesVisited >= ItrCounter)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref ItrCounter, useTime, timeZeroIterations, startTime, endTime);
                    }
                }

                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // The tile is read from the tree's root sons; the game is reset to gameOriginal
                // first, so MasterTeleport maps it against the real position.
                tile = tree.pickFrequentChildIntMove();
                int updateAction = MasterAction.MasterTeleport(game, tile);
                // Keep the subtree only if our own decision comes next; otherwise cut the tree and
                // call reduceRaveCountsByFactor with raveFactorReduction.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(updateAction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(updateAction);
                    currNode = tree.root;
                }

                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }

                if (tree.root == null)
                {
                    tree = null;
                }

                normalMessageManager.RequestCompleteChooseInteger(tile, player.Id);
                return;

            }

            // Builds a root whose sons are the legal tiles, with master codes at the same
            // positions, tagged INT for this player.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<int> ActionList = BaseAiLogic.AllTeleportActions(game, player);
                if (ActionList.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");

                List<int> masterActionList = new List<int>();
                foreach (int action in ActionList)
                {
                    masterActionList.Add(MasterAction.MasterTeleport(game, action));
                }

                tree.root.createIntList(ActionList, masterActionList);
                tree.root.legalReturnType = UctNode.MoveReturnType.INT;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }

            // Playout step: the legal tiles are taken from the simulated game; tree nodes below
            // the leaf are neither read nor created.
            if (simulationPhase)//When we are in simulation phase we don't care for the nodes in the tree
            {
                List<int> ActionList = BaseAiLogic.AllTeleportActions(game, player);

                // The first playout decision expands the selected leaf, so its toPlay and legal
                // list match this player and position.
                if (whoMoved.Count == 0)//Just start of simulation phase
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (ActionList.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActionList = new List<int>();
                    foreach (int action in ActionList)
                    {
                        masterActionList.Add(MasterAction.MasterTeleport(game, action));
                    }

                    currNode.createIntList(ActionList, masterActionList);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT;
                }

                // RAVE-greedy with probability greedyPercent, else uniform. The -9999 start lets
                // any real value win, and ties keep the earliest tile.
                int picker = 0;
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float highestVal = -9999;
                    for (int i = 0; i < ActionList.Count; ++i)
                    {
                        int master = MasterAction.MasterTeleport(game, ActionList[i]);
                        float val = rave.raveActionValues[tree.originalPlayerIndex[player.Id], master];
                        if (val > highestVal)
                        {
                            highestVal = val;
                            picker = i;
                        }
                    }
                }
                else
                    picker = rand.Next(ActionList.Count);

                tile = ActionList[picker];
                // Mover and master code are appended for the RAVE-crediting closure.
                masterMoveChain.Add(MasterAction.MasterTeleport(game, tile));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // Undone in reverse order: each closure credits and then removes the last recorded
                // move.
                evaluationActions.Push(() =>
                {
                    if (useRave && (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()]))
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseInteger(ActionList[picker], player.Id);
                return;

            }


            // The node's legal list must hold integer moves; a FACTION or RESOURCE node throws.
            if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
                throw new Exception("Wrong return type for my legal move list");

            // A mismatch means the tree's turn order differs from the simulated game's.
            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                throw new Exception("Wrong player trying to play!");


            bool performedPlayoutMove = false;

            //This is the main select of a move (goes until a unexplored node is found, and then start transition to
            //simulation phase)
            //Important to remeber that the move which leads to a new play out move will not be put on the master action stack.
            currNode = currNode.highestUctSon(tree.exploreC, ref performedPlayoutMove, raveK, rave, tree.useRave);
            // The tile comes from the selected son.
            tile = currNode.intFromFather;

            // Switching to playout resets both lists, which gives the next decision the
            // whoMoved.Count zero marker.
            if (performedPlayoutMove)
            {
                simulationPhase = true;
                masterMoveChain = new List<int>();
                whoMoved = new List<int>();
            }

            // Captured as a local so the closure keeps this node even after currNode moves on.
            UctNode nodecopy = currNode;
            evaluationActions.Push(() =>
            {
                // Score index comes from whoPickedMove, not from toPlay of the node itself.
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }

                // Steps currNode back by one parent per closure, never above the root.
                if (currNode != tree.root)
                {
                    currNode = currNode.father;
                }
            });

            messageManager.RequestCompleteChooseInteger(tile, player.Id);
        }

        /// <summary>
        /// Same search structure as teleport, but over mermaid city connection tiles, with master
        /// codes from MasterMermaidCityConnection and answers sent as integers.
        /// </summary>
        public void MermaidCityConnection(Game game, Player player, ITXMMessageManager messageManager)
        {
            int tile = -1;

            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    // A reused tree gets secondsThinkingTime / 2, a new tree the full
                    // thinkingTime.
                    endTime = startTime.Add(TimeSpan.FromSeconds(secondsThinkingTime / 2.0));
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime.Add(thinkingTime);
                    timeZeroIterations = 0;
                }

                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                // Legal connections are read from the fresh copy.
                List<int> allMermaidCityConnectionActions = BaseAiLogic.AllMermaidCityConnectionActions(gameCopy, player);

                // One option is played directly; zero options fall through to the search.
                if (allMermaidCityConnectionActions.Count == 1)//forced move (don't look)
                {
                    // Prune to the forced move's subtree when it exists and is again this player's
                    // turn; otherwise cut, and drop the tree if no root remains.
                    if (tree != null)//Save this one branch of the tree
                    {
                        int saveAction = MasterAction.MasterMermaidCityConnection(game, allMermaidCityConnectionActions[0]);
                        if (tree.root.whichSonHadMasterMove(saveAction) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(saveAction)].toPlay ==
                                    tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(saveAction);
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

                    normalMessageManager.RequestCompleteChooseInteger(allMermaidCityConnectionActions[0], player.Id);
                    return;
                }

                // Blocks recursion into this setup during the nested calls.
                startNewSearch = false;
                // Same checkpoint rule: 100 under useTime, else 60% of iterationLimit plus one.
                int ItrCounter = useTime ? 100 : (int)(iterationLimit(gameOriginal)*0.6) + 1;
                bool goodEnough = false;
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];

                    // One selection or playout step through aiMessageManager on the copy.
                    MermaidCityConnection(gameCopy, player, aiMessageManager);
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                            aiMessageManager.RunNextQueuedCommand();
                    }

                    // Root visits drive both the endEarly threshold and timeZeroIterations on the
                    // next search.
                    tree.root.timesVisited++;

                    GameEnded();

                    // Resets the per-iteration RAVE flags before the next simulation.
                    if (useRave)
                        rave.clearUpdated();


                    if (tree.root.timesVisited >= ItrCounter)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref ItrCounter, useTime, timeZeroIterations, startTime, endTime);
                    }
                }

                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // The tile is taken from the finished tree, and its master code is computed
                // against gameOriginal.
                tile = tree.pickFrequentChildIntMove();
                int updateAction = MasterAction.MasterMermaidCityConnection(game, tile);
                // The RAVE count reduction happens only when the subtree cannot be kept.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(updateAction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(updateAction);
                    currNode = tree.root;
                }

                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }

                if (tree.root == null)
                {
                    tree = null;
                }

                normalMessageManager.RequestCompleteChooseInteger(tile, player.Id);
                return;

            }

            // New root expanded with legal connections as INT moves for this player; an empty list
            // throws.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<int> ActionList = BaseAiLogic.AllMermaidCityConnectionActions(game, player);
                if (ActionList.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");

                List<int> masterActionList = new List<int>();
                foreach (int action in ActionList)
                {
                    masterActionList.Add(MasterAction.MasterMermaidCityConnection(game, action));
                }

                tree.root.createIntList(ActionList, masterActionList);
                tree.root.legalReturnType = UctNode.MoveReturnType.INT;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }

            // Playout phase: RAVE statistics only, no tree updates below the leaf.
            if (simulationPhase)//When we are in simulation phase we don't care for the nodes in the tree
            {
                List<int> ActionList = BaseAiLogic.AllMermaidCityConnectionActions(game, player);

                // Expands the leaf on the first playout decision after selection.
                if (whoMoved.Count == 0)//Just start of simulation phase
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (ActionList.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActionList = new List<int>();
                    foreach (int action in ActionList)
                    {
                        masterActionList.Add(MasterAction.MasterMermaidCityConnection(game, action));
                    }

                    currNode.createIntList(ActionList, masterActionList);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT;
                }

                // Greedy RAVE choice with probability greedyPercent, otherwise a uniform random
                // index.
                int picker = 0;
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float highestVal = -9999;
                    for (int i = 0; i < ActionList.Count; ++i)
                    {
                        int master = MasterAction.MasterMermaidCityConnection(game, ActionList[i]);
                        float val = rave.raveActionValues[tree.originalPlayerIndex[player.Id], master];
                        if (val > highestVal)
                        {
                            highestVal = val;
                            picker = i;
                        }
                    }
                }
                else
                    picker = rand.Next(ActionList.Count);

                tile = ActionList[picker];
                masterMoveChain.Add(MasterAction.MasterMermaidCityConnection(game, tile));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // Credits RAVE once per mover and action per iteration, then pops the recorded
                // pair.
                evaluationActions.Push(() =>
                {
                    if (useRave && (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()]))
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseInteger(ActionList[picker], player.Id);
                return;

            }


            // Legal list type and mover must match the node, or the tree and simulated game have
            // diverged.
            if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
                throw new Exception("Wrong return type for my legal move list");

            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                throw new Exception("Wrong player trying to play!");


            bool performedPlayoutMove = false;

            //This is the main select of a move (goes until a unexplored node is found, and then start transition to
            //simulation phase)
            //Important to remeber that the move which leads to a new play out move will not be put on the master action stack.
            currNode = currNode.highestUctSon(tree.exploreC, ref performedPlayoutMove, raveK, rave, tree.useRave);
            tile = currNode.intFromFather;

            if (performedPlayoutMove)
            {
                simulationPhase = true;
                masterMoveChain = new List<int>();
                whoMoved = new List<int>();
            }

            // The local keeps this step's node for the closure.
            UctNode nodecopy = currNode;
            evaluationActions.Push(() =>
                {
                    nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                    if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                    {
                        rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                    }

                    // Moves currNode up one level when the closure runs, stopping at the root.
                    if (currNode != tree.root)
                    {
                        currNode = currNode.father;
                    }
                });

            messageManager.RequestCompleteChooseInteger(tile, player.Id);
        }

        /// <summary>
        /// Chooses which resource pays a cult cost, through the same search structure. The answer
        /// goes out as a ChooseRessource request.
        /// </summary>
        public void PayChosenCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            // Read on every call, top-level or nested, from the game passed in. If the pending
            // action is not a PayChosenCultAction, the cast throws InvalidCastException.
            int amount = ((PayChosenCultAction)game.RoundDescription.ActionToComplete).Amount;
            RessourceType resource;

            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    // Half of secondsThinkingTime when continuing with a kept tree, else
                    // thinkingTime.
                    endTime = startTime.Add(TimeSpan.FromSeconds(secondsThinkingTime / 2.0));
                    timeZeroIterations = tree.root.timesVisited;
                }
                else
                {
                    endTime = startTime.Add(thinkingTime);
                    timeZeroIterations = 0;
                }

                normalMessageManager = messageManager;
                gameOriginal = game;
                evaluationPlayer = player.Id;
                gameOriginal.ValueCopy(gameCopy);
                aiMessageManager.Ai = this;

                // Options depend on amount as well as on the player.
                List<RessourceType> allPayChosenCultActions = BaseAiLogic.AllPayChosenCultActions(gameCopy, player, amount);

                // A single payable resource is sent without searching; an empty list goes to the
                // search.
                if (allPayChosenCultActions.Count == 1)//forced move (don't look)
                {
                    // Keep the forced resource's subtree only if it exists and our turn follows;
                    // otherwise cut, and clear the tree if the root is gone.
                    if (tree != null)//Save this one branch of the tree
                    {
                        int saveAction = MasterAction.MasterPayChosenCult(allPayChosenCultActions[0]);
                        if (tree.root.whichSonHadMasterMove(saveAction) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(saveAction)].toPlay ==
                                    tree.originalPlayerIndex[evaluationPlayer])
                        {
                            tree.saveOneBranch(saveAction);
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

                    normalMessageManager.RequestCompleteChooseRessource(allPayChosenCultActions[0], player.Id);
                    return;
                }

                // Nested calls see false and take the single-step paths below.
                startNewSearch = false;
                // For example, with useTime false and an iterationLimit of 50, the first check
                // comes at (int)30.0+1 = 31 visits.
                int ItrCounter = useTime ? 100 : (int)(iterationLimit(gameOriginal)*0.6) + 1;
                bool goodEnough = false;
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;
                    player = game.Players[evaluationPlayer];

                    // Each nested call re-reads amount from gameCopy's round description.
                    PayChosenCult(gameCopy, player, aiMessageManager);
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                            aiMessageManager.RunNextQueuedCommand();
                    }

                    // The root is counted here, since closures update only the nodes beneath it.
                    tree.root.timesVisited++;

                    GameEnded();

                    if (useRave)
                        rave.clearUpdated();


                    if (tree.root.timesVisited >= ItrCounter)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref ItrCounter, useTime, timeZeroIterations, startTime, endTime);
                    }
                }

                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];
                // The resource comes from the finished tree; it is mapped to its master code to
                // find the son to keep.
                resource = tree.pickFrequentChildResourceMove();
                int updateAction = MasterAction.MasterPayChosenCult(resource);
                // Discarding the tree here also calls reduceRaveCountsByFactor with
                // raveFactorReduction.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(updateAction)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
                {
                    tree.saveOneBranch(updateAction);
                    currNode = tree.root;
                }

                else
                {
                    tree.saveOneBranch(-1);
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }

                if (tree.root == null)
                {
                    tree = null;
                }

                normalMessageManager.RequestCompleteChooseRessource(resource, player.Id);
                return;

            }

            // New root with the payable resources and their master codes, tagged RESOURCE for this
            // player.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK, useRave, game);
                List<RessourceType> ActionList = BaseAiLogic.AllPayChosenCultActions(game, player, amount);
                if (ActionList.Count == 0)
                    throw new Exception("I don't see any legal moves for me to play!");

                List<int> masterActionList = new List<int>();
                foreach (RessourceType action in ActionList)
                {
                    masterActionList.Add(MasterAction.MasterPayChosenCult(action));
                }

                tree.root.createResourceTypeList(ActionList, masterActionList);
                tree.root.legalReturnType = UctNode.MoveReturnType.RESOURCE;
                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }

            // Playout step on the simulated game, with no tree node updates.
            if (simulationPhase)//When we are in simulation phase we don't care for the nodes in the tree
            {
                List<RessourceType> ActionList = BaseAiLogic.AllPayChosenCultActions(game, player, amount);

                // On the first playout decision the leaf reached by selection is expanded with
                // these resources.
                if (whoMoved.Count == 0)//Just start of simulation phase
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (ActionList.Count == 0)
                        throw new Exception("I don't see any legal moves for me to play!");

                    List<int> masterActionList = new List<int>();
                    foreach (RessourceType action in ActionList)
                    {
                        masterActionList.Add(MasterAction.MasterPayChosenCult(action));
                    }

                    currNode.createResourceTypeList(ActionList, masterActionList);
                    currNode.legalReturnType = UctNode.MoveReturnType.RESOURCE;
                }

                // Greedy RAVE pick with probability greedyPercent; equal values keep the earliest
                // resource.
                int picker = 0;
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float highestVal = -9999;
                    for (int i = 0; i < ActionList.Count; ++i)
                    {
                        int master = MasterAction.MasterPayChosenCult(ActionList[i]);
                        float val = rave.raveActionValues[tree.originalPlayerIndex[player.Id], master];
                        if (val > highestVal)
                        {
                            highestVal = val;
                            picker = i;
                        }
                    }
                }
                else
                    picker = rand.Next(ActionList.Count);

                // Records the playout move so its closure can credit RAVE later.
                resource = ActionList[picker];
                masterMoveChain.Add(MasterAction.MasterPayChosenCult(resource));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);
                // Pairs with the entries appended just above when closures run in reverse push
                // order.
                evaluationActions.Push(() =>
                {
                    if (useRave && (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()]))
                    {
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    }

                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseRessource(ActionList[picker], player.Id);
                return;

            }


            // The node must have been expanded for a resource choice.
            if (currNode.legalReturnType != UctNode.MoveReturnType.RESOURCE)
                throw new Exception("Wrong return type for my legal move list");

            // The node's toPlay must match this player's tree index.
            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
                throw new Exception("Wrong player trying to play!");


            bool performedPlayoutMove = false;

            //This is the main select of a move (goes until a unexplored node is found, and then start transition to
            //simulation phase)
            //Important to remeber that the move which leads to a new play out move will not be put on the master action stack.
            currNode = currNode.highestUctSon(tree.exploreC, ref performedPlayoutMove, raveK, rave, tree.useRave);
            // The selected son carries the resource leading to it.
            resource = currNode.resourceTypeFromFather;

            // The playout starts here with empty move lists.
            if (performedPlayoutMove)
            {
                simulationPhase = true;
                masterMoveChain = new List<int>();
                whoMoved = new List<int>();
            }

            // Captured locally so backing up credits this node even after currNode changes.
            UctNode nodecopy = currNode;
            evaluationActions.Push(() =>
            {
                // Relative score of the mover updates value and visit counts; RAVE is updated once
                // per iteration for the pair.
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }

                // Moves currNode up one father per closure, never past the root.
                if (currNode != tree.root)
                {
                    currNode = currNode.father;
                }
            });

            messageManager.RequestCompleteChooseRessource(resource, player.Id);
        }
    }
}
