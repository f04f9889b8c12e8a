/*
 * Builds games through TestGame with a GameLogicController and checks the map model and
 * MapController's rules on them. The rules covered are board shape and symmetric links on every
 * map, reach through neighbours, shipping, bridges and teleport, terraform step counts, town
 * founding and area scoring. Most tests shape the board directly with Build, which only writes an
 * owner id and a building onto a field. They then call a static MapController method against that
 * board, so costs, actions and turn order play no part.
 */
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class MapTests
    {
        [Theory]
        [InlineData("Map1")]
        [InlineData("FireIce1")]
        [InlineData("FireIce2")]
        [InlineData("LoonLakes")]
        public void EveryMapGivesAGameABoardOnWhichItStarts(string mapName)
        {
            var gl = new GameLogicController();
            var game = TestGame.Create(gl, mapName, seats: 3, fireAndIce: true);
            var fields = game.Map.FieldsAsList;

            // Each field's Id must equal its index in FieldsAsList, which every later lookup such
            // as fields[n] relies on.
            Assert.InRange(fields.Count, 100, 117);
            Assert.All(fields, f => Assert.Equal(f, fields[f.Id]));
            // Neighbour lists must be symmetric: if n lists f's id, f lists n's id.
            Assert.All(fields, f => Assert.All(f.NeighborIds, n => Assert.Contains(f.Id, fields[n].NeighborIds)));
            // A bridge site is locked from both of its ends, and Locked is indexed by the id of
            // the other end.
            Assert.All(fields, f => Assert.All(f.BridgesIds, b => Assert.True(fields[b].Locked[f.Id] && f.Locked[b])));
            // Each bridge appears in the lists of both of its ends, so the sum is halved to count
            // bridges.
            Assert.InRange(fields.Sum(f => f.BridgesIds.Count) / 2, 1, 35);
            // Every colour below NUM_FIELD_COLORS must cover between 9 and 13 fields.
            Assert.All(Enumerable.Range(0, (int)FieldColor.NUM_FIELD_COLORS), c => Assert.InRange(game.Map.FieldIdsByColor[(FieldColor)c].Count, 9, 13));

            // No message manager is passed, yet the game must still reach first building placement
            // with a faction on every seat.
            gl.StartGame(game, null);

            Assert.Equal(GamePhases.FirstBuildingPlacement, game.GamePhase);
            Assert.All(game.Players.Values, p => Assert.NotEqual(FactionType.None, p.Faction));
        }

        /// <summary>
        /// Makes a fresh default game and gives its first player the Fields home colour plus a
        /// house on each listed field. The returned player owns those houses.
        /// </summary>
        private static (Game game, Player player) GameWithHouses(params int[] fieldIds)
        {
            var game = TestGame.Create(new GameLogicController());
            var player = game.Players.Values.First();
            player.Homefield = FieldColor.Fields;
            foreach (int id in fieldIds)
            {
                Build(game, player, id, BuildingType.House);
            }
            return (game, player);
        }

        /// <summary>
        /// Writes the owner and building straight onto the field, skipping costs, actions and town
        /// checks.
        /// </summary>
        private static void Build(Game game, Player player, int fieldId, BuildingType building)
        {
            game.Map.FieldsAsList[fieldId].Owner = player.Id;
            game.Map.FieldsAsList[fieldId].Building = building;
        }

        [Fact]
        public void ReachFollowsAdjacencyShippingAndBuiltBridges()
        {
            // A separate game supplies the layout, and its field ids are reused on the game that
            // GameWithHouses builds.
            var map = TestGame.Create(new GameLogicController()).Map;
            var bridgeEnd = map.FieldsAsList.First(f => f.BridgesIds.Count > 0);
            int partner = bridgeEnd.BridgesIds[0];
            var (game, player) = GameWithHouses(bridgeEnd.Id);
            var fields = game.Map.FieldsAsList;
            // Picks a land field that is not the bridge end, not its partner and not a neighbour,
            // but shares a river neighbour with the bridge end. It can therefore be reached only
            // by crossing one river field.
            int acrossOneRiver = fields.Where(f => f.Color != FieldColor.River && f.Id != bridgeEnd.Id && f.Id != partner && !bridgeEnd.NeighborIds.Contains(f.Id)
                && f.NeighborIds.Intersect(bridgeEnd.NeighborIds).Any(n => fields[n].Color == FieldColor.River)).Select(f => f.Id).First();

            // With no boat and every bridge locked, reach is exactly the non-river neighbours of
            // the single house.
            MapController.SetOpenFieldsInRange(game, player, false);
            Assert.Equal(bridgeEnd.NeighborIds.Where(n => fields[n].Color != FieldColor.River).OrderBy(n => n), player.OpenFieldsInRange.OrderBy(n => n));

            // Boat level 1 lets reach cross one river field to acrossOneRiver.
            player.CurrentBoat = 1;
            MapController.SetOpenFieldsInRange(game, player, false);
            Assert.Contains(acrossOneRiver, player.OpenFieldsInRange);

            player.CurrentBoat = 0;
            // Unlocking the bridge on the house's side makes the partner reachable without a boat.
            // With the boat reset to 0, the field across the river drops out again.
            fields[bridgeEnd.Id].Locked[partner] = false;
            MapController.SetOpenFieldsInRange(game, player, false);
            Assert.Contains(partner, player.OpenFieldsInRange);
            Assert.DoesNotContain(acrossOneRiver, player.OpenFieldsInRange);

            // With true, no field of the Fields colour, which is this player's home colour, stays
            // in the open set.
            MapController.SetOpenFieldsInRange(game, player, true);
            Assert.DoesNotContain(player.OpenFieldsInRange, id => fields[id].Color == FieldColor.Fields);
        }

        [Fact]
        public void TeleportReachesOnlyWhatShippingDoesNot()
        {
            var (game, player) = GameWithHouses(0);
            player.TeleportRange = 2;

            MapController.SetOpenFieldsInRange(game, player, false);

            Assert.NotEmpty(player.FieldsInTeleportRange);
            // Teleport targets never overlap the open fields and never include a direct neighbour
            // of the house on field 0.
            Assert.Empty(player.FieldsInTeleportRange.Intersect(player.OpenFieldsInRange));
            Assert.DoesNotContain(player.FieldsInTeleportRange, id => game.Map.FieldsAsList[id].NeighborIds.Contains(0));
        }

        [Fact]
        public void OwnBuildingsAreNoForeignNeighboursOfAnOpenField()
        {
            var (game, player) = GameWithHouses(0);

            // With only the player's own house on the board, no open field counts as having a
            // neighbour, yet some open fields still exist.
            Assert.False(MapController.AnyOpenFieldsWithNeighborsInRange(game, player));
            Assert.True(MapController.AnyOpenFieldsWithoutNeighborsInRange(game, player));
        }

        [Fact]
        public void TerraformStepsGoRoundTheWheel()
        {
            var game = TestGame.Create(new GameLogicController());
            // Ice steps depend on the colour set as ColorToIce, here Lake, so Lake to Ice costs 1.
            game.ColorToIce = FieldColor.Lake;

            Assert.Equal(0, MapController.GetTerraformSteps(FieldColor.Forest, FieldColor.Forest, game));
            Assert.Equal(1, MapController.GetTerraformSteps(FieldColor.Fields, FieldColor.Swamp, game));
            // Fields to Swamp and Desert to Fields cost 1 each, while Fields to Forest costs 3.
            Assert.Equal(3, MapController.GetTerraformSteps(FieldColor.Fields, FieldColor.Forest, game));
            Assert.Equal(1, MapController.GetTerraformSteps(FieldColor.Desert, FieldColor.Fields, game));
            Assert.Equal(1, MapController.GetTerraformSteps(FieldColor.Lake, FieldColor.Ice, game));
            Assert.Equal(2, MapController.GetTerraformSteps(FieldColor.Fields, FieldColor.Ice, game));
            // From a Lake field with the value 1, the expected best colour is Swamp, which the
            // asserts above place one step from Fields.
            Assert.Equal(FieldColor.Swamp, MapController.GetBestTerraformColor(game, new MapField { Color = FieldColor.Lake }, FieldColor.Fields, 1));
        }

        [Fact]
        public void ConnectedBuildingsWorthTheCityPowerCostFoundOneTown()
        {
            var map = TestGame.Create(new GameLogicController()).Map;
            // Ids of the top row, YCoordinate 0, in list order; the building cases below use them
            // as a connected chain.
            var row = map.FieldsAsList.Where(f => f.YCoordinate == 0).Select(f => f.Id).ToArray();
            var (game, player) = GameWithHouses(row[0], row[1], row[2]);

            Build(game, player, row[3], BuildingType.Tradehouse);
            // Three houses and a tradehouse must not found a town.
            Assert.False(MapController.CheckForCity(game.Map, game, player, row[3], false));

            Build(game, player, row[2], BuildingType.Tradehouse);
            Build(game, player, row[3], BuildingType.Castle);
            // With true a town is reported but no CityIndex is written, because the first field
            // still holds -1 afterwards.
            Assert.True(MapController.CheckForCity(game.Map, game, player, row[3], true));
            Assert.Equal(-1, game.Map.FieldsAsList[row[0]].CityIndex);
            // The false call then founds the town: all four fields get CityIndex 1 and a
            // ChoseCityBonusAction is queued first.
            Assert.True(MapController.CheckForCity(game.Map, game, player, row[3], false));

            Assert.All(row.Take(4), id => Assert.Equal(1, game.Map.FieldsAsList[id].CityIndex));
            Assert.IsType<ChoseCityBonusAction>(game.RoundDescription.EnqueuedActions[0]);
            Build(game, player, row[4], BuildingType.House);
            // A house joining an existing town takes its CityIndex 1 but is not reported as a new
            // town.
            Assert.False(MapController.CheckForCity(game.Map, game, player, row[4], false));
            Assert.Equal(1, game.Map.FieldsAsList[row[4]].CityIndex);
        }

        [Fact]
        public void AreaScoringCountsTheLargestNetworkIncludingShipping()
        {
            var map = TestGame.Create(new GameLogicController()).Map;
            var row = map.FieldsAsList.Where(f => f.YCoordinate == 0).Select(f => f.Id).ToArray();
            // Houses at 0–1 and 5–7 of the top row form one group of two and one group of three.
            var (game, player) = GameWithHouses(row[0], row[1], row[5], row[6], row[7]);

            // With no reach the largest group holds 3 houses. Teleport range 4 joins both groups
            // into 5, while GetSettlements still reports 2.
            Assert.Equal(3, MapController.GetLargestCombinedFields(game.Map, player));
            Assert.Equal(2, MapController.GetBiggestDistance(game.Map, player));
            player.TeleportRange = 4;
            Assert.Equal(5, MapController.GetLargestCombinedFields(game.Map, player));
            Assert.Equal(2, MapController.GetSettlements(game.Map, player));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ACopiedMapFindsItsOwnFieldsById(bool valueCopy)
        {
            var gl = new GameLogicController();
            var map = TestGame.Create(gl).Map;
            map.FieldsAsList[5].Owner = Guid.NewGuid();
            // One case builds the copy with the copy constructor, the other fills a second map
            // with ValueCopy. Both copies must keep Fields and FieldsAsList on the same objects
            // and carry the owner across.
            var copy = valueCopy ? TestGame.Create(gl).Map : new TXMMap(map);
            if (valueCopy)
            {
                map.ValueCopy(copy);
            }

            Assert.All(copy.FieldsAsList, f => Assert.Same(f, copy.Fields[f.Id]));
            Assert.Equal(map.FieldsAsList[5].Owner, copy.Fields[5].Owner);
        }
    }
}
