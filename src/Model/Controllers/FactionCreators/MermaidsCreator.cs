/*
 * Configures a Player as the Mermaids faction on the Lake home terrain. Create first calls
 * PlayerController.CreateBasePlayerInfo. It then sets the faction and home field, and only on a
 * fresh setup the starting resources and boat range. Last, it assigns the action objects: four
 * boat upgrades, castle income, castle and sanctuary upgrades, and a repeatable faction action.
 * Each action is described as data: the preconditions that gate it, a payment dictionary and the
 * follow-up actions it runs.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>
    /// Sets up the mermaids faction, whose home terrain is the lake.
    /// </summary>
    public static class MermaidsCreator
    {
        /// <summary>
        /// refit chooses between a full setup and a rebuild. With refit true, the Ressources array
        /// and the boat fields keep the values they already hold, while faction, home field and
        /// every action object below are set in both cases. Each call builds new lists and
        /// dictionaries, so no two calls share action instances.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Runs before the faction-specific assignments, so any of these fields that the base
            // setup also fills ends up with the Mermaids value.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Mermaids;
            player.Homefield = FieldColor.Lake;

            // Starting stock is written only on a fresh setup. Resources are addressed by casting
            // RessourceType to an int index into the Ressources array, so each enum value picks
            // its array slot.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Water] = 2;
                player.Ressources[(int)RessourceType.ManaPool1] = 3;
                player.Ressources[(int)RessourceType.ManaPool2] = 9;

                // Boat range is 1 to 5, and CurrentBoat is set explicitly to the minimum of 1.
                player.MinBoat = 1;
                player.MaxBoat = 5;
                player.CurrentBoat = 1;
            }

            // Four upgrade steps, each a separate UpgradeBoatAction with its own dictionaries. All
            // cost 1 priest and 4 coins and differ only in the score earned afterwards: 2, 3, 4
            // and then 5, kept in rising order.
            player.UpgradeBoatActions = new List<TXMActionBase>
            {
                new UpgradeBoatAction
                {
                    // The minimum-resource check lists the same amounts as PaymentDict, so a
                    // player who passes it holds at least the priests and coins that are then
                    // paid.
                    Preconditions = new List<PreconditionBase>
                    {
                        new MinRessourcesPrecondition
                        {
                            MinRessources = new Dictionary<RessourceType, int>
                            {
                                {RessourceType.Priest, 1},
                                {RessourceType.Coin, 4}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1},
                        {RessourceType.Coin, 4}
                    },
                    FollowUpActions = new List<TXMActionBase>
                    {
                        new EarnScoreAction
                        {
                            // The score reward runs as a follow-up of the upgrade; this first
                            // entry grants 2 points.
                            Amount = 2
                        }
                    }
                }, 
                new UpgradeBoatAction
                {
                    Preconditions = new List<PreconditionBase>
                    {
                        new MinRessourcesPrecondition
                        {
                            MinRessources = new Dictionary<RessourceType, int>
                            {
                                {RessourceType.Priest, 1},
                                {RessourceType.Coin, 4}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1},
                        {RessourceType.Coin, 4}
                    },
                    FollowUpActions = new List<TXMActionBase>
                    {
                        new EarnScoreAction
                        {
                            Amount = 3
                        }
                    }
                },
                new UpgradeBoatAction
                {
                    Preconditions = new List<PreconditionBase>
                    {
                        new MinRessourcesPrecondition
                        {
                            MinRessources = new Dictionary<RessourceType, int>
                            {
                                {RessourceType.Priest, 1},
                                {RessourceType.Coin, 4}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1},
                        {RessourceType.Coin, 4}
                    },
                    FollowUpActions = new List<TXMActionBase>
                    {
                        new EarnScoreAction
                        {
                            Amount = 4
                        }
                    }
                },
                new UpgradeBoatAction
                {
                    Preconditions = new List<PreconditionBase>
                    {
                        new MinRessourcesPrecondition
                        {
                            MinRessources = new Dictionary<RessourceType, int>
                            {
                                {RessourceType.Priest, 1},
                                {RessourceType.Coin, 4}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1},
                        {RessourceType.Coin, 4}
                    },
                    FollowUpActions = new List<TXMActionBase>
                    {
                        new EarnScoreAction
                        {
                            Amount = 5
                        }
                    }
                }, 
            };
            // Castle income has two entries: the first holds an empty dictionary and grants
            // nothing, the second grants 4 ManaPool1.
            player.CastleIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.ManaPool1, 4 }
                    }
                },
            };
            // The castle upgrade converts one tradehouse. The Castles 0 maximum allows it only
            // while the player has no castle. Tradehouses 1 appears in both the minimum and the
            // payment, so the converted tradehouse is taken off the count.
            player.BuildCastleAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new MaxRessourcesPrecondition
                    {
                        // A maximum of zero is the convention used to make a building unique: the
                        // check passes only when none exists yet.
                        MaxRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Castles, 0}
                        }
                    },
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
							{ RessourceType.Tradehouses, 1},
							{ RessourceType.Worker, 4},
							{ RessourceType.Coin, 6}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 6},
                    {RessourceType.Tradehouses, 1}
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new List<TXMActionBase>
                {
                    new ExecuteNextUpgradeBoatAction
                    {
                        // The castle's follow-up is ExecuteNextUpgradeBoatAction, and it runs only
                        // when BoatUpdateLeftPrecondition holds.
                        Preconditions = new List<PreconditionBase>
                        {
                            new BoatUpdateLeftPrecondition()
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };
            // The sanctuary upgrade follows the same pattern from a temple. It is allowed only
            // with zero sanctuaries and costs 4 workers, 8 coins and the temple itself. It then
            // offers ChoseMiracleAction when AvailableMiraclePrecondition holds.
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
							{ RessourceType.Temples, 1},
							{ RessourceType.Worker, 4},
							{RessourceType.Coin, 8}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>
                {
					{ RessourceType.Worker, 4},
					{ RessourceType.Coin, 8},
                    { RessourceType.Temples, 1}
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
            // The faction's own action is repeatable and tagged with the FactionAction marker;
            // MermaidCityConnectionPrecondition decides when it may be taken.
            player.FactionActions = new List<TXMActionBase>
            {
                new MermaidCityConnectionAction
                {
                    Preconditions = new List<PreconditionBase>
                    {
                        new MermaidCityConnectionPrecondition()
                    },
                    Marker = MarkerType.FactionAction,
                    Repeatable = true
                }
            };
        }

    }
}
