/*
 * Picks one player's moves with a tree search guided by a neural network, run over a private copy
 * of the game. Every decision callback goes into AlphaSearch. The outer call, made while
 * startNewSearch is true, replays gameCopy from the real position again and again. Each replay
 * walks down the shared UctTree by PUCT and pushes one backup closure per step. It stops at a new
 * leaf, which alphaEvalAndMoveProbabilities scores with the network, or at the end of the copied
 * game, which GameEnded scores from real totals. When the budget runs out, a root move is picked,
 * optionally recorded as a training example, its subtree is kept for the next search, and the move
 * is sent to the real message manager. createInputs encodes a position as an 8534-entry one-hot
 * vector whose layout the static offset fields fix, and the bit helpers pack that vector into 134
 * ulongs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.AI.Neural_Network;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.EmbeddedMaps;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.AI {
	/// <summary>
	/// The search tree and current node are static, so all instances in the process share one tree.
	/// In this class the tree is dropped only by ResetAfterException and when saveOneBranch leaves
	/// the root null.
	/// </summary>
	public class TXMAlphaAI : ItxmAI, IBaseAi {
		/// <summary>
		/// Takes the requests made while gameCopy is played out. AlphaSearch points its Game at the
		/// copy and drains its QueuedCommands after every playout, before the playout is scored.
		/// </summary>
		private readonly AIMessageManager aiMessageManager = new AIMessageManager();
		/// <summary>
		/// True means the next AlphaSearch call is a real decision and takes the outer path. It is
		/// false while the playout loop runs, so nested calls take the tree-walking path instead.
		/// It is set back to true before the chosen move is sent.
		/// </summary>
		private bool startNewSearch = true;
		/// <summary>
		/// Lives across decisions so the branch kept after one move can be reused by the next
		/// search. A non-null tree at the start of a search also halves the time budget.
		/// </summary>
		private static UctTree tree = null;
		/// <summary>
		/// Node the running playout has reached. highestPuctSon moves it down and each backup
		/// closure moves it one level up. When backup finishes it must equal tree.root, or
		/// GameEnded and alphaEvalAndMoveProbabilities throw.
		/// </summary>
		private static UctNode currNode = null;

		/// <summary>
		/// Read only by the constructor. convolutional selects AlphaNet over NeuralNet. residual
		/// selects the weight file. blocks, filterChannels and hiddenLayerSize shape the net and
		/// its file name. A net that already exists is kept as it is.
		/// </summary>
		public struct NetworkConfig {
			public bool convolutional;
			public bool residual;
			public int blocks;
			public int filterChannels;
			public int hiddenLayerSize;
		}
		/// <summary>
		/// Parallel training buffers, appended only when trainNet is set. Each real decision adds
		/// exactly one entry to all three lists, so index i in each list describes the same
		/// position: packed inputs, legal master moves with the chosen one first, and zero-sum
		/// score targets.
		/// </summary>
		public static List<ulong[]> historicUInt64Inputs = new List<ulong[]>();
		public static List<List<int>> historicLegalList = new List<List<int>>();
		public static List<float[]> historicTargetRelativeScores = new List<float[]>();
		/// <summary>
		/// Training mode: zero assumed skill, noise on root priors, temperature 1 during setup,
		/// always keeping the chosen subtree, and writing the historic lists.
		/// </summary>
		public static bool trainNet = false;
		/// <summary>
		/// Static and overwritten by every constructor, so the last constructed instance decides
		/// which static net every evaluation uses.
		/// </summary>
		public static bool useConv = false;

		/// <summary>
		/// Joined with one of the file names below to give the weight path handed to the network
		/// constructor.
		/// </summary>
		public static string filepath_baseDir = "..\\..\\..\\..\\Logic\\Games\\garvoVo.Logic.TXM\\Assets\\AI\\";
		/// <summary>
		/// The three names are static and rewritten by the constructor from the NetworkConfig
		/// before a net is built.
		/// </summary>
		public static string filename_notUseConv = "FC20.csv";
		public static string filename_convOnly = "convWeights.csv";
		public static string filename_useResid = "residWeights.csv";

		// The player for whom we attempt to find the best move
		private Guid evaluationPlayer;
		// Working copy of the game on which this AI plays
		private Game gameCopy;
		// Original game
		private Game gameOriginal;

		/// <summary>
		/// The real manager passed to the outer AlphaSearch call and stored here.
		/// </summary>
		private ITXMMessageManager normalMessageManager;

		/// <summary>
		/// Both values are passed to UctTree in CreateTree. The search then reads tree.exploreC, so
		/// changing these fields affects only trees built later.
		/// </summary>
		public float exploreC = 10;
		public float raveK = 30;
		/// <summary>
		/// Set through ref by highestPuctSon when it makes a new child. It is read on the next
		/// AlphaSearch call of the same playout to trigger leaf evaluation, and cleared at the
		/// start of each iteration.
		/// </summary>
		private bool createdNewNode;
		public RAVE rave;
		public bool useRave;
		/// <summary>
		/// Iteration budget when useTime is false. It also places the first budget check at 60
		/// percent of this value.
		/// </summary>
		private int maxIterations;
		public bool variantSetup;

		/// <summary>
		/// When set, the playout loop never runs and the root move is drawn with temperature 999.
		/// pickRandomFaction does the same, but only in the ChooseFaction state.
		/// </summary>
		public bool pickRandomMoves;
		private bool pickRandomFaction;
		/// <summary>
		/// Weight handed to addNoiseToProbabilities for the root priors, used only when training
		/// without random moves.
		/// </summary>
		private float randomProbabilityWeight = 0.25f;

		/// <summary>
		/// Taken from the game given to the constructor. Used for root noise, temperature picking
		/// and network creation.
		/// </summary>
		private CoreClrRandom rand;

		/// <summary>
		/// Per-player values indexed by tree.originalPlayerIndex, zero-centred before use. The
		/// backup closures read this array when they run, not when they are pushed, so they always
		/// see the values of the playout being scored.
		/// </summary>
		private float[] relativeScores = new float[5];
		/// <summary>
		/// Set after alphaEvalAndMoveProbabilities has already backed up a leaf. The next GameEnded
		/// call then clears it and skips a second backup.
		/// </summary>
		private bool alreadyScored;
		/// <summary>
		/// One entry per player: 0 when training, otherwise 1500. createInputs turns 1500 into the
		/// SkillOver1000 flag and 0 into no skill flag.
		/// </summary>
		private int[] assumedSkillLevels;

		/// <summary>
		/// Built at most once per process, by the first constructor that finds the field null.
		/// Later instances reuse that net whatever their NetworkConfig says.
		/// </summary>
		public static NeuralNet alphaStandardNet;
		public static AlphaNet alphaConvNet;

		/// <summary>
		/// useTime picks a time budget over an iteration budget. endTime and startTime are set per
		/// search and, like timeZeroIterations (the root's visit count inherited from a kept tree,
		/// or 0), are handed to tree.endEarly.
		/// </summary>
		private bool useTime;
		private float secondsThinkingTime;
		private TimeSpan thinkingTime;
		private DateTime endTime;
		private DateTime startTime;
		private int timeZeroIterations;

		/// <summary>
		/// Evaluation stack.
		/// </summary>
		private readonly Stack<Action> evaluationActions = new Stack<Action>();
		/// <summary>
		/// Filled in the constructor from the real game. It is passed only when bridge (INT2)
		/// choices are turned into master action numbers.
		/// </summary>
		public Dictionary<int, int> bridgeIndexDict = new Dictionary<int, int>();
		/// <summary>
		/// When not None, ChooseFaction on the real game answers with this faction without
		/// searching.
		/// </summary>
		private FactionType manualFactionType = FactionType.None;

		/// <summary>
		/// Indexed by (int)GameState, so its 21 entries must follow the enum's order 0 to 20. For
		/// example, PlaceBridge (9) maps to INT2 and PlayerTurn (4) to ACTION. A new GameState
		/// needs an entry here, or every switch on this table throws IndexOutOfRangeException.
		/// </summary>
		private UctNode.MoveReturnType[] returnTypeByState = {
			UctNode.MoveReturnType.COLOR,	// ChooseVulcan
			UctNode.MoveReturnType.INT,		// PlaceHouseFreely
			UctNode.MoveReturnType.INT,		// ExchangeScroll
			UctNode.MoveReturnType.INT,		// ChooseMiracle
			UctNode.MoveReturnType.ACTION,	// PlayerTurn
			UctNode.MoveReturnType.INT,		// ChoseBuildingToUpgrade
			UctNode.MoveReturnType.BOOL,		// Optional
			UctNode.MoveReturnType.RESOURCE,	// PlacePriestForCult
			UctNode.MoveReturnType.RESOURCE,	// SpendPriestForCult
			UctNode.MoveReturnType.INT2,		// PlaceBridge
			UctNode.MoveReturnType.INT,		// ChooseTerraformField
			UctNode.MoveReturnType.COLOR,		// ChooseTerraformColor
			UctNode.MoveReturnType.RESOURCE,	// EarnChosenCult
			UctNode.MoveReturnType.COLOR,		// ChooseNewPlacementSpecialAbility
			UctNode.MoveReturnType.COLOR,		// ChooseNewHomeColor
			UctNode.MoveReturnType.INT,		// ChoseCityBonus
			UctNode.MoveReturnType.FACTION,	// ChooseFaction
			UctNode.MoveReturnType.INT,		// Teleport
			UctNode.MoveReturnType.INT,		// MermaidCityConnection
			UctNode.MoveReturnType.RESOURCE,	// PayChosenCult
			UctNode.MoveReturnType.INT			// Riverwalker
		};

		/// <summary>
		/// Sets up budgets, skill levels, a reusable game copy and bridge indexes, then builds the
		/// static network on first use only.
		/// </summary>
		public TXMAlphaAI(bool testConfig, Game game, int iterations, bool useThinkingTime, float thinkingTimeInSeconds, FactionType manualFactionType, NetworkConfig nc) {
			// MAX_PLAYERS is the fixed input width, so the encoding only fits games with exactly
			// that many players.
			if (MAX_PLAYERS == 4 && game.Players.Count != 4) {
				throw new Exception("This AI can only play with 4 players");
			}
			this.manualFactionType = manualFactionType;
			variantSetup = testConfig;
			useConv = nc.convolutional;

			maxIterations = iterations;
			rand = game.RandGenerator;

			aiMessageManager.ToggleVerboseMode(false);

			useTime = useThinkingTime;
			secondsThinkingTime = thinkingTimeInSeconds;
			thinkingTime = TimeSpan.FromSeconds(secondsThinkingTime);

			assumedSkillLevels = new int[game.Players.Count];
			for (int i = 0; i< assumedSkillLevels.Count(); i++) {
				// Training sees all players as unskilled; otherwise all are treated as strong, so
				// which player gets which entry makes no difference.
				assumedSkillLevels[i] = trainNet ? 0 : 1500;
			}

			// Created once per instance. Every search iteration overwrites it through ValueCopy,
			// so its initial state does not matter.
			gameCopy = new Game();
			gameCopy.Initialize();
			MasterAction.initializeBridgeIndexDict(game, bridgeIndexDict);
			if (useConv) {
				// For example, blocks 6 and filterChannels 64 give residWeights_6_64_4P.csv. The
				// name is recomputed even when alphaConvNet already exists, but the existing net
				// is kept.
				if (MAX_PLAYERS == 4) {
					filename_useResid = "residWeights_" + nc.blocks + "_" + nc.filterChannels + "_4P.csv";
				}
				else {
					filename_useResid = "residWeights_" + nc.blocks + "_" + nc.filterChannels + ".csv";
				}
				if (alphaConvNet == null) {
					int[] layerSizes = { nc.hiddenLayerSize };
					alphaConvNet = new AlphaNet(
						false,
						nc.blocks,				// residual layers
						nc.filterChannels,		// channels
						1,						// number of regular output layers
						layerSizes,				// channels in each output layer
						.0001f,				// default l2Strength
						nc.residual ? filepath_baseDir + filename_useResid : filepath_baseDir + filename_convOnly,
						rand,					// randomness source
						true,					// primary
						nc.residual,			// if path is useResid -> true  if path is convOnly -> false
						false
					);
				}
			}
			else {
				// hiddenLayerSize 20 gives FC20.csv, the same as the field's default.
				filename_notUseConv = "FC" + nc.hiddenLayerSize + ".csv";
				if (alphaStandardNet == null) {
					// With MAX_PLAYERS 4 this is {8535, hidden, 310}. Outputs 0 to 306 are read as
					// move logits by master action number, and 307 to 309 as the other players'
					// score estimates.
					int[] layerSizes = { NUM_4P_INPUTS + 1, nc.hiddenLayerSize, NUM_OUTPUTS };
					float[] l2Strength = new float[2] { .0001f, .0001f };
					NNNeuron.SQUASHING[] squashRoll = new NNNeuron.SQUASHING[3] { NNNeuron.SQUASHING.LINEAR, NNNeuron.SQUASHING.EXT_TANH, NNNeuron.SQUASHING.LINEAR };
					alphaStandardNet = new NeuralNet(
						true,					// mostly matters for the tanh non-linearity
						(layerSizes.Length - 2), // # hidden layers
						layerSizes,				// layer width sequence
						l2Strength,				// L2 Strength
						squashRoll,				// sequence of squashing functions
						filepath_baseDir + filename_notUseConv,		// where to save my weights
						rand,					// source of randomness
						true);
				}
			}
		}

		/// <summary>
		/// Puts the AI back into outer-call mode and drops the shared tree, so the next decision
		/// builds a fresh tree and the next GameEnded backs up normally.
		/// </summary>
		public void ResetAfterException() {
			startNewSearch = true;
			tree?.saveOneBranch(-1);
			tree = null;
			alreadyScored = false;
			currNode = null;
		}

		/// <summary>
		/// Has two roles chosen by startNewSearch. On a real decision it runs the whole search and
		/// sends the chosen move to messageManager. During a playout it either evaluates a newly
		/// created node, or descends one PUCT step and asks aiMessageManager to play that child's
		/// move.
		/// </summary>
		public void AlphaSearch(Game game, Player player, ITXMMessageManager messageManager,
								GameState state, int fieldid = -1, int freeshovels = 0, bool endOfRound = false,
								BuildingType fromBuilding = BuildingType.None, BuildingType toBuilding = BuildingType.None, int amount = 0, string locaString = "", int locaValue = -1) {
			if (startNewSearch) {
				startTime = DateTime.UtcNow;
				if (tree != null) {
					// Example: secondsThinkingTime 10 gives a 5 second deadline when a kept tree
					// exists, and 10 seconds otherwise.
					endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2); // if we have a tree left over from last move we only need half the time
					timeZeroIterations = tree.root.timesVisited;
				}
				else {
					endTime = startTime + thinkingTime;
					timeZeroIterations = 0;
				}

				// new search
				normalMessageManager = messageManager;
				gameOriginal = game;
				evaluationPlayer = player.Id;
				// The copy must match the real game before CreateTree, because the root's network
				// evaluation reads gameCopy while its legal moves come from the real game.
				gameOriginal.ValueCopy(gameCopy);
				aiMessageManager.Ai = this;
				if (tree == null) {
					CreateTree(state, game, player, fieldid, freeshovels, endOfRound,
								fromBuilding, toBuilding, amount, locaString, locaValue);
				}

				// Noise is added once per search, to the root only.
				if (!pickRandomMoves && trainNet) {
					tree.root.addNoiseToProbabilities(randomProbabilityWeight, rand);
				}

				startNewSearch = false;

				// When true from the start, no playout runs and the pick relies only on the root's
				// priors and temperature.
				bool endEarly = pickRandomMoves || (pickRandomFaction && state == GameState.ChooseFaction);
				// With a time budget the first check comes after one root visit. Otherwise, for
				// example, maxIterations 1000 gives a first check at 601 visits. endEarly may move
				// checkInNum through ref.
				int checkInNum = useTime ? 1 : (int)(maxIterations * .6) + 1;
				while (!endEarly) {
					// reset the copied game
					gameOriginal.ValueCopy(gameCopy);
					game = gameCopy;
					aiMessageManager.Game = gameCopy;
					// The Player object is looked up again in the copy so the playout acts on
					// gameCopy's player, not on the real one.
					player = game.Players[evaluationPlayer];
					createdNewNode = false;

					// Start a recursion
					AlphaSearch(gameCopy, player, aiMessageManager, state, fieldid, freeshovels, endOfRound,
								fromBuilding, toBuilding, amount, locaString, locaValue);

					// Drives the simulated game: while commands remain queued, each is started
					// only once the previous one has stopped running.
					while (aiMessageManager.QueuedCommands.Count > 0) {
						if (!aiMessageManager.RunningCommand) {
							aiMessageManager.RunNextQueuedCommand();
						}
					}

					// Backs up this playout. It is skipped when a network evaluation already did
					// the backup; otherwise it uses the copy's real scores.
					GameEnded();

					// Budget checks run only once the root's visit count reaches checkInNum.
					if (tree.root.timesVisited >= checkInNum) {
						endEarly = tree.endEarly(maxIterations, ref checkInNum, useTime, timeZeroIterations, startTime, endTime);
					}
				}

				startNewSearch = true;
				// restore the game
				game = gameOriginal;
				player = game.Players[evaluationPlayer];

				// 999 for random play, 1 when training before round 0 (RoundIndex below 0),
				// 0.00001 otherwise.
				float temperature = pickRandomMoves || (pickRandomFaction && state == GameState.ChooseFaction) ? 999f : (trainNet && game.RoundIndex < 0 ? 1f : .00001f);
				// pick is a master action number. son is the index of the root child holding that
				// move, used below to read the matching entry from the root's per-type lists.
				int pick = tree.pickTemperatureMasterMove(temperature, rand);
				int son = tree.root.whichSonHadMasterMove(pick);

				if (trainNet) {
					// write this state to history
					Guid[] nextActiveOrder = new Guid[game.Players.Count];
					// Random mirroring of the recorded position. The same flips must be applied to
					// the legal-move indexes below so inputs and moves stay aligned.
					bool flipX = gameCopy.RandGenerator.NextDouble() < .5;
					bool flipY = gameCopy.RandGenerator.NextDouble() < .5;

					// Encodes the real game, not the copy. nextActiveOrder is filled here and then
					// orders the score targets.
					float[] state1 = createInputs(game, state, locaString, freeshovels, nextActiveOrder, flipX, flipY, assumedSkillLevels);

					historicUInt64Inputs.Add(floatToUInt64(state1));
					// The chosen move goes first and every other root master move follows it.
					List<int> temp = new List<int>();
					temp.Add(pick);
					foreach (int m in tree.root.masterActionList) {
						if (m != pick) {
							temp.Add(m);
						}
					}
					// Only ChooseLocation moves (one per hex) are mirrored. Example: hex 14 is x
					// 1, y 1; flipping both gives x 11, y 7, so hex 102.
					if (flipX || flipY) {
						for (int i = 0; i < temp.Count; i++) {
							if (temp[i] < (int)MasterAction.MasterActionNum.ChooseLocation || temp[i] >= ((int)MasterAction.MasterActionNum.ChooseLocation + NUM_HEXES)) {
								continue;
							}
							int k = temp[i] - (int)MasterAction.MasterActionNum.ChooseLocation;
							int newX = flipX ? 12 - (k % 13) : (k % 13);
							int newY = flipY ? 8 - (k / 13) : (k / 13);
							temp[i] = (int)MasterAction.MasterActionNum.ChooseLocation + newX + (13 * newY);
						}
					}
					historicLegalList.Add(temp);

					float[] targetRelativeScores = new float[game.Players.Count];
					float sumSearchRelativeScores = 0f;
					for (int p = 0; p < nextActiveOrder.Count(); p++) {
						// The target is the root's average relative score for that player minus
						// the player's current score, taken in the order of nextActiveOrder.
						targetRelativeScores[p] = tree.root.allAvgRelativeScores[tree.originalPlayerIndex[nextActiveOrder[p]]] - game.Players[nextActiveOrder[p]].Score;
						sumSearchRelativeScores += targetRelativeScores[p];
					}
					sumSearchRelativeScores /= nextActiveOrder.Count();
					// zero sum
					for (int p = 0; p < nextActiveOrder.Count(); p++) {
						targetRelativeScores[p] -= sumSearchRelativeScores;
					}
					historicTargetRelativeScores.Add(targetRelativeScores);
				}

				// Defaults for every move type. Only the slot matching the state's return type is
				// set below, and only that one is sent.
				FieldColor fieldColor = FieldColor.None;
				TXMActionBase actionToComplete = null;
				int intToComplete = -1;
				RessourceType ressourceType = RessourceType.NUM_RESOURCE_TYPES;
				bool boolToComplete = false;
				FactionType factionType = FactionType.None;
				KeyValuePair<int, int> int2ToComplete = new KeyValuePair<int, int>();

				// Reads the chosen move from the root before saveOneBranch replaces the root.
				switch (returnTypeByState[(int)state]) {
					case UctNode.MoveReturnType.ACTION:
						actionToComplete = tree.root.actionList[son];
						break;
					case UctNode.MoveReturnType.BOOL:
						boolToComplete = tree.root.boolList[son];
						break;
					case UctNode.MoveReturnType.COLOR:
						fieldColor = tree.root.colorList[son];
						break;
					case UctNode.MoveReturnType.FACTION:
						factionType = tree.root.factionTypeList[son];
						break;
					case UctNode.MoveReturnType.INT:
						intToComplete = tree.root.intList[son];
						break;
					case UctNode.MoveReturnType.INT2:
						int2ToComplete = tree.root.int2List[son];
						break;
					case UctNode.MoveReturnType.RESOURCE:
						ressourceType = tree.root.resourceTypeList[son];
						break;
					default:
						throw new Exception("Unknown return type");
				}


				// save the subtree that we will use
				if (son < tree.root.sons.Count && (trainNet || tree.root.sons[son].toPlay == tree.originalPlayerIndex[evaluationPlayer])) {
					tree.saveOneBranch(pick);
					currNode = tree.root;
				}
				else {
					// don't save, the game state didn't match the player of the node
					tree.saveOneBranch(-1);
				}

				// saveOneBranch(-1) or a child without a subtree leaves a null root. Clearing tree
				// makes the next search call CreateTree.
				if (tree.root == null) {
					tree = null;
				}

				// Sends the chosen move, in the type fixed by returnTypeByState, through the real
				// message manager.
				switch (returnTypeByState[(int)state]) {
					case UctNode.MoveReturnType.ACTION:
						BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, messageManager, actionToComplete, this);
						break;
					case UctNode.MoveReturnType.BOOL:
						messageManager.RequestCompleteChooseBoolean(boolToComplete, player.Id);
						break;
					case UctNode.MoveReturnType.COLOR:
						messageManager.RequestCompleteChooseColor(fieldColor, player.Id);
						break;
					case UctNode.MoveReturnType.FACTION:
						messageManager.RequestCompleteChooseFaction(factionType, player.Id);
						break;
					case UctNode.MoveReturnType.INT:
						messageManager.RequestCompleteChooseInteger(intToComplete, player.Id);
						break;
					case UctNode.MoveReturnType.INT2:
						messageManager.RequestCompleteChooseInteger2(int2ToComplete.Key, int2ToComplete.Value, player.Id);
						break;
					case UctNode.MoveReturnType.RESOURCE:
						messageManager.RequestCompleteChooseRessource(ressourceType, player.Id);
						break;
					default:
						throw new Exception("Unknown return type");
				}
				return;
			}

			// check if the last action led to a new node
			if (createdNewNode) {
				// it did! We could now presumably eval

				initializeNewNode(state, game, player, currNode, fieldid, freeshovels, endOfRound, fromBuilding, toBuilding, amount, locaString, locaValue);
				createdNewNode = false;
				// don't need to reset the abilities queue anymore since alphaEval doesn't flush the queue and we don't use it in the selection phase anymore
				game.RoundDescription.EnqueuedActions.Clear(); // would be nice to know if clearing this causes problems - it is used for setup and needs to be here 
				return;
			}

			// if the last node doesn't accept decisions don't make one
			if (currNode.toPlay < 0) {
				// last node was a chance node
				return;
			}

			// Checks that the tree and the simulated game agree, both on the kind of choice asked
			// for and on the player asked to make it.
			if (currNode.legalReturnType != returnTypeByState[(int)state]) {
				throw new Exception("Wrong return type for my legal move list");
			}

			if (currNode.toPlay != tree.originalPlayerIndex[player.Id]) {
				throw new Exception("Wrong player trying to play!");
			}

			// need to pick a move
			UctNode sonToVisit = currNode.highestPuctSon(tree.exploreC, ref createdNewNode);

			currNode = sonToVisit;

			// The closure needs the node of this step. Capturing the currNode field would read its
			// later value when the closure runs.
			UctNode nodecopy = currNode;

			// The node's value is updated with the score of the player who moved into it, and the
			// node's per-player averages with the whole score array. currNode then steps up to the
			// father unless it is already the root.
			evaluationActions.Push(() => {
				// push the evaluation at the top of the stack to make sure it is run before the rest of the game ends
				nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
				nodecopy.updateAllAvgRelativeScores(relativeScores);
				if (currNode != tree.root) {
					currNode = currNode.father;
				}
			});

			// Plays the chosen child's move in the simulated game through aiMessageManager.
			requestReturnTypeFromSon(sonToVisit, state, game, player, messageManager);
		}

		/// <summary>
		/// Reads the move stored on the child in the field that matches the state's return type and
		/// sends it to the given manager.
		/// </summary>
		private void requestReturnTypeFromSon(UctNode son, GameState state, Game game, Player player, ITXMMessageManager messageManager) {
			switch (returnTypeByState[(int)state]) {
				case UctNode.MoveReturnType.ACTION:
					BaseAiLogic.RequestAppropriatePlayerTurnAction(game, player, messageManager, son.actionFromFather, this);
					break;
				case UctNode.MoveReturnType.BOOL:
					messageManager.RequestCompleteChooseBoolean(son.boolFromFather, player.Id);
					break;
				case UctNode.MoveReturnType.COLOR:
					messageManager.RequestCompleteChooseColor(son.colorFromFather, player.Id);
					break;
				case UctNode.MoveReturnType.FACTION:
					messageManager.RequestCompleteChooseFaction(son.factionTypeFromFather, player.Id);
					break;
				case UctNode.MoveReturnType.INT:
					messageManager.RequestCompleteChooseInteger(son.intFromFather, player.Id);
					break;
				case UctNode.MoveReturnType.INT2:
					messageManager.RequestCompleteChooseInteger2(son.int2FromFather.Key, son.int2FromFather.Value, player.Id);
					break;
				case UctNode.MoveReturnType.RESOURCE:
					messageManager.RequestCompleteChooseRessource(son.resourceTypeFromFather, player.Id);
					break;
				default:
					throw new Exception("Unknown return type");
			}
		}

		/// <summary>
		/// Builds a fresh shared tree rooted at the current position, points currNode at the root,
		/// and lists and evaluates the root's moves at once.
		/// </summary>
		private void CreateTree(GameState state, Game game, Player player, int fieldid, int freeshovels, bool endOfRound,
								BuildingType fromBuilding, BuildingType toBuilding, int amount, string locaString, int locaValue) {
			tree = new UctTree(exploreC, raveK, useRave, game);
			currNode = tree.root;
			initializeNewNode(state, game, player, currNode, fieldid, freeshovels, endOfRound,
								fromBuilding, toBuilding, amount, locaString, locaValue);
		}

		/// <summary>
		/// Lists the master action numbers of all legal moves in the given state without touching
		/// the tree. Every branch throws when no legal move is found.
		/// </summary>
		public List<int> AllMasterMoves(GameState state, Game game, Player player, int fieldid, int freeshovels, bool endOfRound,
										BuildingType fromBuilding, BuildingType toBuilding, int amount, string locaString, int locaValue) {
			List<int> masterMoves = new List<int>();
			var getReturnType = returnTypeByState[(int)state];
			switch (getReturnType) {
				case UctNode.MoveReturnType.ACTION: {
					// This passes false where initializeNewNode passes true as the third argument,
					// so the two lists can differ.
					List<TXMActionBase> actions = BaseAiLogic.AllPlayerTurnActions(game, player, false, false, variantSetup, new int[2]);
					if (actions.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (TXMActionBase a in actions) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				FactionType.None, false, "", -1, null, a));
					}
					break;
				}
				case UctNode.MoveReturnType.BOOL: {
					List<bool> optionals = BaseAiLogic.AllOptionalActions(locaString, locaValue, game, player, true);
					if (optionals.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (bool a in optionals) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				FactionType.None, a, locaString, locaValue, null, null));
					}
					break;
				}
				case UctNode.MoveReturnType.COLOR: {
					List<FieldColor> colors = new List<FieldColor>();
					switch (state) {
						case GameState.ChooseNewHomeColor: {
							colors = BaseAiLogic.AllChooseNewHomeColorActions(game, player);
							break;
						}
						case GameState.ChooseNewPlacementSpecialAbility: {
							colors = BaseAiLogic.AllChooseNewPlacementSpecialAbilityActions(game, player);
							break;
						}
						case GameState.ChooseTerraformColor: {
							colors = BaseAiLogic.AllChooseTerraformColorActions(game, player, fieldid, freeshovels, endOfRound, true);
							break;
						}
						case GameState.ChooseVulcanColor: {
							colors = BaseAiLogic.AllChooseVulcanColorActions(game, player);
							break;
						}
						default:
							throw new Exception("Unknown state");
					}
					if (colors.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (FieldColor a in colors) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, a,
																				FactionType.None, false, "", -1, null, null));
					}
					break;
				}
				case UctNode.MoveReturnType.FACTION: {
					List<FactionType> factions = BaseAiLogic.AllChooseFactionActions(game, player);
					if (factions.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (FactionType a in factions) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				a, false, "", -1, null, null));
					}
					break;
				}
				case UctNode.MoveReturnType.INT: {
					List<int> ints = new List<int>();
					switch (state) {
						case GameState.ChooseTerraformField: {
							ints = BaseAiLogic.AllChooseTerraformFieldActions(game, player, endOfRound, false);
							// Each INT state fills ints and jumps to the Teleport case, which does
							// the empty check and conversion shared by all of them.
							goto case GameState.Teleport;
						}
						case GameState.ChoseBuildingToUpgrade: {
							ints = BaseAiLogic.AllChooseBuildingToUpgradeActions(fromBuilding, toBuilding, game, player, false);
							goto case GameState.Teleport;
						}
						case GameState.ChoseCityBonus: {
							ints = BaseAiLogic.AllChoseCityBonusActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.ChoseMiracle: {
							ints = BaseAiLogic.AllChooseMiracleActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.ExchangeScroll: {
							ints = BaseAiLogic.AllExchangeScrollActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.MermaidCityConnection: {
							ints = BaseAiLogic.AllMermaidCityConnectionActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.PlaceHouseFreely: {
							ints = BaseAiLogic.AllPlaceHouseFreelyActions(game, player, false);
							goto case GameState.Teleport;
						}
						case GameState.RiverwalkerPlaceHouse: {
							ints = BaseAiLogic.AllRiverwalkerPlaceHouseActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.Teleport: {
							// Set only on a direct Teleport entry; a jump from another case keeps
							// the list that case built.
							if (state == GameState.Teleport) {
								ints = BaseAiLogic.AllTeleportActions(game, player);
							}
							if (ints.Count == 0) {
								throw new Exception("I don't see any legal moves for me to play!");
							}
							foreach (int a in ints) {
								masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, a, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																						FactionType.None, false, "", -1, null, null));
							}
							break;
						}
						default:
							throw new Exception("Unknown state");
					}
					break;
				}
				case UctNode.MoveReturnType.INT2: {
					List<KeyValuePair<int, int>> int2s = BaseAiLogic.AllPlaceBridgeActions(game, player);
					if (int2s.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (KeyValuePair<int, int> a in int2s) {
						// Bridge choices are pairs of field ids; bridgeIndexDict is what lets
						// MasterAppropriateAction map a pair to one number.
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, a.Key, a.Value, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				FactionType.None, false, "", -1, bridgeIndexDict, null));
					}
					break;
				}
				case UctNode.MoveReturnType.RESOURCE: {
					List<RessourceType> resources = new List<RessourceType>();
					switch (state) {
						case GameState.EarnChosenCult: {
							resources = BaseAiLogic.AllEarnChosenCultActions(game, player, amount);
							break;
						}
						case GameState.PayChosenCult: {
							resources = BaseAiLogic.AllPayChosenCultActions(game, player, amount);
							break;
						}
						case GameState.PlacePriestForCult: {
							resources = BaseAiLogic.AllPlacePriestForCultActions(game, player);
							break;
						}
						case GameState.SpendPriestForCult: {
							resources = BaseAiLogic.AllSpendPriestForCultActions(game, player);
							break;
						}
						default:
							throw new Exception("Unknown state");
					}
					if (resources.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (RessourceType a in resources) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, a, FieldColor.None,
																				FactionType.None, false, "", -1, null, null));
					}
					break;
				}
				default:
					throw new Exception("Unknown return type");
			}
			return masterMoves;
		}

		/// <summary>
		/// Fills node with its player, its legal moves of the state's return type (each with its
		/// master action number) and that type. It then evaluates the position with the network,
		/// which also backs up the playout.
		/// </summary>
		private void initializeNewNode(GameState state, Game game, Player player, UctNode node, int fieldid, int freeshovels, bool endOfRound,
										BuildingType fromBuilding, BuildingType toBuilding, int amount, string locaString, int locaValue) {
			// The decision belongs to this player, given by their index in the tree's original
			// player order.
			node.toPlay = tree.originalPlayerIndex[player.Id];
			List<int> masterMoves = new List<int>();
			var getReturnType = returnTypeByState[(int)state];
			switch (getReturnType) {
				case UctNode.MoveReturnType.ACTION: {
					List<TXMActionBase> actions = BaseAiLogic.AllPlayerTurnActions(game, player, true, false, variantSetup, new int[2]);
					if (actions.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (TXMActionBase a in actions) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				FactionType.None, false, "", -1, null, a));
					}
					node.createActionList(actions, masterMoves);
					node.legalReturnType = UctNode.MoveReturnType.ACTION;
					break;
				}
				case UctNode.MoveReturnType.BOOL: {
					// Legal booleans are listed with an empty string and -1, while the master
					// numbers below use the real locaString and locaValue.
					List<bool> optionals = BaseAiLogic.AllOptionalActions("", -1, game, player, true);
					if (optionals.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (bool a in optionals) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				FactionType.None, a, locaString, locaValue, null, null));
					}
					node.createBoolList(optionals, masterMoves);
					node.legalReturnType = UctNode.MoveReturnType.BOOL;
					break;
				}
				case UctNode.MoveReturnType.COLOR: {
					List<FieldColor> colors = new List<FieldColor>();
					switch (state) {
						case GameState.ChooseNewHomeColor: {
							colors = BaseAiLogic.AllChooseNewHomeColorActions(game, player);
							break;
						}
						case GameState.ChooseNewPlacementSpecialAbility: {
							colors = BaseAiLogic.AllChooseNewPlacementSpecialAbilityActions(game, player);
							break;
						}
						case GameState.ChooseTerraformColor: {
							colors = BaseAiLogic.AllChooseTerraformColorActions(game, player, fieldid, freeshovels, endOfRound, true);
							break;
						}
						case GameState.ChooseVulcanColor: {
							colors = BaseAiLogic.AllChooseVulcanColorActions(game, player);
							break;
						}
						default:
							throw new Exception("Unknown state");
					}
					if (colors.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (FieldColor a in colors) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, a,
																				FactionType.None, false, "", -1, null, null));
					}
					node.createColorList(colors, masterMoves);
					node.legalReturnType = UctNode.MoveReturnType.COLOR;
					break;
				}
				case UctNode.MoveReturnType.FACTION: {
					List<FactionType> factions = BaseAiLogic.AllChooseFactionActions(game, player);
					if (factions.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (FactionType a in factions) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				a, false, "", -1, null, null));
					}
					node.createFactionTypeList(factions, masterMoves);
					node.legalReturnType = UctNode.MoveReturnType.FACTION;
					break;
				}
				case UctNode.MoveReturnType.INT: {
					List<int> ints = new List<int>();
					switch (state) {
						case GameState.ChooseTerraformField: {
							ints = BaseAiLogic.AllChooseTerraformFieldActions(game, player, endOfRound, false);
							goto case GameState.Teleport;
						}
						case GameState.ChoseBuildingToUpgrade: {
							ints = BaseAiLogic.AllChooseBuildingToUpgradeActions(fromBuilding, toBuilding, game, player, false);
							goto case GameState.Teleport;
						}
						case GameState.ChoseCityBonus: {
							ints = BaseAiLogic.AllChoseCityBonusActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.ChoseMiracle: {
							ints = BaseAiLogic.AllChooseMiracleActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.ExchangeScroll: {
							ints = BaseAiLogic.AllExchangeScrollActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.MermaidCityConnection: {
							ints = BaseAiLogic.AllMermaidCityConnectionActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.PlaceHouseFreely: {
							ints = BaseAiLogic.AllPlaceHouseFreelyActions(game, player, false);
							goto case GameState.Teleport;
						}
						case GameState.RiverwalkerPlaceHouse: {
							ints = BaseAiLogic.AllRiverwalkerPlaceHouseActions(game, player);
							goto case GameState.Teleport;
						}
						case GameState.Teleport: {
							if (state == GameState.Teleport) {
								ints = BaseAiLogic.AllTeleportActions(game, player);
							}
							if (ints.Count == 0) {
								throw new Exception("I don't see any legal moves for me to play!");
							}
							foreach (int a in ints) {
								masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, a, -1, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																						FactionType.None, false, "", -1, null, null));
							}
							node.createIntList(ints, masterMoves);
							node.legalReturnType = UctNode.MoveReturnType.INT;
							break;
						}
						default:
							throw new Exception("Unknown state");
					}
					break;
				}
				case UctNode.MoveReturnType.INT2: {
					List<KeyValuePair<int, int>> int2s = BaseAiLogic.AllPlaceBridgeActions(game, player);
					if (int2s.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (KeyValuePair<int, int> a in int2s) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, a.Key, a.Value, RessourceType.NUM_RESOURCE_TYPES, FieldColor.None,
																				FactionType.None, false, "", -1, bridgeIndexDict, null));
					}
					node.createInt2List(int2s, masterMoves);
					node.legalReturnType = UctNode.MoveReturnType.INT2;
					break;
				}
				case UctNode.MoveReturnType.RESOURCE: {
					List<RessourceType> resources = new List<RessourceType>();
					switch (state) {
						case GameState.EarnChosenCult: {
							resources = BaseAiLogic.AllEarnChosenCultActions(game, player, amount);
							break;
						}
						case GameState.PayChosenCult: {
							resources = BaseAiLogic.AllPayChosenCultActions(game, player, amount);
							break;
						}
						case GameState.PlacePriestForCult: {
							resources = BaseAiLogic.AllPlacePriestForCultActions(game, player);
							break;
						}
						case GameState.SpendPriestForCult: {
							resources = BaseAiLogic.AllSpendPriestForCultActions(game, player);
							break;
						}
						default:
							throw new Exception("Unknown state");
					}
					if (resources.Count == 0) {
						throw new Exception("I don't see any legal moves for me to play!");
					}
					foreach (RessourceType a in resources) {
						masterMoves.Add(MasterAction.MasterAppropriateAction(state, game, player, -1, -1, a, FieldColor.None,
																				FactionType.None, false, "", -1, null, null));
					}
					node.createResourceTypeList(resources, masterMoves);
					node.legalReturnType = UctNode.MoveReturnType.RESOURCE;
					break;
				}
				default:
					throw new Exception("Unknown return type");
			}

			// Reads currNode's list. Both callers pass currNode as node, so the priors land on the
			// node just filled.
			alphaEvalAndMoveProbabilities(state, locaString, freeshovels, currNode.masterActionList);
		}

		#region Starting a run

		/// <summary>
		/// Each callback below starts a search for one decision type, passing only the extra data
		/// that type needs.
		/// </summary>
		public void ChooseVulcanColor(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ChooseVulcanColor, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void PlaceHouseFreely(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.PlaceHouseFreely, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void ExchangeScroll(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ExchangeScroll, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void ChoseMiracle(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ChoseMiracle, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void PlayerTurn(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.PlayerTurn, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void ChoseBuildingToUpgrade(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player,
											ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ChoseBuildingToUpgrade, -1, 0, false, fromBuilding, toBuilding, 0, "", -1);
		}

		/// <summary>
		/// When the pending action is a Terraform action, its free amount is passed along so the
		/// input encoding can tell this choice apart from others.
		/// </summary>
		public void Optional(string locaString, int locaValue, Game game, Player player, ITXMMessageManager messageManager) {
			int freeshovels = 0;
			if (game.RoundDescription.ActionToComplete.Type == ActionType.Terraform) {
				freeshovels = ((TerraformAction)game.RoundDescription.ActionToComplete).FreeAmount;
			}
			AlphaSearch(game, player, messageManager, GameState.Optional, -1, freeshovels, false, BuildingType.None, BuildingType.None, 0, locaString, locaValue);
		}

		public void PlacePriestForCult(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.PlacePriestForCult, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void SpendPriestForCult(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.SpendPriestForCult, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void PlaceBridge(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.PlaceBridge, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		/// <summary>
		/// The pending action must be a TerraformToColorAction or a TerraformAction; any other type
		/// makes the cast in the else branch throw InvalidCastException.
		/// </summary>
		public void ChooseTerraformField(Game game, Player player, ITXMMessageManager messageManager, bool EndOfRound) {
			int freeshovels = 0;
			if (game.RoundDescription.ActionToComplete.Type == ActionType.TerraformToColor) {
				freeshovels = ((TerraformToColorAction)game.RoundDescription.ActionToComplete).FreeShovels;
			}
			else {
				freeshovels = ((TerraformAction)game.RoundDescription.ActionToComplete).FreeAmount;
			}
			AlphaSearch(game, player, messageManager, GameState.ChooseTerraformField, -1, freeshovels, EndOfRound, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void ChooseTerraformColor(Game game, Player player, ITXMMessageManager messageManager, int fieldid, int freeshovels, bool endOfRound) {
			AlphaSearch(game, player, messageManager, GameState.ChooseTerraformColor, fieldid, freeshovels, endOfRound, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void EarnChosenCult(Game game, Player player, ITXMMessageManager messageManager, int amount) {
			AlphaSearch(game, player, messageManager, GameState.EarnChosenCult, -1, 0, false, BuildingType.None, BuildingType.None, amount, "", -1);
		}

		public void ChooseNewPlacementSpecialAbility(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ChooseNewPlacementSpecialAbility, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void ChooseNewHomeColor(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ChooseNewHomeColor, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void ChoseCityBonus(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.ChoseCityBonus, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		/// <summary>
		/// The manual faction is applied only on the real game. On a copy (game.Copy) the faction
		/// is searched like any other choice.
		/// </summary>
		public void ChooseFaction(Game game, Player player, ITXMMessageManager messageManager) {
			if (manualFactionType != FactionType.None && !game.Copy) {
				messageManager.RequestCompleteChooseFaction(manualFactionType, player.Id);
				return;
			}
			AlphaSearch(game, player, messageManager, GameState.ChooseFaction, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		public void Teleport(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.Teleport, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}
		public void MermaidCityConnection(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.MermaidCityConnection, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}

		/// <summary>
		/// The amount to pay comes from the pending action, which must be a PayChosenCultAction or
		/// the cast throws.
		/// </summary>
		public void PayChosenCult(Game game, Player player, ITXMMessageManager messageManager) {
			PayChosenCultAction action = (PayChosenCultAction)game.RoundDescription.ActionToComplete;
			AlphaSearch(game, player, messageManager, GameState.PayChosenCult, -1, 0, false, BuildingType.None, BuildingType.None, action.Amount, "", -1);
		}

		public void RiverwalkerPlaceHouse(Game game, Player player, ITXMMessageManager messageManager) {
			AlphaSearch(game, player, messageManager, GameState.RiverwalkerPlaceHouse, -1, 0, false, BuildingType.None, BuildingType.None, 0, "", -1);
		}
		#endregion
		#region Networking

		/// <summary>
		/// Scores a playout that reached the end of the copied game. It converts total scores into
		/// zero-centred values, runs every queued backup closure from the deepest node up, then
		/// updates the root.
		/// </summary>
		public void GameEnded() {
			if (alreadyScored) {
				// alphaEvalAndMoveProbabilities already dealt with backpropagating correct results from this terminal state
				alreadyScored = false;
				return;
			}

			// Find the total average score and then use it to zero out all the players avg scores
			// this works for 2 player since both scores will be equal and opposite
			float avgScore = 0;
			foreach (var pair in tree.originalPlayerIndex) {
				relativeScores[pair.Value] = gameCopy.Players[pair.Key].ScoreDetail.TotalScore;
				avgScore += relativeScores[pair.Value];
			}
			avgScore /= tree.originalPlayerIndex.Count;
			foreach (var pair in tree.originalPlayerIndex) {
				relativeScores[pair.Value] -= avgScore;
			}


			// execute all the functions in the stack
			while (evaluationActions.Count > 0) {
				// Each closure reads relativeScores now, so it must run after the array is filled.
				evaluationActions.Pop()();
			}
			if (currNode != tree.root) {
				throw new Exception("Not at root!");
			}
			// The root has no closure of its own, so it is updated after the stack is empty.
			tree.root.updateAllAvgRelativeScores(relativeScores);
			tree.root.updateValueTimes(relativeScores[tree.root.toPlay]);
		}

		/// <summary>
		/// Scores a new leaf and sets its move priors. The value uses the network's estimate of
		/// each other player's lead plus every player's current score, made zero-sum. The priors
		/// are a softmax of the move outputs over the legal moves, in the order of
		/// legalMasterActions.
		/// </summary>
		public void alphaEvalAndMoveProbabilities(GameState state, string locaString, int freeShovels, List<int> legalMasterActions) {
			int numPlayers = tree.originalPlayerIndex.Count;
			float score = 0;
			Guid[] nextActiveOrder = new Guid[numPlayers];

			// Two draws from the copy's random source per evaluation. The inputs and the move
			// lookups below use the same flips, so priors map back to unflipped moves.
			bool flipX = gameCopy.RandGenerator.NextDouble() < .5;
			bool flipY = gameCopy.RandGenerator.NextDouble() < .5;

			float[] state1 = createInputs(gameCopy, state, locaString, freeShovels, nextActiveOrder, flipX, flipY, assumedSkillLevels);

			if (useConv) {
				alphaConvNet.runNet(state1, 0);
			}
			else {
				alphaStandardNet.setInputs(state1);
				alphaStandardNet.refreshAll();
			}
			foreach (var pair in tree.originalPlayerIndex) {
				Player currPlayer = gameCopy.Players[pair.Key];
				// The current player has no score output, so their estimated lead is 0 before
				// their current score is added.
				if (currPlayer.Id != gameCopy.GetCurrentPlayer()) {
					if (useConv) {
						// nextActiveOrder puts the current player at 0, so the other players use
						// outputs 0 to 2 by their position minus one.
						int k = Array.IndexOf(nextActiveOrder, pair.Key) - 1;
						relativeScores[pair.Value] = alphaConvNet.scoreNet.outputs[k].output * NeuralNet.SCORE_SCALAR;
					}
					else {
						// With NUM_OUTPUTS 310 this is 306 plus the position, so positions 1 to 3
						// read outputs 307 to 309.
						int k2 = NUM_OUTPUTS - (MAX_PLAYERS-1) + Array.IndexOf(nextActiveOrder, pair.Key) - 1;
						relativeScores[pair.Value] = alphaStandardNet.outputs[k2].output * NeuralNet.SCORE_SCALAR;
					}
				}
				else {
					relativeScores[pair.Value] = 0;
				}
				relativeScores[pair.Value] += currPlayer.Score;
				score += relativeScores[pair.Value];
			}
			// The mean is subtracted so that the values sum to zero, as in GameEnded.
			score /= numPlayers;
			foreach (var pair in tree.originalPlayerIndex) {
				relativeScores[pair.Value] -= score;
			}

			// do a softmax but subtract the max because of knows bugs with large numbers
			float[] probabilities = new float[legalMasterActions.Count];
			float maxProb = -9999999f;
			foreach (int m in legalMasterActions) {
				int k2 = m;
				// The legal move list is unflipped, but the net saw a flipped board, so a location
				// move is looked up at its mirrored hex.
				if (m >= (int)MasterAction.MasterActionNum.ChooseLocation && m < ((int)MasterAction.MasterActionNum.ChooseLocation + NUM_HEXES) && (flipX || flipY)) {
					int k = m - (int)MasterAction.MasterActionNum.ChooseLocation;
					int newX = flipX ? 12 - (k % 13) : (k % 13);
					int newY = flipY ? 8 - (k / 13) : (k / 13);
					k2 = (int)MasterAction.MasterActionNum.ChooseLocation + newX + (13 * newY);
				}
				if (useConv) {
					if (alphaConvNet.moveOutputs[k2] > maxProb) {
						maxProb = alphaConvNet.moveOutputs[k2];
					}
				}
				else if (alphaStandardNet.outputs[k2].output > maxProb) {
					maxProb = alphaStandardNet.outputs[k2].output;
				}
			}
			float sumProbs = 0;
			int maxTerm = -1;
			for (int p = 0; p < legalMasterActions.Count; p++) {
				int k2 = legalMasterActions[p];
				if (k2 >= (int)MasterAction.MasterActionNum.ChooseLocation && k2 < ((int)MasterAction.MasterActionNum.ChooseLocation + NUM_HEXES) && (flipX || flipY)) {
					int k = k2 - (int)MasterAction.MasterActionNum.ChooseLocation;
					int newX = flipX ? 12 - (k % 13) : (k % 13);
					int newY = flipY ? 8 - (k / 13) : (k / 13);
					k2 = (int)MasterAction.MasterActionNum.ChooseLocation + newX + (13 * newY);
				}
				if (useConv) {
					probabilities[p] = (float)Math.Exp(alphaConvNet.moveOutputs[k2] - maxProb);
				}
				else {
					probabilities[p] = (float)Math.Exp(alphaStandardNet.outputs[k2].output - maxProb);
				}
				sumProbs += probabilities[p];
				// If a term overflows, the legal move whose logit equals the maximum is recorded
				// as maxTerm.
				if (float.IsInfinity(probabilities[p])) {
					if (useConv) {
						if (alphaConvNet.moveOutputs[k2] == maxProb) {
							maxTerm = p;
						}
					}
					else if (alphaStandardNet.outputs[k2].output == maxProb) {
						maxTerm = p;
					}
				}
			}
			// With an overflow the prior puts all weight on maxTerm; otherwise the terms are
			// normalized by their sum.
			if (maxTerm > -1) {
				for (int p = 0; p < legalMasterActions.Count; p++) {
					probabilities[p] = p == maxTerm ? 1 : 0;
				}
			}
			else {
				for (int p = 0; p < legalMasterActions.Count; p++) {
					probabilities[p] /= sumProbs;
				}
			}
			currNode.addPriorProbabilities(probabilities);

			// execute all the functions in the stack
			while (evaluationActions.Count > 0) {
				evaluationActions.Pop()();
			}
			if (currNode != tree.root) {
				throw new Exception("Not at root!");
			}
			tree.root.updateAllAvgRelativeScores(relativeScores);
			tree.root.updateValueTimes(relativeScores[tree.root.toPlay]);
			// Stops the GameEnded call after this playout from backing up a second time.
			alreadyScored = true;
		}

		/// <summary>
		/// Encodes a position as one-hot floats: 64 inputs per hex, 211 per player and 202 game
		/// inputs. Players are ranked by who acts next, and that ranking is written into
		/// nextActiveOrder for the caller. flipX and flipY mirror the board.
		/// </summary>
		public float[] createInputs(Game game, GameState state, string locaString, int freeShovels, Guid[] nextActiveOrder, bool flipX, bool flipY, int[] skillRanks) {
			int numPlayers = game.Players.Count;
			Guid currPlayer = game.GetCurrentPlayer();
			Dictionary<Guid, int> playerToIndex = new Dictionary<Guid, int>();
			// The player who acts now is always relative index 0.
			nextActiveOrder[0] = currPlayer;
			playerToIndex.Add(currPlayer, 0);
			int currIndex = 1;

			// these will be the player who is picked next in a non-chained situation
			foreach (TXMActionBase a in game.RoundDescription.EnqueuedActions) {
				if (a.Type == ActionType.ChangeActivePlayer) {
					// find the first place where it will return to the original player
					currPlayer = ((ChangeActivePlayerAction)a).NewPlayerId;
					if (currPlayer != nextActiveOrder[0]) {
						nextActiveOrder[1] = currPlayer;
						playerToIndex.Add(currPlayer, 1);
						currIndex++;
						break;
					}
				}
			}

			// The rest follow turn order after the last player placed, wrapping around. Players
			// who have not passed are taken first.
			int playerOrderIndex = game.PlayerOrder.IndexOf(currPlayer) + 1;
			while (currIndex < numPlayers) {
				bool foundIt = false;
				for (int i = 0; i < numPlayers; i++) {
					if (playerOrderIndex == numPlayers) {
						playerOrderIndex = 0;
					}
					if (!nextActiveOrder.Contains(game.PlayerOrder[playerOrderIndex]) && !game.Players[game.PlayerOrder[playerOrderIndex]].HasPassed) {
						nextActiveOrder[currIndex] = game.PlayerOrder[playerOrderIndex];
						playerToIndex.Add(game.PlayerOrder[playerOrderIndex++], currIndex++);
						foundIt = true;
						break;
					}
					playerOrderIndex++;
				}
				// When everyone left has passed, passed players fill the remaining slots in turn
				// order, so the order always names every player.
				if (!foundIt) {
					for (int i = 0; i < numPlayers; i++) {
						if (playerOrderIndex == numPlayers) {
							playerOrderIndex = 0;
						}
						if (!nextActiveOrder.Contains(game.PlayerOrder[playerOrderIndex])) {
							nextActiveOrder[currIndex] = game.PlayerOrder[playerOrderIndex];
							playerToIndex.Add(game.PlayerOrder[playerOrderIndex++], currIndex++);
							foundIt = true;
							break;
						}
						playerOrderIndex++;
					}
				}
				if (!foundIt) {
					throw new Exception("something wrong with player order");
				}
			}

			// All 8534 entries start at 0 and only 1s are written, which is what makes the bit
			// packing below lossless.
			float[] inputs = new float[NUM_4P_INPUTS];


			// would have liked to factor this into a private function in the class, but you wind up having to pass so many values that it winds up looking overly complicated
			foreach (MapField field in game.Map.FieldsAsList) {
				bool isEven = game.Map.MapType == MapType.Even;
				int x = flipX ? 12 - field.XCoordinate : field.XCoordinate;
				int y = flipY ? 8 - field.YCoordinate : field.YCoordinate;
				// Board cells use a 13-wide grid. Example: x 3, y 2 on an even map gives 29 + 1 =
				// 30, so the hex block starts at 30 * 64 = 1920.
				int normIndex = y * 13 + x;
				int offsetForEven = isEven && ((y & 1) == 0) ? 1 : 0;
				int tIndex = (normIndex + offsetForEven) * INPUTS_PER_FIELD;
				// An empty hex records its colour and, for each player in relative order, whether
				// they could build there and how far it is from their home colour.
				if (field.Owner == Guid.Empty) {
					inputs[tIndex + EmptyWithColor + (int)field.Color] = 1;

					for (int p = 0; p < numPlayers; p++) {
						// Each player has six hex slots: owns, can't own, and steps 0 to 3.
						int offset = 6 * p;
						// if river, unowned field add cantOwn flag
						if (field.Color == FieldColor.River) {
							inputs[tIndex + offset + Player0CantOwn] = 1;
						}
						else {
							// Volcano and Ice count as 0 steps for a player with that home colour
							// and as unbuildable for everyone else.
							if (field.Color == FieldColor.Volcano || field.Color == FieldColor.Ice) {
								if (game.Players[nextActiveOrder[p]].Homefield == field.Color) {
									inputs[tIndex + offset + Player0StepsAway0] = 1;
									continue;
								}

								inputs[tIndex + offset + Player0CantOwn] = 1;
								continue;
							}

							// For Riverwalkers a colour is 0 steps when they hold the matching
							// build ability and unbuildable otherwise; any other colour throws.
							if (game.Players[nextActiveOrder[p]].Faction == FactionType.Riverwalkers) {
								switch (field.Color) {
									case FieldColor.Desert:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									case FieldColor.Fields:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									case FieldColor.Forest:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									case FieldColor.Lake:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									case FieldColor.Mountain:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									case FieldColor.Swamp:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									case FieldColor.Wasteland:
										if (game.Players[nextActiveOrder[p]].SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland)) {
											inputs[tIndex + offset + Player0StepsAway0] = 1;
											continue;
										}
										inputs[tIndex + offset + Player0CantOwn] = 1;
										continue;
									default:
										throw new Exception("Unknown color");
								}
							}

							int stepsToTake = MapController.GetTerraformSteps(game.Players[nextActiveOrder[p]].Homefield, field.Color, game);
							// keep it relatively small. notice that steps away from home is not a monotonically increasing value!
							inputs[tIndex + offset + Player0StepsAway0 + Math.Min(3, stepsToTake)] = 1;

						}
					}
				}
				else {
					// An owned hex records its building type by the owner's relative index. An
					// owned hex with no building throws.
					switch (field.Building) {
						case BuildingType.House:
							inputs[tIndex + HasHouse + playerToIndex[field.Owner]] = 1;
							break;
						case BuildingType.Tradehouse:
							inputs[tIndex + HasTradehouse + playerToIndex[field.Owner]] = 1;
							break;
						case BuildingType.Temple:
							inputs[tIndex + HasTemple + playerToIndex[field.Owner]] = 1;
							break;
						case BuildingType.Castle:
							inputs[tIndex + HasCastle + playerToIndex[field.Owner]] = 1;
							break;
						case BuildingType.Sanctuary:
							inputs[tIndex + HasSanctuary + playerToIndex[field.Owner]] = 1;
							break;
						default:
							throw new Exception("Field owned but no building");
					}
					if (field.CityIndex > -1) {
						inputs[tIndex + InCity] = 1;
					}
					for (int p = 0; p < numPlayers; p++) {
						// Every player gets exactly one of owns and can't own for an occupied hex.
						if (nextActiveOrder[p] == field.Owner) {
							inputs[tIndex + (6 * p) + Player0Owns] = 1;
						}
						else {
							inputs[tIndex + (6 * p) + Player0CantOwn] = 1;
						}
					}
				}

				if (MapController.AdjacentToWater(game, field)) {
					inputs[tIndex + AdjToWater] = 1;
				}
				// Fewer than six neighbours marks a hex on the map edge.
				if (field.NeighborIds.Count < 6) {
					inputs[tIndex + BorderField] = 1;
				}

				// Only bridges whose other end lies lower on the flipped board are recorded, in
				// three slots: lower-left, two rows down, and lower-right. So each bridge is
				// written once, at its upper end.
				foreach (int bridgeIndex in field.BridgesIds) {
					if (field.Locked[bridgeIndex]) {
						continue;
					}
					int bridgeX = flipX ? 12 - game.Map.FieldsAsList[bridgeIndex].XCoordinate : game.Map.FieldsAsList[bridgeIndex].XCoordinate;
					int bridgeY = flipY ? 8 - game.Map.FieldsAsList[bridgeIndex].YCoordinate : game.Map.FieldsAsList[bridgeIndex].YCoordinate;

					if (bridgeX < x && bridgeY == y + 1) {
						inputs[tIndex + BridgeSouthWest] = 1;
					}
					else if (bridgeX == x && bridgeY == y + 2) {
						inputs[tIndex + BridgeSouthWest + 1] = 1;
					}
					else if (bridgeX > x && bridgeY == y + 1) {
						inputs[tIndex + BridgeSouthWest + 2] = 1;
					}
				}
			}

			// player dependent stuff
			foreach (Guid g in nextActiveOrder) {
				bool isEven = game.Map.MapType == MapType.Even;
				int relativePlayerIndex = Array.IndexOf(nextActiveOrder, g);
				// Both ordinary range and teleport range set the same in-range flag for this
				// player.
				foreach (int fieldIndex in game.Players[g].OpenFieldsInRange) {
					MapField tempField = game.Map.FieldsAsList[fieldIndex];
					int x = flipX ? 12 - tempField.XCoordinate : tempField.XCoordinate;
					int y = flipY ? 8 - tempField.YCoordinate : tempField.YCoordinate;
					int normIndex = y * 13 + x;
					int offsetForEven = isEven && ((y & 1) == 0) ? 1 : 0;
					int tIndex = (normIndex + offsetForEven) * INPUTS_PER_FIELD;
					inputs[tIndex + Player0InRange + relativePlayerIndex] = 1;
				}
				foreach (int fieldIndex in game.Players[g].FieldsInTeleportRange) {
					MapField tempField = game.Map.FieldsAsList[fieldIndex];
					int x = flipX ? 12 - tempField.XCoordinate : tempField.XCoordinate;
					int y = flipY ? 8 - tempField.YCoordinate : tempField.YCoordinate;
					int normIndex = y * 13 + x;
					int offsetForEven = isEven && ((y & 1) == 0) ? 1 : 0;
					int tIndex = (normIndex + offsetForEven) * INPUTS_PER_FIELD;
					inputs[tIndex + Player0InRange + relativePlayerIndex] = 1;
				}
				// Example: relative index 2 starts at 7488 + 2 * 211 = 7910.
				int offset = NUM_HEXES * INPUTS_PER_FIELD + playerToIndex[g] * INPUTS_PER_PLAYER;
				Player tPlayer = game.Players[g];

				int numRes = tPlayer.Ressources[(int)RessourceType.Coin];
				// Exact one-hot below 15 coins, then buckets. Example: 17 coins sets Gold15to19.
				if (numRes < 15) {
					inputs[offset + Gold0 + numRes] = 1;
				}
				else if (numRes < 20) {
					inputs[offset + Gold15to19] = 1;
				}
				else if (numRes < 25) {
					inputs[offset + Gold20to24] = 1;
				}
				else {
					inputs[offset + Gold25plus] = 1;
				}

				numRes = tPlayer.Ressources[(int)RessourceType.Worker];
				if (numRes < 10) {
					inputs[offset + Workers0 + numRes] = 1;
				}
				else if (numRes < 13) {
					inputs[offset + Workers10to12] = 1;
				}
				else if (numRes < 16) {
					inputs[offset + Workers13to15] = 1;
				}
				else {
					inputs[offset + Workers16plus] = 1;
				}

				inputs[offset + Priests0 + tPlayer.Ressources[(int)RessourceType.Priest]] = 1;
				inputs[offset + PriestLeft0 + tPlayer.Ressources[(int)RessourceType.PriestsLeft]] = 1;
				inputs[offset + Bridges0 + tPlayer.Ressources[(int)RessourceType.Bridge]] = 1;

				// Power counts above 12 share the last of the 13 slots.
				inputs[offset + Bowl1Power0 + Math.Min(12, tPlayer.Ressources[(int)RessourceType.ManaPool1])] = 1;
				inputs[offset + Bowl2Power0 + Math.Min(12, tPlayer.Ressources[(int)RessourceType.ManaPool2])] = 1;
				inputs[offset + Bowl3Power0 + Math.Min(12, tPlayer.Ressources[(int)RessourceType.ManaPool3])] = 1;
				for (int i = 0; i < 4; i++) {
					// Four tracks of 11 slots each, read from four consecutive RessourceType
					// values starting at CultFire.
					inputs[offset + CultFire0 + 11 * i + tPlayer.Ressources[(int)RessourceType.CultFire + i]] = 1;
				}

				inputs[offset + Dwellings0 + tPlayer.Ressources[(int)RessourceType.Houses]] = 1;
				inputs[offset + Tradehouses0 + tPlayer.Ressources[(int)RessourceType.Tradehouses]] = 1;
				inputs[offset + Temples0 + tPlayer.Ressources[(int)RessourceType.Temples]] = 1;
				if (tPlayer.Ressources[(int)RessourceType.Castles] == 1) {
					inputs[offset + Castle1] = 1;
				}
				if (tPlayer.Ressources[(int)RessourceType.Sanctuaries] == 1) {
					inputs[offset + Sanctuary1] = 1;
				}

				if (tPlayer.Faction != FactionType.None) {
					// Faction None sets nothing.
					inputs[offset + Faction + (int)tPlayer.Faction] = 1;
				}
				foreach (var pair in game.AllMiracles) {
					if (pair.Value.Owners.Contains(g)) {
						inputs[offset + HaveMiracle0 + pair.Value.Id] = 1;
					}
				}
				foreach (RoundScroll s in game.RoundScrolls) {
					if (s.CurrentOwner == g) {
						inputs[offset + HaveScroll0 + (int)s.Type] = 1;
						// At most one scroll per player is encoded.
						break;
					}
				}
				if (tPlayer.HasPassed) {
					// A passed player's position in PassOrder sets one of the HavePassedOrder
					// slots.
					int orderIndex = game.PassOrder.IndexOf(g);
					if (orderIndex > -1) {
						inputs[offset + HavePassedOrder0 + orderIndex] = 1;
					}
				}

				// Exhausted actions are skipped. Faction actions set a per-faction flag, except
				// Fakirs and any faction not listed, which set none.
				foreach (TXMActionBase actionBase in tPlayer.AdditionalActions) {
					if (actionBase.Exhausted) {
						continue;
					}
					if (actionBase.Marker == MarkerType.MiracleAction) {
						inputs[offset + MiracleCultActionAvailable] = 1;
					}
					else if (actionBase.Marker == MarkerType.ScrollAction) {
						if (actionBase.Type == ActionType.EarnChosenCult) {
							inputs[offset + ScrollCultActionAvailable] = 1;
						}
						else {
							inputs[offset + ScrollSpadeActionAvailable] = 1;
						}
					}
					else if (actionBase.Marker == MarkerType.FactionAction) {
						switch (tPlayer.Faction) {
							case FactionType.Fakirs:
								break;
							case FactionType.Auren:
								inputs[offset + AurenActionAvailable] = 1;
								break;
							case FactionType.Witches:
								inputs[offset + WitchesActionAvailable] = 1;
								break;
							case FactionType.Swarmlings:
								inputs[offset + SwarmlingsActionAvailable] = 1;
								break;
							case FactionType.Giants:
								inputs[offset + GiantsActionAvailable] = 1;
								break;
							case FactionType.ChaosMagicians:
								inputs[offset + ChaosActionAvailable] = 1;
								break;
							case FactionType.Nomads:
								inputs[offset + NomadsActionAvailable] = 1;
								break;
						}
					}
				}
				// Above 1000 sets SkillOver1000 and 501 to 1000 sets Skill500to1000; lower values
				// set nothing.
				if (skillRanks[playerToIndex[tPlayer.Id]] > 1000) {
					inputs[offset + SkillOver1000] = 1;
				}
				else if (skillRanks[playerToIndex[tPlayer.Id]] > 500) {
					inputs[offset + Skill500to1000] = 1;
				}
			}

			// need to fill renamining position for players that hadn't been playing at the start of the game because we needed to make the tensors consistent size
			for (int p = numPlayers; p < 5 && MAX_PLAYERS != 4; p++) {
				inputs[NUM_HEXES * INPUTS_PER_FIELD + p * INPUTS_PER_PLAYER + NotPlayer] = 1;
			}

			// game dependent stuff
			int rStart = NUM_HEXES * INPUTS_PER_FIELD + MAX_PLAYERS * INPUTS_PER_PLAYER;
			if (MAX_PLAYERS != 4) {
				inputs[rStart + PlayerCount2 + numPlayers - 2] = 1;
			}
			// Setup rounds (index below 0) share slot 0 with the first round.
			inputs[rStart + RoundIndex0 + Math.Max(0, game.RoundIndex)] = 1;
			// Nine slots per block, starting with the current round. Example: round 2 fills blocks
			// 0 to 3 for rounds 2 to 5 and leaves blocks 4 and 5 empty.
			for (int i = 0; i < 6; i++) {
				int rI = Math.Max(0, game.RoundIndex) + i;
				if (rI >= 6) {
					break;
				}
				int offset = game.Rounds[rI].Type;
				inputs[rStart + RoundBonus0ThisRound + 9 * i + offset] = 1;
			}

			// Miracles 0 to 3 take one slot each and later ids take three. Example: id 6 with
			// UsageAmount 2 sets slots 10 and 11.
			foreach (var pair in game.AllMiracles) {
				int offset;
				if (pair.Value.Id < 4) {
					offset = pair.Value.Id;
				}
				else {
					offset = 4 + 3 * (pair.Value.Id - 4);
				}
				for (int i = 0; i < pair.Value.UsageAmount; i++) {
					inputs[rStart + MiraclesAvailableByNumber + offset + i] = 1;
				}
			}

			foreach (RoundScroll rs in game.RoundScrolls) {
				int sIndex = (int)rs.Type;
				inputs[rStart + RoundScrollInGame + sIndex] = 1;
				if (rs.CurrentOwner == Guid.Empty) {
					// Bonus coins are capped at 2. Example: scroll type 4 with 5 coins sets offset
					// 3 * 4 + 2 = 14.
					inputs[rStart + RoundScrollAvailableWith0Bonus + 3 * sIndex + Math.Min(2, rs.BonusCoins)] = 1;
				}
			}
			for (int i = 0; i < 6; i++) {
				if (!game.PowerActions[i].Exhausted) {
					inputs[rStart + PowerAction0Available + i] = 1;
				}
			}
			// Each city bonus sets one slot per bonus left. Example: id 7 maps to 2 * 7 - 1 = 13.
			foreach (var pair in game.AllCityBoni) {
				int offset = pair.Value.Id;
				int newOffset = 2 * offset; // we've offset by 1 already
				if (offset > 5) {
					newOffset--; // this is to deal with Sorcerers skipping 3
				}

				for (int i = 0; i < pair.Value.BonusLeft; i++) {
					inputs[rStart + TownAvailable + newOffset + i] = 1;
				}
			}
			// Four slots per cult track in the order fire, water, earth, air; a slot is set when
			// it holds a priest.
			for (int i = 0; i < 4; i++) {
				if (game.FirePriestSlots[i].Owner != Guid.Empty) {
					inputs[rStart + PlacedPriestInCults + i] = 1;
				}
				if (game.WaterPriestSlots[i].Owner != Guid.Empty) {
					inputs[rStart + PlacedPriestInCults + 4 + i] = 1;
				}
				if (game.EarthPriestSlots[i].Owner != Guid.Empty) {
					inputs[rStart + PlacedPriestInCults + 8 + i] = 1;
				}
				if (game.AirPriestSlots[i].Owner != Guid.Empty) {
					inputs[rStart + PlacedPriestInCults + 12 + i] = 1;
				}
			}

			inputs[rStart + AdditionalScoring + (int)game.AdditionalScoringType] = 1;

			// Optional choices with a known string get their own slot, except EarnNeighboringMana,
			// which uses the generic Optional slot; any other string throws.
			if (state == GameState.Optional) {
				switch (locaString) {
					case "Optional_EarnNeighboringMana":
						inputs[rStart + StandardGameState + (int)state] = 1;
						break;
					case "OptionalPlaceHouse":
						inputs[rStart + OptionalPlaceHouse] = 1;
						break;
					case "Optional_AddPlacementSpecialAbility":
						inputs[rStart + OptionalAddPlacementSpecialAbility] = 1;
						break;
					case "Optional_SpendOrBurnPower":
						inputs[rStart + OptionalSpendOrBurn] = 1;
						break;
					case "Optional_FreeShovels":
						inputs[rStart + OptionalFreeShovels] = 1;
						break;
					case "OptionalAdditionalTerraform":
						inputs[rStart + OptionalAdditionalTerraform] = 1;
						break;
					case "Optional_EarnSyphonToken":
						inputs[rStart + OptionalEarnSyphon] = 1;
						break;
					default:
						throw new Exception("Unknown string");
				}
			}
			else if (state == GameState.ChooseTerraformField) {
				// With free shovels, 1 to 3 map to ChooseFieldWithFree + 0 to 2 in place of the
				// generic state slot.
				if (freeShovels <= 0) {
					inputs[rStart + StandardGameState + (int)state] = 1;
				}
				else {
					inputs[rStart + ChooseFieldWithFree + freeShovels - 1] = 1;
				}
			}
			else if (state == GameState.ChooseTerraformColor) {
				if (freeShovels <= 0) {
					inputs[rStart + StandardGameState + (int)state] = 1;
				}
				else {
					inputs[rStart + ChooseColorWithFree + freeShovels - 1] = 1;
				}
			}
			else {
				inputs[rStart + StandardGameState + (int)state] = 1;
			}

			return inputs;
		}

		/// <summary>
		/// Sets bit i &amp; 63 of block i &gt;&gt; 6 for each input above 0.5. Example: input 70
		/// adds 64 to block 1. Each bit is added at most once, so += acts as OR.
		/// </summary>
		public static ulong[] floatToUInt64(float[] inputs) {
			ulong[] blocks = new ulong[NUM_UINT64_4P_INPUTS];
			for (int i = 0; i < inputs.Length; i++) {
				if (inputs[i] > .5) {
					blocks[i >> 6] += TWO_TO_THE[i & 63];
				}
			}
			return blocks;
		}

		/// <summary>
		/// Each set bit becomes a 1 at index 64 * block + bit. Example: block 1 holding 68 sets
		/// inputs 66 and 70.
		/// </summary>
		public static float[] UInt64Tofloat(ulong[] blocks) {
			float[] inputs = new float[NUM_4P_INPUTS];
			for (int block = 0; block < blocks.Length; block++) {
				ulong bits = blocks[block];
				int baseIndex = 64 * block;
				// bits &= bits - 1 clears the lowest set bit, so each pass handles one bit and the
				// loop ends when the block is 0.
				for (; bits != 0UL; bits &= bits - 1UL) {
					int bit = bitscan64(bits);
					inputs[baseIndex + bit] = 1;
				}
			}
			return inputs;
		}

		/// <summary>
		/// Turns a packed vector into floats and repacks every kept bit at the next consecutive
		/// index, skipping fixed positions: some per-hex offsets inside the board block, and after
		/// it two offsets per 213-wide block plus the range 852 to 1068. It throws unless exactly
		/// 8534 bits (NUM_4P_INPUTS) are kept, which fit in the 134 ulongs allocated.
		/// </summary>
		public static ulong[] convertInputs5Pto4P(ulong[] u5Pinputs) {
			float[] inputs = UInt64Tofloat(u5Pinputs);
			ulong[] converted = new ulong[134];
			int newIndex = 0;
			for (int i = 0; i < inputs.Length; i++) {
				if (i < NUM_HEXES * INPUTS_PER_FIELD) {
					int fieldInput = i % INPUTS_PER_FIELD;
					if (fieldInput == 14 || fieldInput == 19 || fieldInput == 24 || fieldInput == 29 || fieldInput == 34 ||
						(fieldInput >= 65 && fieldInput <= 70) || fieldInput == 75) {
						continue;
					}
				}
				else {
					int otherInput = i - NUM_HEXES * INPUTS_PER_FIELD;
					if ((otherInput < 1065 && (otherInput % 213 == 174 || otherInput % 213 == 201)) || (otherInput >= 852 && otherInput < 1069)) {
						continue;
					}
				}
				if (inputs[i] > .5) {
					converted[newIndex >> 6] += TWO_TO_THE[newIndex & 63];
				}
				newIndex++;
			}
			if (newIndex != 8534) {
				throw new Exception("Wrong calcs");
			}
			return converted;
		}

		/// <summary>
		/// Entry i is 2 to the power i, for i from 0 to 63; it is used to set single bits while
		/// packing.
		/// </summary>
		private static readonly ulong[] TWO_TO_THE = {
			1UL, 2UL, 4UL, 8UL, 16UL, 32UL, 64UL, 128UL,
			256UL,512UL,1024UL,2048UL,4096UL,8192UL,16384UL,32768UL,
			65536UL,131072UL,262144UL,524288UL,1048576UL,2097152UL, 4194304UL, 8388608UL,
			16777216UL, 33554432UL, 67108864UL, 134217728UL, 268435456UL, 536870912UL, 1073741824UL, 2147483648UL,
			4294967296UL, 8589934592UL, 17179869184UL, 34359738368UL,68719476736UL,137438953472UL,274877906944UL,549755813888UL,
			1099511627776UL,2199023255552UL,4398046511104UL,8796093022208UL,17592186044416UL,35184372088832UL,70368744177664UL,140737488355328UL,
			281474976710656UL,562949953421312UL,1125899906842624UL,2251799813685248UL,4503599627370496UL,9007199254740992UL,18014398509481984UL,36028797018963968UL,
			72057594037927936UL,144115188075855872UL,288230376151711744UL,576460752303423488UL,
			1152921504606846976UL,2305843009213693952UL,4611686018427387904UL,9223372036854775808UL
		};
		/// <summary>
		/// 117 = 13 columns * 9 rows, which is why the mirror formulas use 12 - x and 8 - y.
		/// </summary>
		public static readonly int NUM_HEXES = 117;
		/// <summary>
		/// The static offsets below read this value in their initializers, and those run in text
		/// order, so it has to stay declared above them.
		/// </summary>
		public static readonly int MAX_PLAYERS = 4;

		#region inputEnumeration
		/// <summary>
		/// Per-hex layout, with MAX_PLAYERS 4: colours 0 to 9, buildings by owner 10 to 29, InCity
		/// 30, water 31, border 32, bridges 33 to 35, six slots per player 36 to 59, in range 60 to
		/// 63.
		/// </summary>
		private static readonly int EmptyWithColor = 0;
		private static readonly int HasHouse = EmptyWithColor + 10; // ten colors: 2 are treated the same
		private static readonly int HasTradehouse = HasHouse + MAX_PLAYERS;
		private static readonly int HasTemple = HasTradehouse + MAX_PLAYERS;
		private static readonly int HasCastle = HasTemple + MAX_PLAYERS;
		private static readonly int HasSanctuary = HasCastle + MAX_PLAYERS;
		private static readonly int InCity = HasSanctuary + MAX_PLAYERS;
		private static readonly int AdjToWater = InCity + 1;
		private static readonly int BorderField = AdjToWater + 1;
		private static readonly int BridgeSouthWest = BorderField + 1; // position 2 is location of bridge
		private static readonly int Player0Owns = BridgeSouthWest + 3;
		private static readonly int Player0CantOwn = Player0Owns + 1;
		private static readonly int Player0StepsAway0 = Player0CantOwn + 1; // will be followed by steps away from 1 to 3
		/// <summary>
		/// 38 + 24 - 2 = 60, right after the last player's four step slots (54 to 59);
		/// INPUTS_PER_FIELD is then 64.
		/// </summary>
		private static readonly int Player0InRange = Player0StepsAway0 + MAX_PLAYERS * 6 - 2;
		public static readonly int INPUTS_PER_FIELD = Player0InRange + MAX_PLAYERS;

		/// <summary>
		/// Per-player layout: coins 0 to 17, workers 18 to 30, priests 31 to 46, bridges 47 to 50,
		/// power 51 to 89, cults 90 to 133, buildings 134 to 153, faction 154 to 173, then
		/// miracles, scrolls, pass order and action flags. INPUTS_PER_PLAYER is 211.
		/// </summary>
		private static readonly int Gold0 = 0; // 15 entries
		private static readonly int Gold15to19 = Gold0 + 15;
		private static readonly int Gold20to24 = Gold15to19 + 1;
		private static readonly int Gold25plus = Gold20to24 + 1;
		private static readonly int Workers0 = Gold25plus + 1; // 10 entries
		private static readonly int Workers10to12 = Workers0 + 10;
		private static readonly int Workers13to15 = Workers10to12 + 1;
		private static readonly int Workers16plus = Workers13to15 + 1;
		private static readonly int Priests0 = Workers16plus + 1;  // 8 entries
		private static readonly int PriestLeft0 = Priests0 + 8;
		private static readonly int Bridges0 = PriestLeft0 + 8;
		private static readonly int Bowl1Power0 = Bridges0 + 4;
		private static readonly int Bowl2Power0 = Bowl1Power0 + 13;
		private static readonly int Bowl3Power0 = Bowl2Power0 + 13;
		private static readonly int CultFire0 = Bowl3Power0 + 13;
		private static readonly int Dwellings0 = CultFire0 + 44; // 9 entries
		private static readonly int Tradehouses0 = Dwellings0 + 9;
		private static readonly int Temples0 = Tradehouses0 + 5;
		private static readonly int Castle1 = Temples0 + 4;
		private static readonly int Sanctuary1 = Castle1 + 1;
		private static readonly int Faction = Sanctuary1 + 1; // 20 faction types, last one not used (fakirs)
		private static readonly int NotPlayer = Faction + 20;
		/// <summary>
		/// With MAX_PLAYERS 4 this equals NotPlayer (174), so both names refer to one slot;
		/// NotPlayer is not written in that case.
		/// </summary>
		private static readonly int HaveMiracle0 = NotPlayer + (MAX_PLAYERS==4 ? 0 : 1); // 12 miracles, "0" is with available miracles
		private static readonly int HaveScroll0 = HaveMiracle0 + 12; // 9 scroll types for player inputs, the 10th should never be touched, List index are 1 smaller than enum values
		private static readonly int HavePassedOrder0 = HaveScroll0 + 10;
		private static readonly int MiracleCultActionAvailable = HavePassedOrder0 + MAX_PLAYERS;
		private static readonly int ScrollCultActionAvailable = MiracleCultActionAvailable + 1;
		private static readonly int ScrollSpadeActionAvailable = ScrollCultActionAvailable + 1;
		private static readonly int GiantsActionAvailable = ScrollSpadeActionAvailable + 1;
		private static readonly int ChaosActionAvailable = GiantsActionAvailable + 1;
		private static readonly int WitchesActionAvailable = ChaosActionAvailable + 1;
		private static readonly int NomadsActionAvailable = WitchesActionAvailable + 1;
		private static readonly int SwarmlingsActionAvailable = NomadsActionAvailable + 1;
		private static readonly int AurenActionAvailable = SwarmlingsActionAvailable + 1;
		private static readonly int Skill500to1000 = AurenActionAvailable + 1;
		private static readonly int SkillOver1000 = Skill500to1000 + 1;
		private static readonly int INPUTS_PER_PLAYER = SkillOver1000 + 1;

		/// <summary>
		/// With MAX_PLAYERS 4 the player-count slots take no space and RoundIndex0 is 0.
		/// </summary>
		private static readonly int PlayerCount2 = 0; // no player for this index -> not used
		private static readonly int RoundIndex0 = (MAX_PLAYERS == 4 ? 0 : PlayerCount2 + MAX_PLAYERS - 1); // 5 round indexes with '0' being our share tokens being empty, last index not used
		private static readonly int RoundBonus0ThisRound = RoundIndex0 + 6; // six rounds
		private static readonly int MiraclesAvailableByNumber = RoundBonus0ThisRound + 54;
		private static readonly int RoundScrollInGame = MiraclesAvailableByNumber + 28; // 10 scrolls, we only check 9 though
		private static readonly int RoundScrollAvailableWith0Bonus = RoundScrollInGame + 10;
		private static readonly int PowerAction0Available = RoundScrollAvailableWith0Bonus + 30;
		private static readonly int TownAvailable = PowerAction0Available + 6;
		private static readonly int PlacedPriestInCults = TownAvailable + 14;
		private static readonly int AdditionalScoring = PlacedPriestInCults + 16;
		/// <summary>
		/// 21 slots, one per GameState value, used when a choice needs no special slot.
		/// </summary>
		private static readonly int StandardGameState = AdditionalScoring + 5; // Other, Area control, Volcano, Spade Power, Finish Development //Not currently in use: River walking strategy, House & Transform bowl
		private static readonly int OptionalPlaceHouse = StandardGameState + 21;
		private static readonly int OptionalAddPlacementSpecialAbility = OptionalPlaceHouse + 1;
		private static readonly int OptionalAdditionalTerraform = OptionalAddPlacementSpecialAbility + 1;
		private static readonly int OptionalFreeShovels = OptionalAdditionalTerraform + 1;
		private static readonly int OptionalSpendOrBurn = OptionalFreeShovels + 1;
		private static readonly int OptionalEarnSyphon = OptionalSpendOrBurn + 1;
		private static readonly int ChooseFieldWithFree = OptionalEarnSyphon + 1;
		private static readonly int ChooseColorWithFree = ChooseFieldWithFree + 3;
		/// <summary>
		/// 199 + 3 = 202 game-wide inputs.
		/// </summary>
		private static readonly int NUM_GAME_INPUTS = ChooseColorWithFree + 3;
		/// <summary>
		/// 64 * 117 + 211 * 4 + 202 = 7488 + 844 + 202 = 8534.
		/// </summary>
		public static readonly int NUM_4P_INPUTS = INPUTS_PER_FIELD * NUM_HEXES + INPUTS_PER_PLAYER * MAX_PLAYERS + NUM_GAME_INPUTS;
		#endregion

		/// <summary>
		/// Ceiling of 8534 / 64, which is 134 blocks; the last one uses 22 bits.
		/// </summary>
		public static readonly int NUM_UINT64_4P_INPUTS = (int)Math.Ceiling((double)NUM_4P_INPUTS / 64d);

		#region AIGameState
		/// <summary>
		/// The values are indexes into returnTypeByState and offsets from StandardGameState, so
		/// renumbering them changes both the move types and the network inputs.
		/// </summary>
		public enum GameState {
			ChooseVulcanColor = 0,
			PlaceHouseFreely = 1,
			ExchangeScroll = 2,
			ChoseMiracle = 3,
			PlayerTurn = 4,
			ChoseBuildingToUpgrade = 5,
			Optional = 6,
			PlacePriestForCult = 7,
			SpendPriestForCult = 8,
			PlaceBridge = 9,
			ChooseTerraformField = 10,
			ChooseTerraformColor = 11,
			EarnChosenCult = 12,
			ChooseNewPlacementSpecialAbility = 13,
			ChooseNewHomeColor = 14,
			ChoseCityBonus = 15,
			ChooseFaction = 16,
			Teleport = 17,
			MermaidCityConnection = 18,
			PayChosenCult = 19,
			RiverwalkerPlaceHouse = 20
		}
		#endregion
		/// <summary>
		/// 307 + 3 = 310: move outputs, followed by score outputs for the players other than the
		/// one to move.
		/// </summary>
		public static readonly int NUM_OUTPUTS = 307 + (MAX_PLAYERS - 1);
		/// <summary>
		/// Lookup table read only by bitscan64.
		/// </summary>
		public static readonly int[] index64 = {
			0,  47,  1, 56, 48, 27,  2, 60,
			57, 49, 41, 37, 28, 16,  3, 61,
			54, 58, 35, 52, 50, 42, 21, 44,
			38, 32, 29, 23, 17, 11,  4, 62,
			46, 55, 26, 59, 40, 36, 15, 53,
			34, 51, 20, 43, 31, 22, 10, 45,
			25, 39, 14, 33, 19, 30,  9, 24,
			13, 18,  8, 12,  7,  6,  5, 63
		};

		/// <summary>
		/// De Bruijn Sequence - See https://chessprogramming.wikispaces.com/BitScan#De_Bruijn_Multiplication-Bitscanforward
		/// </summary>
		public static int bitscan64(ulong x) {
			// x ^ (x - 1) keeps the lowest set bit and every bit below it. Multiplying by the
			// constant and keeping the top 6 bits yields a distinct index into index64 for each
			// bit position. Callers pass only nonzero values.
			const ulong debruijn64 = 0x03F79D71B4CB0A89UL;
			return index64[((x ^ (x - 1)) * debruijn64) >> 58];
		}


		/// <summary>
		/// Tests two input lists for equality, used to determine if two alphaEvals are returning the same configuration.
		/// </summary>
		/// <returns></returns>
		public static bool sameInputs(float[] one, float[] two) {
			// Arrays of different length are never equal; otherwise each pair of entries must
			// differ by at most 0.00001.
			if (one.Length != two.Length) {
				return false;
			}

			for (int i = 0; i < one.Length; i++) {
				if (Math.Abs(one[i] - two[i]) > .00001) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Find the arrays index position of a field by the field's coordinates.
		/// </summary>
		/// <returns></returns>
		public static int findFieldNumWithCoordinates(int x, int y, Game game) {
			// Starts from an estimated index of 12.5 per row plus x, clamped to the last field. It
			// then corrects by 14 per row and 1 per column of the coordinates it found, trying up
			// to 10 times before throwing. Example: x 3, y 4 starts at 53; if field 53 lies at x
			// 2, y 4, the next guess is 54.
			int tries = 0;
			int normIndex = (int)(12.5 * y) + x;
			if (normIndex >= game.Map.FieldsAsList.Count) {
				normIndex = game.Map.FieldsAsList.Count - 1;
			}

			while ((game.Map.FieldsAsList[normIndex].XCoordinate != x || game.Map.FieldsAsList[normIndex].YCoordinate != y) && tries < 10) {
				normIndex += 14 * (y - game.Map.FieldsAsList[normIndex].YCoordinate) +
						(x - game.Map.FieldsAsList[normIndex].XCoordinate);
				tries++;
			}

			if (tries >= 10) {
				throw new Exception("couldn't find field with these coordinates");
			}
			return normIndex;
		}
		#endregion
	}
}
