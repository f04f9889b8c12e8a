/*
 * Sets up a player as the Riverwalkers faction. After the shared base setup it fixes a colorless
 * home field, writes starting stock only on a fresh setup, and replaces the terraform, shovel,
 * boat, income and building-upgrade actions. Terraforming is replaced by a house placement limited
 * to river fields, boat upgrades are removed, and the boat is pinned at level 1. Income comes from
 * a house track of worker gains and a temple track that hands out priests, mana and placement
 * abilities. The castle upgrade offers up to two optional bridges in sequence.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>
    /// This class creates the player mat and starting positions
    /// of the faction of the <see cref="FactionType.Riverwalkers"/>.
    /// </summary>
    public static class RiverwalkersCreator
    {
        /// <summary>
        /// Creates the Riverwalkers.
        /// </summary>
        /// <param name="player">The player owning the faction.</param>
        /// <param name="refit">True, if the player is already on the board and creates a new faction.</param>
        public static void Create(Player player, bool refit)
        {
            // Called first so the assignments below override whatever the base setup writes.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Riverwalkers;
            // The home field is Colorless rather than a terrain color. Placement goes through
            // RiverwalkerPlaceHouseAction below instead of terraforming toward a home color.
            player.Homefield = FieldColor.Colorless;

            #region Starting Ressources

            // Skipped on refit, so a player switching faction keeps resources, boat and shovel
            // values; the boat upgrade list is still cleared below.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                // Only Fire and Air get starting amounts. Water and Earth are not written here, so
                // they keep whatever the base setup left.
                player.Ressources[(int)RessourceType.Fire] = 1;
                player.Ressources[(int)RessourceType.Air] = 1;
                // The mana pools start uneven, with 10 in the first and 2 in the second.
                player.Ressources[(int)RessourceType.ManaPool1] = 10;
                player.Ressources[(int)RessourceType.ManaPool2] = 2;
                // Min, max and current boat are all 1. With UpgradeBoatActions emptied below, the
                // boat level has no range to move in.
                player.MinBoat = 1;
                player.MaxBoat = 1;
                player.CurrentBoat = 1;
                // All three shovel worker cost fields share -1 and are written only on a fresh
                // setup.
                player.MaxShovelWorkerCost = -1;
                player.MinShovelWorkerCost = -1;
                player.ShovelWorkerCost = -1;
            }

            #endregion

            #region Special Actions

            #region Terraform and Upgrade Boat

            // The terraform slot holds a house placement instead. It requires that the player can
            // afford a house and that a buildable river field is in reach, and its follow-ups are
            // tied to ActionType.PlaceHouse.
            player.TerraformAction = new RiverwalkerPlaceHouseAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new CanAffordHousePrecondition(),
                    new BuildableFieldOnRiverInReachPrecondition()
                },
                FollowUpTriggerType = ActionType.PlaceHouse
            };

            // Both upgrade paths are removed on every call, refit or not. Clear empties the
            // existing list in place rather than assigning a new one, so UpgradeBoatActions must
            // already be non-null here or the call throws.
            player.UpgradeShovelAction = null;
            player.UpgradeBoatActions.Clear();

            #endregion

            #region Increase Income

            // Nine worker gains of 1, 2, 3, 3, 4, 5, 5, 6, 7. Values repeat at the third/fourth
            // and sixth/seventh entries, and unlike the Acolytes track the first entry already
            // yields a worker.
            player.HouseIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 1}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 2}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 3}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 3}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 4}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 5}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 5}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 6}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 7}}},
            };

            // Four entries; the first grants nothing and has no follow-ups. The next three give 1
            // priest, then 1 priest plus 5 ManaPool1, then 2 priests plus 5 ManaPool1. They are
            // paired with one, one and two placement abilities respectively.
            player.TempleIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction
                {
                    // An empty, non-null dictionary, so this entry grants no resources.
                    RessourceDict = new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Priest, 1}},
                    FollowUpActions = new List<TXMActionBase> {
                        new AddPlacementSpecialAbilityAction {
                            // Each ability grant carries its own
                            // PlacementSpecialAbilityLeftPrecondition, so it is checked at the
                            // moment that grant runs.
                            Preconditions = new List<PreconditionBase> {new PlacementSpecialAbilityLeftPrecondition()},
                        }}
                },
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Priest, 1},
                    {RessourceType.ManaPool1, 5}},
                    FollowUpActions = new List<TXMActionBase> {
                        new AddPlacementSpecialAbilityAction {
                            Preconditions = new List<PreconditionBase> {new PlacementSpecialAbilityLeftPrecondition()},
                        }}
                },
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Priest, 2},
                    {RessourceType.ManaPool1, 5}},
                    FollowUpActions = new List<TXMActionBase> {
                        new AddPlacementSpecialAbilityAction {
                            // The two abilities are chained: the second
                            // AddPlacementSpecialAbilityAction is a follow-up of the first. Each
                            // has its own PlacementSpecialAbilityLeftPrecondition, so the second
                            // is checked separately after the first.
                            Preconditions = new List<PreconditionBase> {new PlacementSpecialAbilityLeftPrecondition()},
                            FollowUpActions = new List<TXMActionBase> {
                                new AddPlacementSpecialAbilityAction {
                                    Preconditions = new List<PreconditionBase> {new PlacementSpecialAbilityLeftPrecondition()},
                                }}
                        }}
                },
            };

            #endregion

            #region Upgrade Building

            // The castle costs 4 workers, 6 coin and one tradehouse. The same values appear as
            // minimums, with a zero-castle maximum, so PaymentDict and MinRessources have to stay
            // equal.
            player.BuildCastleAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new MaxRessourcesPrecondition
                    {
                        MaxRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Castles, 0}
                        }
                    },
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Tradehouses, 1},
                            {RessourceType.Worker,4},
                            {RessourceType.Coin,6}
                        }
                    },
                },
                PaymentDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 6},
                    {RessourceType.Tradehouses, 1}},
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new List<TXMActionBase>
                {
                    new OptionalAction
                    {
                        // Allows up to two bridges, each an OptionalAction wrapping a
                        // PlaceBridgeAction that pays one Bridge. The second optional is the
                        // follow-up of the first bridge action, so it is reachable only through
                        // it. Each wrapper and the action it wraps carry the same
                        // CanBuildBridgePrecondition with Unblocked = true, and both wrappers use
                        // the "Riverwalker_Bridge" LocaString.
                        Action = new PlaceBridgeAction
                        {
                            Preconditions = new List<PreconditionBase>
                            {
                                new CanBuildBridgePrecondition {Unblocked = true},
                            },
                            PaymentDict = new Dictionary<RessourceType, int> {{RessourceType.Bridge, 1}},
                            FollowUpActions = new List<TXMActionBase>
                            {
                                new OptionalAction
                                {
                                    // This inner bridge has no follow-ups, which ends the chain at
                                    // two bridges.
                                    Action = new PlaceBridgeAction
                                    {
                                        Preconditions = new List<PreconditionBase>
                                        {
                                            new CanBuildBridgePrecondition {Unblocked = true},
                                        },
                                        PaymentDict = new Dictionary<RessourceType, int> {{RessourceType.Bridge, 1}},
                                    },
                                    Preconditions = new List<PreconditionBase>
                                    {
                                        new CanBuildBridgePrecondition {Unblocked = true},
                                    },
                                    LocaString = "Riverwalker_Bridge",
                                },
                            },
                        },
                        Preconditions = new List<PreconditionBase>
                        {
                            new CanBuildBridgePrecondition {Unblocked = true},
                        },
                        LocaString = "Riverwalker_Bridge",
                    },
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle,
            };

            // Mirrors the castle pattern with temples. It needs zero sanctuaries held and at least
            // one temple, 4 workers and 6 coin, the same amounts PaymentDict takes.
            player.BuildSanctuaryAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new MaxRessourcesPrecondition
                    {
                        MaxRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Sanctuaries, 0}
                        }
                    },
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Temples, 1},
                            {RessourceType.Worker,4},
                            {RessourceType.Coin,6}
                        }
                    },
                },
                PaymentDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 6},
                    {RessourceType.Temples, 1}},
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>
                {
                    new ChoseMiracleAction
                    {
                        // The miracle choice is gated by its own AvailableMiraclePrecondition,
                        // separate from the upgrade's checks.
                        Preconditions = new List<PreconditionBase>
                        {
                            new AvailableMiraclePrecondition()
                        }
                    },
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary,
            };

            #endregion

            #endregion
        }
    }
}
