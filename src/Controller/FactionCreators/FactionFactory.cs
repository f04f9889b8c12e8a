/*
 * Sets a player up with a chosen faction and keeps the game's ReservedColors set in step, so that
 * no two players hold factions sharing a home terrain color. AddFactionToPlayer checks whether the
 * faction needs the FireAndIce option, checks and reserves its color, runs that faction's creator,
 * counts the pick in the player's stats, may replace the starting score from the map, and then
 * moves faction actions into the player's additional actions. GetFreeColor reads the same
 * ReservedColors set to draw a random unclaimed base color, so its result depends on which
 * factions were added before it.
 */
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Controllers.FactionCreators;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;

namespace garvoVo.Logic.TXM.Controller.FactionCreators
{
    /// <summary>
    /// Holds no state of its own; everything it changes lives on the Game and Player passed in, so
    /// calls for different players share state only through game.ReservedColors.
    /// </summary>
    public static class FactionFactory
    {
        /// <summary>
        /// Every case checks before it writes: an Exception is thrown while game and player are
        /// still untouched if the FireAndIce option is off for an expansion faction or the color is
        /// already reserved. A factionType with no case reserves nothing and runs no creator, but
        /// the map score and action steps below still run for it.
        /// </summary>
        public static void AddFactionToPlayer(Game game, Player player, FactionType factionType)
        {
            // Factions pair up on colors, so picking one blocks its partner: Alchemists and
            // Darklings both need Swamp, Auren and Witches need Forest, and Dwarves and Engineers
            // need Mountain. For example, once Alchemists has reserved Swamp, adding Darklings for
            // another player throws.
            switch (factionType)
            {
                case FactionType.Acolytes:
                    // The FireAndIce check runs before the color check, so with the option off the
                    // caller sees this error even when Volcano is also taken.
                    if (!game.FireAndIce) throw new Exception("Need fire and ice for " + factionType);
                    if (game.ReservedColors.Contains(FieldColor.Volcano)) throw new Exception("Can't give " + FieldColor.Volcano + " to " + factionType + " because someone else has it");
                    // The color is added only after the check passes; this entry is what makes a
                    // later Dragonlords pick fail, since Dragonlords reserves Volcano too.
                    game.ReservedColors.Add(FieldColor.Volcano);
                    // Every creator in this switch receives false as its second argument.
                    AcolytesCreator.Create(player, false);
                    // The stats counter rises only once the creator has returned without throwing.
                    player.Stats.TimesPlayedAcolytes++;
                    break;
                case FactionType.Alchemists:
                    if (game.ReservedColors.Contains(FieldColor.Swamp)) throw new Exception("Can't give " + FieldColor.Swamp + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Swamp);
                    AlchemistsCreator.Create(player, false);
                    player.Stats.TimesPlayedAlchemists++;
                    break;
                case FactionType.Auren:
                    if (game.ReservedColors.Contains(FieldColor.Forest)) throw new Exception("Can't give " + FieldColor.Forest + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Forest);
                    AurenCreator.Create(player, false);
                    player.Stats.TimesPlayedAuren++;
                    break;
                case FactionType.ChaosMagicians:
                    if (game.ReservedColors.Contains(FieldColor.Wasteland)) throw new Exception("Can't give " + FieldColor.Wasteland + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Wasteland);
                    ChaosMagiciansCreator.Create(player, false);
                    player.Stats.TimesPlayedChaosMagicians++;
                    break;
                case FactionType.Cultists:
                    if (game.ReservedColors.Contains(FieldColor.Fields)) throw new Exception("Can't give " + FieldColor.Fields + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Fields);
                    CultistsCreator.Create(player, false);
                    player.Stats.TimesPlayedCultists++;
                    break;
                case FactionType.Darklings:
                    if (game.ReservedColors.Contains(FieldColor.Swamp)) throw new Exception("Can't give " + FieldColor.Swamp + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Swamp);
                    DarklingsCreator.Create(player, false);
                    player.Stats.TimesPlayedDarklings++;
                    break;
                case FactionType.Dragonlords:
                    if (!game.FireAndIce) throw new Exception("Need fire and ice for " + factionType);
                    if (game.ReservedColors.Contains(FieldColor.Volcano)) throw new Exception("Can't give " + FieldColor.Volcano + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Volcano);
                    DragonlordsCreator.Create(player, false);
                    player.Stats.TimesPlayedDragonlords++;
                    break;
                case FactionType.Dwarves:
                    if (game.ReservedColors.Contains(FieldColor.Mountain)) throw new Exception("Can't give " + FieldColor.Mountain + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Mountain);
                    DwarvesCreator.Create(player, false);
                    player.Stats.TimesPlayedDwarves++;
                    break;
                case FactionType.Engineers:
                    if (game.ReservedColors.Contains(FieldColor.Mountain)) throw new Exception("Can't give " + FieldColor.Mountain + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Mountain);
                    EngineersCreator.Create(player, false);
                    player.Stats.TimesPlayedEngineers++;
                    break;
                case FactionType.Fakirs:
                    if (game.ReservedColors.Contains(FieldColor.Desert)) throw new Exception("Can't give " + FieldColor.Desert + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Desert);
                    FakirsCreator.Create(player, false);
                    player.Stats.TimesPlayedFakirs++;
                    break;
                case FactionType.Giants:
                    if (game.ReservedColors.Contains(FieldColor.Wasteland)) throw new Exception("Can't give " + FieldColor.Wasteland + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Wasteland);
                    GiantsCreator.Create(player, false);
                    player.Stats.TimesPlayedGiants++;
                    break;
                case FactionType.Halflings:
                    if (game.ReservedColors.Contains(FieldColor.Fields)) throw new Exception("Can't give " + FieldColor.Fields + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Fields);
                    HalflingsCreator.Create(player, false);
                    player.Stats.TimesPlayedHalflings++;
                    break;
                case FactionType.IceMaidens:
                    if (!game.FireAndIce) throw new Exception("Need fire and ice for " + factionType);
                    if (game.ReservedColors.Contains(FieldColor.Ice)) throw new Exception("Can't give " + FieldColor.Ice + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Ice);
                    IceMaidensCreator.Create(player, false);
                    player.Stats.TimesPlayedIceMaidens++;
                    break;
                case FactionType.Mermaids:
                    if (game.ReservedColors.Contains(FieldColor.Lake)) throw new Exception("Can't give " + FieldColor.Lake + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Lake);
                    MermaidsCreator.Create(player, false);
                    player.Stats.TimesPlayedMermaids++;
                    break;
                case FactionType.Nomads:
                    if (game.ReservedColors.Contains(FieldColor.Desert)) throw new Exception("Can't give " + FieldColor.Desert + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Desert);
                    NomadsCreator.Create(player, false);
                    player.Stats.TimesPlayedNomads++;
                    break;
                case FactionType.Riverwalkers:
                    if (!game.FireAndIce) throw new Exception("Need fire and ice for " + factionType);
                    // Riverwalkers and Shapeshifters both reserve Colorless, so only one of the
                    // two can be in a game, the same way as the terrain pairs.
                    if (game.ReservedColors.Contains(FieldColor.Colorless)) throw new Exception("Can't give " + FieldColor.Colorless + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Colorless);
                    RiverwalkersCreator.Create(player, false);
                    player.Stats.TimesPlayedRiverwalkers++;
                    // A game with no NetworkGameInfos takes this branch, as does a network game
                    // whose Version is 40 or more; a Version of 39 or less keeps whatever
                    // PriestsLeft the creator set.
                    if (game.NetworkGameInfos == null || game.NetworkGameInfos.Version > 39)
                    {
                        // This overwrite has to come after Create, or the creator's own value for
                        // PriestsLeft would stand; it sets the count to 1 rather than adding to
                        // it.
                        player.Ressources[(int)RessourceType.PriestsLeft] = 1;
                    }
                    break;
                case FactionType.Shapeshifters:
                    if (!game.FireAndIce) throw new Exception("Need fire and ice for " + factionType);
                    if (game.ReservedColors.Contains(FieldColor.Colorless)) throw new Exception("Can't give " + FieldColor.Colorless + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Colorless);
                    ShapeshiftersCreator.Create(player, false);
                    player.Stats.TimesPlayedShapeshifters++;
                    break;
                case FactionType.Swarmlings:
                    if (game.ReservedColors.Contains(FieldColor.Lake)) throw new Exception("Can't give " + FieldColor.Lake + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Lake);
                    SwarmlingsCreator.Create(player, false);
                    player.Stats.TimesPlayedSwarmlings++;
                    break;
                case FactionType.Witches:
                    if (game.ReservedColors.Contains(FieldColor.Forest)) throw new Exception("Can't give " + FieldColor.Forest + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Forest);
                    WitchesCreator.Create(player, false);
                    player.Stats.TimesPlayedWitches++;
                    break;
                case FactionType.Yetis:
                    if (!game.FireAndIce) throw new Exception("Need fire and ice for " + factionType);
                    if (game.ReservedColors.Contains(FieldColor.Ice)) throw new Exception("Can't give " + FieldColor.Ice + " to " + factionType + " because someone else has it");
                    game.ReservedColors.Add(FieldColor.Ice);
                    YetisCreator.Create(player, false);
                    player.Stats.TimesPlayedYetis++;
                    break;
            }
            // The map score replaces, rather than adds to, whatever score the creator gave; with
            // UseMapScores off or no entry for this faction, the creator's score stays.
            if (game.UseMapScores && game.Map.StartScores.ContainsKey(factionType))
            {
                player.Score = game.Map.StartScores[factionType];
            }

            //Add faction actions immediately
            if (player.FactionActions != null)
            {
                // Faction actions are copied into AdditionalActions in their list order, after any
                // actions already there.
                foreach (var action in player.FactionActions)
                {
                    player.AdditionalActions.Add(action);
                }
                // Clearing happens after the loop because changing a List during a foreach over it
                // throws InvalidOperationException; the clear also means a second pass over the
                // same player copies nothing again.
                player.FactionActions.Clear();
            }
        }

        /// <summary>
        /// Only the seven base terrain colors can come back; Volcano, Ice and Colorless are never
        /// candidates. The chosen color is not added to ReservedColors here, so two calls with no
        /// reservation in between can return the same color.
        /// </summary>
        public static FieldColor GetFreeColor(Game game)
        {
            List<FieldColor> availableColors = new List<FieldColor>() { FieldColor.Desert, FieldColor.Fields, FieldColor.Forest, FieldColor.Lake, FieldColor.Mountain, FieldColor.Swamp, FieldColor.Wasteland };
            foreach (FieldColor color in game.ReservedColors)
            {
                // Reserved colors outside the base seven, such as Volcano, are not found by
                // Remove, which then returns false and changes nothing.
                availableColors.Remove(color);
            }
            // OrderBy computes one random key per remaining color, so this shuffles the list and
            // draws one Next value from the game's generator for each free color, advancing that
            // generator by the number of free colors.
            availableColors = availableColors.OrderBy(color => game.RandGenerator.Next()).ToList();

            // With Swamp and Forest reserved, five colors are shuffled and the first is returned;
            // if all seven are reserved the list is empty and indexing it throws
            // ArgumentOutOfRangeException.
            return availableColors[0];
        }
    }
}
