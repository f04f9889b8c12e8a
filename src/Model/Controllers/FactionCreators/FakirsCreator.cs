/*
 * Sets a Player up as the Fakirs faction, which reaches fields by teleporting and has no boat.
 * After the base setup call, it writes the faction and desert home field, and only when refit is
 * false does it write the starting resources, boat limits, teleport range and cost, and the
 * minimum shovel worker cost. It then clears the boat upgrade actions, rebuilds the castle and
 * sanctuary upgrades, and replaces the castle income table. Finally, it installs a Teleport
 * trigger that earns score, and the castle's follow-up widens the teleport range.
 */
namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    using System.Collections.Generic;

    using garvoVo.Logic.TXM.Model.Actions;
    using garvoVo.Logic.TXM.Model.Map;
    using garvoVo.Logic.TXM.Model.Preconditions;

    public static class FakirsCreator
    {
        public static void Create(Player player, bool refit)
        {
            #region Base Init
            // This runs first so the Fakirs values below are written on top of the base player
            // info.
            PlayerController.CreateBasePlayerInfo(player);

            // These values should be calculated only according to the faction
            player.Faction = FactionType.Fakirs;
            player.Homefield = FieldColor.Desert;
            #endregion
            #region Starting Resources
            // On a refit the resources, boat limits and teleport settings are all kept. The
            // actions, income and triggers below are rebuilt regardless.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Fire] = 1;
                player.Ressources[(int)RessourceType.Air] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 7;
                player.Ressources[(int)RessourceType.ManaPool2] = 5;
                player.MinBoat = 0;
                // MinBoat and MaxBoat are both 0, so the boat range is fixed at zero.
                player.MaxBoat = 0;
                // The teleport range starts at 2. Each castle follow-up adds 1, so building the
                // castle after a fresh setup gives 3.
                player.TeleportRange = 2;
                // A new dictionary is assigned, so each teleport costs 1 Priest and any cost set
                // earlier is discarded.
                player.TeleportCost = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Priest, 1}
                };
                // Sets MinShovelWorkerCost to 2.
                player.MinShovelWorkerCost = 2;

            }

            #endregion

            #region Actions

            // This is outside the refit check. It empties the boat upgrade list on every call,
            // including a refit, which matches MaxBoat being 0.
            player.UpgradeBoatActions.Clear();
            // Castle upgrade from a trade house, costing 4 workers, 10 coins and 1 trade house.
            // The Min amounts match the payment, and the Castles limit of 0 allows only one.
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
                            {RessourceType.Worker, 4},
                            {RessourceType.Coin, 10},
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 10},
                    {RessourceType.Tradehouses, 1},
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new List<TXMActionBase>
                {
                    new IncreaseTeleportRangeAction
                    {
                        // This follow-up raises the teleport range by 1 after the castle is built.
                        // It is the only castle follow-up this faction has, with no miracle
                        // choice.
                        RangeIncrease = 1
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };
            // Sanctuary upgrade from a temple, costing 4 workers and 6 coins and limited to one.
            // Its only follow-up is a miracle choice guarded by availability.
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
                            {RessourceType.Worker, 4},
                            {RessourceType.Coin, 6}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 6},
                    {RessourceType.Temples, 1}
                },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>
                {
                    new ChoseMiracleAction
                    {
                        Preconditions = new List<PreconditionBase>
                        {
                            new AvailableMiraclePrecondition()
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary
            };
            #endregion

            #region Direct Income
            // This replaces the castle income table with two entries read by position. The first
            // grants nothing and the second grants 1 Priest.
            player.CastleIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction
                {
                    // An empty dictionary, not null, lets the first entry run and grant nothing.
                    RessourceDict = new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1}
                    }
                }
            };

            #endregion
            #region Action Triggers

            // Assigning a new list drops any Teleport triggers already on this player, so calling
            // Create again does not stack a second score action.
            player.ActionTypeTriggers[ActionType.Teleport] = new List<TXMActionBase>();
            // Each teleport then earns 4 score through the trigger.
            player.ActionTypeTriggers[ActionType.Teleport].Add(new EarnScoreAction
            {
                Amount = 4
            });

            #endregion
        }
    }

}
