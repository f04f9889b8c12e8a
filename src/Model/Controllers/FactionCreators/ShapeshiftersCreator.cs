/*
 * Sets up a player as the Shapeshifters faction. After the shared base setup it sets a colorless
 * home field, writes starting stock only on a fresh setup, removes the shovel upgrade, and
 * replaces the castle income and both building upgrades. Building the castle adds a repeatable
 * color-change action to the player, gated on holding at least 5 in the first mana pool.
 * TerraformAction and HouseIncomeActions are not assigned here, so they keep whatever the player
 * has after CreateBasePlayerInfo.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>
    /// This class creates the player mat and starting positions
    /// of the faction of the <see cref="FactionType.Shapeshifters"/>.
    /// </summary>
    public static class ShapeshiftersCreator
    {
        /// <summary>
        /// Creates the Shapeshifters.
        /// </summary>
        /// <param name="player">The player owning the faction.</param>
        /// <param name="refit">True, if the player is already on the board and creates a new faction.</param>
        public static void Create(Player player, bool refit)
        {
            // Runs first so the faction values below override anything the base setup writes to
            // the same fields.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Shapeshifters;
            player.Homefield = FieldColor.Colorless;

            #region Starting Ressources

            // On refit this block is skipped and all starting values carry over from the previous
            // state.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Water] = 1;
                player.Ressources[(int)RessourceType.Fire] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 4;
                player.Ressources[(int)RessourceType.ManaPool2] = 4;
                // The boat range is 0 to 3. CurrentBoat is not set, unlike in the Riverwalkers
                // setup.
                player.MinBoat = 0;
                player.MaxBoat = 3;
                // Only the minimum shovel worker cost is written. The maximum and current cost
                // keep their base or prior values.
                player.MinShovelWorkerCost = 3;
            }

            #endregion

            #region Special Actions

            #region Upgrade Shovel

            // Nulled on every call, refit or not, replacing any shovel upgrade the player held.
            player.UpgradeShovelAction = null;

            #endregion

            #region Increase Income

            // Two entries: the first has an empty dictionary and grants nothing, and the second
            // grants 4 to the first mana pool.
            player.CastleIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {{RessourceType.ManaPool1, 4}}
                }
            };

            #endregion

            #region Upgrade Building

            // The castle takes 3 workers against the sanctuary's 4, with 6 coin for both. As in
            // the other creators, the minimums match PaymentDict exactly, and no castle may
            // already be held.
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
                            {RessourceType.Worker,3},
                            {RessourceType.Coin,6}
                        }
                    },
                },
                PaymentDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Worker, 3},
                    {RessourceType.Coin, 6},
                    {RessourceType.Tradehouses, 1}},
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new List<TXMActionBase>
                {
                    new AddPlayerActionAction
                    {
                        // Building the castle hands the player a ChangeColorAction through
                        // AddPlayerActionAction. It is marked as a faction action and is
                        // Repeatable, and each use needs at least 5 ManaPool1 under its own
                        // MinRessourcesPrecondition.
                        NewAction = new ChangeColorAction
                            {
                                Preconditions = new List<PreconditionBase>
                                {
                                    new MinRessourcesPrecondition
                                    {
                                        MinRessources = new Dictionary<RessourceType, int>
                                        {
                                            { RessourceType.ManaPool1, 5 }
                                        }
                                    }
                                },
                                Marker = MarkerType.FactionAction,
                                Repeatable = true,
                            }
                    },
                 },
            FollowUpTriggerType = ActionType.UpgradeToCastle,
                };

            // Needs zero sanctuaries held and at least one temple, 4 workers and 6 coin, the same
            // amounts PaymentDict takes.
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
