/*
 * Runs a TXM game from creation to final scoring. It builds the Game object, assigns factions,
 * walks the game through the setup phases, the rounds and end scoring, and checks player requests
 * before handing them to ActionController. Phase methods fill
 * game.RoundDescription.EnqueuedActions as a first-in, first-out queue and start its first entry.
 * EndAction later pulls each next entry or, once the queue is empty, switches game.GamePhase and
 * calls the next phase method. The Request methods share one pattern: check for a pending end of
 * turn, the phase and the current player, then execute an action. The server hooks at the end
 * create ranked games, run the AI, handle timeouts and map incoming signals onto the Request
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.BaseController;
using garvoVo.BaseLogic.BaseModel;
using garvoVo.BaseLogic.garvoVoMessaging;
using garvoVo.BaseLogic.MatchMaking;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.EmbeddedMaps;
using garvoVo.Logic.TXM.Messages.Signals;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Controller.FactionCreators;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Controller
{
    /// <summary>
    /// Game-specific controller for GameLogicControllerBase. The overrides serve the base class,
    /// while the public static methods hold the rules and take the Game and a message manager as
    /// arguments, so the controller instance keeps no state of its own.
    /// </summary>
    public class GameLogicController : GameLogicControllerBase<Game, Player, Statistics>
    {
        /// <summary>
        /// Requires at least two players and AdditionalGameData of type TXMAdditionalGameData; any
        /// other type makes the cast throw InvalidCastException. Delegates to the static overload,
        /// then copies each player's ImageUrl onto the created player by id.
        /// </summary>
        public override Game CreateNewGame(CustomGameDescription gd)
        {
            if (gd.SortedPlayerNamePairs.Count < 2)
            {
                // Fewer than two entries in SortedPlayerNamePairs are rejected before any data is
                // cast or any game object is created.
                throw new Exception("you need at least 2 players for TXM");
            }

            var data = (TXMAdditionalGameData) gd.AdditionalGameData;
            var game = CreateNewGame(gd.GameType, gd.GameId, gd.TurnTimeInMinutes, gd.SortedPlayerNamePairs, gd.CustomGameTimeoutMode, gd.RankedGameTimeMode, data.FireAndIceExpansion, data.SelectionMode, data.MapDescriptor, data.KeepPassOrder, data.UseMapScores, data.RandomSeed);

            foreach (var playerIdNamePic in gd.SortedPlayerNamePairs)
            {
                game.Players[playerIdNamePic.Id].ImageUrl = playerIdNamePic.ImageUrl;
            }

            game.DictionaryToListRefactoringBugFixed = true;
            return game;
        }

        /// <summary>
        /// Returns a new TXMAdditionalGameData holding the map name and the four rule switches read
        /// from the game's network info. RandomSeed, MapDescriptor and the timeout mode are not
        /// carried into the returned object.
        /// </summary>
        public override IAdditionalGameData GetAdditionalGameData(Game game)
        {
            var data = (TXMAdditionalGameData) game.NetworkGameInfos.AdditionalGameData;

            return new TXMAdditionalGameData()
            {
                MapName = data.MapName,
                FireAndIceExpansion = data.FireAndIceExpansion,
                SelectionMode = data.SelectionMode,
                UseMapScores = data.UseMapScores,
                KeepPassOrder = data.KeepPassOrder,
            };
        }


        /// <summary>
        /// Starts the game according to FactionSelectionMode. Random assigns all factions at once
        /// and cascades into the later setup phases. Linear keeps the FactionSelection phase, makes
        /// the first seated player current, gives every player a time quota, starts the clock for
        /// the current player and runs a ChoseFactionAction for them. Any other mode throws.
        /// </summary>
        public override void StartGame(Game game, IMessageManagerBase messageManager)
        {
            // A null manager is replaced by a dummy, so the casts to ITXMMessageManager below
            // always have an object. A non-null manager must implement ITXMMessageManager, or the
            // cast throws.
            if (messageManager == null) messageManager = new TXMDummyMessageManager();

            switch (game.FactionSelectionMode)
            {
                case FactionSelectionMode.Random:
                    // SetRandomFactions also runs the vulcan-color phase and, through it, can
                    // start house placement. In that case StartGame returns with the game already
                    // past faction selection.
                    SetRandomFactions(game, (ITXMMessageManager)messageManager);
                    break;
                case FactionSelectionMode.Linear:
                    game.GamePhase = GamePhases.FactionSelection;
              
                    // PlayerGuidsSorted[0] is the first entry of the sorted list passed to
                    // CreateNewGame, so faction choice starts with that player.
                    game.SetCurrentPlayer(game.PlayerGuidsSorted[0]);


                    foreach (var playerId in game.PlayerGuidsSorted)
                    {
                        // Quotas are set for every player before the first due time, so each
                        // player's clock exists before their first turn.
                        TurnTimeHelper.SetPlayerTimeQuota(game, playerId);
                    }
                    TurnTimeHelper.SetPlayerDueTime(game, game.GetCurrentPlayer());

                    // The faction choice is run for the player just made current, and its due time
                    // was set immediately above.
                    ActionController.CheckAndExecuteAction(new ChoseFactionAction(), game, game.Players[game.GetCurrentPlayer()], (ITXMMessageManager)messageManager);
                    break;
                default:
                    throw new Exception("No logic for the faction selection mode: " + game.FactionSelectionMode);
            }
        }

        /// <summary>
        /// Post-increment: returns the current counter and then advances it. A fresh game therefore
        /// hands out 0, 1, 2 and so on, in call order.
        /// </summary>
        public static int GetNextObjectIndex(Game game)
        {
            return game.NextObjectIndex++;
        }

        /// <summary>
        /// Builds a complete new Game: every collection initialised, players created in the given
        /// order, random parts drawn from a generator seeded with randomSeed, the map built from
        /// mapDescriptor, and the phase set to FactionSelection. Each random choice here comes from
        /// RandGenerator in a fixed order. The same seed and inputs therefore give the same rounds,
        /// scrolls and extra scoring type, and inserting or reordering draws changes the outcome
        /// for existing seeds.
        /// </summary>
        public static Game CreateNewGame(GameType gameType, Guid gameId, int turnTimeInMinutes,
           List<PlayerIdNamePic> sortedPlayerNamePairs, CustomGameTimeoutMode customGameTimeoutMode, RankedGameTimeMode rankedGameTimeMode,
           bool fireAndIceExpansion, FactionSelectionMode selectionMode, MapDescriptor mapDescriptor, bool keepPassOrder, bool useMapScores, int randomSeed)
        {
            // RoundIndex starts at -1 because IncomePhase increments it before use, which makes
            // the first round index 0. The seed is stored as RandomSeed next to the generator, and
            // FinalizeAdditionalDataForCustomGame writes it back into the game settings.
            var retgame = new Game
            {
                RoundIndex = -1,
                Id = gameId,
                MetaGameInfos = new MetaGameInfos() { GameType = gameType, TimeForTurn = TimeSpan.FromMinutes(turnTimeInMinutes), GameStartDate = DateTime.UtcNow, RankedGameTimeMode = rankedGameTimeMode },
                NextObjectIndex = 0,
                FireAndIce = fireAndIceExpansion,
                KeepPassOrder = keepPassOrder,
                UseMapScores = useMapScores,
                FactionSelectionMode = selectionMode,
                RoundDescription = new ActiveRoundDescription(),
                ColorToVolcano = FieldColor.None,
                ColorToIce = FieldColor.None,
                ColorToColorless = FieldColor.None,
                RandGenerator = new CoreClrRandom(randomSeed),
                RandomSeed = randomSeed,
                Copy = false,

                AirRankings = new List<List<Guid>>(),
                EarthRankings = new List<List<Guid>>(),
                FireRankings = new List<List<Guid>>(),
                WaterRankings = new List<List<Guid>>(),
                AreaRankings = new List<List<Guid>>(),
                AdditionalRankings = new List<List<Guid>>(),

                TurnSteps = new List<TurnStep>(),

                Players = new Dictionary<Guid, Player>(),
                PlayerGuidsSorted = new List<Guid>(),

                Rounds = new List<Round>(),
                AllCityBoni = new Dictionary<int, CityBonus>(),
                AllMiracles = new Dictionary<int, Miracle>(),
                RoundScrolls = new List<RoundScroll>(),

                FirePriestSlots = new List<PriestSlot>(),
                WaterPriestSlots = new List<PriestSlot>(),
                EarthPriestSlots = new List<PriestSlot>(),
                AirPriestSlots = new List<PriestSlot>(),
                PlayerOrder = new List<Guid>(),
                PassOrder = new List<Guid>(),
                ReservedColors = new List<FieldColor>(),
                PowerActions = new List<TXMActionBase>(),
                ExchangeActions = new List<TXMActionBase>(),
                HasShapeshifters = false,
            };

            // Advances the generator once and throws the value away, so every draw below starts
            // from the second number of the seeded sequence. Removing this call shifts all seeded
            // results.
            retgame.RandGenerator.Next();



            // Each ranking gets three slots, one per place: index 0 holds the players sharing
            // first place, 1 second and 2 third. The scoring methods clear and refill these slots,
            // so they must exist before any scoring runs.
            for (int i = 0; i < 3; i++)
            {
                retgame.AirRankings.Add(new List<Guid>());
                retgame.EarthRankings.Add(new List<Guid>());
                retgame.FireRankings.Add(new List<Guid>());
                retgame.WaterRankings.Add(new List<Guid>());
                retgame.AreaRankings.Add(new List<Guid>());
                retgame.AdditionalRankings.Add(new List<Guid>());
            }

            // Every player's first due time is the creation time plus TimeForTurn. For example,
            // with a 5-minute turn time, a game created at 12:00 UTC makes each player due at
            // 12:05.
            retgame.MetaGameInfos.PlayerDueTimes = sortedPlayerNamePairs.Select(pic => pic.Id).ToDictionary(guid => guid, guid => DateTime.UtcNow + (retgame.MetaGameInfos.TimeForTurn));
            foreach (var playerIdNamePic in sortedPlayerNamePairs)
            {
                // The same due time is also recorded through SetNextTurnDueTimeNew, so both stores
                // start with equal values.
                retgame.MetaGameInfos.SetNextTurnDueTimeNew(playerIdNamePic.Id, DateTime.UtcNow + (retgame.MetaGameInfos.TimeForTurn));
            }

            retgame.TurnSteps.Add(new TurnStep());

            // Players are created in the order given. PlayerGuidsSorted keeps that seating order,
            // while PlayerOrder starts equal to it and is rebuilt by EndofRoundPhase each round.
            foreach (var idNamePair in sortedPlayerNamePairs)
            {
                retgame.Players[idNamePair.Id] = PlayerController.CreatePlayer(idNamePair.Name, idNamePair.Id, idNamePair.isAI);
                retgame.Players[idNamePair.Id].ImageUrl = idNamePair.ImageUrl;
                retgame.PlayerGuidsSorted.Add(idNamePair.Id);
                retgame.PlayerOrder.Add(idNamePair.Id);
            }

            // Draw order matters for the seed: rounds first, then round scrolls, then the
            // extra-scoring draws below. Round scrolls are created for the player count plus
            // three, so 4 players get 7 scrolls.
            retgame.Rounds = GameComponentsCreator.CreateAllRounds(retgame.RandGenerator);
            retgame.AllCityBoni = GameComponentsCreator.CreateAllCityBoni();
            retgame.AllMiracles = GameComponentsCreator.CreateAllMiracles();
            retgame.RoundScrolls = GameComponentsCreator.CreateAllRoundScrolls(retgame.Players.Count + 3, retgame.RandGenerator);
            retgame.FirePriestSlots = GameComponentsCreator.CreatePriestSlots(RessourceType.CultFire);
            retgame.WaterPriestSlots = GameComponentsCreator.CreatePriestSlots(RessourceType.CultWater);
            retgame.EarthPriestSlots = GameComponentsCreator.CreatePriestSlots(RessourceType.CultEarth);
            retgame.AirPriestSlots = GameComponentsCreator.CreatePriestSlots(RessourceType.CultAir);
            retgame.PowerActions = GameComponentsCreator.CreatePowerActions();
            retgame.ExchangeActions = GameComponentsCreator.CreateExchangeActions();
            // The map comes from the descriptor passed in. CreateRankedGame and
            // ValidateAndPopulateAdditionalDataForCustomGame fill that descriptor by reading the
            // named map.
            retgame.Map = MapController.CreateMap(mapDescriptor);

            retgame.GamePhase = GamePhases.FactionSelection;
            // Game-wide action for placing a priest on a cult. It costs one priest, and its
            // preconditions require holding at least one priest and having a priest slot left.
            // RequestPlacePriest runs this same object for every player.
            retgame.PlacePriestAction = new PlacePriestForCultAction
            {
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Priest, 1}
                },
                Preconditions = new List<PreconditionBase>()
                {
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {{RessourceType.Priest, 1}}
                    },
                    new PriestSlotLeftPrecondition()
                }

            };

            // Game-wide action for spending a priest on a cult. It has the same one-priest cost
            // and minimum but no slot precondition. RequestSpendPriest runs this object for every
            // player.
            retgame.SpendPriestAction = new SpendPriestForCultAction
            {
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Priest, 1}
                },
                Preconditions = new List<PreconditionBase>()
                {
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {{RessourceType.Priest, 1}}
                    },
                }
            };

            // Extra scoring applies only with the expansion. In ranked games a draw of 4 or 5 from
            // Next(6), two of the six values 0 to 5, turns it off. Because && short-circuits, that
            // draw is taken only for ranked expansion games, so custom games do not advance the
            // generator here.
            var fireAndIceScoring = fireAndIceExpansion;
            if (fireAndIceScoring && gameType == GameType.Ranked && retgame.RandGenerator.Next(6) > 3)
            {
                fireAndIceScoring = false;
            }

            if (!fireAndIceScoring)
            {
                retgame.AdditionalScoringType = AdditionalScoringType.None;
            }
            else
            {
                // Picks one of the AdditionalScoringType values 0 to 3 with equal chance; Next(0,
                // 4) excludes the upper bound.
                retgame.AdditionalScoringType = (AdditionalScoringType)retgame.RandGenerator.Next(0, 4);
            }

            // Marks the first seated player as the one the game is waiting on.
            retgame.AwaitingInputFromPlayers.Add(retgame.PlayerGuidsSorted[0]);
            return retgame;
        }

        /// <summary>
        /// Gives each player in the dictionary the stated faction, then moves on to the
        /// vulcan-color phase, as SetRandomFactions does. Players missing from the dictionary get
        /// no faction here.
        /// </summary>
        public static void SetDefinedFactions(Game game, Dictionary<Guid, FactionType> playersToFactions, Dictionary<Guid, FieldColor> selectedColors, ITXMMessageManager messageManager)
        {
            foreach (var kvPair in playersToFactions)
            {
                FactionFactory.AddFactionToPlayer(game, game.Players[kvPair.Key], kvPair.Value);
            }
            game.GamePhase = GamePhases.VulcanCultureColorPicking;
            VulcanCultureColorPickingPhase(game, messageManager);
        }

        /// <summary>
        /// Gives every player a random faction. It builds a pool of 14 base factions, adds 6
        /// expansion factions when FireAndIce is on, shuffles the pool with the seeded generator
        /// and hands out entries by seat order. Afterwards, players whose Homefield is Ice or
        /// Colorless get a concrete color, and the vulcan-color phase starts.
        /// </summary>
        public static void SetRandomFactions(Game game, ITXMMessageManager messageManager)
        {
            List<FactionType> possibleFactions = new List<FactionType>() { FactionType.Alchemists, FactionType.Auren, FactionType.ChaosMagicians, FactionType.Cultists, FactionType.Darklings,
                FactionType.Dwarves, FactionType.Engineers, FactionType.Fakirs, FactionType.Giants, FactionType.Halflings, FactionType.Mermaids, FactionType.Nomads, FactionType.Swarmlings, FactionType.Witches};

            if (game.FireAndIce)
            {
                possibleFactions.AddRange(new List<FactionType>() { FactionType.Acolytes, FactionType.Dragonlords, FactionType.Yetis, FactionType.IceMaidens, FactionType.Shapeshifters, FactionType.Riverwalkers });
            }

            // Shuffles by sorting on one random key per faction. OrderBy computes each key once,
            // so the shuffle takes 14 or 20 draws and can be reproduced from the seed.
            possibleFactions = possibleFactions.OrderBy(type => game.RandGenerator.Next()).ToList();

            for (int i = 0; i < game.Players.Count; i++)
            {
                var currentPlayer = game.PlayerGuidsSorted[i];
                var currentFaction = possibleFactions[i];

                // If AddFactionToPlayer throws for a faction, that faction is removed from the
                // pool and i is stepped back. The same player then tries the next faction, which
                // has moved into position i. For example, if possibleFactions[1] is rejected for
                // the second player, it is removed and the former possibleFactions[2] is tried for
                // that player.
                try
                {
                    FactionFactory.AddFactionToPlayer(game, game.Players[currentPlayer], currentFaction);
                }
                catch (Exception)
                {
                    possibleFactions.RemoveAt(i);
                    i--;
                }


            }

            // Runs only after every player has a faction. Players are visited in Players
            // dictionary order, and each one with an Ice or Colorless Homefield gets the color
            // returned by FactionFactory.GetFreeColor, applied through SetFactionColor.
            foreach (var player in game.Players.Values)
            {
                if (player.Homefield == FieldColor.Ice || player.Homefield == FieldColor.Colorless)
                {
                    ActionController.SetFactionColor(game, player.Faction, FactionFactory.GetFreeColor(game));
                }
            }

            game.GamePhase = GamePhases.VulcanCultureColorPicking;
            VulcanCultureColorPickingPhase(game, messageManager);
        }


        /// <summary>
        /// Gives the first Acolytes or Dragonlords player found, in Players dictionary order, a
        /// SetVulcanColorAction and returns with the phase unchanged. EndAction later moves
        /// VulcanCultureColorPicking on to FirstBuildingPlacement once the queue is empty. Without
        /// such a faction the phase advances at once. Only one matching player is handled per call,
        /// because the method returns after the first match.
        /// </summary>
        public static void VulcanCultureColorPickingPhase(Game game, ITXMMessageManager messageManager)
        {
            if (game.GamePhase != GamePhases.VulcanCultureColorPicking)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.VulcanCultureColorPicking);
            }



            foreach (var kvPair in game.Players)
            {
                if (kvPair.Value.Faction == FactionType.Acolytes || kvPair.Value.Faction == FactionType.Dragonlords)
                {

                    // For games with no NetworkGameInfos or a Version above 41, an EndTurnAction
                    // is queued before the color action runs, so the queue closes this player's
                    // turn afterwards. Lower versions skip the queued end turn.
                    if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 41)
                    {
                        game.RoundDescription.EnqueuedActions.Add(new EndTurnAction { CheckChangedPlayer = true });
                    }
                    // Runs for the matched player, not for the current player.
                    ActionController.CheckAndExecuteAction(new SetVulcanColorAction(), game, kvPair.Value, messageManager);
                    return;
                }
            }

            game.GamePhase = GamePhases.FirstBuildingPlacement;
            FirstBuildingPlacementPhase(game, messageManager);
        }

        /// <summary>
        /// Queues the opening house placements in this order: one pass in PlayerOrder, one pass in
        /// reverse order, an extra placement for a Nomads player, then the single placement of a
        /// ChaosMagicians player, who is skipped in both passes. Each placement is three queued
        /// steps: switch the active player, place a house freely, end the turn. For order A, B, C
        /// with B as Nomads and C as ChaosMagicians, the placements go A, B, B, A, B, C.
        /// </summary>
        public static void FirstBuildingPlacementPhase(Game game, ITXMMessageManager messageManager)
        {
            if (game.GamePhase != GamePhases.FirstBuildingPlacement)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.FirstBuildingPlacement);
            }

            // Clearing first drops anything left from the previous phase, so the queue holds only
            // these placements.
            game.RoundDescription.Clear();

            // Guid.Empty means no player has that faction; the two checks after the passes test
            // against it.
            var chaosMagiciansPlayer = Guid.Empty;
            var nomadsPlayer = Guid.Empty;

            foreach (var playerId in game.PlayerOrder)
            {
                var player = game.Players[playerId];

                if (player.Faction == FactionType.ChaosMagicians)
                {
                    chaosMagiciansPlayer = playerId;
                    continue;
                }

                // A Nomads player is recorded but still takes part in both normal passes; the
                // continue above applies only to ChaosMagicians.
                if (player.Faction == FactionType.Nomads)
                {
                    nomadsPlayer = playerId;
                }

                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = playerId });
                game.RoundDescription.EnqueuedActions.Add(new PlaceHouseFreelyAction());
                game.RoundDescription.EnqueuedActions.Add(new EndTurnAction { CheckChangedPlayer = true });
            }

            // AsEnumerable makes Reverse the LINQ extension rather than List.Reverse, so
            // PlayerOrder keeps its order and ToList snapshots the reversed sequence.
            foreach (var playerId in game.PlayerOrder.AsEnumerable().Reverse().ToList())
            {
                if (game.Players[playerId].Faction != FactionType.ChaosMagicians)
                {
                    game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = playerId });
                    game.RoundDescription.EnqueuedActions.Add(new PlaceHouseFreelyAction());
                    game.RoundDescription.EnqueuedActions.Add(new EndTurnAction { CheckChangedPlayer = true });
                }
            }

            if (nomadsPlayer != Guid.Empty)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = nomadsPlayer });
                game.RoundDescription.EnqueuedActions.Add(new PlaceHouseFreelyAction());
                game.RoundDescription.EnqueuedActions.Add(new EndTurnAction { CheckChangedPlayer = true });
            }

            if (chaosMagiciansPlayer != Guid.Empty)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = chaosMagiciansPlayer });
                game.RoundDescription.EnqueuedActions.Add(new PlaceHouseFreelyAction());
                game.RoundDescription.EnqueuedActions.Add(new EndTurnAction { CheckChangedPlayer = true });
            }

            // Only the first queued step, a ChangeActivePlayerAction, starts here. It runs on
            // behalf of PlayerOrder[0], while the action itself names the player it activates.
            // EndAction pulls the remaining steps one at a time.
            var nextAction = game.RoundDescription.EnqueuedActions.First();
            game.RoundDescription.EnqueuedActions.RemoveAt(0);
            ActionController.CheckAndExecuteAction(nextAction, game, game.Players[game.PlayerOrder[0]], messageManager);

        }

        /// <summary>
        /// Continues the game after an action finishes. If the queue holds steps, the first one is
        /// removed and run for the current player. When the queue is empty, the round description
        /// is cleared and the switch moves to the next phase and calls its method. RequestEndTurn
        /// calls this with playerId set to Guid.Empty.
        /// </summary>
        public static void EndAction(Game game, Guid playerId, ITXMMessageManager messageManager)
        {
            // In the two opening phases an empty playerId just continues the queue. With an empty
            // queue, control falls through to the phase switch below.
            if ((game.GamePhase == GamePhases.FirstBuildingPlacement || game.GamePhase == GamePhases.FirstScrollSelection) && playerId == Guid.Empty)
            {
                if (game.RoundDescription.EnqueuedActions.Count != 0)
                {
                    // Uses GetCurrentPlayer, so the step runs for whoever is current at this
                    // moment, which may differ from playerId.
                    var nextAction = game.RoundDescription.EnqueuedActions[0];
                    game.RoundDescription.EnqueuedActions.RemoveAt(0);
                    ActionController.CheckAndExecuteAction(nextAction, game, game.Players[game.GetCurrentPlayer()], messageManager);
                    return;
                }
            }

            // During FactionSelection with an empty playerId the queue is drained first. Once it
            // is empty the game goes straight to vulcan-color picking and returns before
            // RoundDescription.Clear, unlike the general path below.
            if (game.GamePhase == GamePhases.FactionSelection && playerId == Guid.Empty)
            {
                if (game.RoundDescription.EnqueuedActions.Count != 0)
                {
                    var nextAction = game.RoundDescription.EnqueuedActions[0];
                    game.RoundDescription.EnqueuedActions.RemoveAt(0);
                    ActionController.CheckAndExecuteAction(nextAction, game, game.Players[game.GetCurrentPlayer()], messageManager);
                    return;
                }
                else
                {
                    game.GamePhase = GamePhases.VulcanCultureColorPicking;
                    VulcanCultureColorPickingPhase(game, messageManager);
                    return;
                }
            }

            // General case for any phase and any caller id: pending queued steps always run before
            // any phase change.
            if (game.RoundDescription.EnqueuedActions.Count != 0)
            {

                var nextAction = game.RoundDescription.EnqueuedActions[0];
                game.RoundDescription.EnqueuedActions.RemoveAt(0);
                ActionController.CheckAndExecuteAction(nextAction, game, game.Players[game.GetCurrentPlayer()], messageManager);
                return;
            }

            // The queue is empty here. Clear resets the round description before the next phase
            // method fills it again.
            game.RoundDescription.Clear();

            // Phase chain: VulcanCultureColorPicking, then FirstBuildingPlacement,
            // FirstScrollSelection, Income and Action. Action stays in Action, because ActionPhase
            // either picks the next player or ends the round. EndofRound goes back to Income, or
            // to End after the round with index 5. BeforeFirstRound also leads to Income.
            switch (game.GamePhase)
            {
                case GamePhases.VulcanCultureColorPicking:
                    game.GamePhase = GamePhases.FirstBuildingPlacement;
                    FirstBuildingPlacementPhase(game, messageManager);
                    break;
                case GamePhases.FirstBuildingPlacement:
                    game.GamePhase = GamePhases.FirstScrollSelection;
                    FirstScrollSelectionPhase(game, messageManager);
                    break;
                case GamePhases.FirstScrollSelection:
                    game.GamePhase = GamePhases.Income;
                    IncomePhase(game, messageManager);
                    break;
                case GamePhases.BeforeFirstRound:
                    game.GamePhase = GamePhases.Income;
                    IncomePhase(game, messageManager);
                    break;
                case GamePhases.Income:
                    game.GamePhase = GamePhases.Action;
                    ActionPhase(game, messageManager);
                    break;
                case GamePhases.Action:
                    ActionPhase(game, messageManager);
                    break;
                case GamePhases.EndofRound:
                    // RoundIndex runs from 0 to 5 after IncomePhase's increment, so the game ends
                    // after six rounds.
                    if (game.RoundIndex == 5)
                    {
                        game.GamePhase = GamePhases.End;
                        EndPhase(game, messageManager);
                        break;
                    }
                    game.GamePhase = GamePhases.Income;
                    IncomePhase(game, messageManager);
                    break;
                case GamePhases.FactionSelection:
                    game.GamePhase = GamePhases.VulcanCultureColorPicking;
                    VulcanCultureColorPickingPhase(game, messageManager);
                    break;
                default:
                    throw new Exception("End Action can't handle phase: " + game.GamePhase);

            }

        }

        /// <summary>
        /// Computes the current scores, then ranks players with CalculateEloPosition on ascending
        /// totals. The lowest total gets 0, each higher distinct total gets one more, and ties
        /// share a value. For example, totals 90, 100, 120 and 120 give 0, 1, 2 and 2.
        /// </summary>
        public override Dictionary<Guid, int> GetCurrentGamePosition(Game game)
        {
            CalculateScore(game);

            List<KeyValuePair<Guid, int>> sortedPoints = new List<KeyValuePair<Guid, int>>();

            foreach (var player in game.Players.Values)
            {
                sortedPoints.Add(new KeyValuePair<Guid, int>(player.Id, player.ScoreDetail.TotalScore));
            }

            // Sorted in descending order and then reversed, so CalculateEloPosition receives
            // totals in the ascending order it needs.
            sortedPoints.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            return CalculateEloPosition(sortedPoints.AsEnumerable().Reverse().ToList());
        }

        /// <summary>
        /// Awards the expansion's extra scoring. Each player is measured with the MapController
        /// metric chosen by AdditionalScoringType, players whose value is 0 are dropped, and the
        /// top three places get 18, 12 and 6 points, with tied places split. Results go to
        /// ScoreDetail.FIAreaScore and AdditionalRankings. When every value is 0, all FIAreaScore
        /// values stay at their reset 0 and the rankings stay empty.
        /// </summary>
        private static void CalculateAdditionalScore(Game game, ITXMMessageManager messageManager)
        {

            Dictionary<Guid, int> additionalvalues = new Dictionary<Guid, int>();

            for (int i = 0; i < 3; i++)
                game.AdditionalRankings[i].Clear();

            foreach (var player in game.Players.Values)
            {
                // Reset first, so a player who drops out of the ranking does not keep a score from
                // an earlier call.
                player.ScoreDetail.FIAreaScore = 0;

                switch (game.AdditionalScoringType)
                {
                    case AdditionalScoringType.BiggestDistance:
                        additionalvalues[player.Id] = MapController.GetBiggestDistance(game.Map, player);
                        break;
                    case AdditionalScoringType.SanctuaryCastleDistance:
                        additionalvalues[player.Id] = MapController.GetSanctuaryCastleDistance(game.Map, player);
                        break;
                    case AdditionalScoringType.Outposts:
                        additionalvalues[player.Id] = MapController.GetOutposts(game.Map, player);
                        break;
                    case AdditionalScoringType.Settlements:
                        additionalvalues[player.Id] = MapController.GetSettlements(game.Map, player);
                        break;
                }
                // A value of 0 removes the player from the ranking entirely, so that player cannot
                // take a place or points.
                if (additionalvalues[player.Id] == 0)
                {
                    additionalvalues.Remove(player.Id);
                }

            }

            List<KeyValuePair<Guid, int>> sortedarea = additionalvalues.ToList();

            if (sortedarea.Count == 0)
            {
                return;
            }

            // The descending sort puts equal values next to each other, which the tie handling
            // below relies on.
            sortedarea.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            int[] Scores = new int[5] { 18, 12, 6, 0, 0 };

            // Tie handling: num counts every player sharing the value at index. Those players
            // split the points of the places they cover, integer-divided, and all join
            // AdditionalRankings[index]. The three updates at the end of the body add num in
            // total, skipping past the group. For example, two players tied for first get (18 +
            // 12) / 2 = 15 each and the next player takes the third place, worth 6. Three players
            // tied for second get (12 + 6 + 0) / 3 = 6 each.
            for (int index = 0; (index < 3) && (index < sortedarea.Count);)
            {

                // FindAll scans the whole list, but because the list is sorted, the matches are
                // exactly the run of equal values starting at index.
                var num = sortedarea.FindAll(c => c.Value == sortedarea[index].Value).Count;
                var score = 0;
                for (int j = 0; j < num; j++)
                {
                    score += Scores[index + j];
                }
                // Integer division drops remainders. A three-way tie for first gets (18 + 12 + 6)
                // / 3 = 12 each, and no later place is scored because index jumps to 3. The
                // trailing zeros in Scores give ties that reach past third place valid entries
                // worth nothing.
                score /= num;

                for (int j = 0; j < num; j++)
                {
                    game.Players[sortedarea[index + j].Key].ScoreDetail.FIAreaScore = score;
                    game.AdditionalRankings[index].Add(sortedarea[index + j].Key);
                }

                index += num;
                index--;
                index++;
            }

        }


        /// <summary>
        /// Recomputes all end-of-game score parts with a dummy message manager, so nothing is shown
        /// to players. It stores each player's TotalScore as base Score plus area, resource, extra
        /// and all cult scores. GetCurrentGamePosition and Surrender use it; EndPhase repeats the
        /// same computation with the real manager.
        /// </summary>
        public static void CalculateScore(Game game)
        {
            var messageManager = new TXMDummyMessageManager();
            CalculateCultScore(game, messageManager);
            CalculateAreaScore(game, messageManager);
            CalculateRessourceScore(game, messageManager);
            // Extra scoring runs only when a type was drawn at creation; otherwise FIAreaScore
            // keeps its current value.
            if (game.AdditionalScoringType != AdditionalScoringType.None)
            {
                CalculateAdditionalScore(game, messageManager);
            }

            foreach (var kv in game.Players)
            {
                // The sum of the non-cult parts is cast to int. Then every entry in CultScores is
                // added, whichever cults the dictionary holds.
                kv.Value.ScoreDetail.TotalScore = (int)(kv.Value.Score + kv.Value.ScoreDetail.AreaScore + kv.Value.ScoreDetail.RessourceScore + kv.Value.ScoreDetail.FIAreaScore);
                foreach (var cultScore in kv.Value.ScoreDetail.CultScores.Values)
                {
                    kv.Value.ScoreDetail.TotalScore += cultScore;
                }

            }
        }

        /// <summary>
        /// Final scoring: the same parts as CalculateScore, but with the real message manager. It
        /// then marks the game ended and shows victory with player ids ordered from highest to
        /// lowest total. Finally it stores each player's rank from CalculateEloPosition in
        /// PlayerIdRankDictionary, where 0 is the lowest total.
        /// </summary>
        public static void EndPhase(Game game, ITXMMessageManager messageManager)
        {

            CalculateCultScore(game, messageManager);
            CalculateAreaScore(game, messageManager);
            CalculateRessourceScore(game, messageManager);
            if (game.AdditionalScoringType != AdditionalScoringType.None)
            {
                CalculateAdditionalScore(game, messageManager);
            }
            game.MetaGameInfos.GameEnded = true;
            Dictionary<Guid, int> playerPoints = new Dictionary<Guid, int>();

            foreach (var kv in game.Players)
            {
                // Adds exactly the four elemental cults by key, so CultScores must hold an entry
                // for each of them or the lookup throws.
                kv.Value.ScoreDetail.TotalScore = (int)(kv.Value.Score + kv.Value.ScoreDetail.AreaScore + kv.Value.ScoreDetail.RessourceScore + kv.Value.ScoreDetail.FIAreaScore + kv.Value.ScoreDetail.CultScores[RessourceType.CultFire]
                    + kv.Value.ScoreDetail.CultScores[RessourceType.CultAir] + kv.Value.ScoreDetail.CultScores[RessourceType.CultWater] + kv.Value.ScoreDetail.CultScores[RessourceType.CultEarth]);


                playerPoints[kv.Key] = kv.Value.ScoreDetail.TotalScore;
            }

            List<KeyValuePair<Guid, int>> points = playerPoints.ToList();

            points.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            List<Guid> keys = new List<Guid>();

            foreach (var kv in points)
            {
                keys.Add(kv.Key);
            }

            messageManager.DisplayVictory(keys);

            List<KeyValuePair<Guid, int>> sortedPoints = points.AsEnumerable().Reverse().ToList();
            game.MetaGameInfos.PlayerIdRankDictionary = CalculateEloPosition(sortedPoints);

        }

        /// <summary>
        /// Turns a list sorted by ascending points into positions. Starting at 0, the position
        /// rises by one each time the points exceed those of the previous entry, and equal points
        /// share a position. Positions count distinct totals, not players: totals 50, 50 and 70
        /// give 0, 0 and 1. Requires a non-empty list, because First() throws on empty input.
        /// </summary>
        private static Dictionary<Guid, int> CalculateEloPosition(List<KeyValuePair<Guid, int>> points)
        {

            Dictionary<Guid, int> playerIdandPos = new Dictionary<Guid, int>();

            int pos = 0;

            int lastInt = points.First().Value;
            foreach (var kv in points)
            {
                if (kv.Value > lastInt)
                {
                    pos++;
                }

                lastInt = kv.Value;
                playerIdandPos[kv.Key] = pos;
            }

            return playerIdandPos;
        }

        /// <summary>
        /// Converts leftover resources into points. ManaPool3 counts fully and ManaPool2 at half,
        /// rounded down; priests, workers and coins are added. The sum is divided by 3, or by 2 for
        /// Alchemists, rounding down. For example, 4 + 5/2 + 1 + 3 + 10 = 20 gives 6 points, or 10
        /// for Alchemists.
        /// </summary>
        private static void CalculateRessourceScore(Game game, ITXMMessageManager messageManager)
        {

            foreach (var player in game.Players.Values)
            {
                int ressources = player.Ressources[(int)RessourceType.ManaPool3] + (player.Ressources[(int)RessourceType.ManaPool2] / 2) + player.Ressources[(int)RessourceType.Priest] + player.Ressources[(int)RessourceType.Workers] + player.Ressources[(int)RessourceType.Coins];

                if (player.Faction != FactionType.Alchemists)
                {
                    player.ScoreDetail.RessourceScore = ressources / 3;
                }
                else
                {
                    player.ScoreDetail.RessourceScore = ressources / 2;
                }
            }

        }

        /// <summary>
        /// Area majority: each player's value is MapController.GetLargestCombinedFields, and the
        /// top three places get 18, 12 and 6 points, with the same tie splitting as
        /// CalculateAdditionalScore. Unlike that method, players with a value of 0 stay in the
        /// ranking and can still take a place.
        /// </summary>
        private static void CalculateAreaScore(Game game, ITXMMessageManager messageManager)
        {
            var areas = new Dictionary<Guid, int>();
            for (int i = 0; i < 3; i++)
                game.AreaRankings[i].Clear();


            foreach (var player in game.Players.Values)
            {
                // Every player gets a value and a reset AreaScore, including players who end up
                // below third place.
                areas[player.Id] = MapController.GetLargestCombinedFields(game.Map, player);
                player.ScoreDetail.AreaScore = 0;
            }

            List<KeyValuePair<Guid, int>> sortedarea = areas.ToList();

            sortedarea.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            int[] Scores = new int[5] { 18, 12, 6, 0, 0 };
            // maxranks caps the places at three or at the player count, whichever is smaller, so a
            // two-player game ranks only two places.
            int maxranks = 3;
            if (sortedarea.Count < maxranks)
            {
                maxranks = sortedarea.Count;
            }

            for (int index = 0; index < maxranks;)
            {
                var num = sortedarea.FindAll(c => c.Value == sortedarea[index].Value).Count;
                var score = 0;
                for (int j = 0; j < num; j++)
                {
                    score += Scores[index + j];
                }
                score /= num;

                for (int j = 0; j < num; j++)
                {
                    game.Players[sortedarea[index + j].Key].ScoreDetail.AreaScore = score;
                    game.AreaRankings[index].Add(sortedarea[index + j].Key);
                }

                index += num;
                index--;
                index++;
            }
        }

        /// <summary>
        /// Clears the four cult rankings and each player's cult scores, collects every player's
        /// position on the four cult tracks, and scores each cult separately through
        /// SpecificCultCalculation.
        /// </summary>
        private static void CalculateCultScore(Game game, ITXMMessageManager messageManager)
        {

            for (int i = 0; i < 3; i++)
            {
                game.AirRankings[i].Clear();
                game.EarthRankings[i].Clear();
                game.FireRankings[i].Clear();
                game.WaterRankings[i].Clear();
            }

            Dictionary<Guid, int> firevalue = new Dictionary<Guid, int>();
            Dictionary<Guid, int> watervalue = new Dictionary<Guid, int>();
            Dictionary<Guid, int> airvalue = new Dictionary<Guid, int>();
            Dictionary<Guid, int> earthvalue = new Dictionary<Guid, int>();

            foreach (var player in game.Players.Values)
            {
                player.ScoreDetail.ClearCult();
                // Values are read straight from the player's cult resources, indexed by the enum
                // value.
                firevalue[player.Id] = player.Ressources[(int)RessourceType.CultFire];
                watervalue[player.Id] = player.Ressources[(int)RessourceType.CultWater];
                airvalue[player.Id] = player.Ressources[(int)RessourceType.CultAir];
                earthvalue[player.Id] = player.Ressources[(int)RessourceType.CultEarth];
            }
            SpecificCultCalculation(game, firevalue, RessourceType.CultFire, game.FireRankings);
            SpecificCultCalculation(game, watervalue, RessourceType.CultWater, game.WaterRankings);
            SpecificCultCalculation(game, airvalue, RessourceType.CultAir, game.AirRankings);
            SpecificCultCalculation(game, earthvalue, RessourceType.CultEarth, game.EarthRankings);



        }

        /// <summary>
        /// Ranks players on one cult track. Only values above 0 count, the top three places get 8,
        /// 4 and 2 points, and ties split the points of the places they cover, with integer
        /// division. For example, values 7, 7 and 3 give (8 + 4) / 2 = 6 to both leaders, who are
        /// both listed in rankings[0], and 2 to the third player in rankings[2]. Players with 0 get
        /// no entry and keep the score that ClearCult left.
        /// </summary>
        private static void SpecificCultCalculation(Game game, Dictionary<Guid, int> playervaluedict, RessourceType culttype, List<List<Guid>> rankings)
        {
            // Filtering out zeros before sorting means a cult that nobody has advanced on awards
            // no points at all.
            List<KeyValuePair<Guid, int>> sortedvalues = playervaluedict.Where(pair => pair.Value > 0).ToList();

            sortedvalues.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            int[] Scores = new int[5] { 8, 4, 2, 0, 0 };
            int maxranks = 3;
            if (sortedvalues.Count < maxranks)
            {
                maxranks = sortedvalues.Count;
            }

            for (int index = 0; index < maxranks;)
            {
                var num = sortedvalues.FindAll(c => c.Value == sortedvalues[index].Value).Count;
                var score = 0;
                for (int i = 0; i < num; i++)
                {
                    score += Scores[index + i];
                }
                score /= num;

                for (int i = 0; i < num; i++)
                {
                    game.Players[sortedvalues[index + i].Key].ScoreDetail.CultScores[culttype] = score;
                    rankings[index].Add(sortedvalues[index + i].Key);
                }

                index += num;
                index--;
                index++;
            }
        }

        /// <summary>
        /// Moves to the next player to act. A positive DoubleActionCounter is spent instead of
        /// moving on, so the same player acts again; otherwise the index steps forward with
        /// wrap-around. Passed players are skipped, and when all of them have passed the round
        /// ends. A change of current player settles the previous player's time quota and starts the
        /// new player's due time, unless the game is a Copy.
        /// </summary>
        private static void ActionPhase(Game game, ITXMMessageManager messageManager)
        {
            if (game.MetaGameInfos.GameEnded)
            {
                throw new Exception("Game has ended!");
            }

            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            // IncomePhase sets CurrentPlayerIndex to -1, so the first call of a round lands on
            // index 0.
            if (game.DoubleActionCounter > 0)
            {
                game.DoubleActionCounter--;
            }
            else
            {
                game.CurrentPlayerIndex += 1;

            }

            if (game.CurrentPlayerIndex >= game.PlayerOrder.Count)
            {
                game.CurrentPlayerIndex = 0;
            }


            // passedCount limits the skip loop to one lap, and reaching the player count means
            // everyone has passed. Skipping a passed player resets DoubleActionCounter, so an
            // extra action does not carry over to the next player.
            int passedCount = 0;
            while (game.Players[game.PlayerOrder[game.CurrentPlayerIndex]].HasPassed && passedCount < game.Players.Count)
            {
                game.DoubleActionCounter = 0;
                passedCount++;
                game.CurrentPlayerIndex += 1;

                if (game.CurrentPlayerIndex >= game.PlayerOrder.Count)
                {
                    game.CurrentPlayerIndex = 0;
                }
            }

            if (passedCount == game.Players.Count)
            {
                game.GamePhase = GamePhases.EndofRound;
                EndofRoundPhase(game, messageManager);
                return;
            }

            var prevPlayer = game.GetCurrentPlayer();
            game.SetCurrentPlayer(game.PlayerOrder[game.CurrentPlayerIndex]);

            // Copy is false for games built by CreateNewGame; when it is set, the clock updates
            // are skipped.
            if (prevPlayer != game.GetCurrentPlayer() && !game.Copy)
            {
                TurnTimeHelper.SetPlayerTimeQuota(game, prevPlayer);
                TurnTimeHelper.SetPlayerDueTime(game, game.GetCurrentPlayer());
            }

            messageManager.InteractionPlayerTurn(game.PlayerOrder[game.CurrentPlayerIndex], false, false, false);
        }

        /// <summary>
        /// Lets the current player start their terraform action, with the guards shared by the
        /// other action requests. While the round waits for an end-turn command the request is
        /// refused, except in games whose Version is 8 or below. The phase must be Action, and
        /// requestingPlayer must be the current player. A player whose TerraformAction is null
        /// cannot terraform.
        /// </summary>
        public static void RequestTerraform(Game game, Guid requestingPlayer, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            // requestingPlayer is looked up before the turn check, so an unknown id fails with
            // KeyNotFoundException rather than the wrong-player message.
            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (requestPlayer.TerraformAction == null)
            {
                throw new Exception(requestPlayer.Name + " cannot terraform.");
            }

            ActionController.CheckAndExecuteAction(requestPlayer.TerraformAction, game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Ship upgrade is refused when the player has no upgrade actions or CurrentBoat has
        /// reached MaxBoat. The next upgrade is chosen by CurrentBoat - MinBoat, so the list is
        /// indexed from the faction's starting level: with MinBoat 1 and CurrentBoat 2, the action
        /// at index 1 runs.
        /// </summary>
        public static void RequestUpgradeShip(Game game, Guid requestingPlayer, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }


            if (requestPlayer.UpgradeBoatActions.Count == 0 || requestPlayer.CurrentBoat >= requestPlayer.MaxBoat)
            {
                throw new Exception(requestPlayer.Name + " cannot upgrade his ship at all or anymore.");
            }


            ActionController.CheckAndExecuteAction(requestPlayer.UpgradeBoatActions[requestPlayer.CurrentBoat - requestPlayer.MinBoat], game, requestPlayer, messageManager);

        }
        /// <summary>
        /// Shovel upgrade is refused when there is no UpgradeShovelAction or when ShovelWorkerCost
        /// is already down to MinShovelWorkerCost.
        /// </summary>
        public static void RequestUpgradeShovel(Game game, Guid requestingPlayer, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (requestPlayer.UpgradeShovelAction == null || requestPlayer.MinShovelWorkerCost >= requestPlayer.ShovelWorkerCost)
            {
                throw new Exception(requestPlayer.Name + " cannot upgrade his shovel at all or anymore.");
            }


            ActionController.CheckAndExecuteAction(requestPlayer.UpgradeShovelAction, game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Maps the target BuildingType to the player's matching build action. Any type other than
        /// the four listed, or a player without that action, leaves action null and throws.
        /// </summary>
        public static void RequestUpgradeBuilding(Game game, Guid requestingPlayer, BuildingType upgradeTo, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];
            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            TXMActionBase action = null;
            switch (upgradeTo)
            {
                case BuildingType.Tradehouse:
                    action = requestPlayer.BuildTradeHouseAction;
                    break;
                case BuildingType.Temple:
                    action = requestPlayer.BuildTempleAction;
                    break;
                case BuildingType.Castle:
                    action = requestPlayer.BuildCastleAction;
                    break;
                case BuildingType.Sanctuary:
                    action = requestPlayer.BuildSanctuaryAction;
                    break;
            }

            if (action == null)
            {
                throw new Exception("Either " + requestPlayer.Name + " has no " + upgradeTo + " upgrade action, or the building type is wrong.");
            }

            ActionController.CheckAndExecuteAction(action, game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Runs the game-wide PlacePriestAction for the player. The priest cost and slot checks are
        /// in its preconditions, set in CreateNewGame.
        /// </summary>
        public static void RequestPlacePriest(Game game, Guid requestingPlayer, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];
            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }


            ActionController.CheckAndExecuteAction(game.PlacePriestAction, game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Runs the game-wide SpendPriestAction for the player, under the same guards as the priest
        /// placement.
        /// </summary>
        public static void RequestSpendPriest(Game game, Guid requestingPlayer, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];
            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            ActionController.CheckAndExecuteAction(game.SpendPriestAction, game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Takes a power action by index. It is refused if already exhausted, unless the player has
        /// UseTakenSpecialActions; otherwise the entry in game.PowerActions is marked exhausted and
        /// a copy is run. With DiscountedSpecialActions, the copy's ManaPool3 cost and its first
        /// precondition's ManaPool3 minimum both drop by 1, for example from 4 to 3. The discount
        /// requires the first precondition to be a MinRessourcesPrecondition and PaymentDict to
        /// hold a ManaPool3 key.
        /// </summary>
        public static void RequestPowerAction(Game game, Guid requestingPlayer, int powerActionIndex, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (game.PowerActions[powerActionIndex].Exhausted && !requestPlayer.SpecialAbilities.Contains(SpecialAbility.UseTakenSpecialActions))
            {
                throw new Exception("The poweraction with index " + powerActionIndex + " is already exhausted");
            }

            game.PowerActions[powerActionIndex].Exhausted = true;

            var powerAction = TXMActionBase.CopyAction(game.PowerActions[powerActionIndex]);

            if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.DiscountedSpecialActions))
            {
                powerAction.PaymentDict[RessourceType.ManaPool3] -= 1;

                // The replacement precondition is built on a fresh dictionary, so the lowered
                // minimums are written into a new object rather than into the precondition the
                // copy already held.
                var prec = new MinRessourcesPrecondition()
                {
                    MinRessources = new Dictionary<RessourceType, int>()
                };

                foreach (var kv in (powerAction.Preconditions[0] as MinRessourcesPrecondition).MinRessources)
                {
                    prec.MinRessources[kv.Key] = kv.Value;
                    if (kv.Key == RessourceType.ManaPool3)
                    {
                        prec.MinRessources[kv.Key] -= 1;
                    }
                }

                powerAction.Preconditions[0] = prec;



            }

            ActionController.CheckAndExecuteAction(powerAction, game, requestPlayer, messageManager);

        }

        /// <summary>
        /// Blocks a power action without using it. It applies the same checks and exhaustion as
        /// RequestPowerAction, but only the cost, discounted by 1 ManaPool3 where the ability
        /// applies, is paid through ExecutePayment, followed by an OptionalAction. The action's own
        /// effect is not executed. The precondition list is not rebuilt, because
        /// CheckAndExecuteAction is not called here.
        /// </summary>
        public static void RequestBlockPowerAction(Game game, Guid requestingPlayer, int powerActionIndex, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (game.PowerActions[powerActionIndex].Exhausted && !requestPlayer.SpecialAbilities.Contains(SpecialAbility.UseTakenSpecialActions))
            {
                throw new Exception("The poweraction with index " + powerActionIndex + " is already exhausted");
            }

            game.PowerActions[powerActionIndex].Exhausted = true;

            var powerAction = TXMActionBase.CopyAction(game.PowerActions[powerActionIndex]);

            if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.DiscountedSpecialActions))
            {

                powerAction.PaymentDict[RessourceType.ManaPool3] -= 1;

            }



            ActionController.ExecutePayment(powerAction.PaymentDict, game, requestPlayer, messageManager);
            ActionController.DoFollowupAction(new OptionalAction(), game, requestPlayer, messageManager, true);

        }

        /// <summary>
        /// Applies an exchange action directly instead of through ActionController. It checks
        /// phase, player and preconditions, deducts the payment, subtracts any ScoreCost, then
        /// grants resources or score. Unlike most requests it does not check WaitingForEndTurn, so
        /// it is accepted while an end-turn command is pending.
        /// </summary>
        public static void RequestExchangeAction(Game game, Guid requestingPlayer, int exchangeActionIndex, ITXMMessageManager messageManager)
        {

            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            // Preconditions are checked on the ExchangeActions entry itself; no copy is made,
            // because nothing on the entry is modified.
            if (!PreconditionController.CheckAllPreconditions(game.ExchangeActions[exchangeActionIndex], game, requestPlayer))
            {
                throw new Exception("Can't do this exchange action");
            }

            // paidressources has one slot per resource type and records the amounts reported
            // through DisplayPayedRessources.
            int[] paidressources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];

            if (game.ExchangeActions[exchangeActionIndex].PaymentDict.Count > 0)
            {
                foreach (var kv in game.ExchangeActions[exchangeActionIndex].PaymentDict)
                {

                    paidressources[(int)kv.Key] = kv.Value;
                    requestPlayer.Ressources[(int)kv.Key] -= kv.Value;

                    // Paid ManaPool3 is moved into ManaPool1 rather than removed, and paid priests
                    // are added back to PriestsLeft. The negative check after them runs per
                    // resource, after that resource's deduction.
                    if (kv.Key == RessourceType.ManaPool3)
                    {
                        requestPlayer.Ressources[(int)RessourceType.ManaPool1] += kv.Value;
                    }

                    if (kv.Key == RessourceType.Priest)
                    {
                        requestPlayer.Ressources[(int)RessourceType.PriestsLeft] += kv.Value;
                    }

                    if (requestPlayer.Ressources[(int)kv.Key] < 0)
                    {
                        throw new Exception("Cant have negative ressources");
                    }
                }

                messageManager.DisplayPayedRessources(requestingPlayer, paidressources);


            }
            if (game.ExchangeActions[exchangeActionIndex].ScoreCost > 0)
            {
                requestPlayer.Score -= game.ExchangeActions[exchangeActionIndex].ScoreCost;
                messageManager.DisplayPayedScore(requestPlayer.Id, game.ExchangeActions[exchangeActionIndex].ScoreCost);
            }

            if (game.ExchangeActions[exchangeActionIndex].Type == ActionType.EarnRessource)
            {
                foreach (var kv in ((EarnRessourceAction)game.ExchangeActions[exchangeActionIndex]).RessourceDict)
                {

                    requestPlayer.Ressources[(int)kv.Key] += kv.Value;


                    // For games with no NetworkGameInfos or a Version above 31, gained priests are
                    // taken from PriestsLeft, the reverse of the payment branch; lower versions
                    // leave PriestsLeft unchanged.
                    if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 31)
                    {
                        if (kv.Key == RessourceType.Priest)
                        {
                            requestPlayer.Ressources[(int)RessourceType.PriestsLeft] -= kv.Value;
                        }
                    }
                }
                // IncomeSource.Exchange0 + index needs the exchange sources to be consecutive enum
                // values: index 2 reports Exchange0 + 2.
                messageManager.DisplayRessourceEarned(requestingPlayer, ((EarnRessourceAction)game.ExchangeActions[exchangeActionIndex]).RessourceDict, IncomeSource.Exchange0 + exchangeActionIndex);
            }
            else if (game.ExchangeActions[exchangeActionIndex].Type == ActionType.EarnScore)
            {
                requestPlayer.Score += ((EarnScoreAction)game.ExchangeActions[exchangeActionIndex]).Amount;
                messageManager.DisplayEarnScore(requestingPlayer, ((EarnScoreAction)game.ExchangeActions[exchangeActionIndex]).Amount, IncomeSource.Exchange0 + exchangeActionIndex);
            }

            if (requestPlayer.Ressources[(int)RessourceType.Priest] < 0)
            {
                throw new Exception("Somewhere priest gets negative");
            }
        }

        /// <summary>
        /// Lets a player build on one more terrain color. It requires a
        /// PlacementSpecialAbilityLeftPrecondition and at least 5 ManaPool3, and pays those 5 into
        /// ManaPool1. It then charges coins: 1, or 2 for a color in ReservedColors that is neither
        /// ColorToIce nor ColorToVolcano. Asking for a color already unlocked throws. Afterwards
        /// PriestsLeft rises by 1 and the fields in range are recomputed.
        /// </summary>
        public static void RequestRiverwalkerExchangeAction(Game game, Guid requestingPlayer, FieldColor color, ITXMMessageManager messageManager)
        {

            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (!PreconditionController.EvaluatePrecondition(new PlacementSpecialAbilityLeftPrecondition(), game, requestPlayer, true) || requestPlayer.Ressources[(int)RessourceType.ManaPool3] < 5)
            {
                throw new Exception("Can't do this exchange action");
            }
            Dictionary<RessourceType, int> PaymentDict = new Dictionary<RessourceType, int>
            {
                { RessourceType.ManaPool3, 5 }
            };
            int[] paidressources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];

            if (PaymentDict.Count > 0)
            {
                foreach (var kv in PaymentDict)
                {

                    paidressources[(int)kv.Key] = kv.Value;
                    requestPlayer.Ressources[(int)kv.Key] -= kv.Value;

                    if (kv.Key == RessourceType.ManaPool3)
                    {
                        requestPlayer.Ressources[(int)RessourceType.ManaPool1] += kv.Value;
                    }

                    if (kv.Key == RessourceType.Priest)
                    {
                        requestPlayer.Ressources[(int)RessourceType.PriestsLeft] += kv.Value;
                    }

                    if (requestPlayer.Ressources[(int)kv.Key] < 0)
                    {
                        throw new Exception("Cant have negative ressources");
                    }
                }


            }
            // For example, a reserved Forest costs 2 coins and an unreserved one 1; a reserved
            // color that equals ColorToIce costs 1.
            int payment = 1;
            if (game.ReservedColors.Contains(color) && color != game.ColorToIce && color != game.ColorToVolcano)
            {
                payment = 2;
            }

            if (payment > requestPlayer.Ressources[(int)RessourceType.Coins])
            {
                throw new Exception("Cant afford the additional riverwalker cost");
            }
            //Give the ability;
            switch (color)
            {
                case FieldColor.Desert:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Desert);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnDesert);
                    break;
                case FieldColor.Fields:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Fields);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnFields);
                    break;
                case FieldColor.Forest:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Forest);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnForest);
                    break;
                case FieldColor.Lake:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Lake);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnLake);
                    break;
                case FieldColor.Mountain:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Mountain);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnMountain);
                    break;
                case FieldColor.Wasteland:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Wasteland);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnWasteland);
                    break;
                case FieldColor.Swamp:
                    if (requestPlayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp))
                    {
                        throw new Exception("Already have the ability to build on " + FieldColor.Swamp);
                    }

                    requestPlayer.SpecialAbilities.Add(SpecialAbility.CanBuildOnSwamp);
                    break;
            }

            messageManager.DisplayNewBuildSpecialAbility(requestPlayer.Id, color);

            requestPlayer.Ressources[(int)RessourceType.Coins] -= payment;
            paidressources[(int)RessourceType.Coin] = payment;
            requestPlayer.Ressources[(int)RessourceType.PriestsLeft] += 1;

            // Recomputed after the ability is added, so the new color already counts when the open
            // fields are determined.
            MapController.SetOpenFieldsInRange(game, requestPlayer, false);
            messageManager.DisplayPayedRessources(requestPlayer.Id, paidressources);


        }

        /// <summary>
        /// Runs one of the player's AdditionalActions by index. A MermaidCityConnection action is
        /// let through while an end-turn command is pending; other types follow the usual end-turn
        /// rule. Non-repeatable actions are marked exhausted before they run, and repeatable ones
        /// are never marked here.
        /// </summary>
        public static void RequestSpecialAction(Game game, Guid requestingPlayer, int specialActionIndex, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.Players[requestingPlayer].AdditionalActions[specialActionIndex].Type != ActionType.MermaidCityConnection)
                {
                    if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                    {
                        throw new Exception("Waiting for EndTurn Command");
                    }
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (requestPlayer.AdditionalActions[specialActionIndex].Exhausted)
            {
                throw new Exception("The specialaction with index " + specialActionIndex + " is already exhausted");
            }
            if (!requestPlayer.AdditionalActions[specialActionIndex].Repeatable)
            {
                requestPlayer.AdditionalActions[specialActionIndex].Exhausted = true;
            }
            ActionController.CheckAndExecuteAction(requestPlayer.AdditionalActions[specialActionIndex], game, requestPlayer, messageManager);

        }

        /// <summary>
        /// Runs one of the player's FactionActions by index after the usual guards; no exhaustion
        /// is tracked in this method.
        /// </summary>
        public static void RequestFactionAction(Game game, Guid requestingPlayer, int factionActionIndex, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            ActionController.CheckAndExecuteAction(requestPlayer.FactionActions[factionActionIndex], game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Passing a second time in the same round is refused. IncomePhase resets HasPassed for
        /// every player at the start of each round.
        /// </summary>
        public static void RequestPass(Game game, Guid requestingPlayer, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.WaitingForEndTurn)
            {
                if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 8)
                {
                    throw new Exception("Waiting for EndTurn Command");
                }
            }
            if (game.GamePhase != GamePhases.Action)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            var requestPlayer = game.Players[requestingPlayer];

            if (game.GetCurrentPlayer() != requestingPlayer)
            {
                var currentPlayer = game.Players[game.GetCurrentPlayer()];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }

            if (requestPlayer.HasPassed)
            {
                throw new Exception("Player has already passed");
            }

            ActionController.CheckAndExecuteAction(new PassAction(), game, requestPlayer, messageManager);
        }

        /// <summary>
        /// Ends a round. It rebuilds PlayerOrder from the pass order, makes the power actions
        /// available again, queues the end-of-round work for each player in the new order and
        /// starts the queue. With KeepPassOrder, the new order is simply the order in which players
        /// passed. Otherwise the first player to pass leads and the rest follow in seating order:
        /// seats A, B, C, D with C passing first give C, D, A, B.
        /// </summary>
        private static void EndofRoundPhase(Game game, ITXMMessageManager messageManager)
        {
            if (game.GamePhase != GamePhases.EndofRound)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Action);
            }

            if (game.KeepPassOrder)
            {
                // A new list is built from PassOrder before PassOrder is cleared, so clearing does
                // not empty the new PlayerOrder.
                game.PlayerOrder = new List<Guid>(game.PassOrder);
                game.PassOrder.Clear();
            }
            else
            {
                game.PlayerOrder.Clear();
                // PassOrder must not be empty here, because its first entry is read.
                game.PlayerOrder.Add(game.PassOrder[0]);

                // Seat index of the first player to pass; the loop walks forward from it with
                // wrap-around until every seat is filled.
                int passStart = game.PlayerGuidsSorted.IndexOf(game.PassOrder[0]);

                while (game.PlayerOrder.Count < game.PlayerGuidsSorted.Count)
                {
                    passStart += 1;

                    if (passStart >= game.PlayerGuidsSorted.Count)
                    {
                        passStart = 0;
                    }

                    game.PlayerOrder.Add(game.PlayerGuidsSorted[passStart]);
                }
                game.PassOrder.Clear();
            }

            // Resetting Exhausted makes every power action available again for the next round.
            foreach (var specialAction in game.PowerActions)
            {
                specialAction.Exhausted = false;
            }

            for (int i = 0; i < game.PlayerOrder.Count; i++)
            {

                var player = game.Players[game.PlayerOrder[i]];

                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = game.PlayerOrder[i] });

                // An IceMaidens player holding at least one castle also gets a
                // ScoreForRessourceAction on Temples worth 3 points with a required amount of 1,
                // queued before the cleanup.
                if (player.Faction == FactionType.IceMaidens && player.Ressources[(int)RessourceType.Castles] > 0)
                {
                    game.RoundDescription.EnqueuedActions.Add(new ScoreForRessourceAction() { RessourceType = RessourceType.Temples, GainedScore = 3, RequiredAmout = 1 });
                }

                // EndRoundCleanUp and EndRoundAction are the same objects from game.Rounds, queued
                // once for each player after that player's switch.
                game.RoundDescription.EnqueuedActions.Add(game.Rounds[game.RoundIndex].EndRoundCleanUp);

                // The final round, index 5, has its EndRoundCleanUp queued but no EndRoundAction.
                if (game.RoundIndex < 5)
                {
                    game.RoundDescription.EnqueuedActions.Add(game.Rounds[game.RoundIndex].EndRoundAction);
                }
            }



            // As in the other phase methods, only the first queued step starts here, and EndAction
            // pulls the rest.
            var nextAction = game.RoundDescription.EnqueuedActions.First();
            game.RoundDescription.EnqueuedActions.RemoveAt(0);
            ActionController.CheckAndExecuteAction(nextAction, game, game.Players[game.PlayerOrder[0]], messageManager);
        }

        /// <summary>
        /// Starts a round. It resets the queue, sets CurrentPlayerIndex to -1 so that ActionPhase's
        /// first advance reaches index 0, and increments RoundIndex, which gives 0 for the first
        /// round. It queues one AddCoinToUnusedScrollsAction, then for each player in PlayerOrder a
        /// player switch, the round's BeginRoundAction, the merged building income, the additional
        /// incomes and the income of the round scroll they hold. Then it starts the queue.
        /// </summary>
        private static void IncomePhase(Game game, ITXMMessageManager messageManager)
        {
            if (game.GamePhase != GamePhases.Income)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.Income);
            }


            game.RoundDescription.Clear();
            game.CurrentPlayerIndex = -1;
            game.RoundIndex++;

            // The new-round message is skipped for the round with index 5.
            if (game.RoundIndex < 5)
            {
                messageManager.DisplayNewRound();
            }

            // Queued once, before any player's steps, so it is the step this method starts.
            game.RoundDescription.EnqueuedActions.Add(new AddCoinToUnusedScrollsAction());

            foreach (var playerId in game.PlayerOrder)
            {
                var player = game.Players[playerId];

                // HasPassed is reset here, at the start of every round.
                player.HasPassed = false;

                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = playerId });
                game.RoundDescription.EnqueuedActions.Add(game.Rounds[game.RoundIndex].BeginRoundAction);

                var incomeActions = new List<EarnRessourceAction>();
                // Each income table is indexed by the number of buildings of that type, so it
                // needs an entry for every count from 0 up to the maximum; for example, 3 houses
                // select HouseIncomeActions[3]. The five entries are merged into one queued action
                // tagged GeneralIncome.
                incomeActions.Add(player.HouseIncomeActions[player.Ressources[(int)RessourceType.Houses]]);
                incomeActions.Add(player.TradeHouseIncomeActions[player.Ressources[(int)RessourceType.Tradehouses]]);
                incomeActions.Add(player.TempleIncomeActions[player.Ressources[(int)RessourceType.Temples]]);
                incomeActions.Add(player.CastleIncomeActions[player.Ressources[(int)RessourceType.Castles]]);
                incomeActions.Add(player.SanctuaryIncomeActions[player.Ressources[(int)RessourceType.Sanctuaries]]);
                game.RoundDescription.EnqueuedActions.Add(ActionController.MergeIncomeActions(game, player, incomeActions, IncomeSource.GeneralIncome));

                foreach (var additionalIncome in player.AdditionalIncomeActions)
                {
                    game.RoundDescription.EnqueuedActions.Add(additionalIncome);
                }

                // Scroll income comes from the scroll at player.CurrentRoundScrollIndex, so that
                // index must point into RoundScrolls when income is paid.
                foreach (var scrollIncome in game.RoundScrolls[player.CurrentRoundScrollIndex].IncomeActions)
                {
                    game.RoundDescription.EnqueuedActions.Add(scrollIncome);
                }
            }

            var nextAction = game.RoundDescription.EnqueuedActions.First();
            game.RoundDescription.EnqueuedActions.RemoveAt(0);
            ActionController.CheckAndExecuteAction(nextAction, game, game.Players[game.PlayerOrder[0]], messageManager);
        }

        /// <summary>
        /// Queues round-scroll selection in reverse PlayerOrder. Each player gets a player switch,
        /// an extra ChoseMiracleAction if they are IceMaidens, a scroll exchange and an end of
        /// turn. The first step is run for the last player in PlayerOrder.
        /// </summary>
        private static void FirstScrollSelectionPhase(Game game, ITXMMessageManager messageManager)
        {
            if (game.GamePhase != GamePhases.FirstScrollSelection)
            {
                throw new Exception("Wrong phase. " + game.GamePhase + " instead of required " + GamePhases.FirstScrollSelection);
            }

            game.RoundDescription.Clear();
            // The LINQ Reverse leaves PlayerOrder unchanged.
            List<Guid> reversedOrder = game.PlayerOrder.AsEnumerable().Reverse().ToList();

            foreach (var playerId in reversedOrder)
            {
                game.RoundDescription.EnqueuedActions.Add(new ChangeActivePlayerAction() { NewPlayerId = playerId });

                if (game.Players[playerId].Faction == FactionType.IceMaidens)
                {
                    game.RoundDescription.EnqueuedActions.Add(new ChoseMiracleAction());
                }

                game.RoundDescription.EnqueuedActions.Add(new ExchangeRoundScrollAction());
                game.RoundDescription.EnqueuedActions.Add(new EndTurnAction { CheckChangedPlayer = true });
            }
            var nextAction = game.RoundDescription.EnqueuedActions.First();
            game.RoundDescription.EnqueuedActions.RemoveAt(0);

            ActionController.CheckAndExecuteAction(nextAction, game, game.Players[reversedOrder[0]], messageManager);
        }


        /// <summary>
        /// The RequestComplete methods answer a pending choice. The caller must be
        /// RoundDescription.CurrentPlayerID, an ActionToComplete must exist, and ReplyType must
        /// match the kind of reply. The value is then stored on RoundDescription, and
        /// CompleteAction resumes the waiting action. This method stores a field color.
        /// </summary>
        public static void RequestCompleteChooseColor(Game game, FieldColor chosenColor, Guid playerId, ITXMMessageManager messageManager)
        {
            if (game.RoundDescription.CurrentPlayerID != playerId)
            {
                throw new Exception("Wrong player: " + playerId + " instead of " + game.RoundDescription.ActionToComplete);
            }


            if (game.RoundDescription.ActionToComplete == null)
            {
                throw new Exception("There is no action to complete");
            }

            if (game.RoundDescription.ReplyType != ReplyType.FieldColorReply)
            {
                throw new Exception("Wrong reply type. Expecting: " + game.RoundDescription.ReplyType);
            }

            game.RoundDescription.SelectedColor = chosenColor;


            ActionController.CompleteAction(game, game.Players[playerId], messageManager);


        }

        /// <summary>
        /// Integer reply. Unlike the other completions, its wrong-player message looks up both ids
        /// in Players, so an unknown id throws KeyNotFoundException instead.
        /// </summary>
        public static void RequestCompleteChooseInteger(Game game, int chosenInt, Guid playerId, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.CurrentPlayerID != playerId)
            {
                var requestPlayer = game.Players[playerId];
                var currentPlayer = game.Players[game.RoundDescription.CurrentPlayerID];
                throw new Exception("Wrong player. Is: " + requestPlayer.Name + " and should be " + currentPlayer.Name);
            }


            if (game.RoundDescription.ActionToComplete == null)
            {
                throw new Exception("There is no action to complete");
            }

            if (game.RoundDescription.ReplyType != ReplyType.IntegerReply)
            {
                throw new Exception("Wrong reply type. Expecting: " + game.RoundDescription.ReplyType);
            }

            game.RoundDescription.SelectedInteger = chosenInt;


            ActionController.CompleteAction(game, game.Players[playerId], messageManager);
        }

        /// <summary>
        /// Two-integer reply: fills SelectedInteger and SelectedInteger2 before completing the
        /// action.
        /// </summary>
        public static void RequestCompleteChooseInteger2(Game game, int chosenInt1, int chosenInt2, Guid playerId, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.CurrentPlayerID != playerId)
            {
                throw new Exception("Wrong player: " + playerId + " instead of " + game.RoundDescription.ActionToComplete);
            }


            if (game.RoundDescription.ActionToComplete == null)
            {
                throw new Exception("There is no action to complete");
            }

            if (game.RoundDescription.ReplyType != ReplyType.Integer2Reply)
            {
                throw new Exception("Wrong reply type. Expecting: " + game.RoundDescription.ReplyType);
            }

            game.RoundDescription.SelectedInteger = chosenInt1;
            game.RoundDescription.SelectedInteger2 = chosenInt2;


            ActionController.CompleteAction(game, game.Players[playerId], messageManager);
        }

        /// <summary>
        /// Boolean reply, stored in SelectedBool under the same three checks.
        /// </summary>
        public static void RequestCompleteChooseBoolean(Game game, bool chosenBool, Guid playerId, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.CurrentPlayerID != playerId)
            {
                throw new Exception("Wrong player: " + playerId + " instead of " + game.RoundDescription.CurrentPlayerID);
            }


            if (game.RoundDescription.ActionToComplete == null)
            {
                throw new Exception("There is no action to complete");
            }

            if (game.RoundDescription.ReplyType != ReplyType.BoolReply)
            {
                throw new Exception("Wrong reply type. Expecting: " + game.RoundDescription.ReplyType);
            }

            game.RoundDescription.SelectedBool = chosenBool;


            ActionController.CompleteAction(game, game.Players[playerId], messageManager);
        }


        /// <summary>
        /// Resource reply, stored in SelectedRessource under the same three checks.
        /// </summary>
        public static void RequestCompleteChooseRessource(Game game, RessourceType chosenRessource, Guid playerId, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.CurrentPlayerID != playerId)
            {
                throw new Exception("GameId: " + game.Id + ": Wrong player: " + playerId + " instead of " + game.RoundDescription.ActionToComplete);
            }


            if (game.RoundDescription.ActionToComplete == null)
            {
                throw new Exception("There is no action to complete");
            }

            if (game.RoundDescription.ReplyType != ReplyType.RessourceReply)
            {
                throw new Exception("Wrong reply type. Expecting: " + game.RoundDescription.ReplyType);
            }

            game.RoundDescription.SelectedRessource = chosenRessource;


            ActionController.CompleteAction(game, game.Players[playerId], messageManager);
        }

        /// <summary>
        /// Turns the surrendering player into a dropped-out AI. If no human remains, the game ends
        /// at once: the phase becomes End, GameEnded is set, scores are computed silently and
        /// victory is shown in order of descending total. Otherwise the takeover is announced. This
        /// path ends the game only when every player is AI.
        /// </summary>
        public static void Surrender(Game game, Guid surrenderid, ITXMMessageManager messageManager)
        {
            game.Players[surrenderid].IsAI = true;

            game.Players[surrenderid].DroppedOut = true;

            bool allAIPlayers = true;

            foreach (var player in game.Players)
            {
                if (!player.Value.IsAI)
                {
                    allAIPlayers = false;
                    break;
                }
            }
            if (allAIPlayers)
            {
                game.GamePhase = GamePhases.End;


                game.MetaGameInfos.GameEnded = true;
                CalculateScore(game);
                List<KeyValuePair<Guid, int>> sortedPoints = new List<KeyValuePair<Guid, int>>();

                foreach (var player in game.Players.Values)
                {
                    sortedPoints.Add(new KeyValuePair<Guid, int>(player.Id, player.ScoreDetail.TotalScore));
                }

                sortedPoints.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

                messageManager.DisplayVictory(sortedPoints.Select(pair => pair.Key).ToList());

                return;
            }
            else
            {
                messageManager.DisplayAITakeover(surrenderid);
            }
        }

        /// <summary>
        /// Faction reply, stored in SelectedFaction under the same three checks.
        /// </summary>
        public static void RequestCompleteChooseFaction(Game game, FactionType faction, Guid playerId, ITXMMessageManager messageManager)
        {

            if (game.RoundDescription.CurrentPlayerID != playerId)
            {
                throw new Exception("Wrong player: " + playerId + " instead of " + game.RoundDescription.CurrentPlayerID);
            }


            if (game.RoundDescription.ActionToComplete == null)
            {
                throw new Exception("There is no action to complete");
            }

            if (game.RoundDescription.ReplyType != ReplyType.FactionReply)
            {
                throw new Exception("Wrong reply type. Expecting: " + game.RoundDescription.ReplyType);
            }

            game.RoundDescription.SelectedFaction = faction;

            ActionController.CompleteAction(game, game.Players[playerId], messageManager);
        }

        /// <summary>
        /// Accepts the end-turn command from the current player while one is awaited. It clears
        /// WaitingForEndTurn, clears DontEnd in games with no NetworkGameInfos or a Version above
        /// 32, and calls EndAction with Guid.Empty, which lets the opening phases continue their
        /// queues.
        /// </summary>
        public static void RequestEndTurn(Game game, Guid playerId, ITXMMessageManager messageManager)
        {
            if (game.GetCurrentPlayer() != playerId)
            {
                throw new Exception("Wrong player: " + playerId + " instead of " + game.GetCurrentPlayer());
            }

            if (!game.RoundDescription.WaitingForEndTurn)
            {
                throw new Exception("Not waiting for endturn");
            }
            game.RoundDescription.WaitingForEndTurn = false;

            if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 32)
            {
                game.RoundDescription.DontEnd = false;
            }
            EndAction(game, Guid.Empty, messageManager);
        }

        /// <summary>
        /// Stores the current player's power preferences; only the current player may change them.
        /// The parameters map one to one onto Player flags, with acolytes stored in
        /// RejectPowerFromShapeshifters.
        /// </summary>
        public static void RequestSetPowerPreferences(Game game, Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater, ITXMMessageManager messageManager)
        {

            if (game.GetCurrentPlayer() != playerId)
            {
                throw new Exception("Wrong player: " + playerId + " instead of " + game.GetCurrentPlayer());
            }

            Player requestPlayer = game.Players[playerId];

            requestPlayer.ScoreSacrificeForPower = maxpower;
            requestPlayer.RejectPowerFromShapeshifters = acolytes;
            requestPlayer.RejectPowerFromCultist = cultists;
            requestPlayer.ManualPower = manualpower;
            requestPlayer.RejectAir10 = blockair;
            requestPlayer.RejectEarth10 = blockearth;
            requestPlayer.RejectFire10 = blockfire;
            requestPlayer.RejectWater10 = blockwater;
        }

        /// <summary>
        /// Hands a player over to the AI. It does nothing once the game has ended. Otherwise it
        /// marks the player as AI and dropped out, sets ImageUrl to "ai_0" and ManualPower, and
        /// finishes a pending end of turn if the player is current. The game then ends when all
        /// players are AI (Version below 9) or when fewer than two humans remain (later versions).
        /// Reads NetworkGameInfos.Version, so NetworkGameInfos must be set.
        /// </summary>
        public static void AITakeOver(Game game, Guid userId, ITXMMessageManager mm)
        {
            if (game.MetaGameInfos.GameEnded)
            {
                return;
            }

            game.Players[userId].IsAI = true;
            game.Players[userId].DroppedOut = true;
            game.Players[userId].ImageUrl = "ai_0";
            game.Players[userId].ManualPower = true;

            // Ends the pending turn on the player's behalf. RequestEndTurn requires the caller to
            // be current and an end of turn to be awaited, and both are checked here first.
            if (game.GetCurrentPlayer() == userId && game.RoundDescription.WaitingForEndTurn)
            {
                RequestEndTurn(game, userId, mm);
            }

            if (game.NetworkGameInfos.Version < 9)
            {
                bool allAIPlayers = true;

                foreach (var player in game.Players.Values)
                {
                    if (!player.IsAI)
                    {
                        allAIPlayers = false;
                        break;
                    }
                }

                if (allAIPlayers)
                {
                    EndPhase(game, mm);
                    return;
                }
            }
            else
            if (game.Players.Values.Count(player => !player.IsAI) < 2)
            {
                EndPhase(game, mm);
            }


        }

        /// <summary>
        /// Each listed id goes through AITakeOver in order; the manager must implement
        /// ITXMMessageManager.
        /// </summary>
        public override void SetCasualAIPlayers<TMessageManager>(Game game, List<Guid> Ais, TMessageManager mm)
        {
            foreach (var ai in Ais)
            {
                AITakeOver(game, ai, (ITXMMessageManager)mm);
            }
        }

        public override IBaseAi CreateServerAI(Game game)
        {
            return new TXMUctAI(false, game, 1000, true, 15d, FactionType.None);
        }

        /// <summary>
        /// Sends the server AI to the decision the game is waiting for. By phase, that is the
        /// opening placement, the scroll exchange or the faction choice. Otherwise it goes by the
        /// Type of the pending ActionToComplete, falling back to an ordinary PlayerTurn when
        /// nothing special is pending. It always acts for the current player.
        /// </summary>
        public override void RunServerAI<TMessageManager>(Game game, TMessageManager mm, IBaseAi ai)
        {
            var txmUctAi = (TXMUctAI)ai;
            var customMessageManager = (ITXMMessageManager)mm;

            switch (game.GamePhase)
            {
                case GamePhases.FirstBuildingPlacement:
                    txmUctAi.PlaceHouseFreely(game, game.Players[game.GetCurrentPlayer()], customMessageManager);
                    break;
                case GamePhases.FirstScrollSelection:
                    txmUctAi.ExchangeScroll(game, game.Players[game.GetCurrentPlayer()], customMessageManager);
                    break;
                case GamePhases.FactionSelection:
                    txmUctAi.ChooseFaction(game, game.Players[game.GetCurrentPlayer()], customMessageManager);
                    break;
                default:

                    // Terraform and TerraformToColor both go to ChooseTerraformField, with their
                    // EndOfRound flag.
                    if (game.RoundDescription.ActionToComplete != null)
                    {
                        if (game.RoundDescription.ActionToComplete.Type == ActionType.Optional)
                        {
                            var optional = game.RoundDescription.ActionToComplete as OptionalAction;
                            txmUctAi.Optional(optional.LocaString, optional.LocaValue, game,
                                game.Players[game.GetCurrentPlayer()], customMessageManager);

                        }
                        else if (game.RoundDescription.ActionToComplete.Type == ActionType.EarnChosenCult)
                        {
                            var chosenCult = game.RoundDescription.ActionToComplete as EarnChosenCultAction;
                            txmUctAi.EarnChosenCult(game,
                                game.Players[game.GetCurrentPlayer()], customMessageManager, chosenCult.Amount);

                        }
                        else if (game.RoundDescription.ActionToComplete.Type == ActionType.Terraform)
                        {
                            var terraform = game.RoundDescription.ActionToComplete as TerraformAction;
                            txmUctAi.ChooseTerraformField(game,
                                game.Players[game.GetCurrentPlayer()], customMessageManager, terraform.EndOfRound);

                        }
                        else if (game.RoundDescription.ActionToComplete.Type == ActionType.TerraformToColor)
                        {
                            var terraform = game.RoundDescription.ActionToComplete as TerraformToColorAction;
                            txmUctAi.ChooseTerraformField(game,
                                game.Players[game.GetCurrentPlayer()], customMessageManager, terraform.EndOfRound);

                        }
                        else if (game.RoundDescription.ActionToComplete.Type == ActionType.SetVulcanColor)
                        {
                            txmUctAi.ChooseVulcanColor(game,
                                game.Players[game.GetCurrentPlayer()], customMessageManager);

                        }
                        else
                        {
                            txmUctAi.PlayerTurn(game, game.Players[game.GetCurrentPlayer()], customMessageManager);
                        }

                    }
                    else
                    {
                        txmUctAi.PlayerTurn(game, game.Players[game.GetCurrentPlayer()], customMessageManager);
                    }

                    break;
            }
        }


        public override ServerMessageManagerBase CreateServerMessageManager(IBaseGameBase game, List<Guid> receivers)
        {
            return new ServerMessageManager { Game = game, ReceiverIds = receivers.ToArray() };
        }

        /// <summary>
        /// Builds a ranked game from matchmaking requests. It draws a fresh random seed and forces
        /// Linear faction selection, KeepPassOrder and UseMapScores. It picks a map uniformly from
        /// Map1, plus three expansion maps when FireAndIce is on, reads its descriptor from the
        /// assembly holding BuildingType, and sets the timeout mode to JustAI. Players keep the
        /// order of the requests. Returns the game together with the same data object it changed.
        /// </summary>
        public override KeyValuePair<IBaseGameBase, IAdditionalGameData> CreateRankedGame(List<MatchMakingQueueRequest> requests,
            IAdditionalGameData additionalGameDataFromBaseNetworkSettings)
        {
            var gameData = (TXMAdditionalGameData)additionalGameDataFromBaseNetworkSettings;

            var rn = new Random();
            // The seed comes from an unseeded Random, and every seeded draw inside the game then
            // follows from this value.
            gameData.RandomSeed = rn.Next();

            gameData.SelectionMode = FactionSelectionMode.Linear;
            gameData.KeepPassOrder = true;
            gameData.UseMapScores = true;

            var mapNames = new List<string>() { "Map1" };
            if (gameData.FireAndIceExpansion)
            {
                mapNames.Add("FireIce1");
                mapNames.Add("FireIce2");
                mapNames.Add("LoonLakes");
            }

            var mapRandom = new Random();
            // Next(count) is uniform over the list: 1 map without the expansion, 4 with it.
            gameData.MapName = mapNames[mapRandom.Next(mapNames.Count)];
            var mapDescriptor = MapReader.ReadMap(typeof(BuildingType).Assembly, gameData.MapName);
            gameData.MapDescriptor = mapDescriptor;
            gameData.CustomGameTimeoutMode = CustomGameTimeoutMode.JustAI;

            var g = new CustomGameDescription
            {
                GameId = Guid.NewGuid(),
                GameType = GameType.Ranked,
                SortedPlayerNamePairs = requests.Select(request => new PlayerIdNamePic() { Id = request.UserInfo.garvoVoId, ImageUrl = request.UserInfo.ProfilePicUrl, Name = request.UserInfo.DisplayName }).ToList(),
                AdditionalGameData = gameData,
                TurnTimeInMinutes = gameData.TurnTimeInMinutes,
                RankedGameTimeMode = RankedGameTimeMode.Turnbased,
            };

            var controller = new GameLogicController();
            // The game is created through the instance CreateNewGame, so the two-player minimum
            // applies here too.
            var game = controller.CreateNewGame(g);
            game.DictionaryToListRefactoringBugFixed = true;
            
            return new KeyValuePair<IBaseGameBase, IAdditionalGameData>(game, gameData);

        }

        /// <summary>
        /// Loads the map descriptor for the chosen MapName into the same object and returns it;
        /// other fields pass through unchanged.
        /// </summary>
        public override IAdditionalGameData ValidateAndPopulateAdditionalDataForCustomGame(Guid descCreator, IAdditionalGameData gameData, List<string> durableiaps)
        {
            var data = (TXMAdditionalGameData)gameData;
            data.MapDescriptor = MapReader.ReadMap(typeof(BuildingType).Assembly, data.MapName);

            return data;
        }

        /// <summary>
        /// Copies the game's actual settings, including RandomSeed, back into the data object and
        /// forces JustAI timeouts, so the stored settings match the created game.
        /// </summary>
        public override IAdditionalGameData FinalizeAdditionalDataForCustomGame(IBaseGameBase g, IAdditionalGameData gameData)
        {
            var data = (TXMAdditionalGameData)gameData;
            var game = (Game)g;

            data.SelectionMode = game.FactionSelectionMode;
            data.FireAndIceExpansion = game.FireAndIce;
            data.KeepPassOrder = game.KeepPassOrder;
            data.UseMapScores = game.UseMapScores;
            data.RandomSeed = game.RandomSeed;
            data.CustomGameTimeoutMode = CustomGameTimeoutMode.JustAI;
            return data;
        }

        /// <summary>
        /// Ranked games always switch the surrendering player to AI, announcing it first. Custom
        /// games do so only in JustAI mode; the other modes throw NotSupportedException or
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override void SurrenderExecuteOnServer(IBaseGameBase game, Guid surrenderid, ServerMessageManagerBase mm)
        {
            var g = (Game)game;
            var messageManager = (ITXMMessageManager)mm;

            if (g.MetaGameInfos.GameType == GameType.Ranked)
            {
                messageManager.DisplayAITakeover(surrenderid);

                AITakeOver(g, surrenderid, messageManager);
            }
            else if (g.MetaGameInfos.GameType == GameType.Custom)
            {
                // Custom games read the timeout mode stored in
                // NetworkGameInfos.AdditionalGameData.
                switch (g.NetworkGameInfos.AdditionalGameData.CustomGameTimeoutMode)
                {
                    case CustomGameTimeoutMode.None:
                        throw new NotSupportedException("mode not yet planned");
                    case CustomGameTimeoutMode.JustAI:
                        messageManager.DisplayAITakeover(surrenderid);

                        AITakeOver(g, surrenderid, messageManager);
                        break;
                    case CustomGameTimeoutMode.JustEnds:
                        throw new NotSupportedException("mode not yet planned");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Called when a due time passes. The player replaced is the current player, not
        /// callingPlayer, under the same ranked and custom rules as SurrenderExecuteOnServer.
        /// </summary>
        public override void InteractWithGameBecauseOfDueTimeExecuteOnServer(IBaseGameBase game, Guid callingPlayer, ServerMessageManagerBase mm)
        {
            var g = (Game)game;
            var messageManager = (ITXMMessageManager)mm;

            if (g.MetaGameInfos.GameType == GameType.Ranked)
            {
                messageManager.DisplayAITakeover(g.GetCurrentPlayer());

                AITakeOver(g, g.GetCurrentPlayer(), messageManager);
            }
            else if (g.MetaGameInfos.GameType == GameType.Custom)
            {
                switch (g.NetworkGameInfos.AdditionalGameData.CustomGameTimeoutMode)
                {
                    case CustomGameTimeoutMode.None:
                        throw new NotSupportedException("mode not yet planned");
                    case CustomGameTimeoutMode.JustAI:
                        messageManager.DisplayAITakeover(g.GetCurrentPlayer());

                        AITakeOver(g, g.GetCurrentPlayer(), messageManager);
                        break;
                    case CustomGameTimeoutMode.JustEnds:
                        throw new NotSupportedException("mode not yet planned");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override void IAITakeOver(IBaseGameBase game, Guid userId, IMessageManagerBase mm)
        {
            AITakeOver((Game)game, userId, (ITXMMessageManager)mm);
        }

        /// <summary>
        /// Maps each incoming signal to its Request method, and only after that returns does it
        /// pass the same request on through mm. A request that throws is therefore never passed on.
        /// </summary>
        public override TypeSwitch CreateServerEndTurnTypeSwitch<TMessageManager>(Game game, Guid garvoVoAccountId, TMessageManager msgman)
        {
            ITXMMessageManager mm = (ITXMMessageManager)msgman;
            return new TypeSwitch()

                .Case<RequestFactionActionSignal>((step) =>
                {
                    RequestFactionAction(game, garvoVoAccountId, step.ActionIndex, mm);
                    mm.RequestFactionAction(garvoVoAccountId, step.ActionIndex);
                })
                .Case<RequestExchangeActionSignal>((step) =>
                {
                    RequestExchangeAction(game, garvoVoAccountId, step.ActionIndex, mm);
                    mm.RequestExchangeAction(garvoVoAccountId, step.ActionIndex,false);

                })

                .Case<RequestCompleteChooseFactionSignal>(step =>
                {
                    RequestCompleteChooseFaction(game, step.FactionType, garvoVoAccountId, mm);
                    mm.RequestCompleteChooseFaction(step.FactionType, garvoVoAccountId);
                })

                .Case<RequestSpendPriestSignal>(step =>
                {
                    RequestSpendPriest(game, garvoVoAccountId, mm);
                    mm.RequestSpendPriest(garvoVoAccountId);
                })
                .Case<RequestPlacePriestSignal>(step =>
                {
                    RequestPlacePriest(game, garvoVoAccountId, mm);
                    mm.RequestPlacePriest(garvoVoAccountId);
                })
                .Case<RequestUpgradeShovelSignal>(step =>
                {
                    RequestUpgradeShovel(game, garvoVoAccountId, mm);
                    mm.RequestUpgradeShovel(garvoVoAccountId);
                })
                .Case<RequestUpgradeShipSignal>(step =>
                {
                    RequestUpgradeShip(game, garvoVoAccountId, mm);
                    mm.RequestUpgradeShip(garvoVoAccountId);
                })

                .Case<RequestUpgradeBuildingSignal>(step =>
                {
                    RequestUpgradeBuilding(game, garvoVoAccountId, step.BuildingType, mm);
                    mm.RequestUpgradeBuilding(garvoVoAccountId, step.BuildingType);
                })

                .Case<RequestTerraformSignal>(step =>
                {
                    RequestTerraform(game, garvoVoAccountId, mm);
                    mm.RequestTerraform(garvoVoAccountId);
                })

                .Case<RequestSpecialActionSignal>((step) =>
                {
                    RequestSpecialAction(game, garvoVoAccountId, step.ActionIndex, mm);
                    mm.RequestSpecialAction(garvoVoAccountId, step.ActionIndex,false);

                })
                .Case<RequestPowerActionSignal>((step) =>
                {
                    RequestPowerAction(game, garvoVoAccountId, step.ActionIndex, mm);
                    mm.RequestPowerAction(garvoVoAccountId, step.ActionIndex);

                })
                .Case<RequestBlockPowerActionSignal>((step) =>
                {
                    RequestBlockPowerAction(game, garvoVoAccountId, step.ActionIndex, mm);
                    mm.RequestBlockPowerAction(garvoVoAccountId, step.ActionIndex);
                })
                .Case<RequestPassSignal>((step) =>
                {
                    RequestPass(game, garvoVoAccountId, mm);
                    mm.RequestPass(garvoVoAccountId);
                })
                .Case<RequestCompleteChooseRessourceSignal>((step) =>
                {
                    RequestCompleteChooseRessource(game, step.ChosenRessource, garvoVoAccountId, mm);
                    mm.RequestCompleteChooseRessource(step.ChosenRessource, garvoVoAccountId);
                })
                .Case<RequestCompleteChooseInteger2Signal>((step) =>
                {
                    RequestCompleteChooseInteger2(game, step.ChosenInteger1, step.ChosenInteger2, garvoVoAccountId, mm);
                    mm.RequestCompleteChooseInteger2(step.ChosenInteger1, step.ChosenInteger2, garvoVoAccountId);
                })
                .Case<RequestCompleteChooseIntegerSignal>((step) =>
                {
                    RequestCompleteChooseInteger(game, step.Id, garvoVoAccountId, mm);
                    mm.RequestCompleteChooseInteger(step.Id, garvoVoAccountId);
                })
                .Case<RequestCompleteChooseColorSignal>((step) =>
                {
                    RequestCompleteChooseColor(game, step.FieldColor, garvoVoAccountId, mm);
                    mm.RequestCompleteChooseColor(step.FieldColor, garvoVoAccountId);
                })
                .Case<RequestRiverwalkerExchangeActionSignal>((step) =>
                {
                    RequestRiverwalkerExchangeAction(game, garvoVoAccountId, step.FieldColor, mm);
                    mm.RequestRiverwalkerExchangeAction(step.FieldColor, garvoVoAccountId);
                })
                .Case<RequestCompleteChooseBooleanSignal>((step) =>
                {
                    RequestCompleteChooseBoolean(game, step.Boolean, garvoVoAccountId, mm);
                    mm.RequestCompleteChooseBoolean(step.Boolean, garvoVoAccountId);
                })

                .Case<RequestSetPowerPreferencesSignal>((step) =>
                {
                    RequestSetPowerPreferences(game, garvoVoAccountId, step.Maxpower, step.Acolytes, step.Cultists, step.ManualPower, step.BlockAir, step.BlockFire, step.BlockEarth, step.BlockWater, mm);
                    mm.RequestSetPowerPreferences(garvoVoAccountId, step.Maxpower, step.Acolytes, step.Cultists, step.ManualPower, step.BlockAir, step.BlockFire, step.BlockEarth, step.BlockWater);
                })
                ;
        }

        /// <summary>
        /// A server-side end of turn follows the same path as a player-sent RequestEndTurn,
        /// including its checks.
        /// </summary>
        public override void ServerEndTurn<TMessageManager>(Game game, Guid playerId, TMessageManager messageManager)
        {
            RequestEndTurn(game, playerId, (ITXMMessageManager)messageManager);
        }
    }
}
