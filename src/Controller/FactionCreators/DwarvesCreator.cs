/*
 * Configures a Player for the Dwarves faction in one static call.
 * PlayerController.CreateBasePlayerInfo runs first, then the faction and Mountain home field are
 * set, and starting resources, boat limits, teleport range and teleport cost are set only when
 * refit is false. Everything after that runs on every call: boat upgrade actions are cleared, and
 * the trade-house income list, the castle and sanctuary upgrade actions and the teleport score
 * trigger are rebuilt as new objects. The castle follow-up carries a ChangeTeleportCostAction of 1
 * Worker, so both it and the starting cost of 2 Workers concern TeleportCost.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Controller.FactionCreators
{
    public class DwarvesCreator
    {
        /// <summary>
        /// With refit true the guarded block is skipped, so current resources, MinBoat, MaxBoat,
        /// TeleportRange and TeleportCost are kept, while faction, home field and every action
        /// object below are still replaced.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Runs before every assignment here, so each field set afterwards overrides whatever
            // the base setup gave it.
            PlayerController.CreateBasePlayerInfo(player);

            player.Faction = FactionType.Dwarves;
            player.Homefield = FieldColor.Mountain;
            // base ressources
            if (refit == false)
            {
                // Each amount is written at the enum's integer value; ManaPool1 and ManaPool2 are
                // separate entries holding 5 and 7.
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Earth] = 2;
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;

                // no boat needed for dwarves teleports

                player.MinBoat = 0;
                player.MaxBoat = 0;

                // base teleport range and cost

                player.TeleportRange = 2;
                // A new dictionary replaces any earlier cost; compare the castle follow-up, whose
                // NewCosts list 1 Worker instead of these 2.
                player.TeleportCost = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker, 2}
                };
            }

            // empty stepping stone upgrade actions

            player.UpgradeBoatActions.Clear();

            // special:

            player.TradeHouseIncomeActions = new List<EarnRessourceAction>()
            {
                new EarnRessourceAction
                {
                    // Five entries in list order: index 0 has an empty dictionary, and indexes 1
                    // to 4 give Coin/ManaPool1 of 3/1, 5/2, 7/4 and 10/6. Assigning a new list on
                    // each call drops any earlier entries.
                    RessourceDict = new Dictionary<RessourceType, int>
                        {
                        }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Coin, 3},
                            {RessourceType.ManaPool1, 1},
                        }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Coin, 5},
                            {RessourceType.ManaPool1, 2},
                        }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Coin, 7},
                            {RessourceType.ManaPool1, 4},
                        }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Coin, 10},
                            {RessourceType.ManaPool1, 6},
                        }
                },

            };

            // setup food/build costs
            player.BuildCastleAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>()
                {
                    new MaxRessourcesPrecondition
                    {
                        // Castles appears at 0 in the max check, while Tradehouses 1, Worker 4 and
                        // Coin 6 form the min check; PaymentDict repeats exactly those three
                        // amounts, so changing a cost means editing both dictionaries.
                        MaxRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Castles , 0}
                        }

                    },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {
                            { RessourceType.Tradehouses , 1},
                            { RessourceType.Worker , 4},
                            { RessourceType.Coin , 6},
                        }

                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    { RessourceType.Worker , 4},
                    { RessourceType.Coin , 6},
                    { RessourceType.Tradehouses , 1},
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new System.Collections.Generic.List<TXMActionBase>()
                {
                    new ChangeTeleportCostAction
                    {
                        // 1 Worker, against the 2 Workers set as the starting teleport cost in the
                        // non-refit block.
                        NewCosts = new Dictionary<RessourceType, int>(){{RessourceType.Worker,1 }}, 
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };

            // Same shape as the castle action but from Temple to Sanctuary: Sanctuaries at 0 in
            // the max check, Temples 1, Worker 4 and Coin 6 in the min check, and a payment
            // mirroring those amounts.
            player.BuildSanctuaryAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>()
                {
                    new MaxRessourcesPrecondition
                    {
                        MaxRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Sanctuaries , 0}
                        }

                    },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Temples , 1},
                            { RessourceType.Worker , 4},
                            { RessourceType.Coin , 6},

                        }

                    }
                },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    { RessourceType.Worker , 4},
                    { RessourceType.Coin , 6},
                    { RessourceType.Temples , 1},
                },
                FollowUpActions = new System.Collections.Generic.List<TXMActionBase>()
                {
                    new ChoseMiracleAction()
                    {
                        // This list belongs to the follow-up alone and is separate from the
                        // upgrade's own preconditions.
                        Preconditions = new List<PreconditionBase>()
                        {
                            new AvailableMiraclePrecondition()
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary

            };

            // trigger action for teleport of faction

            player.ActionTypeTriggers[ActionType.Teleport] = new List<TXMActionBase>();

            // Amount 4 is tied to ActionType.Teleport; since the list was just recreated, repeated
            // Create calls, refit included, leave exactly one entry in it.
            player.ActionTypeTriggers[ActionType.Teleport].Add(new EarnScoreAction
            {
                Amount = 4,
            });

        }
    }
}
