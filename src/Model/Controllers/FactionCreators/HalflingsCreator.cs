/*
 * Sets a Player up as the Halflings faction on Fields home terrain: base setup, faction values,
 * then starting resources and boat range unless refit is true. It then replaces the shovel
 * upgrade, castle and sanctuary actions. Last, it registers a trigger under ActionType.Terraform
 * holding an EarnScorePerShovelAction with Amount 1. The shovel upgrade pays a priest among its
 * costs and earns 6 score. The castle's follow-up is a non-repeatable terraform with FreeAmount 3.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Preconditions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    public static class HalflingsCreator
    {
        /// <summary>
        /// With refit true, only the starting values are skipped; the actions and the Terraform
        /// trigger are rebuilt on every call.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Called first so that everything assigned below takes precedence over base values in
            // the same properties.
            PlayerController.CreateBasePlayerInfo(player);

            player.Faction = FactionType.Halflings;
            player.Homefield = FieldColor.Fields;

            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Earth] = 1;
                player.Ressources[(int)RessourceType.Air] = 1;
                // Mana pools start at 3 and 9 here, where the other creators use 5 and 7; both
                // pairs total 12.
                player.Ressources[(int)RessourceType.ManaPool1] = 3;
                player.Ressources[(int)RessourceType.ManaPool2] = 9;
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }

            // Shovel upgrade gated on ShovelLeftToUpgradePrecondition and on holding at least 1
            // priest, 2 workers and 1 coin, the same amounts PaymentDict charges; its follow-up
            // adds 6 score.
            player.UpgradeShovelAction = new UpgradeShovelAction()
            {
                Preconditions = new List<PreconditionBase>() {
                    new ShovelLeftToUpgradePrecondition(),
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Priest, 1},
                            {RessourceType.Worker, 2},
                            {RessourceType.Coin, 1},
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,2},
                    {RessourceType.Priest, 1},
                    {RessourceType.Coin, 1},
                },
                FollowUpActions = new List<TXMActionBase>() {
                    new EarnScoreAction()
                    {
                        Amount = 6,
                    }
                }
            };

            // Castle from a tradehouse for 4 workers, 8 coins and 1 tradehouse, with Castles held
            // at 0.
            player.BuildCastleAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase> {
                    new MaxRessourcesPrecondition() 
                    {
                        MaxRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Castles, 0},
                        }
                    },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Tradehouses, 1},
                            {RessourceType.Worker, 4},
                            {RessourceType.Coin, 8}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,4},
                    {RessourceType.Coin,8},
                    {RessourceType.Tradehouses,1},
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new List<TXMActionBase>() {
                    new TerraformAction()
                    {
                        // Follow-up terraform with FreeAmount 3 and Repeatable false; its field
                        // precondition sets both Unblocked and FreeShovel.
                        FreeAmount = 3, Repeatable = false,
                        Preconditions = new List<PreconditionBase>() {
                            new EmptyFieldInreachPrecondition()
                            {
                                Unblocked = true,FreeShovel = true
                            }
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };
            // Sanctuary from a temple for 4 workers, 6 coins and 1 temple, with Sanctuaries held
            // at 0 and one miracle choice as follow-up.
            player.BuildSanctuaryAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase> {
                    new MaxRessourcesPrecondition() 
                    {
                        MaxRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Sanctuaries, 0},
                        }
                    },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Temples, 1},
                            {RessourceType.Worker, 4},
                            {RessourceType.Coin, 6}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,4},
                    {RessourceType.Coin,6},
                    {RessourceType.Temples,1},
                },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>() {
                    new ChoseMiracleAction() {
                        Preconditions = new List<PreconditionBase>() {
                            new AvailableMiraclePrecondition()
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary
            };
            // Assigning a new list discards anything already stored under ActionType.Terraform, so
            // this line must stay before the Add that follows.
            player.ActionTypeTriggers[ActionType.Terraform] = new List<TXMActionBase>();
            // The EarnScorePerShovelAction with Amount 1 and IncomeSource.None becomes the only
            // entry of that trigger list.
            player.ActionTypeTriggers[ActionType.Terraform].Add(new EarnScorePerShovelAction()
            {
                Amount = 1, 
                IncomeSource = IncomeSource.None,
            });
        }
    }
}
