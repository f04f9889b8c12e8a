using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.AI
{
    /// <summary>
    /// The moves an AI may choose from in each state of the game, that is the answers the GameLogicController
    /// requests and the ActionController's Complete* methods accept there, and the dispatch of a chosen turn action
    /// to the message manager. Every move returned can be encoded by MasterAction.
    /// </summary>
    public static class BaseAiLogic
    {
        /// <summary>
        /// Every cult choice list is returned in this order: Fire, Water, Earth, Air.
        /// </summary>
        private static readonly RessourceType[] Cults =
        {
            RessourceType.CultFire, RessourceType.CultWater, RessourceType.CultEarth, RessourceType.CultAir
        };

        /// <summary>
        /// The colour FactionFactory reserves for each faction.
        /// </summary>
        private static readonly Dictionary<FactionType, FieldColor> FactionColors = new Dictionary<FactionType, FieldColor>
        {
            { FactionType.Auren, FieldColor.Forest }, { FactionType.Witches, FieldColor.Forest },
            { FactionType.Alchemists, FieldColor.Swamp }, { FactionType.Darklings, FieldColor.Swamp },
            { FactionType.Halflings, FieldColor.Fields }, { FactionType.Cultists, FieldColor.Fields },
            { FactionType.Engineers, FieldColor.Mountain }, { FactionType.Dwarves, FieldColor.Mountain },
            { FactionType.Mermaids, FieldColor.Lake }, { FactionType.Swarmlings, FieldColor.Lake },
            { FactionType.ChaosMagicians, FieldColor.Wasteland }, { FactionType.Giants, FieldColor.Wasteland },
            { FactionType.Fakirs, FieldColor.Desert }, { FactionType.Nomads, FieldColor.Desert },
            { FactionType.IceMaidens, FieldColor.Ice }, { FactionType.Yetis, FieldColor.Ice },
            { FactionType.Dragonlords, FieldColor.Volcano }, { FactionType.Acolytes, FieldColor.Volcano },
            { FactionType.Riverwalkers, FieldColor.Colorless }, { FactionType.Shapeshifters, FieldColor.Colorless }
        };

        /// <summary>
        /// These factions are offered only when game.FireAndIce is set.
        /// </summary>
        private static readonly FactionType[] FireAndIceFactions =
        {
            FactionType.IceMaidens, FactionType.Yetis, FactionType.Dragonlords, FactionType.Acolytes, FactionType.Riverwalkers, FactionType.Shapeshifters
        };

        /// <summary>
        /// The order in which experienced players usually prefer the factions.
        /// </summary>
        private static readonly FactionType[] HumanFactionPreference =
        {
            FactionType.Darklings, FactionType.ChaosMagicians, FactionType.Nomads, FactionType.Witches, FactionType.IceMaidens,
            FactionType.Cultists, FactionType.Engineers, FactionType.Halflings, FactionType.Dragonlords, FactionType.Swarmlings,
            FactionType.Mermaids, FactionType.Yetis, FactionType.Dwarves, FactionType.Giants, FactionType.Acolytes,
            FactionType.Alchemists, FactionType.Shapeshifters, FactionType.Auren, FactionType.Riverwalkers, FactionType.Fakirs
        };

        #region Setup choices

        /// <summary>
        /// The factions whose colour is still free (CompleteChoseFactionAction and FactionFactory); Ice and colourless factions also need a free land colour to pick.
        /// </summary>
        public static List<FactionType> AllChooseFactionActions(Game game, Player player)
        {
            var factions = new List<FactionType>();
            // Ice and colourless factions take a land colour during setup, so they are offered
            // only while at least one land colour is unreserved.
            bool freeLandColor = MapController.LandColors.Any(color => !game.ReservedColors.Contains(color));
            foreach (var faction in FactionColors)
            {
                if (!game.FireAndIce && FireAndIceFactions.Contains(faction.Key))
                {
                    continue;
                }
                if (game.ReservedColors.Contains(faction.Value))
                {
                    continue;
                }
                if ((faction.Value == FieldColor.Ice || faction.Value == FieldColor.Colorless) && !freeLandColor)
                {
                    continue;
                }
                factions.Add(faction.Key);
            }
            return factions;
        }

        /// <summary>
        /// The faction a human would take: the manual choice if it is still free, otherwise the most popular free one.
        /// </summary>
        public static FactionType chooseFactionLikeHuman(Game game, Player player, List<FactionType> all, FactionType manualFactionType)
        {
            if (manualFactionType != FactionType.None && all.Contains(manualFactionType))
            {
                return manualFactionType;
            }
            foreach (FactionType faction in HumanFactionPreference)
            {
                if (all.Contains(faction))
                {
                    return faction;
                }
            }
            // HumanFactionPreference lists every faction in FactionColors. A list from
            // AllChooseFactionActions therefore gets here only when it is empty, and then this
            // line throws.
            return all[0];
        }

        /// <summary>
        /// The land colours nobody has reserved (CompleteSetVulcanColorAction); a volcano colour can only be chosen once.
        /// </summary>
        public static List<FieldColor> AllChooseVulcanColorActions(Game game, Player player)
        {
            var colors = new List<FieldColor>();
            // A volcano colour is set only once. After either volcano faction has set it, this
            // returns an empty list.
            if ((player.Faction == FactionType.Acolytes || player.Faction == FactionType.Dragonlords) && game.ColorToVolcano != FieldColor.None)
            {
                return colors;
            }
            colors.AddRange(MapController.LandColors.Where(color => !game.ReservedColors.Contains(color)));
            return colors;
        }

        /// <summary>
        /// The free fields a house may be placed on (CompletePlaceHouseFreelyAction): fields of a colour the player builds on;
        /// ice and volcano factions turn a field of their chosen colour (any land field while none is chosen).
        /// With preferRoom only the fields that keep a free land neighbour, when there are any.
        /// </summary>
        public static List<int> AllPlaceHouseFreelyActions(Game game, Player player, bool preferRoom)
        {
            var fields = new List<int>();
            FieldColor convertedColor = FieldColor.None;
            // Until its colour is chosen, an ice or volcano faction may place on any free land
            // field; afterwards only on fields of that colour.
            bool converts = player.Homefield == FieldColor.Ice || player.Homefield == FieldColor.Volcano;
            if (player.Homefield == FieldColor.Ice)
            {
                convertedColor = game.ColorToIce;
            }
            else if (player.Homefield == FieldColor.Volcano)
            {
                convertedColor = game.ColorToVolcano;
            }
            foreach (MapField field in game.Map.FieldsAsList)
            {
                if (!IsFree(field))
                {
                    continue;
                }
                if (converts)
                {
                    if (MapController.LandColors.Contains(field.Color) && (convertedColor == FieldColor.None || field.Color == convertedColor))
                    {
                        fields.Add(field.Id);
                    }
                }
                else if (MapController.CanBuildOn(game, player, field.Color))
                {
                    fields.Add(field.Id);
                }
            }
            if (!preferRoom)
            {
                return fields;
            }
            // Field ids double as indexes into FieldsAsList. A field counts as roomy when at least
            // one neighbour is free.
            var roomy = fields.Where(id => game.Map.FieldsAsList[id].NeighborIds.Any(n => IsFree(game.Map.FieldsAsList[n]))).ToList();
            // Falls back to every field when none is roomy, so preferRoom never empties a
            // non-empty list.
            return roomy.Count > 0 ? roomy : fields;
        }

        /// <summary>
        /// The round scrolls nobody holds (CompleteExchangeRoundScrollAction).
        /// </summary>
        public static List<int> AllExchangeScrollActions(Game game, Player player)
        {
            var scrolls = new List<int>();
            for (int i = 0; i < game.RoundScrolls.Count; i++)
            {
                // Guid.Empty marks a scroll nobody holds.
                if (game.RoundScrolls[i].CurrentOwner == Guid.Empty)
                {
                    scrolls.Add(i);
                }
            }
            return scrolls;
        }

        /// <summary>
        /// The miracles left that the player has not claimed (CompleteChoseMiracleAction).
        /// </summary>
        public static List<int> AllChooseMiracleActions(Game game, Player player)
        {
            // Sorted by id, so the same state always gives the same order of choices.
            return game.AllMiracles.Where(miracle => miracle.Value.UsageAmount > 0 && !player.ClaimedMiracles.Contains(miracle.Key))
                .Select(miracle => miracle.Key).OrderBy(id => id).ToList();
        }

        #endregion

        #region Player turn

        /// <summary>
        /// The turn actions the player may take now, each one the game's own action object as the matching
        /// GameLogicController request reads it, and only the ones with something to act on.
        /// pruneUsuallyBad leaves out turning power into resources when usuallyBad says so. Under variantSetup an exchange
        /// that turns a priest into a worker or a worker into a coin is only offered when a move then needs it. A minimumCosts
        /// entry above 0 (workers, coins) keeps only the moves that need that many of them (the exchange just made was needed),
        /// and no second such exchange.
        /// No caller sets b2.
        /// </summary>
        public static List<TXMActionBase> AllPlayerTurnActions(Game game, Player player, bool pruneUsuallyBad, bool b2, bool variantSetup, int[] minimumCosts)
        {
            // a second priest-to-worker or worker-to-coin exchange never pays for the move the first one was made for
            List<TXMActionBase> moves = PlayableTurnActions(game, player, variantSetup, NoMinimumCosts(minimumCosts));
            if (pruneUsuallyBad)
            {
                // Counts the tokens in all three bowls beyond six. With 3+4+2 tokens that is 3;
                // with 5 tokens it is 0, since Math.Max removes negative values.
                int spareTokens = Math.Max(0, player.Ressources[(int)RessourceType.ManaPool1] + player.Ressources[(int)RessourceType.ManaPool2] + player.Ressources[(int)RessourceType.ManaPool3] - 6);
                if (usuallyBad(game, spareTokens, true))
                {
                    moves = moves.Where(move => !TurnsPowerIntoRessources(move)).ToList();
                }
            }
            // Applied after the pruning above, so a move must pass both filters.
            if (!NoMinimumCosts(minimumCosts))
            {
                moves = moves.Where(move => NeedsMinimumCosts(game, player, move, minimumCosts)).ToList();
            }
            return moves;
        }

        /// <summary>
        /// True when minimumCosts asks for nothing.
        /// </summary>
        public static bool NoMinimumCosts(int[] minimumCosts)
        {
            // A null array and one whose entries are all 0 or below both count as asking for
            // nothing.
            return minimumCosts == null || minimumCosts.All(cost => cost <= 0);
        }

        /// <summary>
        /// Whether turning power into resources is usually a bad move now: it is when the player's power cycle has no
        /// tokens to spare beyond six (the spent power comes back too slowly) and the game is not in its last round.
        /// </summary>
        public static bool usuallyBad(Game game, int spareTokens, bool spendsPower)
        {
            // With spareTokens 0, RoundIndex 4 gives true and RoundIndex 5 gives false. A call
            // with spendsPower false is never judged bad.
            return spendsPower && spareTokens <= 0 && game.RoundIndex < 5;
        }

        /// <summary>
        /// Sends a turn action through the message manager's request that executes it; the index is the action's place
        /// in the list that request reads. The actions are matched in the order MasterAction.MasterPlayerTurn uses.
        /// An exchange does not end the turn: the server manager hands the turn back to its AI itself, the AI's own
        /// simulation manager does not, so then the AI takes its turn again.
        /// </summary>
        public static void RequestAppropriatePlayerTurnAction(Game game, Player player, ITXMMessageManager mm, TXMActionBase action, ItxmAI ai)
        {
            // Pass, boat and shovel upgrades have requests without an index, so they are matched
            // by type first.
            switch (action.Type)
            {
                case ActionType.Pass:
                    mm.RequestPass(player.Id);
                    return;
                case ActionType.UpgradeBoat:
                    mm.RequestUpgradeShip(player.Id);
                    return;
                case ActionType.UpgradeShovel:
                    mm.RequestUpgradeShovel(player.Id);
                    return;
            }
            // An action whose data matches entries in both lists is sent as a special action. Keep
            // this lookup order the same as MasterAction.MasterPlayerTurn's.
            int index = IndexOfSameData(player.AdditionalActions, action);
            if (index >= 0)
            {
                mm.RequestSpecialAction(player.Id, index, false);
                return;
            }
            index = IndexOfSameData(game.PowerActions, action);
            if (index >= 0)
            {
                mm.RequestPowerAction(player.Id, index);
                return;
            }
            // RequestTerraform takes only the player id, so the game side decides which terraform
            // runs.
            switch (action.Type)
            {
                case ActionType.PlaceHouse:
                case ActionType.Terraform:
                case ActionType.TerraformToColor:
                case ActionType.RiverwalkerPlaceHouse:
                    mm.RequestTerraform(player.Id);
                    return;
                case ActionType.UpgradeBuilding:
                    // Only the target building type is sent; the building to upgrade is chosen
                    // later through InteractionChoseBuildingToUpgrade.
                    mm.RequestUpgradeBuilding(player.Id, ((UpgradeBuildingAction)action).ToBuilding);
                    return;
            }
            index = IndexOfSameData(game.ExchangeActions, action);
            if (index >= 0)
            {
                mm.RequestExchangeAction(player.Id, index, true);
                if (mm is AIMessageManager)
                {
                    // This nested PlayerTurn plays the rest of the turn before this method
                    // returns.
                    ai.PlayerTurn(game, player, mm);
                }
                return;
            }
            switch (action.Type)
            {
                case ActionType.SpendPriestForCult:
                    mm.RequestSpendPriest(player.Id);
                    return;
                case ActionType.PlacePriestForCult:
                    mm.RequestPlacePriest(player.Id);
                    return;
            }
            // Every move PlayableTurnActions can return must match one of the cases above, or this
            // throws.
            throw new Exception("Unable to match action type " + action.Type);
        }

        /// <summary>
        /// Every turn action the requests accept now. allowDowngrades: include the priest-to-worker and worker-to-coin exchanges.
        /// </summary>
        private static List<TXMActionBase> PlayableTurnActions(Game game, Player player, bool variantSetup, bool allowDowngrades)
        {
            var moves = new List<TXMActionBase>();
            // A player who has passed gets no moves at all, not even Pass.
            if (player.HasPassed)
            {
                return moves;
            }
            if (player.TerraformAction != null && IsPlayable(game, player, player.TerraformAction))
            {
                moves.Add(player.TerraformAction);
            }
            foreach (TXMActionBase upgrade in new[] { player.BuildTradeHouseAction, player.BuildTempleAction, player.BuildCastleAction, player.BuildSanctuaryAction })
            {
                if (upgrade != null && IsPlayable(game, player, upgrade))
                {
                    moves.Add(upgrade);
                }
            }
            // Indexes the upgrade list from the faction's minimum boat: with MinBoat 1 and
            // CurrentBoat 2 the offer is UpgradeBoatActions[1]. The checks that follow keep this
            // index in range.
            int boat = player.CurrentBoat - player.MinBoat;
            if (player.UpgradeBoatActions != null && player.CurrentBoat < player.MaxBoat && boat >= 0 && boat < player.UpgradeBoatActions.Count
                && IsPlayable(game, player, player.UpgradeBoatActions[boat]))
            {
                moves.Add(player.UpgradeBoatActions[boat]);
            }
            // A shovel upgrade is offered only while the worker cost is still above its minimum.
            if (player.UpgradeShovelAction != null && player.MinShovelWorkerCost < player.ShovelWorkerCost && IsPlayable(game, player, player.UpgradeShovelAction))
            {
                moves.Add(player.UpgradeShovelAction);
            }
            for (int i = 0; i < game.PowerActions.Count; i++)
            {
                // Exhausted power actions are kept only with UseTakenSpecialActions. The check
                // uses the discounted copy, but the list holds the game's own entry so that
                // IndexOfSameData can find it.
                if ((!game.PowerActions[i].Exhausted || player.SpecialAbilities.Contains(SpecialAbility.UseTakenSpecialActions))
                    && IsPlayable(game, player, PowerActionAsRequested(game.PowerActions[i], player)))
                {
                    moves.Add(game.PowerActions[i]);
                }
            }
            for (int i = 0; i < player.AdditionalActions.Count; i++)
            {
                TXMActionBase special = player.AdditionalActions[i];
                if (!special.Exhausted && IsEncodableSpecialAction(player, special) && IsPlayable(game, player, special))
                {
                    moves.Add(special);
                }
            }
            if (game.PlacePriestAction != null && IsPlayable(game, player, game.PlacePriestAction))
            {
                moves.Add(game.PlacePriestAction);
            }
            if (game.SpendPriestAction != null && IsPlayable(game, player, game.SpendPriestAction))
            {
                moves.Add(game.SpendPriestAction);
            }
            foreach (TXMActionBase exchange in game.ExchangeActions)
            {
                // RequestExchangeAction pays straight from the stock, without turning power into what is missing,
                if (exchange.enumerableNumber == EnumerableActions.BurnPower || !PreconditionController.CheckAllPreconditions(exchange, game, player)
                    || exchange.PaymentDict.Any(cost => player.Ressources[(int)cost.Key] < cost.Value)
                    // nor adds a priest the supply no longer has (the preconditions waive that for the Riverwalkers)
                    || exchange is EarnRessourceAction earn && earn.RessourceDict.TryGetValue(RessourceType.Priest, out int priests) && player.Ressources[(int)RessourceType.PriestsLeft] < priests)
                {
                    continue;
                }
                // The two downgrade exchanges are the only ones that can be held back by
                // allowDowngrades or variantSetup.
                if (exchange.enumerableNumber == EnumerableActions.PriestForWorker || exchange.enumerableNumber == EnumerableActions.WorkerForCoin)
                {
                    if (!allowDowngrades || (variantSetup && !DowngradeIsNeeded(game, player, exchange)))
                    {
                        continue;
                    }
                }
                moves.Add(exchange);
            }
            // Pass is always the last move offered.
            moves.Add(new PassAction());

            // two moves MasterAction cannot tell apart would be one move to the search
            var codes = new HashSet<int>();
            // Where keeps the first move of each code, so a later move with the same code as an
            // earlier one is dropped. ToList runs the filter exactly once over the fresh set.
            return moves.Where(move => codes.Add(MasterAction.MasterPlayerTurn(game, player, move))).ToList();
        }

        /// <summary>
        /// The preconditions hold and the choice the action leads to has at least one answer.
        /// </summary>
        private static bool IsPlayable(Game game, Player player, TXMActionBase action)
        {
            if (!PreconditionController.CheckAllPreconditions(action, game, player))
            {
                return false;
            }
            // Beyond the preconditions, the choice the move leads to must have at least one
            // answer, so a chosen move never reaches an empty choice.
            switch (action.Type)
            {
                case ActionType.Terraform:
                case ActionType.TerraformToColor:
                    return HasTerraformFieldOncePaid(game, player, action);
                case ActionType.RiverwalkerPlaceHouse:
                    return AllRiverwalkerPlaceHouseActions(game, player).Count > 0;
                case ActionType.PlaceHouseFreely:
                    return AllPlaceHouseFreelyActions(game, player, false).Count > 0;
                case ActionType.PlaceBridge:
                    return AllPlaceBridgeActions(game, player).Count > 0;
                case ActionType.UpgradeBuilding:
                    return CanUpgradeSomeBuilding(game, player, (UpgradeBuildingAction)action);
                case ActionType.ChangeColor:
                    return AllChooseNewHomeColorActions(game, player).Count > 0;
                case ActionType.MermaidCityConnection:
                    return AllMermaidCityConnectionActions(game, player).Count > 0;
                case ActionType.PlacePriestForCult:
                    return AllPlacePriestForCultActions(game, player).Count > 0;
                default:
                    return true;
            }
        }

        /// <summary>
        /// A building of the type to upgrade that the player can also pay the no-neighbour cost for after the upgrade's own
        /// payment (CompleteUpgradeBuildingAction), unless one of them has a foreign neighbour.
        /// </summary>
        private static bool CanUpgradeSomeBuilding(Game game, Player player, UpgradeBuildingAction upgrade)
        {
            var buildings = game.Map.FieldsAsList.Where(field => field.Owner == player.Id && field.Building == upgrade.FromBuilding).ToList();
            if (buildings.Count == 0)
            {
                return false;
            }
            // No extra cost, or at least one candidate with a foreign neighbour, means some
            // building can be upgraded without the extra payment.
            if (upgrade.NoNeighborCoinCost <= 0 || buildings.Any(field => MapController.GetForeignNeighbors(game, field.Id, true).Count > 0))
            {
                return true;
            }
            int coins = upgrade.PaymentDict.ContainsKey(RessourceType.Coin) ? upgrade.PaymentDict[RessourceType.Coin] : 0;
            // With an upgrade coin cost of 3 and NoNeighborCoinCost of 3, holding 4 coins with 1
            // power in bowl III and 3 in bowl II gives 4 + 1 + 1 = 6, which is enough.
            return player.Ressources[(int)RessourceType.Coin] + PowerToSpend(player) >= coins + upgrade.NoNeighborCoinCost;
        }

        /// <summary>
        /// ExecuteTerraformAction: Dragonlords and Acolytes turn free spades into power or cult steps, Giants always
        /// turn two spades' worth into wasteland, everyone else chooses a field.
        /// </summary>
        private static bool HasTerraformTarget(Game game, Player player, TerraformAction terraform)
        {
            if (player.Faction == FactionType.Dragonlords || player.Faction == FactionType.Acolytes)
            {
                return terraform.FreeAmount > 0;
            }
            if (player.Faction == FactionType.Giants)
            {
                // The Giants' spades always turn the field into wasteland at a cost of two spades,
                // whatever colour is asked for.
                var giantsTerraform = new TerraformToColorAction
                {
                    FreeShovels = terraform.FreeAmount,
                    ShovelCost = 2,
                    TargetColor = FieldColor.Wasteland,
                    EndOfRound = terraform.EndOfRound
                };
                return TerraformFields(game, player, giantsTerraform, terraform.EndOfRound, false).Count > 0;
            }
            return TerraformFields(game, player, terraform, terraform.EndOfRound, false).Count > 0;
        }

        /// <summary>
        /// A power action as RequestPowerAction executes it: one power cheaper with DiscountedSpecialActions.
        /// </summary>
        private static TXMActionBase PowerActionAsRequested(TXMActionBase powerAction, Player player)
        {
            if (!player.SpecialAbilities.Contains(SpecialAbility.DiscountedSpecialActions))
            {
                return powerAction;
            }
            // A new precondition replaces the first one instead of editing it. This leaves the
            // game's own action untouched however deep CopyAction copies, and the first
            // precondition must be a MinRessourcesPrecondition.
            TXMActionBase discounted = TXMActionBase.CopyAction(powerAction);
            var minimum = new MinRessourcesPrecondition { MinRessources = new Dictionary<RessourceType, int>() };
            foreach (var cost in ((MinRessourcesPrecondition)discounted.Preconditions[0]).MinRessources)
            {
                // Only the bowl III requirement drops, so a cost of 4 becomes 3.
                minimum.MinRessources[cost.Key] = cost.Key == RessourceType.ManaPool3 ? cost.Value - 1 : cost.Value;
            }
            discounted.Preconditions[0] = minimum;
            return discounted;
        }

        /// <summary>
        /// The special actions MasterAction.MasterPlayerTurn has a code for.
        /// </summary>
        private static bool IsEncodableSpecialAction(Player player, TXMActionBase action)
        {
            switch (action.Marker)
            {
                case MarkerType.ScrollAction:
                    return action.Type == ActionType.Terraform || action.Type == ActionType.EarnChosenCult;
                case MarkerType.MiracleAction:
                    return action.Type == ActionType.EarnChosenCult;
                default:
                    switch (player.Faction)
                    {
                        case FactionType.ChaosMagicians:
                        case FactionType.Engineers:
                        case FactionType.Giants:
                        case FactionType.Nomads:
                        case FactionType.Swarmlings:
                        case FactionType.Mermaids:
                        case FactionType.Witches:
                        case FactionType.Shapeshifters:
                        case FactionType.Auren:
                            return true;
                        case FactionType.Riverwalkers:
                            // Riverwalkers have codes only for their first seven additional
                            // actions. IndexOf finds the first equal entry.
                            return player.AdditionalActions.IndexOf(action) < 7;
                        default:
                            return false;
                    }
            }
        }

        private static bool TurnsPowerIntoRessources(TXMActionBase action)
        {
            switch (action.enumerableNumber)
            {
                case EnumerableActions.PowerActionPriest:
                case EnumerableActions.PowerActionWorker:
                case EnumerableActions.PowerActionCoin:
                case EnumerableActions.PowerForPriest:
                case EnumerableActions.PowerForWorker:
                case EnumerableActions.PowerForCoin:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The move needs all the workers (minimumCosts[0]) or coins (minimumCosts[1]) asked for: one less would not do.
        /// </summary>
        private static bool NeedsMinimumCosts(Game game, Player player, TXMActionBase move, int[] minimumCosts)
        {
            RessourceType[] kinds = { RessourceType.Worker, RessourceType.Coin };
            for (int i = 0; i < kinds.Length && i < minimumCosts.Length; i++)
            {
                if (minimumCosts[i] <= 0)
                {
                    continue;
                }
                int had = player.Ressources[(int)kinds[i]];
                // Lowers the stock to one below the amount asked for, or leaves it where it is if
                // already lower. Asking for 3 workers while holding 5 tests the move with 2; if it
                // still plays, it does not need all 3.
                player.Ressources[(int)kinds[i]] = Math.Min(had, minimumCosts[i] - 1);
                try
                {
                    // Pass never counts as needing the resource. With several entries above 0, the
                    // move must need every one of them.
                    if (move.Type == ActionType.Pass || IsPlayable(game, player, AsRequested(game, player, move)))
                    {
                        return false;
                    }
                }
                finally
                {
                    // The stock is put back even if the check throws.
                    player.Ressources[(int)kinds[i]] = had;
                }
            }
            return true;
        }

        private static TXMActionBase AsRequested(Game game, Player player, TXMActionBase move)
        {
            // Power actions are checked in their discounted form, as PlayableTurnActions does.
            return game.PowerActions.Contains(move) ? PowerActionAsRequested(move, player) : move;
        }

        /// <summary>
        /// After the exchange some move needs what it gives (the follow-up the variant's minimum costs allow).
        /// </summary>
        private static bool DowngradeIsNeeded(Game game, Player player, TXMActionBase exchange)
        {
            bool priestForWorker = exchange.enumerableNumber == EnumerableActions.PriestForWorker;
            RessourceType paid = priestForWorker ? RessourceType.Priest : RessourceType.Worker;
            RessourceType gained = priestForWorker ? RessourceType.Worker : RessourceType.Coin;
            // Makes the exchange on the real stock until the finally block, so 1 priest and 2
            // workers become 0 and 3. The check then looks for a move that needs all 3 workers.
            player.Ressources[(int)paid]--;
            player.Ressources[(int)gained]++;
            try
            {
                int[] minimumCosts = priestForWorker
                    ? new[] { player.Ressources[(int)RessourceType.Worker], 0 }
                    : new[] { 0, player.Ressources[(int)RessourceType.Coin] };
                // Passing allowDowngrades false keeps the downgrade exchanges out of this inner
                // list, which stops the recursion here.
                return PlayableTurnActions(game, player, true, false).Any(move => NeedsMinimumCosts(game, player, move, minimumCosts));
            }
            finally
            {
                player.Ressources[(int)paid]++;
                player.Ressources[(int)gained]--;
            }
        }

        /// <summary>
        /// The first of the actions with the same data as action, preferring one that is not exhausted.
        /// </summary>
        private static int IndexOfSameData(List<TXMActionBase> actions, TXMActionBase action)
        {
            // Returns -1 when no entry has the same data. An exhausted match is used only when no
            // unexhausted one exists.
            int first = -1;
            for (int i = 0; i < actions.Count; i++)
            {
                if (actions[i].SameData(action))
                {
                    if (!actions[i].Exhausted)
                    {
                        return i;
                    }
                    if (first < 0)
                    {
                        first = i;
                    }
                }
            }
            return first;
        }

        #endregion

        #region Choices during an action

        /// <summary>
        /// The player's buildings of the type being upgraded (CompleteUpgradeBuildingAction). Without a foreign neighbour the
        /// upgrade costs NoNeighborCoinCost more, payable with coins and power. preferNeighbors: only the fields with a
        /// foreign neighbour when that extra cost applies and there are any.
        /// </summary>
        public static List<int> AllChooseBuildingToUpgradeActions(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player, bool preferNeighbors)
        {
            var upgrade = game.RoundDescription.ActionToComplete as UpgradeBuildingAction;
            // The extra cost counts only when the pending upgrade starts from the building type
            // asked about.
            int extraCost = upgrade != null && upgrade.FromBuilding == fromBuilding ? upgrade.NoNeighborCoinCost : 0;
            // The check is against the extra cost alone.
            bool canPayExtra = player.Ressources[(int)RessourceType.Coin] + PowerToSpend(player) >= extraCost;
            var fields = new List<int>();
            var withNeighbors = new List<int>();
            foreach (MapField field in game.Map.FieldsAsList)
            {
                if (field.Owner != player.Id || field.Building != fromBuilding)
                {
                    continue;
                }
                bool hasNeighbors = MapController.GetForeignNeighbors(game, field.Id, true).Count > 0;
                if (extraCost > 0 && !hasNeighbors && !canPayExtra)
                {
                    continue;
                }
                fields.Add(field.Id);
                if (hasNeighbors)
                {
                    withNeighbors.Add(field.Id);
                }
            }
            // Falls back to every upgradable field when none has a foreign neighbour.
            return preferNeighbors && extraCost > 0 && withNeighbors.Count > 0 ? withNeighbors : fields;
        }

        /// <summary>
        /// The answers to the pending optional action (CompleteOptionalAction) or spend-or-burn question
        /// (CompleteSpendOrBurnPowerAction). Yes is left out when what it starts would find nothing to act on or could not be paid.
        /// The question is read from the game, so locaString, locaValue and b are not needed (TXMAlphaAI passes no locaString).
        /// </summary>
        public static List<bool> AllOptionalActions(string locaString, int locaValue, Game game, Player player, bool b)
        {
            var answers = new List<bool>();
            TXMActionBase pending = game.RoundDescription.ActionToComplete;
            if (pending is SpendOrBurnPowerAction spendOrBurn)
            {
                // Yes, meaning spend, needs the amount in bowl III; no, meaning burn, needs that
                // many tokens in all. The list can end up empty.
                if (player.Ressources[(int)RessourceType.ManaPool3] >= spendOrBurn.Amount)
                {
                    answers.Add(true);
                }
                if (PowerTokens(player) >= spendOrBurn.Amount)
                {
                    answers.Add(false);
                }
                return answers;
            }
            if (pending is OptionalAction optional)
            {
                if (CanAcceptOptional(game, player, optional))
                {
                    answers.Add(true);
                }
                // Declining an optional action is always offered. A pending action of any other
                // kind gives an empty list.
                answers.Add(false);
            }
            return answers;
        }

        private static bool CanAcceptOptional(Game game, Player player, OptionalAction optional)
        {
            TXMActionBase inner = optional.Action;
            if (optional.LocaString == "OptionalPlaceHouse")
            {
                // The inner action must be a PlaceHouseAction, and its target field must be free
                // with a house affordable.
                return IsFree(game.Map.FieldsAsList[((PlaceHouseAction)inner).TargetFieldId]) && CanAffordHouse(game, player);
            }
            if (optional.LocaString == "Optional_EarnSyphonToken")
            {
                return player.Score >= inner.ScoreCost;
            }
            if (inner == null || !PreconditionController.CheckAllPreconditions(inner, game, player))
            {
                // an action whose preconditions fail is skipped, so accepting changes nothing
                return true;
            }
            switch (inner.Type)
            {
                case ActionType.Terraform:
                case ActionType.TerraformToColor:
                    return HasTerraformFieldOncePaid(game, player, inner);
                case ActionType.PlaceBridge:
                    return AllPlaceBridgeActions(game, player).Count > 0;
                case ActionType.AddPlacementSpecialAbility:
                    // A player without a priest keeps yes even when no colour can be chosen.
                    return player.Ressources[(int)RessourceType.Priest] == 0 || AllChooseNewPlacementSpecialAbilityActions(game, player).Count > 0;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The cults with a free priest slot (CompletePlacePriestForCultAction).
        /// </summary>
        public static List<RessourceType> AllPlacePriestForCultActions(Game game, Player player)
        {
            int bonus = player.SpecialAbilities.Contains(SpecialAbility.EarnAdditionalCultWithPriest) ? 1 : 0;
            return Cults.Where(cult =>
            {
                // Only the first free slot of each cult counts. It must give at least one step,
                // with the ability's bonus step included.
                PriestSlot slot = PriestSlots(game, cult).FirstOrDefault(s => s.Owner == Guid.Empty);
                return slot != null && slot.CultEarned + bonus > 0;
            }).ToList();
        }

        /// <summary>
        /// Every cult (CompleteSpendPriestForCultAction).
        /// </summary>
        public static List<RessourceType> AllSpendPriestForCultActions(Game game, Player player)
        {
            return Cults.ToList();
        }

        /// <summary>
        /// Every cult (CompleteEarnChosenCultAction); a step past the top of a track is simply not taken.
        /// </summary>
        public static List<RessourceType> AllEarnChosenCultActions(Game game, Player player, int amount)
        {
            return Cults.ToList();
        }

        /// <summary>
        /// The cults the player has at least amount steps on (CompletePayChosenCultAction).
        /// </summary>
        public static List<RessourceType> AllPayChosenCultActions(Game game, Player player, int amount)
        {
            return Cults.Where(cult => player.Ressources[(int)cult] >= amount).ToList();
        }

        /// <summary>
        /// The bridges not yet built from a field of the player (CompletePlaceBridge), each bridge once.
        /// </summary>
        public static List<KeyValuePair<int, int>> AllPlaceBridgeActions(Game game, Player player)
        {
            var bridges = new List<KeyValuePair<int, int>>();
            foreach (MapField field in game.Map.FieldsAsList)
            {
                if (field.Owner != player.Id)
                {
                    continue;
                }
                foreach (int partner in field.BridgesIds)
                {
                    bool ownedBothEnds = game.Map.FieldsAsList[partner].Owner == player.Id;
                    // Both ends being the player's own would list the bridge twice, so it is kept
                    // only from the lower id: fields 4 and 9 give only (4, 9).
                    if (field.Locked[partner] && (!ownedBothEnds || field.Id < partner))
                    {
                        bridges.Add(new KeyValuePair<int, int>(field.Id, partner));
                    }
                }
            }
            return bridges;
        }

        /// <summary>
        /// The fields the pending terraform may start on (CompleteTerraformAction / CompleteTerraformToColorAction): free fields
        /// in reach (Dwarves and Fakirs also in teleport range) for which some colour can be paid. preferHome: only the fields
        /// that can end in the player's home colour, when there are any.
        /// </summary>
        public static List<int> AllChooseTerraformFieldActions(Game game, Player player, bool endOfRound, bool preferHome)
        {
            return TerraformFields(game, player, game.RoundDescription.ActionToComplete, endOfRound, preferHome);
        }

        /// <summary>
        /// The colours the field may get (CompleteTerraformAction): a colour whose spades beyond the free ones the player can
        /// pay (none at the end of a round), or the home colour the field has if a house can be built on it.
        /// preferHome: only the colours nearer the home colour than the field's, when there are any.
        /// </summary>
        public static List<FieldColor> AllChooseTerraformColorActions(Game game, Player player, int fieldid, int freeshovels, bool endOfRound, bool preferHome)
        {
            MapField field = game.Map.FieldsAsList[fieldid];
            List<FieldColor> colors = TerraformColors(game, player, field, freeshovels, endOfRound);
            if (!preferHome)
            {
                return colors;
            }
            FieldColor home = HomeColor(game, player);
            int distance = MapController.GetTerraformSteps(field.Color, home, game);
            // The home colour itself is always kept. Other colours are kept only when they are
            // fewer terraform steps from home than the field's current colour.
            var nearer = colors.Where(color => color == home || MapController.GetTerraformSteps(color, home, game) < distance).ToList();
            return nearer.Count > 0 ? nearer : colors;
        }

        /// <summary>
        /// The land colours the player can still gain the right to build on (CompleteAddPlacementSpecialAbilityAction):
        /// one coin, two for a colour another faction has; the home colour needs no right.
        /// </summary>
        public static List<FieldColor> AllChooseNewPlacementSpecialAbilityActions(Game game, Player player)
        {
            FieldColor home = HomeColor(game, player);
            // A colour another faction holds costs 2 coins, any other costs 1.
            return MapController.LandColors.Where(color => color != home && !player.SpecialAbilities.Contains(BuildAbility(color))
                && (IsOthersColor(game, color) ? 2 : 1) <= player.Ressources[(int)RessourceType.Coin]).ToList();
        }

        /// <summary>
        /// The land colours the shapeshifters may change to (CompleteChangeColorAction): not their colour, not another
        /// faction's, and they must be able to give up five power.
        /// </summary>
        public static List<FieldColor> AllChooseNewHomeColorActions(Game game, Player player)
        {
            // Without five tokens no colour can be offered.
            if (PowerTokens(player) < 5)
            {
                return new List<FieldColor>();
            }
            // ColorToColorless is the shapeshifters' current colour, so it is left out.
            return MapController.LandColors.Where(color => color != game.ColorToColorless && !IsOthersColor(game, color)).ToList();
        }

        /// <summary>
        /// The town bonuses left (CompleteChoseCityBonusAction).
        /// </summary>
        public static List<int> AllChoseCityBonusActions(Game game, Player player)
        {
            return game.AllCityBoni.Where(bonus => bonus.Value.BonusLeft > 0).Select(bonus => bonus.Key).OrderBy(id => id).ToList();
        }

        /// <summary>
        /// The free fields of a colour the player builds on in reach or teleport range whose teleport and house the player can pay (CompleteTeleportAction).
        /// </summary>
        public static List<int> AllTeleportActions(Game game, Player player)
        {
            // Copies the dictionary so the player's TeleportCost is not changed. The house, 1
            // worker and 2 coins, is added on top.
            var costs = new Dictionary<RessourceType, int>(player.TeleportCost ?? new Dictionary<RessourceType, int>());
            costs[RessourceType.Worker] = (costs.ContainsKey(RessourceType.Worker) ? costs[RessourceType.Worker] : 0) + 1;
            costs[RessourceType.Coin] = (costs.ContainsKey(RessourceType.Coin) ? costs[RessourceType.Coin] : 0) + 2;
            // A missing worker is made up with 3 power, a coin with 1 and a priest with 5. Short 2
            // workers and 1 coin, the player needs 7 power.
            int missingPower = 3 * Missing(player, RessourceType.Worker, costs) + Missing(player, RessourceType.Coin, costs) + 5 * Missing(player, RessourceType.Priest, costs);
            if (missingPower > PowerToSpend(player))
            {
                return new List<int>();
            }
            // Distinct removes fields that are both in reach and in teleport range.
            return player.OpenFieldsInRange.Concat(player.FieldsInTeleportRange).Distinct()
                .Where(id => IsFree(game.Map.FieldsAsList[id]) && MapController.CanBuildOn(game, player, game.Map.FieldsAsList[id].Color)).ToList();
        }

        /// <summary>
        /// The river fields over which the mermaids found a town (CompleteMermaidCityConnectionAction).
        /// </summary>
        public static List<int> AllMermaidCityConnectionActions(Game game, Player player)
        {
            return MapController.GetMermaidRiverConnectionFields(game, player, true);
        }

        /// <summary>
        /// The free riverside fields in reach the riverwalkers may build on, if they can pay a house (CompleteRiverwalkerPlaceHouseAction).
        /// </summary>
        public static List<int> AllRiverwalkerPlaceHouseActions(Game game, Player player)
        {
            if (!PreconditionController.CheckRessourceAndPowerCosts(game, player, player.BuildHouseAction.PaymentDict, true))
            {
                return new List<int>();
            }
            return MapController.GetOpenFieldsInRiverwalkerRange(game, player, true)
                .Where(id => IsFree(game.Map.FieldsAsList[id]) && MapController.CanBuildOn(game, player, game.Map.FieldsAsList[id].Color)).ToList();
        }

        #endregion

        #region Heuristics

        /// <summary>
        /// Whether the player should take the power a neighbour's building offers without searching: all of it can be
        /// charged, taking it gives the neighbour (cultists, shapeshifters) nothing, and it is free (one power) or costs
        /// one point (two power) in the first three rounds.
        /// </summary>
        public static bool easyAccept(Game game, Player player, int power, bool neighbourGains)
        {
            int chargeable = 2 * player.Ressources[(int)RessourceType.ManaPool1] + player.Ressources[(int)RessourceType.ManaPool2];
            if (neighbourGains || chargeable < power)
            {
                return false;
            }
            // While RoundIndex is below 3, power 1 or 2 is accepted; from then on only power 1 is.
            return power - 1 <= (game.RoundIndex < 3 ? 1 : 0);
        }

        /// <summary>
        /// The player's place on a cult track: how many players are ahead of it, -1 if it has not started on the track
        /// (only players on a track share its majority points).
        /// </summary>
        public static int relativeCultRanking(Game game, Player player, RessourceType cult)
        {
            int steps = player.Ressources[(int)cult];
            if (steps <= 0)
            {
                return -1;
            }
            // Only players strictly ahead count, so players tied on the same step share a place.
            return game.Players.Values.Count(other => other.Id != player.Id && other.Ressources[(int)cult] > steps);
        }

        #endregion

        #region Rules shared by the choices

        private static bool IsFree(MapField field)
        {
            // River fields are never free.
            return field.Owner == Guid.Empty && field.Building == BuildingType.None && field.Color != FieldColor.River;
        }

        private static FieldColor HomeColor(Game game, Player player)
        {
            return player.Homefield == FieldColor.Colorless ? game.ColorToColorless : player.Homefield;
        }

        private static SpecialAbility BuildAbility(FieldColor color)
        {
            // Relies on each SpecialAbility build right having the same number as its FieldColor.
            return (SpecialAbility)(int)color;
        }

        /// <summary>
        /// A colour another faction has reserved (ice and volcano factions' chosen colours stay open).
        /// </summary>
        private static bool IsOthersColor(Game game, FieldColor color)
        {
            return game.ReservedColors.Contains(color) && color != game.ColorToIce && color != game.ColorToVolcano;
        }

        private static int PowerTokens(Player player)
        {
            return player.Ressources[(int)RessourceType.ManaPool1] + player.Ressources[(int)RessourceType.ManaPool2] + player.Ressources[(int)RessourceType.ManaPool3];
        }

        /// <summary>
        /// The power the Complete* payments can spend: bowl III, and bowl II by burning half of it.
        /// </summary>
        private static int PowerToSpend(Player player)
        {
            // Half of bowl II rounds down: 2 in bowl III and 5 in bowl II give 2 + 2 = 4.
            return player.Ressources[(int)RessourceType.ManaPool3] + player.Ressources[(int)RessourceType.ManaPool2] / 2;
        }

        private static int Missing(Player player, RessourceType kind, Dictionary<RessourceType, int> costs)
        {
            return costs.ContainsKey(kind) ? Math.Max(0, costs[kind] - player.Ressources[(int)kind]) : 0;
        }

        private static bool CanAffordHouse(Game game, Player player)
        {
            return PreconditionController.CheckRessourceAndPowerCosts(game, player, player.BuildHouseAction.PaymentDict, true)
                && player.Ressources[(int)RessourceType.Houses] < 8;
        }

        private static List<PriestSlot> PriestSlots(Game game, RessourceType cult)
        {
            switch (cult)
            {
                case RessourceType.CultFire:
                    return game.FirePriestSlots;
                case RessourceType.CultWater:
                    return game.WaterPriestSlots;
                case RessourceType.CultEarth:
                    return game.EarthPriestSlots;
                // Air is returned for any value that is not Fire, Water or Earth.
                default:
                    return game.AirPriestSlots;
            }
        }

        /// <summary>
        /// A field neither owned nor river, and not another faction's ice or volcano.
        /// </summary>
        private static bool CanBeTerraformed(Player player, MapField field)
        {
            // Ice and volcano fields may be terraformed only by their own faction.
            return IsFree(field) && !((field.Color == FieldColor.Ice || field.Color == FieldColor.Volcano) && field.Color != player.Homefield);
        }

        /// <summary>
        /// The start fields of a terraform or terraform-to-colour action; see AllChooseTerraformFieldActions.
        /// </summary>
        private static List<int> TerraformFields(Game game, Player player, TXMActionBase action, bool endOfRound, bool preferHome)
        {
            var fields = new List<int>();
            if (action is TerraformToColorAction toColor)
            {
                // An action with the FreeDirectNeighborField precondition starts next to the
                // player's buildings, not anywhere in reach.
                IEnumerable<int> candidates = toColor.Preconditions.Any(p => p.Type == PreconditionType.FreeDirectNeighborField)
                    ? game.Map.FieldsAsList.Where(f => f.Owner == player.Id && f.Building != BuildingType.None).SelectMany(f => f.NeighborIds)
                    : player.OpenFieldsInRange;
                // every field ends in the target colour, so there is no home colour to prefer
                fields.AddRange(candidates.Distinct().Where(id => CanTerraformToColor(game, player, toColor, game.Map.FieldsAsList[id], endOfRound)));
                return fields;
            }
            var terraform = action as TerraformAction;
            if (terraform == null)
            {
                return fields;
            }
            FieldColor home = HomeColor(game, player);
            var homeFields = new List<int>();
            // Shares fields and homeFields with the method. Ids already added are skipped, so the
            // teleport pass adds only new fields.
            void AddFields(IEnumerable<int> ids)
            {
                foreach (int id in ids.Distinct())
                {
                    MapField field = game.Map.FieldsAsList[id];
                    if (fields.Contains(id) || !CanBeTerraformed(player, field))
                    {
                        continue;
                    }
                    List<FieldColor> colors = TerraformColors(game, player, field, terraform.FreeAmount, endOfRound);
                    if (colors.Count > 0)
                    {
                        fields.Add(id);
                        if (colors.Contains(home))
                        {
                            homeFields.Add(id);
                        }
                    }
                }
            }
            AddFields(player.OpenFieldsInRange);
            // Teleport range counts only for Dwarves and Fakirs, not at the end of a round, and
            // only with a teleport cost set.
            if ((player.Faction == FactionType.Dwarves || player.Faction == FactionType.Fakirs) && !endOfRound && player.TeleportCost != null)
            {
                // CompleteTerraformAction pays the teleport before the colour is chosen
                OncePaid(game, player, player.TeleportCost, () =>
                {
                    AddFields(player.FieldsInTeleportRange);
                    return true;
                });
            }
            // Falls back to every field when none can end in the home colour.
            return preferHome && homeFields.Count > 0 ? homeFields : fields;
        }

        /// <summary>
        /// A terraform or terraform-to-colour action has a start field once CheckAndExecuteAction has paid its PaymentDict.
        /// </summary>
        private static bool HasTerraformFieldOncePaid(Game game, Player player, TXMActionBase action)
        {
            // A Terraform action is cast to TerraformAction and any other type to
            // TerraformToColorAction, so an action of another type throws InvalidCastException.
            return OncePaid(game, player, action.PaymentDict, () => action.Type == ActionType.Terraform
                ? HasTerraformTarget(game, player, (TerraformAction)action)
                : TerraformFields(game, player, action, ((TerraformToColorAction)action).EndOfRound, false).Count > 0);
        }

        /// <summary>
        /// Looks on the stock that is left once the payment is made (false if it can't be made), then puts the stock back.
        /// </summary>
        private static bool OncePaid(Game game, Player player, Dictionary<RessourceType, int> payment, Func<bool> look)
        {
            if (payment == null || payment.Count == 0)
            {
                return look();
            }
            if (!PreconditionController.CheckRessourceAndPowerCosts(game, player, payment, true))
            {
                return false;
            }
            // Only the Ressources array is saved and restored, even if look throws. The dummy
            // message manager keeps the trial payment from being shown.
            int[] stock = (int[])player.Ressources.Clone();
            ActionController.ExecutePayment(payment, game, player, new TXMDummyMessageManager());
            try
            {
                return look();
            }
            finally
            {
                Array.Copy(stock, player.Ressources, stock.Length);
            }
        }

        /// <summary>
        /// The colours CompleteTerraformAction accepts for the field; see AllChooseTerraformColorActions.
        /// </summary>
        private static List<FieldColor> TerraformColors(Game game, Player player, MapField field, int freeShovels, bool endOfRound)
        {
            var colors = new List<FieldColor>();
            if (!CanBeTerraformed(player, field))
            {
                return colors;
            }
            FieldColor home = HomeColor(game, player);
            // An ice faction may also turn a field into ice.
            IEnumerable<FieldColor> candidates = player.Homefield == FieldColor.Ice ? MapController.LandColors.Concat(new[] { FieldColor.Ice }) : MapController.LandColors;
            foreach (FieldColor color in candidates)
            {
                if (color == field.Color)
                {
                    // Keeping the field's colour is offered only when that colour is home, it is
                    // not the end of a round, and a house is affordable.
                    if (color == home && !endOfRound && CanAffordHouse(game, player))
                    {
                        colors.Add(color);
                    }
                    continue;
                }
                // Three steps with one free spade leave 2 spades to pay.
                int unpaid = Math.Max(0, MapController.GetTerraformSteps(color, field.Color, game) - freeShovels);
                // At the end of a round only colours the free spades fully cover are offered.
                if ((!endOfRound || unpaid == 0) && CanPayShovels(player, unpaid))
                {
                    colors.Add(color);
                }
            }
            return colors;
        }

        /// <summary>
        /// CompleteTerraformAction's payment: workers (priests for the Darklings), the rest with power.
        /// </summary>
        private static bool CanPayShovels(Player player, int shovels)
        {
            if (shovels <= 0)
            {
                return true;
            }
            if (player.Faction == FactionType.Darklings)
            {
                int missingPriests = shovels - player.Ressources[(int)RessourceType.Priest];
                // The Darklings pay with priests, and each missing priest costs 5 power.
                return missingPriests <= 0 || 5 * missingPriests <= PowerToSpend(player);
            }
            // Two spades at a shovel cost of 2 need 4 workers; holding 1 leaves 3 missing, which
            // need 9 power.
            int missingWorkers = shovels * player.ShovelWorkerCost - player.Ressources[(int)RessourceType.Worker];
            return missingWorkers <= 0 || 3 * missingWorkers <= PowerToSpend(player);
        }

        /// <summary>
        /// CompleteTerraformToColorAction: a field already of the target colour needs a house to be built on it; otherwise the
        /// spades beyond the free ones are paid with workers, power or priests, and a volcano's extra cost with power or a cult.
        /// </summary>
        private static bool CanTerraformToColor(Game game, Player player, TerraformToColorAction action, MapField field, bool endOfRound)
        {
            if (!CanBeTerraformed(player, field))
            {
                return false;
            }
            if (field.Color == action.TargetColor)
            {
                return !endOfRound && CanAffordHouse(game, player);
            }
            int missingWorkers = Math.Max(0, action.ShovelCost - action.FreeShovels) * player.ShovelWorkerCost - player.Ressources[(int)RessourceType.Worker];
            int power = PowerToSpend(player);
            // Fails only when power alone cannot cover the missing workers and neither can power
            // in threes plus priests. Short 2 workers with 3 power and 1 priest passes.
            if (missingWorkers > 0 && 3 * missingWorkers > power && power / 3 + player.Ressources[(int)RessourceType.Priest] < missingWorkers)
            {
                return false;
            }
            if (action.AdditionalUnownedCost == null)
            {
                return true;
            }
            var costs = new Dictionary<RessourceType, int>(action.AdditionalUnownedCost);
            var reserved = new List<FieldColor>(game.ReservedColors);
            // The chosen ice and volcano colours do not count as another faction's colour.
            reserved.Remove(game.ColorToIce);
            reserved.Remove(game.ColorToVolcano);
            // The owned surcharge is added only for a field of a colour another faction holds.
            if (reserved.Contains(field.Color) && field.Color != FieldColor.Volcano && field.Color != game.ColorToIce
                && (field.Color != game.ColorToColorless || game.HasShapeshifters))
            {
                foreach (var cost in action.AdditionalOwnedCost)
                {
                    costs[cost.Key] = (costs.ContainsKey(cost.Key) ? costs[cost.Key] : 0) + cost.Value;
                }
            }
            foreach (var cost in costs)
            {
                if (cost.Key == RessourceType.ManaPool1 && PowerTokens(player) < cost.Value)
                {
                    return false;
                }
                if (cost.Key == RessourceType.AnyCult && AllPayChosenCultActions(game, player, cost.Value).Count == 0)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
