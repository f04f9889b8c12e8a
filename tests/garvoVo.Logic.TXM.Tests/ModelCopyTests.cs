/*
 * Checks that the model's copy paths keep particular fields: CopyAction on actions, copy
 * constructors and ValueCopy on RoundScroll, ActiveRoundDescription and Game, and
 * Statistics.Combine. Each theory with a valueCopy flag runs the same assertion twice. One run
 * uses an object built from the original, the other a target whose own differing values ValueCopy
 * must overwrite.
 */
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class ModelCopyTests
    {
        /// <summary>
        /// Casts the result back to the argument's concrete type, which holds only if CopyAction
        /// returns an object of that same type.
        /// </summary>
        private static T Copy<T>(T action) where T : TXMActionBase => (T)TXMActionBase.CopyAction(action);

        [Fact]
        public void ACopiedNeighboringManaActionKeepsItsUid()
        {
            Assert.Equal(7, Copy(new EarnNeighboringManaAction { UID = 7 }).UID);
        }

        [Fact]
        public void ACopiedUpdateMapActionKeepsItsChangedPlayerCheck()
        {
            Assert.True(Copy(new UpdateMapAction { CheckChangedPlayer = true }).CheckChangedPlayer);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACopiedTerraformToColorActionKeepsEachCostTableOnItsOwn(bool owned)
        {
            var cost = new Dictionary<RessourceType, int> { { RessourceType.ManaPool1, 1 } };
            // Only one of the two cost tables is set in each case. The asserts check that the set
            // table keeps equal content and the other stays null.
            var copy = Copy(owned ? new TerraformToColorAction { AdditionalOwnedCost = cost } : new TerraformToColorAction { AdditionalUnownedCost = cost });

            Assert.Equal(owned ? cost : null, copy.AdditionalOwnedCost);
            Assert.Equal(owned ? null : cost, copy.AdditionalUnownedCost);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ACopiedRoundScrollKeepsItsPreviousOwner(bool valueCopy)
        {
            var scroll = new RoundScroll { IncomeActions = new List<EarnRessourceAction>(), Actions = new List<TXMActionBase>(), PassActions = new List<TXMActionBase>(), PreviousOwner = Guid.NewGuid() };
            // The target starts with its own new PreviousOwner, so the assert shows ValueCopy
            // replaced it.
            var copy = valueCopy ? new RoundScroll { PreviousOwner = Guid.NewGuid() } : new RoundScroll(scroll);
            if (valueCopy)
            {
                scroll.ValueCopy(copy);
            }

            Assert.Equal(scroll.PreviousOwner, copy.PreviousOwner);
        }

        [Fact]
        public void CombinedStatisticsKeepTheSecondRecordsCurrentRating()
        {
            // Combine is called on an empty Statistics with two records. The expected current
            // rating, 1050, is the second record's, and the highest is 1200.
            var combined = (Statistics)new Statistics().Combine(new Statistics { CurrentELOScore = 1000, HighestELOScore = 1100 },
                new Statistics { CurrentELOScore = 1050, HighestELOScore = 1200 });

            Assert.Equal(1050, combined.CurrentELOScore);
            Assert.Equal(1200, combined.HighestELOScore);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ACopiedRoundDescriptionKeepsItsTurnAndManaState(bool valueCopy)
        {
            var round = new ActiveRoundDescription { DontEnd = true, SomeoneCouldGetMana = true, ShovelUsed = 2 };
            // Only the ValueCopy target has an ActionToComplete, and the source has none. Either
            // copy must leave it null.
            var copy = valueCopy ? new ActiveRoundDescription { ActionToComplete = new PassAction() } : new ActiveRoundDescription(round);
            if (valueCopy)
            {
                round.ValueCopy(copy);
            }

            Assert.Equal((true, true, 2), (copy.DontEnd, copy.SomeoneCouldGetMana, copy.ShovelUsed));
            Assert.Null(copy.ActionToComplete);
        }

        [Fact]
        public void ACopiedGameWaitsOnEveryPlayerTheOriginalWaitsOn()
        {
            var game = TestGame.Create(new GameLogicController(), seats: 3);
            game.AwaitingInputFromPlayers = game.Players.Keys.ToList();

            // The copy must wait on the same player list and resolve the same current player.
            var copy = new Game(game);

            Assert.Equal(game.AwaitingInputFromPlayers, copy.AwaitingInputFromPlayers);
            Assert.Equal(game.GetCurrentPlayer(), copy.GetCurrentPlayer());
        }
    }
}
