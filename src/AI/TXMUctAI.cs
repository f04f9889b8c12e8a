/*
 * Chooses moves for an AI player by Monte Carlo tree search, using UCT selection and RAVE action
 * statistics, for three integer- or color-valued decisions: a vulcan color, a free house placement
 * and a scroll exchange. Each decision method plays two roles. Called with startNewSearch set, it
 * copies the live game into gameCopy and re-enters itself through aiMessageManager once per
 * playout. On those inner calls it either descends the tree by UCT or, once it has left the tree,
 * rolls out moves at random or by RAVE preference. Every playout move pushes a closure on
 * evaluationActions that records the playout's relativeScores into node and RAVE statistics. After
 * the search, the chosen root move is sent through the caller's message manager, and the matching
 * subtree may be kept for the next decision.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.AI.Neural_Network;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.AI
{
    public partial class TXMUctAI : ItxmAI, IBaseAi
    {
        /// <summary>
        /// Random source taken from the game given to the constructor; used both for the
        /// greedy-or-random coin and for uniform rollout picks.
        /// </summary>
        CoreClrRandom rand;
        /// <summary>
        /// Message manager from the top-level call. Only the final choice goes through it, while
        /// playout moves go through aiMessageManager.
        /// </summary>
        ITXMMessageManager normalMessageManager;
        /// <summary>
        /// True once the current playout has left the tree, so each later decision is rolled out
        /// instead of chosen by UCT; reset to false at the start of every playout.
        /// </summary>
        bool simulationPhase;
        /// <summary>
        /// Search tree, kept between real decisions when the chosen move's son belongs to this
        /// player; null means the next search builds a new root.
        /// </summary>
        UctTree tree;
        /// <summary>
        /// Node the current playout has reached; the tree-phase closures move it back up one father
        /// per closure.
        /// </summary>
        UctNode currNode;
        public RAVE rave;
        /// <summary>
        /// Master move ids of the rollout moves, kept parallel to whoMoved, which holds the mover's
        /// player index for each. Both are recreated on entering simulation and trimmed from the
        /// end by the rollout closures.
        /// </summary>
        List<Int32> masterMoveChain;
        List<Int32> whoMoved;
        /// <summary>
        /// Base playout budget; iterationLimit scales it by round.
        /// </summary>
        int maxIterations;
        public bool variantSetup;
        bool pickRandomFaction;
        bool alreadyScored;
        bool useEvalFunction;
        bool useNN;
        public bool trainNet;
        /// <summary>
        /// Passed to tree.endEarly with startTime and endTime; it also makes the first endEarly
        /// check come at 100 playouts instead of a share of the budget.
        /// </summary>
        bool useTime;
        double secondsThinkingTime;
        TimeSpan thinkingTime;
        DateTime endTime;
        DateTime startTime;
        /// <summary>
        /// Root visit count when the search started. It is nonzero when a kept subtree already
        /// carries visits, and it is passed to endEarly.
        /// </summary>
        int timeZeroIterations;
        Guid evaluationPlayer;
        /// <summary>
        /// One reusable game object; the live game is value-copied into it before every playout so
        /// each playout starts from the real position.
        /// </summary>
        Game gameCopy;
        /// <summary>
        /// Live game from the top-level call; playouts run on gameCopy, and this object is only
        /// read here.
        /// </summary>
        Game gameOriginal;
        /// <summary>
        /// Collects the commands issued during playouts in its own queue, which the search loop
        /// drains.
        /// </summary>
        AIMessageManager aiMessageManager = new AIMessageManager();

        /// <summary>
        /// True between searches. It is cleared while a search runs so that the recursive calls
        /// take the inner branches, and set back before the answer is sent.
        /// </summary>
        bool startNewSearch = true;
        public float exploreC = 40;
        public float raveK = 30;
        public bool useRave = true;
        double raveFactorReduction = .5; //halve the rave action counts every time we play for real


        bool pickFactionLikeHuman = true;

        /// <summary>
        /// Chance that a rollout move takes the action with the best RAVE value instead of a
        /// uniform random one; it applies only when useRave is set.
        /// </summary>
        float greedyPercent = .5f;

        int[] minimumCosts = new int[2] { 0, 0 };

        Guid strongestOpponent = Guid.Empty;
        float[] relativeScores = new float[5] { 0, 0, 0, 0, 0 }; //relative scores for each player index. these are rescaled to 0-1

        /// <summary>
        /// LIFO stack of closures, one per playout move. Each closure needs those pushed after it
        /// to have run first, because it reads the last entries of whoMoved and masterMoveChain or
        /// climbs currNode one level.
        /// </summary>
        Stack<Action> evaluationActions = new Stack<Action>();

        /// <summary>
        /// Shared with the RAVE instance created in the constructor.
        /// </summary>
        Dictionary<int, int> bridgeIndexDict = new Dictionary<int, int>();

        FactionType manualFactionType = FactionType.None;

        /// <summary>
        /// Sets the search parameters, builds a RAVE table adjusted by modifyStartingRave and
        /// initializes the reusable gameCopy. With useEvalFunction set, the budget becomes five
        /// times iterations. With useNN set and no network yet in evalNet[0], five networks with
        /// layer sizes 138 and 1 and tanh squashing are built, one per player index, each loaded
        /// from a CSV whose name ends in that index.
        /// </summary>
        public TXMUctAI(bool testConfig, Game game, int iterations,bool useThinkingTime, double thinkingTimeInSeconds, FactionType manualFactionType)
        {
            this.manualFactionType = manualFactionType;
            variantSetup = testConfig;
            maxIterations = iterations;

            rand = game.RandGenerator;
            rave = new RAVE(game, bridgeIndexDict);
            modifyStartingRave(rave, game);
            aiMessageManager.ToggleVerboseMode(false);
            if (useEvalFunction)
            {
                maxIterations *= 5;
            }

            useTime = useThinkingTime;
            secondsThinkingTime = thinkingTimeInSeconds;
            thinkingTime = TimeSpan.FromSeconds(secondsThinkingTime);
            gameCopy = new Game();
            gameCopy.Initialize();
            if (useNN && evalNet[0] == null)
            {
                for (int i = 0; i < 5; i++)
                {
                    int[] layers = { 138, 1 };
                    float[] alphas = { 0.0002f }; //learning rate
                    NNNeuron.SQUASHING[] actiFuncs = {  NNNeuron.SQUASHING.LECUN_TANH,
                                                        NNNeuron.SQUASHING.LECUN_TANH,};
                    String path = @"..\..\..\..\..\Logic\Games\garvoVo.Logic.TXM\Assets\AI\RI" + i.ToString() + ".csv";
                    evalNet[i] = new NeuralNet(false, 0, layers, alphas, actiFuncs, path, rand, false);
                }

            }
        }

        /* Choose Vulcan Color 
      If there's only one move available I can pick that right away.
      Otherwise I will ask the monte carlo part to look closer for me.
  */

        /*** some helpful functions of UCT go here that might be useful for all uct calls ***/

        int iterationLimit(Game game)
        {
            // Grows the budget as rounds pass by dividing by 6 minus the round index, with a
            // negative index treated as 0. With maxIterations 1000, round 0 gives 1000, round 3
            // gives 6000 / 3 = 2000 and round 5 gives 6000; in round 5 with useEvalFunction that
            // is cut to 2000. Integer division truncates.
            int iters = maxIterations * 6 / (6 - Math.Max(game.RoundIndex, 0));
            if (useEvalFunction && game.RoundIndex == 5) iters /= 3; //keep the last round within the time limit
            return iters;
        }




        //can perform the below master actions: ChooseVulcanColor,
        public void ChooseVulcanColor(Game game,
                                       Player player,
                                       ITXMMessageManager messageManager)
        {



            // One method serves as the real-game entry point and as the per-step handler inside
            // playouts. The branch taken is decided in order by startNewSearch, a null tree,
            // simulationPhase and otherwise tree descent.
            FieldColor t = FieldColor.None; //*** what you need here ***

            // Top-level call: set a deadline, snapshot the game and run playouts until endEarly is
            // satisfied. A reused tree gets half the thinking time, and its existing root visits
            // are recorded.
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2.0);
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

                // Legal moves are listed on gameCopy, which has just been refreshed from the live
                // game.
                var allChooseVulcanColorActions = BaseAiLogic.AllChooseVulcanColorActions(gameCopy, player);
                // A single legal move needs no search. The tree is still advanced so that later
                // decisions can reuse it.
                if (allChooseVulcanColorActions.Count == 1)
                {
                    if (tree != null)
                    {
                        Int32 masterMove = MasterAction.MasterChooseVulcanColor(allChooseVulcanColorActions[0]);
                        // The matching root son is kept only if it exists and is this player's own
                        // node; otherwise saveOneBranch gets -1. If the root is null afterwards,
                        // the whole tree is dropped so the next search builds a fresh one.
                        if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])//so long as the player is not a simulation player
                        {
                            tree.saveOneBranch(masterMove);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);//to ensure correctness
                        }
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }
                    normalMessageManager.RequestCompleteChooseColor(allChooseVulcanColorActions[0], player.Id);
                    return;
                }
                // Cleared before recursing so the inner call below builds or walks the tree
                // instead of starting another search.
                startNewSearch = false;

                // Without a time limit, the first endEarly check waits until 60% of the budget: a
                // limit of 1000 gives 601. With a time limit it starts at 100 playouts. endEarly
                // can move nextCheck later through its ref argument.
                int nextCheck = useTime ? 100 : (Int32)(iterationLimit(gameOriginal) * .6) + 1;
                bool goodEnough = false;
                // Runs at least once when there is no tree yet, since the first inner call creates
                // it.
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    // Each playout restarts from a fresh copy of the live position. game and
                    // player are rebound to the copy so the recursive call works on it.
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;

                    player = game.Players[evaluationPlayer];
                    // Recursive call with startNewSearch false. It makes the playout's first move
                    // and queues the reply on aiMessageManager.
                    ChooseVulcanColor(gameCopy, player, aiMessageManager);

                    //keep evaluating commands until the game ends and we're in the evaluation phase
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        // Queued commands run one at a time, and a command already running is not
                        // restarted; later decisions reached by these commands arrive here with
                        // startNewSearch still false.
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    // Counts the playout at the root. After GameEnded, the RAVE updated flags are
                    // cleared so that each player-action pair gets at most one RAVE update per
                    // playout.
                    tree.root.timesVisited++;
                    GameEnded();
                    if (useRave)
                    {
                        rave.clearUpdated();
                    }
                    // endEarly is consulted only once the root has reached nextCheck visits.
                    if (tree.root.timesVisited >= nextCheck)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
                    }
                }
                // Restored before replying so the next real decision starts a new search. game and
                // player are rebound to the live game for the reply.
                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // The answer is the color that pickFrequentChildColorMove returns from the root's
                // sons.
                t = tree.pickFrequentChildColorMove();
                Int32 masterMove2 = MasterAction.MasterChooseVulcanColor(t);
                // The son lookup has no -1 guard, so the picked move must be one of the root's
                // sons. If that son is this player's node, its subtree is kept; otherwise nothing
                // is kept, and RAVE counts are scaled by raveFactorReduction, halving them at .5.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterMove2)].toPlay == tree.originalPlayerIndex[evaluationPlayer])//so long as the player is not a simulation player
                {
                    tree.saveOneBranch(masterMove2);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);//to ensure correctness
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }
                if (tree.root == null)
                {
                    tree = null;
                }
                normalMessageManager.RequestCompleteChooseColor(t, player.Id);
                return;

            }

            // First inner call with no kept tree: builds the root from the current legal moves,
            // each paired with its master move id, and marks it as played by this player.
            if (tree == null)
            {
                tree = new UctTree(exploreC, raveK,useRave,game);

                var allChooseVulcanColorActions = BaseAiLogic.AllChooseVulcanColorActions(game, player);
                if (allChooseVulcanColorActions.Count == 0)
                {
                    throw new Exception("I don't see any legal moves for me to play!");
                }

                var legalMasterMoves = new List<Int32>();
                foreach (var action in allChooseVulcanColorActions)
                {
                    legalMasterMoves.Add(MasterAction.MasterChooseVulcanColor(action));
                }
                tree.root.createColorList(allChooseVulcanColorActions, legalMasterMoves);
                tree.root.legalReturnType = UctNode.MoveReturnType.COLOR;

                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }



            //if we're in the simulation phase, randomly roll legal moves
            if (simulationPhase)
            {
                // Rollout step: no tree descent, just a legal move chosen for this player in the
                // current copy.
                var allChooseVulcanColorActions = BaseAiLogic.AllChooseVulcanColorActions(game, player);

                // The first rollout decision is made at the node selection just reached. That node
                // gets its own legal move list and player, so a later playout can descend through
                // it.
                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (allChooseVulcanColorActions.Count == 0)
                    {
                        throw new Exception("I don't see any legal moves for me to play!");
                    }

                    var legalMasterMoves = new List<Int32>();
                    foreach (var action in allChooseVulcanColorActions)
                    {
                        legalMasterMoves.Add(MasterAction.MasterChooseVulcanColor(action));
                    }
                    currNode.createColorList(allChooseVulcanColorActions, legalMasterMoves);
                    currNode.legalReturnType = UctNode.MoveReturnType.COLOR;
                }


                Int32 rIndex = 0;
                // With probability greedyPercent, take the action with the highest RAVE value for
                // this player, with ties keeping the earliest; otherwise pick uniformly. maxRave
                // starts at -9999, so if no value exceeds it the first action is used.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float maxRave = -9999;
                    for (Int32 j = 0; j < allChooseVulcanColorActions.Count; j++)
                    {
                        var cmAction = MasterAction.MasterChooseVulcanColor(allChooseVulcanColorActions[j]);
                        var value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], cmAction];
                        if (value > maxRave)
                        {
                            maxRave = value;
                            rIndex = j;
                        }
                    }
                }
                else
                {
                    rIndex = rand.Next(allChooseVulcanColorActions.Count);
                }
                t = allChooseVulcanColorActions[rIndex];

                // The move and its player are appended so that the closure below can credit them.
                masterMoveChain.Add(MasterAction.MasterChooseVulcanColor(t));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                // When run, credits the last recorded move in RAVE with its player's relative
                // score, unless that pair was already updated this playout, and then pops both
                // lists. It reads Last(), so closures must run in reverse push order.
                evaluationActions.Push(() =>
                {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseColor(allChooseVulcanColorActions[rIndex], player.Id);
                return;
            }

            // In tree descent the current node must hold color moves for this player; otherwise
            // the tree is out of step with the game and the search stops with an exception.
            if (currNode.legalReturnType != UctNode.MoveReturnType.COLOR)
            {
                throw new Exception("Wrong return type for my legal move list");
            }

            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
            {
                throw new Exception("Wrong player trying to play!");
            }


            Boolean goIntoSimulation = false;

            // highestUctSon chooses a son using exploreC, raveK and the RAVE table, and sets
            // goIntoSimulation through ref. When it is set, the rest of the playout is a rollout
            // with fresh move lists.
            currNode = currNode.highestUctSon(tree.exploreC, ref goIntoSimulation, raveK, rave, tree.useRave);
            t = currNode.colorFromFather;


            if (goIntoSimulation)
            {
                simulationPhase = true;
                masterMoveChain = new List<Int32>();
                whoMoved = new List<Int32>();
            }

            // The node is captured in a local so the closure credits this node and not whatever
            // currNode is when it runs. It reads relativeScores for the player who picked the move
            // at run time, updates RAVE once per pair per playout and then moves currNode up one
            // level unless currNode is already the root.
            var nodecopy = currNode;
            evaluationActions.Push(() =>
            {
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }

                if (!ReferenceEquals(currNode, tree.root))
                {
                    currNode = currNode.father;
                }
            });
            
            messageManager.RequestCompleteChooseColor(t, player.Id);
            return;
        }


        /* Place House Freely */
        /* only one action can be done during this command:
         * PlaceHouseFreely
         */
        public void PlaceHouseFreely(Game game,
                                      Player player,
                                      ITXMMessageManager messageManager)
        {//****this logic works for most int returning actions: *****
            // Same flow as ChooseVulcanColor for an integer choice of field. Replies go through
            // RequestCompleteChooseInteger, and master ids are computed with the game as an
            // argument.
            Int32 t = -1;//*** what you need here ***

            // Top-level search, with the same timing, single-move shortcut and subtree reuse as
            // the color decision.
            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2.0);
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

                // The false argument matches the lists built for the root and for the leaf's first
                // rollout decision; later rollout moves pass true.
                var allPlaceHouseFreelyActions = BaseAiLogic.AllPlaceHouseFreelyActions(gameCopy, player, false);


                if (allPlaceHouseFreelyActions.Count == 1)
                {
                    if (tree != null)
                    {

                        // The master id here is computed on gameCopy, the same copy the action
                        // list came from.
                        Int32 masterMove = MasterAction.MasterPlaceHouseFreely(gameCopy,allPlaceHouseFreelyActions[0]);
                        if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])//so long as the player is not a simulation player
                        {
                            tree.saveOneBranch(masterMove);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);//to ensure correctness
                        }
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }
                    normalMessageManager.RequestCompleteChooseInteger(allPlaceHouseFreelyActions[0], player.Id);
                    return;
                }
                // Cleared so that the recursive PlaceHouseFreely call below takes the inner
                // branches.
                startNewSearch = false;

                int nextCheck = useTime ? 100 : (Int32)(iterationLimit(gameOriginal) * .6) + 1; //don't let it peek at the whole tree if it's going down a good path
                bool goodEnough = false;
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;


                    player = game.Players[evaluationPlayer];
                    PlaceHouseFreely(gameCopy, player, aiMessageManager);

                    //keep evaluating commands until the game ends and we're in the evaluation phase
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    //after it's evaluated, update every part of the winning path.
                    tree.root.timesVisited++;
                    // Runs after the command queue has emptied, and before the RAVE flags are
                    // cleared for the next playout.
                    GameEnded();
                    if (useRave)
                    {
                        rave.clearUpdated();
                    }
                    if (tree.root.timesVisited >= nextCheck)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal),  ref nextCheck, useTime, timeZeroIterations, startTime,endTime);
                    }
                }
                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // The answer is a field index taken from the root's sons by
                // pickFrequentChildIntMove; its master id is computed on the live game.
                t = tree.pickFrequentChildIntMove();
                Int32 masterMove2 = MasterAction.MasterPlaceHouseFreely(game,t);
                // As in the color decision, the picked move must be a root son, and RAVE counts
                // are scaled only when its subtree is not kept.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterMove2)].toPlay == tree.originalPlayerIndex[evaluationPlayer])//so long as the player is not a simulation player
                {
                    tree.saveOneBranch(masterMove2);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);//to ensure correctness
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }
                if (tree.root == null)
                {
                    tree = null;
                }
                normalMessageManager.RequestCompleteChooseInteger(t, player.Id);
                return;

            }

            if (tree == null)
            {
                // New root built from the legal placements, marked as an INT node for this player.
                tree = new UctTree(exploreC, raveK,useRave,game);

                var allPlaceHouseFreelyActions = BaseAiLogic.AllPlaceHouseFreelyActions(game, player, false);
                if (allPlaceHouseFreelyActions.Count == 0)
                {
                    throw new Exception("I don't see any legal moves for me to play!");
                }

                var legalMasterMoves = new List<Int32>();
                foreach (var action in allPlaceHouseFreelyActions)
                {
                    legalMasterMoves.Add(MasterAction.MasterPlaceHouseFreely(game, action));
                }
                tree.root.createIntList(allPlaceHouseFreelyActions, legalMasterMoves);
                tree.root.legalReturnType = UctNode.MoveReturnType.INT;

                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }


            //if we're in the simulation phase, randomly roll legal moves
            if (simulationPhase)
            {
                // The third argument is false only for the leaf's first rollout decision, which
                // matches the list used for tree nodes, and true for every later rollout move.
                var allPlaceHouseFreelyActions = BaseAiLogic.AllPlaceHouseFreelyActions(game, player, whoMoved.Count != 0);

                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (allPlaceHouseFreelyActions.Count == 0)
                    {
                        throw new Exception("I don't see any legal moves for me to play!");
                    }

                    var legalMasterMoves = new List<Int32>();
                    foreach (var action in allPlaceHouseFreelyActions)
                    {
                        legalMasterMoves.Add(MasterAction.MasterPlaceHouseFreely(game, action));
                    }
                    currNode.createIntList(allPlaceHouseFreelyActions, legalMasterMoves);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT;
                }


                Int32 rIndex = 0;
                // Greedy-by-RAVE or uniform pick, as in the color decision; with no value above
                // -9999 the first placement is used.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float maxRave = -9999;
                    for (Int32 j = 0; j < allPlaceHouseFreelyActions.Count; j++)
                    {
                        var cmAction = MasterAction.MasterPlaceHouseFreely(game, allPlaceHouseFreelyActions[j]);
                        var value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], cmAction];
                        if (value > maxRave)
                        {
                            maxRave = value;
                            rIndex = j;
                        }
                    }
                }
                else
                {
                    rIndex = rand.Next(allPlaceHouseFreelyActions.Count);
                }
                t = allPlaceHouseFreelyActions[rIndex];

                masterMoveChain.Add(MasterAction.MasterPlaceHouseFreely(game, t));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                // Rollout closure: credits the last recorded placement, then pops it; must run in
                // reverse push order.
                evaluationActions.Push(() =>
                {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseInteger(allPlaceHouseFreelyActions[rIndex], player.Id);
                return;
            }

            // A tree node reached here must hold integer moves for this player.
            if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
            {
                throw new Exception("Wrong return type for my legal move list");
            }

            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
            {
                throw new Exception("Wrong player trying to play!");
            }


            Boolean goIntoSimulation = false;

            // t is the son's field index and is used below as an index into FieldsAsList.
            currNode = currNode.highestUctSon(tree.exploreC, ref goIntoSimulation, raveK, rave, tree.useRave);
            t = currNode.intFromFather;


            if (goIntoSimulation)
            {
                simulationPhase = true;
                masterMoveChain = new List<Int32>();
                whoMoved = new List<Int32>();
                //seed the new node with a prior based on the number of neighbouring fields
                currNode.timesVisited += 10;
                // The prior is 10 visits plus an avgValue shift of 30 per neighbor minus 170: 6
                // neighbors add 10, 5 add -20 and 4 add -50, so only fields with six or more
                // neighbors get a positive shift.
                Int32 nCount = game.Map.FieldsAsList[t].NeighborIds.Count;
                currNode.avgValue += (30 * nCount - 170);
            }

            // Tree-phase closure, as in the color decision: credits this node and its RAVE pair,
            // then climbs currNode one level unless it is at the root.
            var nodecopy = currNode;
            evaluationActions.Push(() =>
            {
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }

                if (!ReferenceEquals(currNode, tree.root))
                {
                    currNode = currNode.father;
                }
            });
            messageManager.RequestCompleteChooseInteger(t, player.Id);
            return;
        }

        /* Exchange Scroll */
        /* only one action can be done during this command:
         * ExchangeScroll
         */
        public void ExchangeScroll(Game game,
                                    Player player,
                                    ITXMMessageManager messageManager)
        {
            // Same flow as PlaceHouseFreely for the exchange-scroll decision, with master ids from
            // MasterExchangeScroll. Entering simulation seeds no prior, and the rollout list uses
            // the same call as the tree.
            Int32 t = -1;//*** what you need here ***

            if (startNewSearch)
            {
                startTime = DateTime.UtcNow;
                if (tree != null)
                {
                    endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2.0);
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

                var allExchangeScrollActions = BaseAiLogic.AllExchangeScrollActions(gameCopy, player);


                if (allExchangeScrollActions.Count == 1)
                {
                    if (tree != null)
                    {
                        // The action list came from gameCopy, while this master id is computed
                        // with game, which here is still the game passed in by the caller.
                        Int32 masterMove = MasterAction.MasterExchangeScroll(game, allExchangeScrollActions[0]);
                        if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])//so long as the player is not a simulation player
                        {
                            tree.saveOneBranch(masterMove);
                            currNode = tree.root;
                        }
                        else
                        {
                            tree.saveOneBranch(-1);//to ensure correctness
                        }
                        if (tree.root == null)
                        {
                            tree = null;
                        }
                    }
                    normalMessageManager.RequestCompleteChooseInteger(allExchangeScrollActions[0], player.Id);
                    return;
                }
                // Cleared so that the recursive ExchangeScroll call below builds or walks the
                // tree.
                startNewSearch = false;

                int nextCheck = useTime ? 100 : (Int32)(iterationLimit(gameOriginal) * .6) + 1; //don't let it peek at the whole tree if it's going down a good path
                bool goodEnough = false;
                while (tree == null || !goodEnough)
                {
                    simulationPhase = false;
                    gameOriginal.ValueCopy(gameCopy);
                    game = gameCopy;
                    aiMessageManager.Game = gameCopy;


                    player = game.Players[evaluationPlayer];
                    ExchangeScroll(gameCopy, player, aiMessageManager);
                    
                    //keep evaluating commands until the game ends and we're in the evaluation phase
                    while (aiMessageManager.QueuedCommands.Count > 0)
                    {
                        if (!aiMessageManager.RunningCommand)
                        {
                            aiMessageManager.RunNextQueuedCommand();
                        }
                    }
                    //after it's evaluated, update every part of the winning path.
                    tree.root.timesVisited++;
                    // Called once per playout, after the queue has emptied and the root visit has
                    // been counted.
                    GameEnded();
                    if (useRave)
                    {
                        rave.clearUpdated();
                    }
                    if (tree.root.timesVisited >= nextCheck)
                    {
                        goodEnough = tree.endEarly(iterationLimit(gameOriginal),  ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
                    }
                }
                startNewSearch = true;
                game = gameOriginal;
                player = game.Players[evaluationPlayer];

                // The answer is the integer that pickFrequentChildIntMove returns from the root's
                // sons.
                t = tree.pickFrequentChildIntMove();
                Int32 masterMove2 = MasterAction.MasterExchangeScroll(game,t);
                // No -1 guard: the picked move must be a root son. A kept son becomes the next
                // tree; otherwise RAVE counts are scaled by raveFactorReduction.
                if (tree.root.sons[tree.root.whichSonHadMasterMove(masterMove2)].toPlay == tree.originalPlayerIndex[evaluationPlayer])//so long as the player is not a simulation player
                {
                    tree.saveOneBranch(masterMove2);
                    currNode = tree.root;
                }
                else
                {
                    tree.saveOneBranch(-1);//to ensure correctness
                    rave.reduceRaveCountsByFactor(raveFactorReduction);
                }
                if (tree.root == null)
                {
                    tree = null;
                }
                normalMessageManager.RequestCompleteChooseInteger(t, player.Id);
                return;

            }

            if (tree == null)
            {
                // New root with the legal exchange choices, marked as an INT node for this player.
                tree = new UctTree(exploreC, raveK,useRave,game);

                var allExchangeScrollActions = BaseAiLogic.AllExchangeScrollActions(game, player);
                if (allExchangeScrollActions.Count == 0)
                {
                    throw new Exception("I don't see any legal moves for me to play!");
                }

                var legalMasterMoves = new List<Int32>();
                foreach (var action in allExchangeScrollActions)
                {
                    legalMasterMoves.Add(MasterAction.MasterExchangeScroll(game, action));
                }
                tree.root.createIntList(allExchangeScrollActions, legalMasterMoves);
                tree.root.legalReturnType = UctNode.MoveReturnType.INT;

                currNode = tree.root;
                currNode.toPlay = tree.originalPlayerIndex[player.Id];
            }


            //if we're in the simulation phase, randomly roll legal moves
            if (simulationPhase)
            {
                // Unlike placement, the rollout list here takes no extra flag and matches the list
                // used for tree nodes.
                var allExchangeScrollActions = BaseAiLogic.AllExchangeScrollActions(game, player);

                if (whoMoved.Count == 0)
                {
                    currNode.toPlay = tree.originalPlayerIndex[player.Id];
                    if (allExchangeScrollActions.Count == 0)
                    {
                        throw new Exception("I don't see any legal moves for me to play!");
                    }

                    var legalMasterMoves = new List<Int32>();
                    foreach (var action in allExchangeScrollActions)
                    {
                        legalMasterMoves.Add(MasterAction.MasterExchangeScroll(game,action));
                    }
                    currNode.createIntList(allExchangeScrollActions, legalMasterMoves);
                    currNode.legalReturnType = UctNode.MoveReturnType.INT;
                }


                Int32 rIndex = 0;
                // Greedy-by-RAVE or uniform pick; ties and values not above -9999 leave the
                // earliest action chosen.
                if (useRave && rand.NextDouble() < greedyPercent)
                {
                    float maxRave = -9999;
                    for (Int32 j = 0; j < allExchangeScrollActions.Count; j++)
                    {
                        var cmAction = MasterAction.MasterExchangeScroll(game, allExchangeScrollActions[j]);
                        var value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], cmAction];
                        if (value > maxRave)
                        {
                            maxRave = value;
                            rIndex = j;
                        }
                    }
                }
                else
                {
                    rIndex = rand.Next(allExchangeScrollActions.Count);
                }
                t = allExchangeScrollActions[rIndex];

                masterMoveChain.Add(MasterAction.MasterExchangeScroll(game, t));
                whoMoved.Add(tree.originalPlayerIndex[player.Id]);

                // Rollout closure for the exchange move: a RAVE credit at most once per pair per
                // playout, then both lists are popped.
                evaluationActions.Push(() =>
                {
                    if (useRave && !rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
                        rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
                    whoMoved.RemoveAt(whoMoved.Count - 1);
                    masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
                });

                messageManager.RequestCompleteChooseInteger(allExchangeScrollActions[rIndex], player.Id);
                return;
            }

            // A tree node reached here must hold integer moves for this player.
            if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
            {
                throw new Exception("Wrong return type for my legal move list");
            }

            if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
            {
                throw new Exception("Wrong player trying to play!");
            }


            Boolean goIntoSimulation = false;

            // t is the integer move stored on the chosen son. goIntoSimulation switches the rest
            // of the playout to rollouts.
            currNode = currNode.highestUctSon(tree.exploreC, ref goIntoSimulation, raveK, rave, tree.useRave);
            t = currNode.intFromFather;


            if (goIntoSimulation)
            {
                simulationPhase = true;
                masterMoveChain = new List<Int32>();
                whoMoved = new List<Int32>();
            }

            var nodecopy = currNode;
            // Tree-phase closure: updates this node's value and visits with its picker's relative
            // score, updates RAVE once per pair and climbs currNode toward the root.
            evaluationActions.Push(() =>
            {
                nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
                if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
                {
                    rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
                }

                if (!ReferenceEquals(currNode, tree.root))
                {
                    currNode = currNode.father;
                }
            });

            messageManager.RequestCompleteChooseInteger(t, player.Id);
            return;
        }
    }
}
