/*
 * Sets a Player up as the Engineers faction. After the base setup call, it writes the faction and
 * the mountain home field, and writes the starting resources only when refit is false. Unlike the
 * other creators, it rebuilds the whole building chain: house, trade house, temple, castle and
 * sanctuary, each with preconditions that match its payment. It also replaces the house and temple
 * income tables, and appends a repeatable bridge-building action to the player's faction actions.
 * The castle's follow-up hooks a scoring action onto passing, so that scoring depends on how many
 * Bridge resources the player holds at that time.
 */
namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    using System.Collections.Generic;

    using garvoVo.Logic.TXM.Model.Actions;
    using garvoVo.Logic.TXM.Model.Map;
    using garvoVo.Logic.TXM.Model.Preconditions;

    public static class EngineersCreator
    {
        public static void Create(Player player, bool refit)
        {
            #region Base Init
            // This must come before the faction-specific assignments, so that they are the final
            // values written to the player.
            PlayerController.CreateBasePlayerInfo(player);

            // These values should be calculated only according to the faction
            player.Faction = FactionType.Engineers;
            player.Homefield = FieldColor.Mountain;
            #endregion
            #region Starting Resources
            // A refit keeps current resources and boat limits. All actions and income tables below
            // are rebuilt in both cases.
            if (!refit)
            {
                // Each line writes one slot of the Ressources array, indexed by the enum value.
                // Fire, Water and Air are not set here, so they keep whatever the base setup
                // stored.
                player.Ressources[(int)RessourceType.Worker] = 2;
                player.Ressources[(int)RessourceType.Coin] = 10;
                player.Ressources[(int)RessourceType.ManaPool1] = 3;
                player.Ressources[(int)RessourceType.ManaPool2] = 9;
                // The boat range is 0 through 3, the same as Auren.
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }

            #endregion

            #region BuildingActions
            // House placement needs FactionColorAvailaiblePrecondition, a Houses count within the
            // limit of 7, and 1 worker plus 1 coin. These are exactly the amounts in PaymentDict.
            player.BuildHouseAction = new PlaceHouseAction()
            {
                Preconditions = new List<PreconditionBase>
                {
                    new FactionColorAvailaiblePrecondition(),
                    new MaxRessourcesPrecondition 
                    { 
                        MaxRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Houses, 7}
                        }
                    },
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Worker, 1},
                            {RessourceType.Coin, 1}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType,int>
                {
                    {RessourceType.Worker, 1},
                    {RessourceType.Coin, 1}
                }
            };
            // Trade-house upgrade from a house. The Min amounts and PaymentDict both hold 1
            // worker, 2 coins and 1 house, and the Tradehouses limit is 3.
            player.BuildTradeHouseAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new NoNeighborToHouseCoinPrecondition
                    {
                        // The numbers line up: the base payment of 2 coins plus NoNeighborCoinCost
                        // 2 gives the TotalCoinCost of 4 checked here. If either value changes,
                        // the other should be kept in step.
                        TotalCoinCost = 4
                    },
                    new MaxRessourcesPrecondition
                    {
                        MaxRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Tradehouses, 3}
                        }
                    },
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Houses, 1},
                            {RessourceType.Worker, 1},
                            {RessourceType.Coin, 2}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType,int>
                {
                    {RessourceType.Worker, 1},
                    {RessourceType.Coin, 2},
                    {RessourceType.Houses, 1}
                },
                NoNeighborCoinCost = 2,
                FromBuilding = BuildingType.House,
                ToBuilding = BuildingType.Tradehouse,
                FollowUpTriggerType = ActionType.UpgradeToTradeHouse
            };
            // Temple upgrade from a trade house, costing 1 worker and 4 coins, with a Temples
            // limit of 2. The Min amounts again match PaymentDict, so a player who passes can pay.
            player.BuildTempleAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new MaxRessourcesPrecondition
                    {
                        // The Temples limit here is 2, while the castle and sanctuary use 0.
                        MaxRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Temples, 2}
                        }
                    },
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Tradehouses, 1},
                            {RessourceType.Worker, 1},
                            {RessourceType.Coin, 4}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 1},
                    {RessourceType.Coin, 4},
                    {RessourceType.Tradehouses, 1}
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Temple,
                FollowUpActions = new List<TXMActionBase>
                {
                    new ChoseMiracleAction
                    {
                        // Like every miracle follow-up in these creators, the choice runs only if
                        // AvailableMiraclePrecondition finds a miracle to take.
                        Preconditions = new List<PreconditionBase>
                        {
                            new AvailableMiraclePrecondition()
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToTemple
            };

            #endregion

            #region DirectIncomeActions
            // This replaces the house income table with nine entries, read by position. Their
            // Worker amounts run 0, 1, 2, 2, 3, 4, 4, 5, 6 and never decrease from one entry to
            // the next.
            player.HouseIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction
                {
                    // The first entry has an empty dictionary rather than null, so it can still be
                    // run and simply grants nothing.
                    RessourceDict = new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 1}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 2}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 2}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 3}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 4}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 4}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 5}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Worker, 6}
                    }
                }
            };
            // This replaces the temple income table with four entries: nothing; 1 Priest; 1 Priest
            // plus 5 ManaPool1; and 2 Priest plus 5 ManaPool1.
            player.TempleIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction
                {
                    // An empty dictionary, not null, keeps the first position valid while granting
                    // nothing.
                    RessourceDict = new Dictionary<RessourceType, int>()
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 1},
                        {RessourceType.ManaPool1, 5}
                    }
                },
                new EarnRessourceAction
                {
                    RessourceDict = new Dictionary<RessourceType, int>
                    {
                        {RessourceType.Priest, 2},
                        {RessourceType.ManaPool1, 5}
                    }
                }
            };
            // Castle upgrade costing 3 workers, 6 coins and 1 trade house, one worker less than
            // Auren. The Castles limit of 0 allows only one castle.
            player.BuildCastleAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new MaxRessourcesPrecondition
                    {
                        // The Castles limit of 0 means this passes only before the player owns a
                        // castle.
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
                            {RessourceType.Worker, 3},
                            {RessourceType.Coin, 6},
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType,int>
                {
                    {RessourceType.Worker, 3},
                    {RessourceType.Coin, 6},
                    {RessourceType.Tradehouses, 1},
                },
                FollowUpActions = new List<TXMActionBase>
                {
                    new AddActionTypeTriggerActionAction
                    {
                        // The follow-up registers an EarnScorePerRessourceAction under
                        // ActionType.Pass. From then on, each pass scores 3 per Bridge resource
                        // held, recorded as a FactionFeat income.
                        ActionType = ActionType.Pass,
                        NewAction = new EarnScorePerRessourceAction
                        {
                            Amount = 3,
                            RessourceType = RessourceType.Bridge,
                            IncomeSource = IncomeSource.FactionFeat
                        }
                    }
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };
            // Sanctuary upgrade from a temple, costing 3 workers and 6 coins. Its Min amounts
            // match the payment, and the Sanctuaries limit of 0 allows only one.
            player.BuildSanctuaryAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>
                {
                    new MaxRessourcesPrecondition
                    {
                        // The Sanctuaries limit of 0 means the upgrade is refused once a sanctuary
                        // exists.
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
                            {RessourceType.Worker, 3},
                            {RessourceType.Coin, 6}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 3},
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
            #region Actions

            // Add appends to whatever FactionActions the base setup created rather than replacing
            // them. The bridge costs 1 Bridge and 2 workers, and CanBuildBridgePrecondition must
            // hold. Repeatable is set to true, and because the Min amounts equal the payment, each
            // use needs a fresh Bridge and two workers.
            player.FactionActions.Add(new PlaceBridgeAction
            {
                PaymentDict = new Dictionary<RessourceType,int>
                {
                    {RessourceType.Bridge, 1},
                    {RessourceType.Worker, 2}
                },
                Preconditions = new List<PreconditionBase>
                {
                    new CanBuildBridgePrecondition(),
                    new MinRessourcesPrecondition
                    {
                        MinRessources = new Dictionary<RessourceType, int>
                        {
                            {RessourceType.Bridge, 1},
                            {RessourceType.Worker, 2}
                        }
                    }
                },
                Marker = MarkerType.FactionAction,
                Repeatable = true
            });

            #endregion


        }
    }
}
