/*
 * Sets a Player up as the Darklings faction with Swamp as home terrain. It runs the base setup
 * first, then sets the faction values; unless refit is true, it also sets starting resources, boat
 * range and the three shovel worker cost fields. It then replaces the terraform action, the
 * sanctuary income list and the castle and sanctuary upgrades. The castle upgrade carries a chain
 * of three worker-for-priest exchanges, each nested in the previous one's FollowUpActions. They
 * can only be taken in order, and the chain ends at the first one whose precondition fails.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Preconditions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    public static class DarklingsCreator
    {
        /// <summary>
        /// With refit true, the starting values and shovel cost fields are skipped; the action
        /// objects below are rebuilt on every call.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Must come first so the faction assignments overwrite any base value in the same
            // properties.
            PlayerController.CreateBasePlayerInfo(player);


            player.Faction = FactionType.Darklings;
            player.Homefield = FieldColor.Swamp;

            if (!refit)
            {
                // Starts with one worker and one priest, with PriestsLeft at 6; PriestsLeft is
                // also a precondition key in the castle's exchange chain below.
                player.Ressources[(int)RessourceType.Worker] = 1;
                player.Ressources[(int)RessourceType.Priest] = 1;
                player.Ressources[(int)RessourceType.PriestsLeft] = 6;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Water] = 1;
                // Water and Earth start at 1 each, and the mana pools at 5 and 7.
                player.Ressources[(int)RessourceType.Earth] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;
                player.MinBoat = 0;
                player.MaxBoat = 3;
                // All three shovel worker cost fields get the same value, -1, and only in the
                // non-refit branch, so a refit leaves them as they were.
                player.MinShovelWorkerCost = -1;
                player.MaxShovelWorkerCost = -1;
                player.ShovelWorkerCost = -1;
            }

            // Replaces the terraform action with one gated on CanAffordShovelOrHousePrecondition
            // at Amount 1 and on an empty field being in reach.
            player.TerraformAction = new TerraformAction()
            {
                Preconditions = new List<PreconditionBase>()
                {
                    new CanAffordShovelOrHousePrecondition()
                    {
                        Amount = 1
                    },
                    new EmptyFieldInreachPrecondition()
                }
            };

            // Sanctuary income has two entries: entry 0 holds an empty dictionary and grants
            // nothing, and entry 1 grants 2 priests.
            player.SanctuaryIncomeActions = new List<EarnRessourceAction>()
            {
                new EarnRessourceAction() 
                {
                    RessourceDict =  new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction()
                {
                    RessourceDict =  new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Priest, 2}
                    }
                }
            };

            // Castle from a tradehouse for 4 workers, 6 coins and 1 tradehouse, which
            // MinRessources mirrors, with Castles held at 0.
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
                            {RessourceType.Coin, 6}
                        }
                    }
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,4},
                    {RessourceType.Coin,6},
                    {RessourceType.Tradehouses,1},
                },
                FollowUpActions = new List<TXMActionBase>()
                {
                    new EarnRessourceAction()
                    {
                        // First exchange: it requires at least 1 worker and 1 PriestsLeft with
                        // DisallowPower set, pays 1 worker and earns 1 priest. Example: with 2
                        // workers and no other worker gain, the first and second exchanges pay
                        // them both and the third fails its worker check, so only 2 priests are
                        // gained.
                        Preconditions = new List<PreconditionBase>() {
                            new MinRessourcesPrecondition()
                            {
                                MinRessources = new Dictionary<RessourceType, int>()
                                {
                                    {RessourceType.Worker, 1},
                                    {RessourceType.PriestsLeft, 1},
                                },DisallowPower = true
                            }
                        },
                        PaymentDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Worker, 1},
                        },
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Priest, 1},
                        }, 
                        FollowUpActions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Second exchange, reachable only as the first one's follow-up,
                                // with the same check, payment and gain.
                                Preconditions = new List<PreconditionBase>() {
                                    new MinRessourcesPrecondition()
                                    {
                                        MinRessources = new Dictionary<RessourceType, int>()
                                        {
                                            {RessourceType.Worker, 1},
                                            {RessourceType.PriestsLeft, 1},
                                        },DisallowPower = true
                                    }
                                },
                                PaymentDict = new Dictionary<RessourceType, int>()
                                {
                                    {RessourceType.Worker, 1},
                                },
                                RessourceDict = new Dictionary<RessourceType, int>()
                                {
                                    {RessourceType.Priest, 1},
                                }, 
                                FollowUpActions = new List<TXMActionBase>()
                                {
                                    new EarnRessourceAction()
                                    {
                                        // Third and last exchange; it has no FollowUpActions, so
                                        // this castle chain yields at most three priests.
                                        Preconditions = new List<PreconditionBase>() {
                                            new MinRessourcesPrecondition()
                                            {
                                                MinRessources = new Dictionary<RessourceType, int>()
                                                {
                                                    {RessourceType.Worker, 1},
                                                    {RessourceType.PriestsLeft, 1},
                                                },DisallowPower = true
                                            }
                                        },
                                        PaymentDict = new Dictionary<RessourceType, int>()
                                        {
                                            {RessourceType.Worker, 1},
                                        },
                                        RessourceDict = new Dictionary<RessourceType, int>()
                                        {
                                            {RessourceType.Priest, 1},
                                        }, 
                                    }
                                }
                            }
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };
            // Sanctuary from a temple for 4 workers, 10 coins and 1 temple, with Sanctuaries held
            // at 0 and a single miracle choice as follow-up.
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
                            {RessourceType.Coin, 10}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,4},
                    {RessourceType.Coin,10},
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
        }
    }
}
