/*
 * Picks the AI's answer to four prompts by Monte Carlo tree search with optional RAVE: a cult
 * resource to earn, a color for the new-placement special ability, a new home color, and a city
 * bonus number. Each method does two jobs, and startNewSearch chooses which. When called from the
 * real game, it runs a search loop: copy the game, call itself on the copy through
 * aiMessageManager, then drain the queued commands. When called recursively, it either descends
 * the tree by UCT or, once the descent leaves the tree, plays random or RAVE-greedy moves. Every
 * move pushes a deferred action onto evaluationActions that later backs the score up. After the
 * loop, the move from the tree's pickFrequentChild method is answered, and saveOneBranch receives
 * that move so a later search can start from the kept branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.Model;
using Map = garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.AI
{
	public partial class TXMUctAI : ItxmAI, IBaseAi
	{
		/// <summary>
		/// Answers with one RessourceType out of the legal cult-earn choices for amount, always
		/// through a message manager rather than a return value. The same method is both the
		/// top-level search driver and the per-iteration step that runs inside the copied game.
		/// </summary>
		public void EarnChosenCult(Game game, Player player, ITXMMessageManager messageManager, int amount)
		{
			RessourceType ressourceResponse;

			// True only on entry from the real game. It is cleared before the loop so the
			// recursive calls below skip this block, and set again before the answer is sent.
			if (startNewSearch)
			{
				startTime = DateTime.UtcNow;
				// A tree kept from an earlier decision already holds visits, so this search gets
				// half of secondsThinkingTime and records those visits in timeZeroIterations,
				// which is passed to endEarly. A fresh tree gets the full thinkingTime and zero.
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
				// The real manager and game are stored in fields because game, player and
				// messageManager are redirected to the copy during the loop.
				normalMessageManager = messageManager;
				gameOriginal = game;
				evaluationPlayer = player.Id;
				gameOriginal.ValueCopy(gameCopy);
				aiMessageManager.Ai = this;

				List<RessourceType> list = BaseAiLogic.AllEarnChosenCultActions(gameCopy, player, amount);
				// With a single legal move there is nothing to search, so the kept tree is only
				// trimmed and the move is sent at once.
				if (list.Count == 1)
				{
					if (tree != null)
					{
						int masterMove = MasterAction.MasterEarnChosenCult(list[0]);

						// The branch is kept only if the root has a son for this move and that son
						// is marked as this player's turn. Otherwise saveOneBranch receives -1.
						if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
						{
							tree.saveOneBranch(masterMove);
							currNode = tree.root;
						}
						else
						{
							tree.saveOneBranch(-1);
						}

						// If trimming left no root, the tree is dropped so the next call builds a
						// new one.
						if (tree.root == null)
						{
							tree = null;
						}
					}

					normalMessageManager.RequestCompleteChooseRessource(list[0], player.Id);
					return;
				}
				startNewSearch = false;
				// Visit count at which endEarly is first consulted: 100 when timed, otherwise 60
				// percent of the iteration limit plus one. For example, a limit of 1000 gives 601.
				// endEarly can move it later through ref.
				int nextCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;
				bool endEarly = false;

				// tree is null only before the first iteration. The recursive call below creates
				// it, so tree.root can be read after that call.
				while (tree == null || !endEarly)
				{
					// Every iteration restarts from a fresh copy of the original position, outside
					// the simulation phase, with player re-read from the copy so the recursive
					// call touches copied state only.
					simulationPhase = false;
					gameOriginal.ValueCopy(gameCopy);
					game = gameCopy;
					aiMessageManager.Game = gameCopy;
					player = game.Players[evaluationPlayer];

					EarnChosenCult(gameCopy, player, aiMessageManager, amount);

					// Starts the next queued command only when none is running, and carries the
					// copied game on until the queue is empty.
					while (aiMessageManager.QueuedCommands.Count > 0)
					{
						if (!aiMessageManager.RunningCommand)
						{
							aiMessageManager.RunNextQueuedCommand();
						}
					}

					// Counts a finished iteration at the root. clearUpdated runs after every
					// iteration, which pairs with the raveActionUpdated checks in the deferred
					// actions.
					tree.root.timesVisited++;
					GameEnded();
					if (useRave)
					{
						rave.clearUpdated();
					}
					if (tree.root.timesVisited >= nextCheck)
					{
						endEarly = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
					}
				}
				// Back on the real game: the flag is rearmed, and game and player point at the
				// original before the answer is chosen.
				startNewSearch = true;
				game = gameOriginal;
				player = game.Players[evaluationPlayer];
				ressourceResponse = tree.pickFrequentChildResourceMove();
				int actualMasterMove = MasterAction.MasterEarnChosenCult(ressourceResponse);

				// Same trimming rule as the single-move case. When the branch is discarded, the
				// RAVE counts are also scaled down by raveFactorReduction.
				if (tree.root.sons[tree.root.whichSonHadMasterMove(actualMasterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
				{
					tree.saveOneBranch(actualMasterMove);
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
				// The answer goes through the real message manager, not aiMessageManager.
				normalMessageManager.RequestCompleteChooseRessource(ressourceResponse, player.Id);
				return;

			}

			// First recursive call of a search with no kept tree. The root is built from every
			// legal move, and masterActions is filled in the same order, so both lists share
			// indices.
			if (tree == null)
			{
				tree = new UctTree(exploreC, raveK, useRave, game);
				List<RessourceType> all = BaseAiLogic.AllEarnChosenCultActions(game, player, amount);

				if (all.Count == 0)
				{
					throw new Exception("I don't see any legal moves for me to play!");
				}

				List<int> masterActions = new List<int>();

				foreach (RessourceType ressourceType in all)
				{
					masterActions.Add(MasterAction.MasterEarnChosenCult(ressourceType));
				}

				tree.root.createResourceTypeList(all, masterActions);
				tree.root.legalReturnType = UctNode.MoveReturnType.RESOURCE;
				currNode = tree.root;
				currNode.toPlay = tree.originalPlayerIndex[player.Id];
			}

			// Past a tree leaf, moves are no longer chosen by UCT but by a random or RAVE-greedy
			// playout.
			if (simulationPhase)
			{
				List<RessourceType> all = BaseAiLogic.AllEarnChosenCultActions(game, player, amount);

				// whoMoved is renewed when the playout starts, so an empty list marks its first
				// move. That move's legal list and player are attached to currNode, the leaf the
				// descent reached.
				if (whoMoved.Count == 0)
				{
					currNode.toPlay = tree.originalPlayerIndex[player.Id];

					if (all.Count == 0)
					{
						throw new Exception("I don't see any legal moves for me to play!");
					}

					List<int> masterActions = new List<int>();

					foreach (RessourceType ressourceType in all)
					{
						masterActions.Add(MasterAction.MasterEarnChosenCult(ressourceType));
					}

					currNode.createResourceTypeList(all, masterActions);
					currNode.legalReturnType = UctNode.MoveReturnType.RESOURCE;
				}

				int randomSelection = 0;

				// With RAVE on, a greedyPercent share of choices take the move with the highest
				// RAVE value for this player. Ties keep the earliest index, and index 0 stays
				// chosen if no value exceeds -9999. Otherwise the pick is uniform.
				if (useRave && rand.NextDouble() < greedyPercent)
				{
					float maxRave = -9999;
					for (int i = 0; i < all.Count; i++)
					{
						int actionId = MasterAction.MasterEarnChosenCult(all[i]);
						float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], actionId];
						if (value > maxRave)
						{
							maxRave = value;
							randomSelection = i;
						}
					}
				}
				else
				{
					randomSelection = rand.Next(all.Count);
				}

				ressourceResponse = all[randomSelection];
				// The move and its mover go into parallel lists that the deferred action reads
				// back.
				masterMoveChain.Add(MasterAction.MasterEarnChosenCult(ressourceResponse));
				whoMoved.Add(tree.originalPlayerIndex[player.Id]);

				// The action reads the last list entries rather than captured values, so it relies
				// on actions running in reverse push order. It updates RAVE once per iteration,
				// then pops what it used.
				evaluationActions.Push(() =>
					{
						if (useRave)
						{
							if (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
							{
								rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
							}
						}

						whoMoved.RemoveAt(whoMoved.Count - 1);
						masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
					});

				messageManager.RequestCompleteChooseRessource(all[randomSelection], player.Id);
				return;
			}

			// The tree step needs currNode to hold resource moves for this player. A mismatch
			// means the tree and the game have diverged.
			if (currNode.legalReturnType != UctNode.MoveReturnType.RESOURCE)
			{
				throw new Exception("Wrong return type for my legal move list");
			}

			if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
			{
				throw new Exception("Wrong player trying to play!");
			}
			bool enteringSimulationPhase = false;

			// highestUctSon picks the child to follow and sets enteringSimulationPhase when the
			// descent leaves the tree. The move answered is the one stored on that child.
			currNode = currNode.highestUctSon(tree.exploreC, ref enteringSimulationPhase, raveK, rave, tree.useRave);
			ressourceResponse = currNode.resourceTypeFromFather;

			// The chains are renewed here so the simulation branch sees an empty whoMoved on its
			// first move.
			if (enteringSimulationPhase)
			{
				simulationPhase = true;
				masterMoveChain = new List<int>();
				whoMoved = new List<int>();
			}

			// currNode is a field that the deferred actions move upward, so the node is copied
			// into a local and the closure updates exactly this node.
			UctNode nodecopy = currNode;

			evaluationActions.Push(() =>
				{
					// Backs the score up: the node's value and visits take the relative score of
					// the player who picked its move, RAVE is updated unless already done this
					// iteration, and currNode steps to its father without passing the root.
					nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
					if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
					{
						rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
					}
					if (currNode != tree.root)
					{
						currNode = currNode.father;
					}
				});
			messageManager.RequestCompleteChooseRessource(ressourceResponse, player.Id);
		}


		/// <summary>
		/// Same search scheme, answering a Map.FieldColor for the new-placement special ability
		/// through RequestCompleteChooseColor. colorPick holds None until a choice is made.
		/// </summary>
		public void ChooseNewPlacementSpecialAbility(Game game, Player player, ITXMMessageManager messageManager)
		{
			Map.FieldColor colorPick = Map.FieldColor.None;

			// Top-level entry: sets the time window, stores the real game and manager, and
			// searches on copies.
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
				gameOriginal = game;
				evaluationPlayer = player.Id;
				gameOriginal.ValueCopy(gameCopy);
				aiMessageManager.Ai = this;

				List<Map.FieldColor> list = BaseAiLogic.AllChooseNewPlacementSpecialAbilityActions(gameCopy, player);
				// A single legal color skips the search, trimming any kept tree to that move when
				// its son belongs to this player.
				if (list.Count == 1)
				{
					if (tree != null)
					{
						int masterMove = MasterAction.MasterChooseNewPlacementSpecialAbility(list[0]);

						if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
						{
							tree.saveOneBranch(masterMove);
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

					normalMessageManager.RequestCompleteChooseColor(list[0], player.Id);
					return;
				}
				startNewSearch = false;

				// First endEarly check at 100 visits when timed, otherwise at 60 percent of the
				// iteration limit plus one.
				int nextCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;
				bool endEarly = false;

				// The first recursive call creates the tree. Each later iteration replays from a
				// fresh copy and drains the command queue before the root count, GameEnded and the
				// RAVE reset.
				while (tree == null || !endEarly)
				{
					simulationPhase = false;
					gameOriginal.ValueCopy(gameCopy);
					game = gameCopy;
					aiMessageManager.Game = gameCopy;
					player = game.Players[evaluationPlayer];

					ChooseNewPlacementSpecialAbility(gameCopy, player, aiMessageManager);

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
					if (tree.root.timesVisited >= nextCheck)
					{
						endEarly = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
					}
				}
				startNewSearch = true;
				game = gameOriginal;
				player = game.Players[evaluationPlayer];
				// The chosen color's branch is kept if its son is this player's turn. Otherwise
				// the tree is cut with -1 and RAVE counts are reduced.
				colorPick = tree.pickFrequentChildColorMove();
				int actualMasterMove = MasterAction.MasterChooseNewPlacementSpecialAbility(colorPick);

				if (tree.root.sons[tree.root.whichSonHadMasterMove(actualMasterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
				{
					tree.saveOneBranch(actualMasterMove);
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
				normalMessageManager.RequestCompleteChooseColor(colorPick, player.Id);
				return;
			}

			// Builds the root from every legal color with master action ids in matching order, and
			// throws when there is none.
			if (tree == null)
			{
				tree = new UctTree(exploreC, raveK, useRave, game);
				List<Map.FieldColor> all = BaseAiLogic.AllChooseNewPlacementSpecialAbilityActions(game, player);

				if (all.Count == 0)
				{
					throw new Exception("I don't see any legal moves for me to play!");
				}

				List<int> masterActions = new List<int>();

				foreach (Map.FieldColor color in all)
				{
					masterActions.Add(MasterAction.MasterChooseNewPlacementSpecialAbility(color));
				}

				tree.root.createColorList(all, masterActions);
				tree.root.legalReturnType = UctNode.MoveReturnType.COLOR;
				currNode = tree.root;
				currNode.toPlay = tree.originalPlayerIndex[player.Id];
			}

			if (simulationPhase)
			{
				List<Map.FieldColor> all = BaseAiLogic.AllChooseNewPlacementSpecialAbilityActions(game, player);
				// First playout move: the leaf reached by the descent gets this color list and
				// player.
				if (whoMoved.Count == 0)
				{
					currNode.toPlay = tree.originalPlayerIndex[player.Id];

					if (all.Count == 0)
					{
						throw new Exception("I don't see any legal moves for me to play!");
					}
					List<int> masterActions = new List<int>();

					foreach (Map.FieldColor color in all)
					{
						masterActions.Add(MasterAction.MasterChooseNewPlacementSpecialAbility(color));
					}

					currNode.createColorList(all, masterActions);
					currNode.legalReturnType = UctNode.MoveReturnType.COLOR;
				}

				int randomSelection = 0;

				// RAVE-greedy pick for a greedyPercent share, uniform pick otherwise, as in the
				// cult-earn playout.
				if (useRave && rand.NextDouble() < greedyPercent)
				{
					float maxRave = -9999;
					for (int i = 0; i < all.Count; i++)
					{
						int actionId = MasterAction.MasterChooseNewPlacementSpecialAbility(all[i]);
						float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], actionId];
						if (value > maxRave)
						{
							maxRave = value;
							randomSelection = i;
						}
					}
				}
				else
				{
					randomSelection = rand.Next(all.Count);
				}
				colorPick = all[randomSelection];
				masterMoveChain.Add(MasterAction.MasterChooseNewPlacementSpecialAbility(colorPick));
				whoMoved.Add(tree.originalPlayerIndex[player.Id]);

				// Deferred playout update. It pops the last move and mover, so actions must run in
				// reverse push order.
				evaluationActions.Push(() =>
					{
						if (useRave)
						{
							if (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
							{
								rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
							}
						}

						whoMoved.RemoveAt(whoMoved.Count - 1);
						masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
					});

				messageManager.RequestCompleteChooseColor(all[randomSelection], player.Id);
				return;
			}

			// The node must hold color moves for the same player, or the tree is out of step with
			// the game.
			if (currNode.legalReturnType != UctNode.MoveReturnType.COLOR)
			{
				throw new Exception("Wrong return type for my legal move list");
			}

			if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
			{
				throw new Exception("Wrong player trying to play!");
			}
			bool enteringSimulationPhase = false;

			currNode = currNode.highestUctSon(tree.exploreC, ref enteringSimulationPhase, raveK, rave, tree.useRave);
			colorPick = currNode.colorFromFather;

			if (enteringSimulationPhase)
			{
				simulationPhase = true;
				masterMoveChain = new List<int>();
				whoMoved = new List<int>();
			}
			// Local copy so the closure keeps this node while the currNode field moves toward the
			// root.
			UctNode nodecopy = currNode;

			evaluationActions.Push(() =>
				{
					nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
					if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
					{
						rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
					}
					if (currNode != tree.root)
					{
						currNode = currNode.father;
					}
				});
			messageManager.RequestCompleteChooseColor(colorPick, player.Id);
		}

		/// <summary>
		/// Same search scheme for choosing a new home color, answered through
		/// RequestCompleteChooseColor, with master ids from MasterChooseNewHomeColor.
		/// </summary>
		public void ChooseNewHomeColor(Game game, Player player, ITXMMessageManager messageManager)
		{
			Map.FieldColor colorPick = Map.FieldColor.None;

			if (startNewSearch)
			{
				startTime = DateTime.UtcNow;
				if (tree != null)
				{
					// A kept tree gets half the thinking time, a fresh one the full time.
					endTime = startTime + TimeSpan.FromSeconds(secondsThinkingTime / 2);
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

				List<Map.FieldColor> list = BaseAiLogic.AllChooseNewHomeColorActions(gameCopy, player);
				if (list.Count == 1)
				{
					if (tree != null)
					{
						colorPick = list[0];
						int masterMove = MasterAction.MasterChooseNewHomeColor(list[0]);

						// The branch is saved under MasterChooseNewHomeColor of colorPick, the
						// same id as masterMove because colorPick was just set to list[0].
						if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
						{
							tree.saveOneBranch(MasterAction.MasterChooseNewHomeColor(colorPick));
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

					normalMessageManager.RequestCompleteChooseColor(list[0], player.Id);
					return;
				}
				startNewSearch = false;

				// Visit count for the first endEarly check, which can move it later through ref.
				int nextCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;
				bool endEarly = false;

				// Loops until endEarly reports done. The recursive call builds the tree on the
				// first pass.
				while (tree == null || !endEarly)
				{
					simulationPhase = false;
					gameOriginal.ValueCopy(gameCopy);
					game = gameCopy;
					aiMessageManager.Game = gameCopy;
					player = game.Players[evaluationPlayer];

					ChooseNewHomeColor(gameCopy, player, aiMessageManager);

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
					if (tree.root.timesVisited >= nextCheck)
					{
						endEarly = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
					}
				}
				startNewSearch = true;
				game = gameOriginal;
				player = game.Players[evaluationPlayer];
				// Takes the child move from pickFrequentChildColorMove and trims the tree to it
				// only when that son is this player's turn.
				colorPick = tree.pickFrequentChildColorMove();
				int actualMasterMove = MasterAction.MasterChooseNewHomeColor(colorPick);

				if (tree.root.sons[tree.root.whichSonHadMasterMove(actualMasterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
				{
					tree.saveOneBranch(MasterAction.MasterChooseNewHomeColor(colorPick));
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
				normalMessageManager.RequestCompleteChooseColor(colorPick, player.Id);
				return;
			}

			if (tree == null)
			{
				// Root creation with every legal home color and matching master action ids. An
				// empty list throws.
				tree = new UctTree(exploreC, raveK, useRave, game);
				List<Map.FieldColor> all = BaseAiLogic.AllChooseNewHomeColorActions(game, player);

				if (all.Count == 0)
				{
					throw new Exception("I don't see any legal moves for me to play!");
				}

				List<int> masterActions = new List<int>();

				foreach (Map.FieldColor color in all)
				{
					masterActions.Add(MasterAction.MasterChooseNewHomeColor(color));
				}

				tree.root.createColorList(all, masterActions);
				tree.root.legalReturnType = UctNode.MoveReturnType.COLOR;
				currNode = tree.root;
				currNode.toPlay = tree.originalPlayerIndex[player.Id];
			}

			if (simulationPhase)
			{
				List<Map.FieldColor> all = BaseAiLogic.AllChooseNewHomeColorActions(game, player);

				// Start of a playout: the leaf reached gets the legal home colors as its move
				// list.
				if (whoMoved.Count == 0)
				{
					currNode.toPlay = tree.originalPlayerIndex[player.Id];

					if (all.Count == 0)
					{
						throw new Exception("I don't see any legal moves for me to play!");
					}

					List<int> masterActions = new List<int>();

					foreach (Map.FieldColor color in all)
					{
						masterActions.Add(MasterAction.MasterChooseNewHomeColor(color));
					}

					currNode.createColorList(all, masterActions);
					currNode.legalReturnType = UctNode.MoveReturnType.COLOR;
				}

				int randomSelection = 0;

				// Greedy by this player's RAVE values with probability greedyPercent when RAVE is
				// on, uniform otherwise. Ties keep the earliest color.
				if (useRave && rand.NextDouble() < greedyPercent)
				{
					float maxRave = -9999;
					for (int i = 0; i < all.Count; i++)
					{
						int actionId = MasterAction.MasterChooseNewHomeColor(all[i]);
						float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], actionId];
						if (value > maxRave)
						{
							maxRave = value;
							randomSelection = i;
						}
					}
				}
				else
				{
					randomSelection = rand.Next(all.Count);
				}

				colorPick = all[randomSelection];
				masterMoveChain.Add(MasterAction.MasterChooseNewHomeColor(colorPick));
				whoMoved.Add(tree.originalPlayerIndex[player.Id]);

				// Records the RAVE update for this playout move, then pops the move and mover it
				// read.
				evaluationActions.Push(() =>
					{
						if (useRave)
						{
							if (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
							{
								rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
							}
						}

						whoMoved.RemoveAt(whoMoved.Count - 1);
						masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
					});

				messageManager.RequestCompleteChooseColor(all[randomSelection], player.Id);
				return;
			}

			if (currNode.legalReturnType != UctNode.MoveReturnType.COLOR)
			{
				throw new Exception("Wrong return type for my legal move list");
			}

			if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
			{
				throw new Exception("Wrong player trying to play!");
			}
			bool enteringSimulationPhase = false;

			// UCT step inside the tree. enteringSimulationPhase switches later calls of this
			// iteration to playout.
			currNode = currNode.highestUctSon(tree.exploreC, ref enteringSimulationPhase, raveK, rave, tree.useRave);
			colorPick = currNode.colorFromFather;

			if (enteringSimulationPhase)
			{
				simulationPhase = true;
				masterMoveChain = new List<int>();
				whoMoved = new List<int>();
			}
			UctNode nodecopy = currNode;

			// Updates the chosen node with its mover's relative score and moves currNode up one
			// level, stopping at the root.
			evaluationActions.Push(() =>
				{
					nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
					if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
					{
						rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
					}
					if (currNode != tree.root)
					{
						currNode = currNode.father;
					}
				});
			messageManager.RequestCompleteChooseColor(colorPick, player.Id);
		}

		/// <summary>
		/// Same search scheme for the city bonus, answered as an integer through
		/// RequestCompleteChooseInteger. intPick stays -1 until a choice is made.
		/// </summary>
		public void ChoseCityBonus(Game game, Player player, ITXMMessageManager messageManager)
		{
			int intPick = -1;

			// Top-level entry: the time window, stored real game and manager, and a fresh game
			// copy come first.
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
				gameOriginal = game;
				evaluationPlayer = player.Id;
				gameOriginal.ValueCopy(gameCopy);
				aiMessageManager.Ai = this;

				List<int> list = BaseAiLogic.AllChoseCityBonusActions(gameCopy, player);
				// One legal bonus means no search: the kept tree is trimmed to it, or cut with -1
				// if its son is not this player's turn.
				if (list.Count == 1)
				{
					if (tree != null)
					{
						int masterMove = MasterAction.MasterChoseCityBonus(list[0]);

						if (tree.root.whichSonHadMasterMove(masterMove) != -1 && tree.root.sons[tree.root.whichSonHadMasterMove(masterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
						{
							tree.saveOneBranch(masterMove);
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

					normalMessageManager.RequestCompleteChooseInteger(list[0], player.Id);
					return;
				}
				startNewSearch = false;

				int nextCheck = useTime ? 100 : (int)(iterationLimit(gameOriginal) * 0.6) + 1;
				bool endEarly = false;

				// Search loop: copy, recursive call, drain the commands, count the root visit,
				// GameEnded, RAVE reset, and a periodic endEarly check.
				while (tree == null || !endEarly)
				{
					simulationPhase = false;
					gameOriginal.ValueCopy(gameCopy);
					game = gameCopy;
					aiMessageManager.Game = gameCopy;
					player = game.Players[evaluationPlayer];

					ChoseCityBonus(gameCopy, player, aiMessageManager);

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

					if (tree.root.timesVisited >= nextCheck)
					{
						endEarly = tree.endEarly(iterationLimit(gameOriginal), ref nextCheck, useTime, timeZeroIterations, startTime, endTime);
					}
				}
				startNewSearch = true;
				game = gameOriginal;
				player = game.Players[evaluationPlayer];
				// Picks the answer with pickFrequentChildIntMove. A discarded branch also scales
				// RAVE counts by raveFactorReduction.
				intPick = tree.pickFrequentChildIntMove();
				int actualMasterMove = MasterAction.MasterChoseCityBonus(intPick);

				if (tree.root.sons[tree.root.whichSonHadMasterMove(actualMasterMove)].toPlay == tree.originalPlayerIndex[evaluationPlayer])
				{
					tree.saveOneBranch(actualMasterMove);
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
				normalMessageManager.RequestCompleteChooseInteger(intPick, player.Id);
				return;
			}

			if (tree == null)
			{
				// The root's legal list is stored as INT moves, which the return type check below
				// expects.
				tree = new UctTree(exploreC, raveK, useRave, game);
				List<int> all = BaseAiLogic.AllChoseCityBonusActions(game, player);

				if (all.Count == 0)
				{
					throw new Exception("I don't see any legal moves for me to play!");
				}

				List<int> masterActions = new List<int>();

				foreach (int i in all)
				{
					masterActions.Add(MasterAction.MasterChoseCityBonus(i));
				}

				tree.root.createIntList(all, masterActions);
				tree.root.legalReturnType = UctNode.MoveReturnType.INT;
				currNode = tree.root;
				currNode.toPlay = tree.originalPlayerIndex[player.Id];
			}

			if (simulationPhase)
			{
				List<int> all = BaseAiLogic.AllChoseCityBonusActions(game, player);

				// An empty whoMoved marks the first playout move, so the leaf gets the legal bonus
				// list here.
				if (whoMoved.Count == 0)
				{
					currNode.toPlay = tree.originalPlayerIndex[player.Id];

					if (all.Count == 0)
					{
						throw new Exception("I don't see any legal moves for me to play!");
					}

					List<int> masterActions = new List<int>();

					foreach (int i in all)
					{
						masterActions.Add(MasterAction.MasterChoseCityBonus(i));
					}

					currNode.createIntList(all, masterActions);
					currNode.legalReturnType = UctNode.MoveReturnType.INT;
				}

				int randomSelection = 0;

				// The greedy RAVE pick compares this player's values over all legal bonuses.
				// Otherwise a uniform index is drawn.
				if (useRave && rand.NextDouble() < greedyPercent)
				{
					float maxRave = -9999;
					for (int i = 0; i < all.Count; i++)
					{
						int actionId = MasterAction.MasterChoseCityBonus(all[i]);
						float value = rave.raveActionValues[tree.originalPlayerIndex[player.Id], actionId];
						if (value > maxRave)
						{
							maxRave = value;
							randomSelection = i;
						}
					}
				}
				else
				{
					randomSelection = rand.Next(all.Count);
				}

				intPick = all[randomSelection];
				masterMoveChain.Add(MasterAction.MasterChoseCityBonus(intPick));
				whoMoved.Add(tree.originalPlayerIndex[player.Id]);

				// Runs during backup in reverse push order, reading and popping the last recorded
				// bonus and mover.
				evaluationActions.Push(() =>
					{
						if (useRave)
						{
							if (!rave.raveActionUpdated[whoMoved.Last(), masterMoveChain.Last()])
							{
								rave.updateRave(whoMoved.Last(), masterMoveChain.Last(), relativeScores[whoMoved.Last()]);
							}
						}

						whoMoved.RemoveAt(whoMoved.Count - 1);
						masterMoveChain.RemoveAt(masterMoveChain.Count - 1);
					});

				messageManager.RequestCompleteChooseInteger(all[randomSelection], player.Id);
				return;
			}

			// The current node must hold INT moves for this player before UCT chooses a child.
			if (currNode.legalReturnType != UctNode.MoveReturnType.INT)
			{
				throw new Exception("Wrong return type for my legal move list");
			}

			if (currNode.toPlay != tree.originalPlayerIndex[player.Id])
			{
				throw new Exception("Wrong player trying to play!");
			}
			bool enteringSimulationPhase = false;

			currNode = currNode.highestUctSon(tree.exploreC, ref enteringSimulationPhase, raveK, rave, tree.useRave);
			intPick = currNode.intFromFather;

			if (enteringSimulationPhase)
			{
				simulationPhase = true;
				masterMoveChain = new List<int>();
				whoMoved = new List<int>();
			}
			UctNode nodecopy = currNode;

			// Backup for the tree step: node value and visits, one RAVE update per iteration, then
			// currNode moves to the father unless it is the root.
			evaluationActions.Push(() =>
				{
					nodecopy.updateValueTimes(relativeScores[nodecopy.whoPickedMove()]);
					if (!rave.raveActionUpdated[nodecopy.whoPickedMove(), nodecopy.masterActionFromFather])
					{
						rave.updateRave(nodecopy.whoPickedMove(), nodecopy.masterActionFromFather, relativeScores[nodecopy.whoPickedMove()]);
					}
					if (currNode != tree.root)
					{
						currNode = currNode.father;
					}
				});
			messageManager.RequestCompleteChooseInteger(intPick, player.Id);
		}
	}

}
