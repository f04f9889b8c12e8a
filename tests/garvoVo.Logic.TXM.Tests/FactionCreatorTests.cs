/*
 * Checks, for twenty factions, what FactionFactory.AddFactionToPlayer leaves on a new player in an
 * initialized Fire and Ice game. Each InlineData row is one run of the theory. The run makes the
 * player with PlayerController.CreatePlayer, adds the faction, and reads its Ressources array by
 * RessourceType index. It then checks the faction, nine starting counts, the summed building
 * counters and the PriestsLeft count. Every row builds a new game and player, so nothing carries
 * over from one row to the next.
 */
using garvoVo.Logic.TXM.Controller.FactionCreators;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Controllers;
using System;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class FactionCreatorTests
    {
        // worker, coin, priest, fire, water, earth, air, mana1, mana2 at the start of the game
        [Theory]
        [InlineData(FactionType.Witches, 3, 15, 0, 0, 0, 0, 2, 5, 7)]
        [InlineData(FactionType.Auren, 3, 15, 0, 0, 1, 0, 1, 5, 7)]
        [InlineData(FactionType.Alchemists, 3, 15, 0, 1, 1, 0, 0, 5, 7)]
        [InlineData(FactionType.Darklings, 1, 15, 1, 0, 1, 1, 0, 5, 7)]
        [InlineData(FactionType.Halflings, 3, 15, 0, 0, 0, 1, 1, 3, 9)]
        [InlineData(FactionType.Cultists, 3, 15, 0, 1, 0, 1, 0, 5, 7)]
        [InlineData(FactionType.Engineers, 2, 10, 0, 0, 0, 0, 0, 3, 9)]
        [InlineData(FactionType.Dwarves, 3, 15, 0, 0, 0, 2, 0, 5, 7)]
        [InlineData(FactionType.Mermaids, 3, 15, 0, 0, 2, 0, 0, 3, 9)]
        [InlineData(FactionType.Swarmlings, 8, 20, 0, 1, 1, 1, 1, 3, 9)]
        [InlineData(FactionType.ChaosMagicians, 4, 15, 0, 2, 0, 0, 0, 5, 7)]
        [InlineData(FactionType.Giants, 3, 15, 0, 1, 0, 0, 1, 5, 7)]
        [InlineData(FactionType.Fakirs, 3, 15, 0, 1, 0, 0, 1, 7, 5)]
        [InlineData(FactionType.Nomads, 2, 15, 0, 1, 0, 1, 0, 5, 7)]
        [InlineData(FactionType.IceMaidens, 3, 15, 0, 0, 1, 0, 1, 6, 6)]
        [InlineData(FactionType.Yetis, 3, 15, 0, 0, 0, 1, 1, 0, 12)]
        [InlineData(FactionType.Dragonlords, 3, 15, 0, 2, 0, 0, 0, 4, 4)]
        [InlineData(FactionType.Acolytes, 3, 15, 0, 3, 3, 3, 3, 6, 6)]
        [InlineData(FactionType.Riverwalkers, 3, 15, 0, 1, 0, 0, 1, 10, 2)]
        [InlineData(FactionType.Shapeshifters, 3, 15, 0, 1, 1, 0, 0, 4, 4)]
        public void AddFactionToPlayerGivesTheFactionsStartingRessources(FactionType faction, int worker, int coin, int priest,
            int fire, int water, int earth, int air, int mana1, int mana2)
        {
            // FireAndIce is set before Initialize, so every row's game is initialized with that
            // flag on before the factory runs against it.
            var game = new Game { FireAndIce = true };
            game.Initialize();
            var player = PlayerController.CreatePlayer("p", Guid.Empty, false);

            FactionFactory.AddFactionToPlayer(game, player, faction);

            Assert.Equal(faction, player.Faction);
            // Both sides are arrays in the column order of the data, so a failing row reports all
            // nine values at once; for the Swarmlings row the expected array is 8, 20, 0, 1, 1, 1,
            // 1, 3, 9.
            Assert.Equal(new[] { worker, coin, priest, fire, water, earth, air, mana1, mana2 }, new[]
            {
                player.Ressources[(int)RessourceType.Worker], player.Ressources[(int)RessourceType.Coin], player.Ressources[(int)RessourceType.Priest],
                player.Ressources[(int)RessourceType.CultFire], player.Ressources[(int)RessourceType.CultWater],
                player.Ressources[(int)RessourceType.CultEarth], player.Ressources[(int)RessourceType.CultAir],
                player.Ressources[(int)RessourceType.ManaPool1], player.Ressources[(int)RessourceType.ManaPool2]
            });
            // Only the sum of the five building counters is compared, so the factory must leave
            // that total at zero.
            Assert.Equal(0, player.Ressources[(int)RessourceType.Houses] + player.Ressources[(int)RessourceType.Castles]
                + player.Ressources[(int)RessourceType.Sanctuaries] + player.Ressources[(int)RessourceType.Temples] + player.Ressources[(int)RessourceType.Tradehouses]);
            // The expected count is 7 minus the starting priests, except for Riverwalkers, who
            // expect 1: Darklings start with 1 priest and expect 6, Witches start with 0 and
            // expect 7, and Riverwalkers start with 0 yet expect 1.
            Assert.Equal(faction == FactionType.Riverwalkers ? 1 : 7 - priest, player.Ressources[(int)RessourceType.PriestsLeft]);
        }
    }
}
