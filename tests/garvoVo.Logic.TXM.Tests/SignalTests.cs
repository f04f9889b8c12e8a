/*
 * Runs the game logic from end to end through SignalDriver. Each test builds its own game, usually
 * driven to the first action turn with chosen factions. It then sends the signals a seat would
 * send and checks both the model and the messages the manager echoes to every seat. The tests move
 * from game creation and setup phases, through single action-phase requests, round ends and final
 * scoring, to surrender, time-out, AI takeover and refused signals. Has and Give read and
 * overwrite slots of a player's resource array so that a test starts from exact numbers.
 * ForgetSent, called just before the signal under test, limits Sent to that job's messages.
 */
using garvoVo.BaseLogic.BaseModel;
using garvoVo.BaseLogic.MatchMaking;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Messages;
using garvoVo.Logic.TXM.Messages.Signals;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    /// <summary>
    /// Each test creates its own controller or driver, and the theory data properties build new
    /// signal objects on every call, so no test leans on another's state.
    /// </summary>
    public class SignalTests
    {
        /// <summary>
        /// Uses the enum value as an index into the player's resource array, so every RessourceType
        /// read here must have a slot there.
        /// </summary>
        private static int Has(Player player, RessourceType ressource) => player.Ressources[(int)ressource];

        /// <summary>
        /// Assigns rather than adds each amount, so a test fixes an exact starting point. If the
        /// same resource is listed twice, the later pair wins.
        /// </summary>
        private static void Give(Player player, params (RessourceType ressource, int amount)[] ressources)
        {
            foreach (var (ressource, amount) in ressources)
            {
                player.Ressources[(int)ressource] = amount;
            }
        }

        // Creating games

        [Fact]
        public void CustomGameIsCreatedWithItsOptionsAndGivesThemBack()
        {
            // Uses a bare controller and TestGame instead of SignalDriver, because this test only
            // inspects the freshly created game and never sends a signal.
            var gl = new GameLogicController();
            // These options (three seats, Fire and Ice, Linear selection) are the ones
            // GetAdditionalGameData must hand back below.
            var game = TestGame.Create(gl, seats: 3, fireAndIce: true, selectionMode: FactionSelectionMode.Linear);
            var data = Assert.IsType<TXMAdditionalGameData>(gl.GetAdditionalGameData(game));

            Assert.Equal(GameType.Custom, game.MetaGameInfos.GameType);
            Assert.Equal(GamePhases.FactionSelection, game.GamePhase);
            // While factions are still being chosen no round has begun. The first action round is
            // index 0, as the setup tests check.
            Assert.Equal(-1, game.RoundIndex);
            Assert.Equal(new[] { "P1", "P2", "P3" }, game.PlayerGuidsSorted.Select(id => game.Players[id].Name));
            Assert.Equal(game.PlayerGuidsSorted[0], game.GetCurrentPlayer());
            // With three seats the created game holds six rounds and six round scrolls.
            Assert.Equal(6, game.Rounds.Count);
            Assert.Equal(6, game.RoundScrolls.Count);
            // A custom game draws some additional scoring, whereas the ranked game below is
            // expected to use None.
            Assert.NotEqual(AdditionalScoringType.None, game.AdditionalScoringType);
            Assert.Equal(("Map1", true, FactionSelectionMode.Linear), (data.MapName, data.FireAndIceExpansion, data.SelectionMode));
            // A custom game carries no map descriptor here, while a ranked game does.
            Assert.Null(data.MapDescriptor);
            // Assert.Throws demands exactly System.Exception, not a subtype, so creating a
            // one-seat game must fail with that exact type.
            Assert.Throws<Exception>(() => TestGame.Create(gl, seats: 1));
        }

        [Fact]
        public void RankedGameIsCreatedFromTheQueueAndStartsWithLinearSelection()
        {
            var gl = new GameLogicController();
            // Two queue requests, each with a fresh id, whose display name and picture URL are
            // built from the same name.
            var requests = new[] { "Ann", "Bob" }.Select(name => new MatchMakingQueueRequest
            {
                UserInfo = new UserInfo { garvoVoId = Guid.NewGuid(), DisplayName = name, ProfilePicUrl = name + ".png" }
            }).ToList();

            // The three-minute turn time passed in the additional data must come back as the
            // game's TimeForTurn.
            var created = gl.CreateRankedGame(requests, new TXMAdditionalGameData { TurnTimeInMinutes = 3 });
            // CreateRankedGame returns a pair whose key is the game and whose value is its
            // additional data.
            var game = Assert.IsType<Game>(created.Key);
            var data = Assert.IsType<TXMAdditionalGameData>(created.Value);

            Assert.Equal(GameType.Ranked, game.MetaGameInfos.GameType);
            Assert.Equal(TimeSpan.FromMinutes(3), game.MetaGameInfos.TimeForTurn);
            Assert.Equal(FactionSelectionMode.Linear, game.FactionSelectionMode);
            // Ranked games fix these rules instead of taking them from options: Linear selection,
            // kept pass order, map scores, and no additional scoring.
            Assert.True(game.KeepPassOrder && game.UseMapScores);
            Assert.Equal(AdditionalScoringType.None, game.AdditionalScoringType);
            Assert.Equal("Map1", data.MapName);
            Assert.NotNull(data.MapDescriptor);
            // Ranked data sets the timeout mode to JustAI.
            Assert.Equal(CustomGameTimeoutMode.JustAI, data.CustomGameTimeoutMode);
            // Seat order follows the order of the queue requests, and names and pictures come from
            // each request's UserInfo.
            Assert.Equal(requests.Select(r => r.UserInfo.garvoVoId), game.PlayerGuidsSorted);
            Assert.Equal(new[] { "Ann", "Bob" }, game.PlayerGuidsSorted.Select(id => game.Players[id].Name));
            Assert.Equal(new[] { "Ann.png", "Bob.png" }, game.PlayerGuidsSorted.Select(id => game.Players[id].ImageUrl));
            // No seat of a ranked game starts as an AI.
            Assert.DoesNotContain(game.Players.Values, p => p.IsAI);

            // The ranked game is created without network infos, so the test attaches the newest
            // version and the returned data before starting it through a driver built over this
            // existing game.
            game.NetworkGameInfos = new NetworkGameInfos { Version = TestGame.NewestVersion, AdditionalGameData = data };
            new SignalDriver(game).Start();

            // Under Linear selection, starting asks the first queued seat to choose a faction.
            Assert.Equal(ActionType.ChoseFaction, game.RoundDescription.ActionToComplete.Type);
            Assert.Equal(requests[0].UserInfo.garvoVoId, game.RoundDescription.CurrentPlayerID);
        }

        // Starting games: faction selection, colours, first houses, first scrolls

        [Fact]
        public void RandomFactionsLeadThroughTheFirstHousesAndScrollsToTheFirstTurn()
        {
            // Create's defaults apply here: two seats, seed 1, Random selection, no Fire and Ice.
            var d = SignalDriver.Create();
            var (first, second) = (d.Seat(0).Id, d.Seat(1).Id);

            // With Random selection, Start deals the factions at once and goes straight to placing
            // the first houses, with no faction choice.
            d.Start();

            Assert.Equal(GamePhases.FirstBuildingPlacement, d.Game.GamePhase);
            // Both seats got a faction, and the two factions differ.
            Assert.Equal(2, d.Game.Players.Values.Select(p => p.Faction).Where(f => f != FactionType.None).Distinct().Count());
            Assert.Equal(ActionType.PlaceHouseFreely, d.Game.RoundDescription.ActionToComplete.Type);
            Assert.Equal(first, d.Current);

            // FinishSetup answers every house, scroll and offer choice until the first action
            // turn.
            d.FinishSetup();

            Assert.Equal(GamePhases.Action, d.Game.GamePhase);
            // The first action round has index 0 and begins with the first seat.
            Assert.Equal(0, d.Game.RoundIndex);
            Assert.Equal(first, d.Current);
            Assert.All(d.Game.Players.Values, p =>
            {
                // Houses counts buildings on the board, so each seat holds exactly its two first
                // houses.
                Assert.Equal(2, Has(p, RessourceType.Houses));
                // Every owned field has the seat's home colour, because FinishSetup picked fields
                // of that colour.
                Assert.All(p.OwnedFields, id => Assert.Equal(p.Homefield, d.Game.Map.FieldsAsList[id].Color));
                // CurrentRoundScrollIndex must point at a scroll that records this seat as its
                // owner.
                Assert.Equal(p.Id, d.Game.RoundScrolls[p.CurrentRoundScrollIndex].CurrentOwner);
            });
            // Every message in Sent must be an integer answer: random selection sends no faction
            // messages, and ending turns sends nothing.
            var answers = d.Sent.Select(m => Assert.IsType<RequestCompleteChooseIntegerMessage>(m)).ToList();
            // Six answers in this order. The four houses go first, second, second, first, and then
            // the scrolls are taken by the second seat and then the first.
            Assert.Equal(new[] { first, second, second, first, second, first }, answers.Select(m => m.PlayerId));
            // The first seat's fields are its first and fourth answers, which were its two house
            // choices.
            Assert.Equal(d.Seat(0).OwnedFields, new[] { answers[0].Id, answers[3].Id });
            // The first seat's scroll was the sixth answer and the second seat's was the fifth.
            Assert.Equal(new[] { answers[5].Id, answers[4].Id }, new[] { d.Seat(0).CurrentRoundScrollIndex, d.Seat(1).CurrentRoundScrollIndex });
            // Every seat's list must equal the first seat's list, because Sent reads only the
            // first seat's entry.
            Assert.All(d.Game.PlayerGuidsSorted, id => Assert.Equal(d.Sent, d.Mm.SentMessages[id]));
        }

        [Fact]
        public void RandomFireAndIceFactionsGetAFreeColourForTheirFirstHouses()
        {
            // Three seats with seed 8 and Fire and Ice. The asserts below depend on this seed
            // dealing the Yetis to the second seat and the Riverwalkers to the third.
            var d = SignalDriver.Create(seats: 3, seed: 8, fireAndIce: true);
            d.Start();
            var (yetis, riverwalkers) = (d.Seat(1), d.Seat(2));
            Assert.Equal((FactionType.Yetis, FactionType.Riverwalkers), (yetis.Faction, riverwalkers.Faction));
            // ColorToColorless is the colour given to the colourless faction, and
            // FirstColorToColorless must record the same value.
            var given = d.Game.ColorToColorless;
            Assert.Equal(given, d.Game.FirstColorToColorless);
            // A second game with the same seed must draw the same ice colour and the same given
            // colour.
            var again = SignalDriver.Create(seats: 3, seed: 8, fireAndIce: true);
            again.Start();
            Assert.Equal((d.Game.ColorToIce, given), (again.Game.ColorToIce, again.Game.ColorToColorless)); // the seed gives them back on a replay
            // Only values below NUM_FIELD_COLORS are counted. The first seat's home, the ice
            // colour and the given colour must be three distinct real colours.
            Assert.Equal(3, new[] { d.Seat(0).Homefield, d.Game.ColorToIce, given }.Where(c => c < FieldColor.NUM_FIELD_COLORS).Distinct().Count());

            d.FinishSetup();

            Assert.Equal(GamePhases.Action, d.Game.GamePhase);
            Assert.All(new[] { yetis, riverwalkers }, p => Assert.NotEmpty(p.OwnedFields));
            // FinishSetup placed the Yetis on fields of ColorToIce, and after placement those
            // fields read as Ice.
            Assert.All(yetis.OwnedFields, id => Assert.Equal(FieldColor.Ice, d.Game.Map.FieldsAsList[id].Color));
            // The Riverwalkers' fields keep the colour that was given to them.
            Assert.All(riverwalkers.OwnedFields, id => Assert.Equal(given, d.Game.Map.FieldsAsList[id].Color));
        }

        [Fact]
        public void LinearSelectionLetsIceMaidensChooseTheirIceColourAndAMiracle()
        {
            // Two seats with Linear selection and Fire and Ice, so the first seat may choose an
            // expansion faction.
            var d = SignalDriver.Create(selectionMode: FactionSelectionMode.Linear, fireAndIce: true);
            d.Start();
            Assert.Equal(ActionType.ChoseFaction, d.Game.RoundDescription.ActionToComplete.Type);

            // Choosing the Ice Maidens leaves a colour choice open: the reply type becomes
            // FieldColorReply and the turn cannot end yet. ChooseFactions checks WaitingForEndTurn
            // for exactly this case.
            d.Send(new RequestCompleteChooseFactionSignal(FactionType.IceMaidens, d.Id));
            Assert.Equal(ReplyType.FieldColorReply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseColorSignal(FieldColor.Lake, d.Id));
            d.EndTurn();
            Assert.Equal(d.Seat(1).Id, d.Current);
            // The Witches need no colour, so their turn can be ended straight after the faction
            // answer.
            d.Send(new RequestCompleteChooseFactionSignal(FactionType.Witches, d.Id));
            d.EndTurn();

            Assert.Equal(GamePhases.FirstBuildingPlacement, d.Game.GamePhase);
            Assert.Equal((FactionType.IceMaidens, FactionType.Witches), (d.Seat(0).Faction, d.Seat(1).Faction));
            // Lake becomes the colour behind Ice, and Ice itself joins the reserved colours.
            Assert.Equal(FieldColor.Lake, d.Game.ColorToIce);
            Assert.Contains(FieldColor.Ice, d.Game.ReservedColors);

            d.FinishSetup();

            Assert.Equal(GamePhases.Action, d.Game.GamePhase);
            Assert.All(d.Seat(0).OwnedFields, id => Assert.Equal(FieldColor.Ice, d.Game.Map.FieldsAsList[id].Color));
            // FinishSetup answered the miracle choice with the first miracle. Only the Ice Maidens
            // claim one, so only they were asked.
            Assert.Equal(new[] { d.Game.AllMiracles.Keys.First() }, d.Seat(0).ClaimedMiracles);
            Assert.Empty(d.Seat(1).ClaimedMiracles);
            // The first three messages are faction, colour and faction. Ending turns adds nothing
            // in between.
            Assert.Collection(d.Sent.Take(3),
                m => Assert.Equal(FactionType.IceMaidens, Assert.IsType<RequestCompleteChooseFactionMessage>(m).FactionType),
                m => Assert.Equal(FieldColor.Lake, Assert.IsType<RequestCompleteChooseColorMessage>(m).FieldColor),
                m => Assert.Equal(FactionType.Witches, Assert.IsType<RequestCompleteChooseFactionMessage>(m).FactionType));
        }

        [Fact]
        public void DefinedFactionsLetTheDragonlordsChooseTheVolcanoColourFirst()
        {
            // Random selection by default, but SetDefinedFactions assigns the factions directly
            // and passes an empty colour map.
            var d = SignalDriver.Create(fireAndIce: true);
            var (nomads, dragonlords) = (d.Seat(0), d.Seat(1));

            GameLogicController.SetDefinedFactions(d.Game, new Dictionary<Guid, FactionType> { { nomads.Id, FactionType.Nomads }, { dragonlords.Id, FactionType.Dragonlords } },
                new Dictionary<Guid, FieldColor>(), d.Mm);

            // The Dragonlords move the game into a volcano-colour phase and take the turn, even
            // though they hold the second seat.
            Assert.Equal(GamePhases.VulcanCultureColorPicking, d.Game.GamePhase);
            Assert.Equal(dragonlords.Id, d.Current);
            Assert.Equal(ActionType.SetVulcanColor, d.Game.RoundDescription.ActionToComplete.Type);
            // Swamp is answered and becomes ColorToVolcano once the turn ends.
            d.Send(new RequestCompleteChooseColorSignal(FieldColor.Swamp, d.Id));
            d.EndTurn();

            Assert.Equal(FieldColor.Swamp, d.Game.ColorToVolcano);
            Assert.Equal(GamePhases.FirstBuildingPlacement, d.Game.GamePhase);

            d.FinishSetup();

            Assert.Equal(GamePhases.Action, d.Game.GamePhase);
            // After setup the Nomads own three fields and the Dragonlords two.
            Assert.Equal(3, nomads.OwnedFields.Count);
            Assert.Equal(2, dragonlords.OwnedFields.Count);
            // As with the Yetis, fields placed through ColorToVolcano read as Volcano afterwards.
            Assert.All(dragonlords.OwnedFields, id => Assert.Equal(FieldColor.Volcano, d.Game.Map.FieldsAsList[id].Color));
            // The Swamp answer is the first message sent, so SetDefinedFactions put no message
            // ahead of it.
            Assert.Equal(FieldColor.Swamp, Assert.IsType<RequestCompleteChooseColorMessage>(d.Sent[0]).FieldColor);
        }

        // Requests in the action phase

        [Fact]
        public void TerraformAndBuildAsksForTheFieldTheColourAndTheHouse()
        {
            // With seed 1 and this order the Witches hold the first seat and the first turn, and
            // every action test below starts from that state.
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // Takes the first Mountain field that is open and in the Witches' range, which is the
            // field to turn into Forest.
            var field = d.Game.Map.FieldsAsList[witches.OpenFieldsInRange.First(id => d.Game.Map.FieldsAsList[id].Color == FieldColor.Mountain)];
            // Snapshot before the signals, so the cost is checked as a difference: workers fall by
            // three plus one, and coins fall by two.
            var (workers, coins) = (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin));
            d.ForgetSent();

            // Terraform asks for three answers in turn, and each step switches the reply type:
            // first an integer for the field, then the target colour, then a boolean for building
            // on it.
            d.Send(new RequestTerraformSignal(d.Id));
            Assert.Equal(ReplyType.IntegerReply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseIntegerSignal(field.Id, d.Id));
            Assert.Equal(ReplyType.FieldColorReply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseColorSignal(FieldColor.Forest, d.Id));
            Assert.Equal(ReplyType.BoolReply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseBooleanSignal(true, d.Id));

            // The field changes colour and receives a Witches house in one job.
            Assert.Equal((FieldColor.Forest, BuildingType.House, witches.Id), (field.Color, field.Building, field.Owner));
            Assert.Contains(field.Id, witches.OwnedFields);
            // Two first houses plus the new one make three.
            Assert.Equal(3, Has(witches, RessourceType.Houses));
            Assert.Equal(workers - 3 - 1, Has(witches, RessourceType.Worker));
            Assert.Equal(coins - 2, Has(witches, RessourceType.Coin));
            // The whole job uses the turn's single action, so only EndTurn is accepted afterwards.
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            // The manager echoes each signal as its matching message in the same order, and the
            // answers carry the chosen field, colour and boolean.
            Assert.Collection(d.Sent,
                m => Assert.Equal(witches.Id, Assert.IsType<RequestTerraformMessage>(m).PlayerId),
                m => Assert.Equal(field.Id, Assert.IsType<RequestCompleteChooseIntegerMessage>(m).Id),
                m => Assert.Equal(FieldColor.Forest, Assert.IsType<RequestCompleteChooseColorMessage>(m).FieldColor),
                m => Assert.True(Assert.IsType<RequestCompleteChooseBooleanMessage>(m).Boolean));
        }

        [Fact]
        public void UpgradeBuildingTurnsTheChosenHouseIntoATradehouse()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // The first owned field holds one of the two first houses.
            var house = d.Game.Map.FieldsAsList[witches.OwnedFields[0]];
            var (workers, coins) = (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin));
            d.ForgetSent();

            // The signal names the building type; the house to upgrade is then asked for as an
            // integer.
            d.Send(new RequestUpgradeBuildingSignal(d.Id, BuildingType.Tradehouse));
            Assert.Equal(ActionType.UpgradeBuilding, d.Game.RoundDescription.ActionToComplete.Type);
            d.Send(new RequestCompleteChooseIntegerSignal(house.Id, d.Id));

            Assert.Equal(BuildingType.Tradehouse, house.Building);
            // One house becomes a trading house, so Houses drops from two to one and Tradehouses
            // rises to one.
            Assert.Equal((1, 1), (Has(witches, RessourceType.Houses), Has(witches, RessourceType.Tradehouses)));
            Assert.Equal(workers - 2, Has(witches, RessourceType.Worker));
            // Coins fall by six in total, written as three plus three.
            Assert.Equal(coins - 3 - 3, Has(witches, RessourceType.Coin));
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Collection(d.Sent,
                m => Assert.Equal(BuildingType.Tradehouse, Assert.IsType<RequestUpgradeBuildingMessage>(m).BuildingType),
                m => Assert.Equal(house.Id, Assert.IsType<RequestCompleteChooseIntegerMessage>(m).Id));
        }

        [Fact]
        public void UpgradeShipRaisesTheShippingLevel()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            var (coins, priests, score) = (Has(witches, RessourceType.Coin), Has(witches, RessourceType.Priest), witches.Score);
            d.ForgetSent();

            d.Send(new RequestUpgradeShipSignal(d.Id));

            // The shipping level goes from 0 to 1.
            Assert.Equal(1, witches.CurrentBoat);
            // Expected cost and gain: four coins and one priest are paid, and the score rises by
            // two.
            Assert.Equal((coins - 4, priests - 1, score + 2), (Has(witches, RessourceType.Coin), Has(witches, RessourceType.Priest), witches.Score));
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(witches.Id, Assert.IsType<RequestUpgradeShipMessage>(Assert.Single(d.Sent)).PlayerId);
        }

        [Fact]
        public void UpgradeShovelLowersTheWorkersPerShovel()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            var (workers, coins, priests, score) = (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin), Has(witches, RessourceType.Priest), witches.Score);
            d.ForgetSent();

            d.Send(new RequestUpgradeShovelSignal(d.Id));

            // One upgrade lowers the workers per shovel to two. Workers, coins and a priest are
            // paid, and six points are gained.
            Assert.Equal(2, witches.ShovelWorkerCost);
            Assert.Equal((workers - 2, coins - 5, priests - 1, score + 6),
                (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin), Has(witches, RessourceType.Priest), witches.Score));
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(witches.Id, Assert.IsType<RequestUpgradeShovelMessage>(Assert.Single(d.Sent)).PlayerId);
        }

        [Fact]
        public void PlacePriestTakesTheFirstFreeSlotOfTheChosenCult()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            var priests = Has(witches, RessourceType.Priest);
            d.ForgetSent();

            // The cult is asked for as a resource, so the reply type is RessourceReply.
            d.Send(new RequestPlacePriestSignal(d.Id));
            Assert.Equal(ReplyType.RessourceReply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseRessourceSignal(RessourceType.CultFire, d.Id));

            // Placing a priest fills slot 0 of the fire cult and moves the Witches to 3 on that
            // track.
            Assert.Equal(witches.Id, d.Game.FirePriestSlots[0].Owner);
            Assert.Equal(3, Has(witches, RessourceType.CultFire));
            Assert.Equal(priests - 1, Has(witches, RessourceType.Priest));
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Collection(d.Sent,
                m => Assert.IsType<RequestPlacePriestMessage>(m),
                m => Assert.Equal(RessourceType.CultFire, Assert.IsType<RequestCompleteChooseRessourceMessage>(m).ChosenRessource));
        }

        [Fact]
        public void SpendPriestMovesOneStepOnTheChosenCult()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            var (priests, water) = (Has(witches, RessourceType.Priest), Has(witches, RessourceType.CultWater));
            d.ForgetSent();

            // Spending a priest also asks for a cult but moves only one step and takes no slot,
            // which the water-slot check below confirms.
            d.Send(new RequestSpendPriestSignal(d.Id));
            d.Send(new RequestCompleteChooseRessourceSignal(RessourceType.CultWater, d.Id));

            Assert.Equal(water + 1, Has(witches, RessourceType.CultWater));
            Assert.Equal(priests - 1, Has(witches, RessourceType.Priest));
            Assert.All(d.Game.WaterPriestSlots, slot => Assert.Equal(Guid.Empty, slot.Owner));
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Collection(d.Sent,
                m => Assert.IsType<RequestSpendPriestMessage>(m),
                m => Assert.Equal(RessourceType.CultWater, Assert.IsType<RequestCompleteChooseRessourceMessage>(m).ChosenRessource));
        }

        [Fact]
        public void PowerActionPaysPowerAndIsTakenForTheRound()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // Exactly three power in the third bowl, which the asserts below show power action 1
            // spends in full.
            Give(witches, (RessourceType.ManaPool3, 3));
            var (bowl1, priests) = (Has(witches, RessourceType.ManaPool1), Has(witches, RessourceType.Priest));
            d.ForgetSent();

            d.Send(new RequestPowerActionSignal(d.Id, 1));

            // Spent power goes back to the first bowl: three leave the third bowl and three arrive
            // in the first.
            Assert.Equal((0, bowl1 + 3), (Has(witches, RessourceType.ManaPool3), Has(witches, RessourceType.ManaPool1)));
            // Power action 1 gives one priest.
            Assert.Equal(priests + 1, Has(witches, RessourceType.Priest));
            // The action is marked as taken until the end of the round, which frees it again.
            Assert.True(d.Game.PowerActions[1].Exhausted);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(1, Assert.IsType<RequestPowerActionMessage>(Assert.Single(d.Sent)).ActionIndex);
        }

        [Fact]
        public void BlockPowerActionPaysAndTakesTheActionWithoutItsEffect()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // Four power, the amount the block below moves. The expected array is every resource
            // unchanged except those four, which move from the third bowl to the first.
            Give(witches, (RessourceType.ManaPool3, 4));
            var expected = witches.Ressources.ToArray();
            expected[(int)RessourceType.ManaPool3] -= 4;
            expected[(int)RessourceType.ManaPool1] += 4;
            d.ForgetSent();

            d.Send(new RequestBlockPowerActionSignal(d.Id, 2));

            Assert.True(d.Game.PowerActions[2].Exhausted);
            // Blocking pays the cost but applies none of the action's effect, so no other resource
            // moves.
            Assert.Equal(expected, witches.Ressources);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            var message = Assert.IsType<RequestBlockPowerActionMessage>(Assert.Single(d.Sent));
            Assert.Equal((witches.Id, 2), (message.PlayerId, message.ActionIndex));
        }

        [Fact]
        public void ExchangeActionNeedsNoTurnAndKeepsTheTurnOpen()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // The ship upgrade first uses the turn's action, so the exchange is tested while
            // EndTurn is awaited.
            d.Send(new RequestUpgradeShipSignal(d.Id));
            var (workers, coins) = (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin));
            d.ForgetSent();

            // Exchange 5 turns one worker into one coin.
            d.Send(new RequestExchangeActionSignal(d.Id, 5));

            Assert.Equal((workers - 1, coins + 1), (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin)));
            // The exchange neither ends nor passes the turn.
            Assert.Equal(witches.Id, d.Current);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(5, Assert.IsType<RequestExchangeActionMessage>(Assert.Single(d.Sent)).ActionIndex);
        }

        [Fact]
        public void RiverwalkersExchangeTurnsPowerIntoANewColourToBuildOn()
        {
            var d = SignalDriver.InActionPhase(FactionType.Riverwalkers, FactionType.Witches);
            var riverwalkers = d.CurrentPlayer;
            // Five power in the third bowl, the amount this exchange spends.
            Give(riverwalkers, (RessourceType.ManaPool3, 5));
            var (bowl1, coins) = (Has(riverwalkers, RessourceType.ManaPool1), Has(riverwalkers, RessourceType.Coin));
            d.ForgetSent();

            // Lake is requested, and the faction gains the ability to build on Lake.
            d.Send(new RequestRiverwalkerExchangeActionSignal(FieldColor.Lake, d.Id));

            Assert.Contains(SpecialAbility.CanBuildOnLake, riverwalkers.SpecialAbilities);
            Assert.Equal((0, bowl1 + 5), (Has(riverwalkers, RessourceType.ManaPool3), Has(riverwalkers, RessourceType.ManaPool1)));
            // Besides the five power, one coin is paid.
            Assert.Equal(coins - 1, Has(riverwalkers, RessourceType.Coin));
            // The exchange uses no action: the turn stays open for a real action.
            Assert.False(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(FieldColor.Lake, Assert.IsType<RequestRequestRiverwalkerExchangeActionMessage>(Assert.Single(d.Sent)).FieldColor);
        }

        [Fact]
        public void SpecialActionOfAScrollIsUsedOncePerRound()
        {
            // Seed 7 gives the Witches a scroll with one additional action, an
            // EarnChosenCultAction at index 0. The test depends on this seed.
            var d = SignalDriver.InActionPhase(7, FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            var scrollAction = Assert.IsType<EarnChosenCultAction>(Assert.Single(witches.AdditionalActions));
            var air = Has(witches, RessourceType.CultAir);
            d.ForgetSent();

            // The index refers to the player's AdditionalActions list, and the cult is then asked
            // for as a resource.
            d.Send(new RequestSpecialActionSignal(d.Id, 0));
            Assert.Equal(ReplyType.RessourceReply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseRessourceSignal(RessourceType.CultAir, d.Id));

            Assert.Equal(air + 1, Has(witches, RessourceType.CultAir));
            // A scroll action is exhausted after one use, until the round ends.
            Assert.True(scrollAction.Exhausted);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Collection(d.Sent,
                m => Assert.Equal(0, Assert.IsType<RequestSpecialActionMessage>(m).ActionIndex),
                m => Assert.Equal(RessourceType.CultAir, Assert.IsType<RequestCompleteChooseRessourceMessage>(m).ChosenRessource));
        }

        [Fact]
        public void FactionActionOfTheEngineersBuildsABridgeAgainAndAgain()
        {
            var d = SignalDriver.InActionPhase(FactionType.Engineers, FactionType.Witches);
            var engineers = d.CurrentPlayer;
            // The faction action sits somewhere in AdditionalActions, so its index is looked up by
            // marker instead of assumed.
            var index = engineers.AdditionalActions.FindIndex(a => a.Marker == MarkerType.FactionAction);
            // The first owned field with at least one bridge spot; its first bridge id is the
            // other end.
            var from = d.Game.Map.FieldsAsList[engineers.OwnedFields.First(id => d.Game.Map.FieldsAsList[id].BridgesIds.Count > 0)];
            var to = d.Game.Map.FieldsAsList[from.BridgesIds[0]];
            var (bridges, workers) = (Has(engineers, RessourceType.Bridge), Has(engineers, RessourceType.Worker));
            d.ForgetSent();

            d.Send(new RequestSpecialActionSignal(d.Id, index));
            // A bridge needs two field ids, which come in one Integer2Reply answer.
            Assert.Equal(ReplyType.Integer2Reply, d.Game.RoundDescription.ReplyType);
            d.Send(new RequestCompleteChooseInteger2Signal(from.Id, to.Id, d.Id));

            // The bridge unlocks the crossing in both directions.
            Assert.False(from.Locked[to.Id] || to.Locked[from.Id]);
            // Each bridge costs one bridge piece and two workers.
            Assert.Equal((bridges - 1, workers - 2), (Has(engineers, RessourceType.Bridge), Has(engineers, RessourceType.Worker)));
            // Unlike the scroll action, the faction action is not exhausted, so it can be used
            // again in the same round.
            Assert.False(engineers.AdditionalActions[index].Exhausted);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Collection(d.Sent,
                m => Assert.Equal(index, Assert.IsType<RequestSpecialActionMessage>(m).ActionIndex),
                m =>
                {
                    var answer = Assert.IsType<RequestCompleteChooseInteger2Message>(m);
                    Assert.Equal((from.Id, to.Id), (answer.ChosenInteger1, answer.ChosenInteger2));
                });
        }

        [Fact]
        public void PassReturnsTheScrollTakesAnotherAndLeavesTheRound()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            var oldScroll = witches.CurrentRoundScrollIndex;
            // Read before passing, while the old scroll still counts as owned, so this is the
            // scroll the Witches will take.
            var newScroll = d.FreeScroll;
            d.ForgetSent();

            d.Send(new RequestPassSignal(d.Id));
            // Passing asks for a scroll exchange before the turn can end.
            Assert.Equal(ActionType.ExchangeRoundScroll, d.Game.RoundDescription.ActionToComplete.Type);
            d.Send(new RequestCompleteChooseIntegerSignal(newScroll, d.Id));

            Assert.True(witches.HasPassed);
            // PassOrder records the Witches as the first to pass.
            Assert.Equal(new[] { witches.Id }, d.Game.PassOrder);
            // The old scroll is freed and keeps the Witches as its previous owner.
            Assert.Equal((Guid.Empty, witches.Id), (d.Game.RoundScrolls[oldScroll].CurrentOwner, d.Game.RoundScrolls[oldScroll].PreviousOwner));
            Assert.Equal((newScroll, witches.Id), (witches.CurrentRoundScrollIndex, d.Game.RoundScrolls[newScroll].CurrentOwner));
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Collection(d.Sent,
                m => Assert.Equal(witches.Id, Assert.IsType<RequestPassMessage>(m).PlayerId),
                m => Assert.Equal(newScroll, Assert.IsType<RequestCompleteChooseIntegerMessage>(m).Id));
        }

        [Fact]
        public void EndTurnHandsTheTurnAndTheClockToTheNextSeat()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));
            // The ship upgrade uses the action first, so that EndTurn is accepted.
            d.Send(new RequestUpgradeShipSignal(d.Id));
            d.ForgetSent();

            // Ends the turn by naming the seat explicitly instead of using Current.
            d.EndTurn(witches.Id);

            Assert.False(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(halflings.Id, d.Current);
            // The seat that ended its turn gets no deadline (MaxValue). The next seat's deadline
            // is expected within five minutes of now.
            Assert.Equal(DateTime.MaxValue, d.Game.MetaGameInfos.PlayerDueTimes[witches.Id]);
            Assert.InRange(d.Game.MetaGameInfos.PlayerDueTimes[halflings.Id], DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5));
            // Ending a turn echoes no message.
            Assert.Empty(d.Sent);
        }

        [Fact]
        public void PowerPreferencesAreSetForTheSeatWhoseTurnItIs()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            d.ForgetSent();

            // The maximum power is followed by seven flags. The asserts pair them in order with
            // shapeshifters, cultists, manual power, then the air, fire, earth and water ten
            // rejections.
            d.Send(new RequestSetPowerPreferencesSignal(d.Id, 3, true, false, true, true, false, true, false));

            Assert.Equal((3, true, false, true), (witches.ScoreSacrificeForPower, witches.RejectPowerFromShapeshifters, witches.RejectPowerFromCultist, witches.ManualPower));
            Assert.Equal((true, false, true, false), (witches.RejectAir10, witches.RejectFire10, witches.RejectEarth10, witches.RejectWater10));
            // Setting preferences does not use the turn.
            Assert.False(d.Game.RoundDescription.WaitingForEndTurn);
            var message = Assert.IsType<RequestSetPowerPreferencesMessage>(Assert.Single(d.Sent));
            // The message carries the maximum and the block flags, of which air and earth are
            // checked.
            Assert.Equal((3, true, true), (message.Maxpower, message.BlockAir, message.BlockEarth));
        }

        // Rounds and the end

        [Fact]
        public void IncomeStartsTheNextRoundWithTheBuildingsAndScrollsIncome()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.Seat(0);
            // The Witches pass first. The Halflings then pass and pick a scroll without ending
            // their turn, so the resources can be read before income.
            d.Pass();
            d.Send(new RequestPassSignal(d.Id));
            d.Send(new RequestCompleteChooseIntegerSignal(d.FreeScroll, d.Id));
            var (workers, coins) = (Has(witches, RessourceType.Worker), Has(witches, RessourceType.Coin));
            // Expected scroll coins after income: each scroll still unowned at this point gains
            // one coin, and owned scrolls keep their count.
            var bonus = d.Game.RoundScrolls.Select(s => s.BonusCoins + (s.CurrentOwner == Guid.Empty ? 1 : 0)).ToArray();

            // Ending the last seat's turn ends the round and starts the next one with income.
            d.EndTurn();

            // the Witches' two houses bring three workers, the scroll they took on passing six coins
            Assert.Equal((GamePhases.Action, 1), (d.Game.GamePhase, d.Game.RoundIndex));
            Assert.Equal(workers + 3, Has(witches, RessourceType.Worker));
            Assert.Equal(coins + 6, Has(witches, RessourceType.Coin));
            Assert.Equal(bonus, d.Game.RoundScrolls.Select(s => s.BonusCoins));
            // Every seat's passed flag is cleared for the new round.
            Assert.DoesNotContain(d.Game.Players.Values, p => p.HasPassed);
        }

        [Fact]
        public void EndOfRoundOrdersTheSeatsByPassingAndFreesThePowerActions()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));
            // Three power lets the Witches take power action 1. The Halflings then pass first, and
            // the Witches pass last.
            Give(witches, (RessourceType.ManaPool3, 3));
            d.Send(new RequestPowerActionSignal(d.Id, 1));
            d.EndTurn();
            d.Pass();
            // The action stays taken while the round runs.
            Assert.True(d.Game.PowerActions[1].Exhausted);

            d.Pass();

            Assert.Equal(1, d.Game.RoundIndex);
            // In the new round the seats play in the order they passed: the Halflings first.
            Assert.Equal(new[] { halflings.Id, witches.Id }, d.Game.PlayerOrder);
            // The pass order is emptied for the new round.
            Assert.Empty(d.Game.PassOrder);
            Assert.Equal(halflings.Id, d.Current);
            Assert.DoesNotContain(d.Game.PowerActions, a => a.Exhausted);
        }

        [Fact]
        public void IceMaidensWithTheirStrongholdScoreThreePerTempleAtTheEndOfARound()
        {
            var d = SignalDriver.InActionPhase(FactionType.IceMaidens, FactionType.Witches);
            var iceMaidens = d.Seat(0);
            // Counts are set directly: one stronghold, two temples and one trading house.
            Give(iceMaidens, (RessourceType.Castles, 1), (RessourceType.Temples, 2), (RessourceType.Tradehouses, 1));
            // The Ice Maidens pass first, and the score is read after their pass so that only the
            // round-end scoring is measured.
            d.Pass();
            var score = iceMaidens.Score;

            d.Pass();

            // Two temples at three each give six, and the trading house adds nothing.
            Assert.Equal(score + 6, iceMaidens.Score);
        }

        [Fact]
        public void CultIncomeFromSeveralSourcesIsAddedTogetherSoThatARejectedTenComesLast()
        {
            // The Witches sit second here. They stand at nine on fire and water, hold one key, and
            // reject a tenth fire step.
            var d = SignalDriver.InActionPhase(FactionType.Halflings, FactionType.Witches);
            var witches = d.Seat(1);
            Give(witches, (RessourceType.CultFire, 9), (RessourceType.CultWater, 9), (RessourceType.Key, 1));
            witches.RejectFire10 = true;
            foreach (var cult in new[] { RessourceType.CultFire, RessourceType.CultWater })
            {
                // Two extra income sources, each worth one step on fire or water.
                witches.AdditionalIncomeActions.Add(new EarnRessourceAction { RessourceDict = new Dictionary<RessourceType, int> { { cult, 1 } } });
            }

            d.PassRound();

            // Water reaches ten and uses up the key, while fire stays at nine because its ten is
            // rejected.
            Assert.Equal((9, 10, 0), (Has(witches, RessourceType.CultFire), Has(witches, RessourceType.CultWater), Has(witches, RessourceType.Key)));
        }

        /// <summary>
        /// An optional offer wrapping AddPlacementSpecialAbilityAction, meaning the choice of a new
        /// colour to build on.
        /// </summary>
        private static bool IsPlacement(TXMActionBase action) => action is OptionalAction optional && optional.Action is AddPlacementSpecialAbilityAction;

        [Fact]
        public void RiverwalkersMayTurnEachPriestOfTheirIncomeIntoAColour()
        {
            var d = SignalDriver.InActionPhase(FactionType.Riverwalkers, FactionType.Witches);
            var riverwalkers = d.Seat(0);
            // Three temples raise the Riverwalkers' priest income for the round end.
            Give(riverwalkers, (RessourceType.Temples, 3));

            d.PassRound();

            // After the round, one colour offer awaits an answer, and exactly one more is queued
            // behind it.
            Assert.True(IsPlacement(d.Game.RoundDescription.ActionToComplete));
            Assert.Single(d.Game.RoundDescription.EnqueuedActions, IsPlacement);
        }

        [Fact]
        public void RiverwalkersWithEveryColourEndTheirOwnTurnAfterAnIncomePriest()
        {
            var d = SignalDriver.InActionPhase(FactionType.Riverwalkers, FactionType.Witches);
            var riverwalkers = d.Seat(0);
            Give(riverwalkers, (RessourceType.Temples, 1));
            // The first six ability values are added as colours already owned, so no colour is
            // left to offer.
            riverwalkers.SpecialAbilities.AddRange(Enumerable.Range(0, 6).Cast<SpecialAbility>());

            d.PassRound();

            // No offer is made. Instead, the Riverwalkers hold the turn with EndTurn awaited.
            Assert.Equal((riverwalkers.Id, true), (d.Current, d.Game.RoundDescription.WaitingForEndTurn));
        }

        [Fact]
        public void RiverwalkersGetTheEndOfRoundPriestsBeyondTheColoursLeft()
        {
            // seed 8: the first round ends with a priest for every four steps on the Water cult
            var d = SignalDriver.InActionPhase(8, FactionType.Riverwalkers, FactionType.Witches);
            var riverwalkers = d.Seat(0);
            // Eight water steps give two priests at four steps each.
            Give(riverwalkers, (RessourceType.CultWater, 8));
            // Five colours are already owned, so only one colour is left to offer.
            riverwalkers.SpecialAbilities.AddRange(Enumerable.Range(0, 5).Cast<SpecialAbility>());
            d.Pass();

            d.Pass();

            Assert.True(IsPlacement(d.Game.RoundDescription.ActionToComplete));
            // The asserts expect the colour offer pending, one priest in hand, and PriestsLeft at
            // zero.
            Assert.Equal((1, 0), (Has(riverwalkers, RessourceType.Priest), Has(riverwalkers, RessourceType.PriestsLeft)));
        }

        [Fact]
        public void FinalScoringCountsCultsAreaResourcesAndTheFireAndIceScoring()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));
            // Five whole rounds bring the game to round index 5, the last of its six rounds.
            for (int round = 0; round < 5; round++)
            {
                d.PassRound();
            }
            Assert.Equal((GamePhases.Action, 5), (d.Game.GamePhase, d.Game.RoundIndex));
            // Switched to BiggestDistance so that FIAreaScore is computed for this game.
            d.Game.AdditionalScoringType = AdditionalScoringType.BiggestDistance;
            // Builds a Witches house on an empty, non-river neighbour of their first field,
            // enlarging their connected area.
            var neighbor = d.Game.Map.FieldsAsList[witches.OwnedFields[0]].NeighborIds
                .Select(id => d.Game.Map.FieldsAsList[id]).First(f => f.Owner == Guid.Empty && f.Color != FieldColor.River);
            (neighbor.Owner, neighbor.Building) = (witches.Id, BuildingType.House);
            witches.OwnedFields.Add(neighbor.Id);
            // Cults and leftover resources are set outright so that every score below follows from
            // known numbers.
            Give(witches, (RessourceType.CultFire, 5), (RessourceType.CultWater, 2), (RessourceType.CultEarth, 0), (RessourceType.CultAir, 0),
                (RessourceType.Coin, 7), (RessourceType.Worker, 2), (RessourceType.Priest, 0), (RessourceType.ManaPool2, 0), (RessourceType.ManaPool3, 0));
            Give(halflings, (RessourceType.CultFire, 3), (RessourceType.CultWater, 2), (RessourceType.CultEarth, 0), (RessourceType.CultAir, 1),
                (RessourceType.Coin, 6), (RessourceType.Worker, 1), (RessourceType.Priest, 1), (RessourceType.ManaPool2, 4), (RessourceType.ManaPool3, 3));

            // Ending the last round runs the final scoring and ends the game.
            d.PassRound();

            Assert.True(d.Game.MetaGameInfos.GameEnded);
            Assert.Equal(GamePhases.End, d.Game.GamePhase);
            // Fire 5 against 3 gives the Witches 8 and the Halflings 4. Water ties at 2, so 8 and
            // 4 are split to 6 each. Nobody is on earth, so it scores 0. Only the Halflings are on
            // air, and they get 8.
            Assert.Equal((8, 6, 0, 0), (witches.ScoreDetail.CultScores[RessourceType.CultFire], witches.ScoreDetail.CultScores[RessourceType.CultWater],
                witches.ScoreDetail.CultScores[RessourceType.CultEarth], witches.ScoreDetail.CultScores[RessourceType.CultAir]));
            Assert.Equal((4, 6, 0, 8), (halflings.ScoreDetail.CultScores[RessourceType.CultFire], halflings.ScoreDetail.CultScores[RessourceType.CultWater],
                halflings.ScoreDetail.CultScores[RessourceType.CultEarth], halflings.ScoreDetail.CultScores[RessourceType.CultAir]));
            // The rankings list every seat that shares a place; for water, both seats share first.
            Assert.Equal(new[] { witches.Id }, d.Game.FireRankings[0]);
            Assert.Equal(new[] { witches.Id, halflings.Id }.OrderBy(id => id), d.Game.WaterRankings[0].OrderBy(id => id));
            // The larger connected area scores 18 and the other 12.
            Assert.Equal((18, 12), (witches.ScoreDetail.AreaScore, halflings.ScoreDetail.AreaScore));
            // The expected resource scores are 3 for the Witches (seven coins, two workers,
            // everything else zeroed) and 4 for the Halflings.
            Assert.Equal((3, 4), (witches.ScoreDetail.RessourceScore, halflings.ScoreDetail.RessourceScore));
            // Only the Witches score the Fire and Ice area, and AdditionalRankings puts them alone
            // first.
            Assert.Equal((18, 0), (witches.ScoreDetail.FIAreaScore, halflings.ScoreDetail.FIAreaScore));
            Assert.Equal(new[] { witches.Id }, d.Game.AdditionalRankings[0]);
            // TotalScore is the running score plus every part of the breakdown.
            Assert.All(new[] { witches, halflings }, p => Assert.Equal(p.Score + p.ScoreDetail.AreaScore + p.ScoreDetail.RessourceScore + p.ScoreDetail.FIAreaScore
                + p.ScoreDetail.CultScores.Values.Sum(), p.ScoreDetail.TotalScore));
            var (winner, loser) = witches.ScoreDetail.TotalScore > halflings.ScoreDetail.TotalScore ? (witches, halflings) : (halflings, witches);
            // Higher totals get higher rank values: with two seats the winner is 1 and the loser
            // 0.
            Assert.Equal((1, 0), (d.Game.MetaGameInfos.PlayerIdRankDictionary[winner.Id], d.Game.MetaGameInfos.PlayerIdRankDictionary[loser.Id]));
            // After the end, GetCurrentGamePosition returns the final ranks.
            Assert.Equal(d.Game.MetaGameInfos.PlayerIdRankDictionary, d.Gl.GetCurrentGamePosition(d.Game));
        }

        [Fact]
        public void GetCurrentGamePositionRanksTheProvisionalScore()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));
            // Eighty points give the Halflings the lead in the provisional total.
            halflings.Score = 80;

            var position = d.Gl.GetCurrentGamePosition(d.Game);

            // The position ranks the running totals the same way, 0 for behind and 1 for ahead,
            // without ending the game.
            Assert.Equal((0, 1), (position[witches.Id], position[halflings.Id]));
            Assert.True(halflings.ScoreDetail.TotalScore > witches.ScoreDetail.TotalScore);
            Assert.False(d.Game.MetaGameInfos.GameEnded);
            Assert.Equal(GamePhases.Action, d.Game.GamePhase);
        }

        // Surrender, time-out and AI takeover

        [Fact]
        public void SurrenderOnTheServerEndsAGameWithOneHumanLeft()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));

            // The surrendering seat becomes an AI with manual power, drops out, and gets the AI
            // picture. With only one human left, the game ends and both ranks are assigned.
            d.Gl.SurrenderExecuteOnServer(d.Game, halflings.Id, d.Mm);

            Assert.True(halflings.IsAI && halflings.DroppedOut && halflings.ManualPower);
            Assert.Equal("ai_0", halflings.ImageUrl);
            Assert.False(witches.IsAI);
            Assert.True(d.Game.MetaGameInfos.GameEnded);
            Assert.Equal(new[] { 0, 1 }, d.Game.MetaGameInfos.PlayerIdRankDictionary.Values.OrderBy(rank => rank));
        }

        [Fact]
        public void SurrenderOfTheLastHumanEndsTheGameWithTheScore()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));

            // The static Surrender turns the Witches over to the AI but leaves the game running
            // while a human seat remains.
            GameLogicController.Surrender(d.Game, witches.Id, d.Mm);
            Assert.True(witches.IsAI && witches.DroppedOut);
            Assert.False(d.Game.MetaGameInfos.GameEnded);

            // Once the last human surrenders, the game ends with the full final scoring.
            GameLogicController.Surrender(d.Game, halflings.Id, d.Mm);

            Assert.True(d.Game.MetaGameInfos.GameEnded);
            Assert.Equal(GamePhases.End, d.Game.GamePhase);
            Assert.All(d.Game.Players.Values, p => Assert.Equal(p.Score + p.ScoreDetail.AreaScore + p.ScoreDetail.RessourceScore + p.ScoreDetail.FIAreaScore
                + p.ScoreDetail.CultScores.Values.Sum(), p.ScoreDetail.TotalScore));
        }

        [Fact]
        public void TimeOutHandsTheCurrentSeatToTheAiAndEndsItsTurn()
        {
            // Three seats, so two human seats remain after the time-out, and the game is expected
            // to go on.
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings, FactionType.Engineers);
            var (witches, halflings) = (d.Seat(0), d.Seat(1));
            // The Witches use their action, so their turn awaits EndTurn when the time runs out.
            d.Send(new RequestUpgradeShipSignal(d.Id));

            // The Halflings' id is passed, yet the asserts expect the Witches, the current seat,
            // to become the AI.
            d.Gl.InteractWithGameBecauseOfDueTimeExecuteOnServer(d.Game, halflings.Id, d.Mm);

            Assert.True(witches.IsAI && witches.DroppedOut);
            Assert.False(halflings.IsAI);
            // The Witches' turn has been ended for them, and the Halflings now play.
            Assert.False(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Equal(halflings.Id, d.Current);
            Assert.False(d.Game.MetaGameInfos.GameEnded);
        }

        [Fact]
        public void AiTakeOverLetsTheAiFinishTheSeat()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings, FactionType.Engineers);
            var engineers = d.Seat(2);
            // RunAi casts Mm.AI to ItxmAI, so an AI of that kind must be set before the loop.
            d.Mm.AI = new TXMTestAI();

            d.Gl.IAITakeOver(d.Game, engineers.Id, d.Mm);
            Assert.True(engineers.IsAI && engineers.DroppedOut);
            // AI seats are played by RunAi, and every human seat only passes, until the game ends.
            while (!d.Game.MetaGameInfos.GameEnded)
            {
                if (d.CurrentPlayer.IsAI)
                {
                    d.RunAi();
                }
                else
                {
                    d.Pass();
                }
            }

            Assert.Equal(3, d.Game.MetaGameInfos.PlayerIdRankDictionary.Count);
            // The AI is expected to have raised its ship, upgraded a building, and passed once in
            // each of the six rounds.
            Assert.True(engineers.CurrentBoat > 0);
            Assert.Contains(d.Sent.OfType<RequestUpgradeBuildingMessage>(), m => m.PlayerId == engineers.Id);
            Assert.Equal(6, d.Sent.OfType<RequestPassMessage>().Count(m => m.PlayerId == engineers.Id));
        }

        // Rules and error paths the jobs rest on

        public static TheoryData<object> ActionSignals => new TheoryData<object>
        {
            new RequestTerraformSignal(), new RequestUpgradeShipSignal(), new RequestUpgradeShovelSignal(), new RequestUpgradeBuildingSignal(Guid.Empty, BuildingType.Tradehouse),
            new RequestPlacePriestSignal(), new RequestSpendPriestSignal(), new RequestPowerActionSignal(Guid.Empty, 1), new RequestBlockPowerActionSignal(Guid.Empty, 2),
            new RequestSpecialActionSignal(Guid.Empty, 0), new RequestPassSignal()
        };

        /// <summary>
        /// These answers cover every reply type except an integer. Terraform waits for an integer,
        /// so each one is of the wrong type.
        /// </summary>
        public static TheoryData<object> AnswerSignals => new TheoryData<object>
        {
            new RequestCompleteChooseColorSignal(FieldColor.Forest, Guid.Empty), new RequestCompleteChooseInteger2Signal(1, 2, Guid.Empty),
            new RequestCompleteChooseBooleanSignal(true, Guid.Empty), new RequestCompleteChooseRessourceSignal(RessourceType.CultAir, Guid.Empty),
            new RequestCompleteChooseFactionSignal(FactionType.Auren, Guid.Empty)
        };

        /// <summary>
        /// These need no action and may be sent while the turn is open, but only by the current
        /// seat.
        /// </summary>
        public static TheoryData<object> AnytimeSignals => new TheoryData<object>
        {
            new RequestExchangeActionSignal(Guid.Empty, 5), new RequestRiverwalkerExchangeActionSignal(FieldColor.Lake, Guid.Empty),
            new RequestSetPowerPreferencesSignal(Guid.Empty, 1, true, true, true, true, true, true, true)
        };

        /// <summary>
        /// Runs over all three signal sets.
        /// </summary>
        [Theory]
        [MemberData(nameof(ActionSignals))]
        [MemberData(nameof(AnswerSignals))]
        [MemberData(nameof(AnytimeSignals))]
        public void SignalsFromASeatWhoseTurnItIsNotAreRefused(object signal)
        {
            // The Witches start a terraform, so their integer choice is still pending when the
            // Halflings send.
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var halflings = d.Seat(1);
            d.Send(new RequestTerraformSignal(d.Id));
            var before = halflings.Ressources.ToArray();
            d.ForgetSent();

            var refused = Assert.ThrowsAny<Exception>(() => d.Send(halflings.Id, signal));

            Assert.Contains("Wrong player", refused.Message);
            // Nothing reaches the Halflings: neither their resources nor their power preferences
            // change.
            Assert.Equal(before, halflings.Ressources);
            Assert.Equal(0, halflings.ScoreSacrificeForPower);
            // The Witches keep the turn, and the terraform choice is still pending.
            Assert.Equal((d.Seat(0).Id, ActionType.Terraform), (d.Current, d.Game.RoundDescription.ActionToComplete.Type));
            // A refused signal echoes no message.
            Assert.Empty(d.Sent);
        }

        [Theory]
        [MemberData(nameof(AnswerSignals))]
        public void AnswersOfAnotherReplyTypeThanTheChoiceAwaitsAreRefused(object signal)
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            d.Send(new RequestTerraformSignal(d.Id));
            d.ForgetSent();

            // The wrong answer is refused, and terraform still waits for the integer.
            var refused = Assert.ThrowsAny<Exception>(() => d.Send(signal));

            Assert.StartsWith("Wrong reply type", refused.Message);
            Assert.Equal((ActionType.Terraform, ReplyType.IntegerReply), (d.Game.RoundDescription.ActionToComplete.Type, d.Game.RoundDescription.ReplyType));
            Assert.Empty(d.Sent);
        }

        [Theory]
        [MemberData(nameof(ActionSignals))]
        public void ActionsWhileTheEndOfTheTurnIsAwaitedAreRefused(object signal)
        {
            // Seed 7 gives the Witches a scroll action at index 0, as the scroll test shows, so
            // the special-action case refers to an existing action.
            var d = SignalDriver.InActionPhase(7, FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // The ship upgrade uses the action, so every action signal must be refused with this
            // exact message.
            d.Send(new RequestUpgradeShipSignal(d.Id));
            var before = witches.Ressources.ToArray();
            d.ForgetSent();

            var refused = Assert.ThrowsAny<Exception>(() => d.Send(signal));

            Assert.Equal("Waiting for EndTurn Command", refused.Message);
            Assert.Equal(before, witches.Ressources);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);
            Assert.Empty(d.Sent);
        }

        [Fact]
        public void AShortfallIsPaidWithPowerFromTheThirdBowlWithoutItTheActionIsVoid()
        {
            var d = SignalDriver.InActionPhase(FactionType.Witches, FactionType.Halflings);
            var witches = d.CurrentPlayer;
            // Three coins and no power in bowls two or three: one coin short of the four a ship
            // upgrade costs.
            Give(witches, (RessourceType.Coin, 3), (RessourceType.ManaPool2, 0), (RessourceType.ManaPool3, 0));
            var before = witches.Ressources.ToArray();

            // The upgrade is voided without any payment, yet the turn still counts as used.
            d.Send(new RequestUpgradeShipSignal(d.Id));

            Assert.Equal(0, witches.CurrentBoat);
            Assert.Equal(before, witches.Ressources);
            Assert.True(d.Game.RoundDescription.WaitingForEndTurn);

            // The Witches end their turn, the Halflings pass, and the turn comes back to the
            // Witches in the same round.
            d.EndTurn();
            d.Pass();
            // One power in the third bowl covers the one-coin shortfall: coins and the third bowl
            // end at zero, and the first bowl gains one.
            Give(witches, (RessourceType.ManaPool3, 1));
            var bowl1 = Has(witches, RessourceType.ManaPool1);
            d.Send(new RequestUpgradeShipSignal(d.Id));

            Assert.Equal(1, witches.CurrentBoat);
            Assert.Equal((0, 0, bowl1 + 1), (Has(witches, RessourceType.Coin), Has(witches, RessourceType.ManaPool3), Has(witches, RessourceType.ManaPool1)));
        }

        [Fact]
        public void ExchangesAndTakenPowerActionsBeyondTheRulesAreRefused()
        {
            var d = SignalDriver.InActionPhase(FactionType.Riverwalkers, FactionType.Witches);
            var riverwalkers = d.CurrentPlayer;
            // No priests and no power in bowl two, and four power in bowl three, one fewer than
            // the Riverwalker exchange spent earlier.
            Give(riverwalkers, (RessourceType.Priest, 0), (RessourceType.ManaPool2, 0), (RessourceType.ManaPool3, 4));
            // Power action 1 is marked as taken directly, without taking it.
            d.Game.PowerActions[1].Exhausted = true;
            var before = riverwalkers.Ressources.ToArray();

            Assert.Equal("Can't do this exchange action", Assert.ThrowsAny<Exception>(() => d.Send(new RequestExchangeActionSignal(d.Id, 4))).Message);
            Assert.Equal("Can't do this exchange action", Assert.ThrowsAny<Exception>(() => d.Send(new RequestRiverwalkerExchangeActionSignal(FieldColor.Lake, d.Id))).Message);
            Assert.EndsWith("is already exhausted", Assert.ThrowsAny<Exception>(() => d.Send(new RequestPowerActionSignal(d.Id, 1))).Message);

            // Each refusal leaves the resources, the abilities and the open turn unchanged.
            Assert.Equal(before, riverwalkers.Ressources);
            Assert.DoesNotContain(SpecialAbility.CanBuildOnLake, riverwalkers.SpecialAbilities);
            Assert.False(d.Game.RoundDescription.WaitingForEndTurn);
        }
    }
}
