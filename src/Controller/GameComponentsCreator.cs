/*
 * Builds the pieces a game is set up with: round bonuses, city bonus tiles, miracles, round
 * scrolls, priest slots, and the shared power and exchange actions. Each piece is a graph of
 * TXMActionBase objects with preconditions, payments and IncomeSource tags. CreateAllRounds and
 * CreateAllRoundScrolls draw type indexes without replacement from a CoreClrRandom. They pass each
 * index to CreateRound or CreateRoundScroll, which use a switch to map the index to its
 * configuration. The other methods return complete literal collections, and no state is kept
 * between calls. Every call constructs new objects down to the nested lists, so changes one game
 * makes to its components never reach another game's.
 */
using garvoVo.BaseLogic.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Controller
{
    /// <summary>
    /// The index passed to CreateRound or CreateRoundScroll is the value stored in Type. A saved
    /// Type can therefore be passed back into the same method to rebuild a component with the same
    /// configuration.
    /// </summary>
    public static class GameComponentsCreator
    {
        /// <summary>
        /// Returns six rounds in play order, each of a different type out of nine (0–8). The only
        /// input is rand, so the same sequence of values from rand.Next always produces the same
        /// six rounds in the same order.
        /// </summary>
        public static List<Round> CreateAllRounds(CoreClrRandom rand)
        {
            List<Round> l = new List<Round>();
            // Pool of round types still available. The values are unique, which is what lets
            // List.Remove below take out exactly the drawn entry and nothing else.
            List<int> roundTypes = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8 };

            // Six draws from a pool of nine can never empty it. Before draw i the pool holds 9 − i
            // entries, minus one if type 5 has been excluded, so the last draw still has at least
            // three to choose from.
            for (int i = 0; i < 6; i++)
            {
                // Before the fifth draw (i == 4), type 5 is taken out of the pool, so it can only
                // land in rounds 1–4. If it was already drawn, List.Remove finds nothing and
                // returns false without throwing. Example: after draws 2, 7, 0, 3 the pool is {1,
                // 4, 5, 6, 8}, and this step leaves {1, 4, 6, 8} for the last two rounds.
                if (i == 4)
                    roundTypes.Remove(5);  // dont have terraform round in the last 2

                // The result of rand.Next(Count) is used directly as a list index, so it must lie
                // between 0 and Count − 1. The pool shrinks every iteration, so the bound is read
                // again each time.
                int nextType = roundTypes[rand.Next(roundTypes.Count)];
                // Removing the drawn type keeps any round type from appearing twice in the
                // returned list.
                roundTypes.Remove(nextType);

                // A round's position in l is its order of play. Its configuration is built fresh
                // by CreateRound from the drawn type.
                l.Add(CreateRound(nextType));
            }
            return l;
        }

        /// <summary>
        /// Maps a round type (0–8) to a Round whose three actions work as a set. BeginRoundAction
        /// attaches a scoring action to one ActionType, EndRoundCleanUp names the same ActionType
        /// (and the same follow-up chain), and EndRoundAction is the end-of-round reward. When
        /// editing a case, keep the trigger's ActionType and the cleanup's ActionType in step.
        /// Every IncomeSource inside case N is RoundBonusN.
        /// </summary>
        public static Round CreateRound(int index)
        {
            Round r = new Round();

            // Type is set before the switch. An index outside 0–8 therefore still returns a Round
            // carrying that Type, with its three action properties left at their defaults.
            r.Type = index;

            switch (index)
            {
                // Type 0: the round trigger attaches a 3-point EarnScoreAction to
                // UpgradeToTradeHouse. The end reward pairs a CultAir requirement of 4 with one
                // Shovel.
                case 0:
                    // Every round trigger in this method sets RoundAction = true on its nested
                    // score action. The similar triggers that miracles 9 and 11 grant leave it at
                    // its default.
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 3,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus0
                        },
                        ActionType = ActionType.UpgradeToTradeHouse
                    };
                    // The cleanup holds only an ActionType and no reference to the EarnScoreAction
                    // instance above, so its link to the trigger is the matching ActionType alone.
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.UpgradeToTradeHouse
                    };
                    // RessourceType and ReqAmount state the requirement, and RessourceDict lists
                    // what is granted. This one has no Preconditions, unlike the end rewards of
                    // types 1, 2 and 3.
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 4,
                        RessourceType = RessourceType.CultAir,
                        RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Shovel, 1 } },
                        IncomeSource = IncomeSource.RoundBonus0
                    };
                    break;

                // Type 1: 2 points on PlaceHouse. The end reward is a Priest against a CultWater
                // requirement of 4.
                case 1:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 2,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus1
                        },
                        ActionType = ActionType.PlaceHouse
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.PlaceHouse
                    };
                    // This is the only end reward in this method that pays out a Priest. It is
                    // also the only one guarded by a resource minimum rather than a faction check.
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 4,
                        RessourceType = RessourceType.CultWater,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Priest, 1}
                        },
                        Preconditions = new List<PreconditionBase>()
                        {
                            new MinRessourcesPrecondition()
                            {
                                // Requires at least 1 PriestsLeft for the Priest reward. The same
                                // guard appears on city bonus 1's Priest and on the PowerForPriest
                                // exchange.
                                MinRessources = new Dictionary<RessourceType, int>()
                                {
                                    {RessourceType.PriestsLeft, 1}
                                }
                            }
                        },
                        IncomeSource = IncomeSource.RoundBonus1
                    };
                    break;

                // Type 2 repeats type 0's trigger (3 points on UpgradeToTradeHouse), but its end
                // reward depends on CultWater and is barred to one faction.
                case 2:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 3,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus2
                        },
                        ActionType = ActionType.UpgradeToTradeHouse
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.UpgradeToTradeHouse
                    };
                    // The FactionTypePrecondition for Riverwalkers is marked Inverted. Every
                    // TerraformAction in this file uses the same setting.
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 4,
                        RessourceType = RessourceType.CultWater,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Shovel, 1}
                        },
                        Preconditions = new List<PreconditionBase>()
                        {
                            new FactionTypePrecondition(){FactionType = FactionType.Riverwalkers, Inverted = true}
                        },
                        IncomeSource = IncomeSource.RoundBonus2
                    };
                    break;

                // Type 3: 5 points on ChoseCityBonus, the only round trigger on that ActionType.
                // The end reward is a Shovel against CultEarth 4, again with the Riverwalkers
                // check inverted.
                case 3:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 5,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus3
                        },
                        ActionType = ActionType.ChoseCityBonus
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.ChoseCityBonus
                    };
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 4,
                        RessourceType = RessourceType.CultEarth,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Shovel, 1}
                        },
                        Preconditions = new List<PreconditionBase>()
                        {
                            new FactionTypePrecondition(){FactionType = FactionType.Riverwalkers, Inverted = true}
                        },
                        IncomeSource = IncomeSource.RoundBonus3
                    };
                    break;

                // Type 4 scores two different upgrades. The outer trigger covers UpgradeToCastle,
                // and its FollowUpActions add a second trigger for UpgradeToSanctuary, each worth
                // 5 points.
                case 4:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 5,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus4
                        },
                        ActionType = ActionType.UpgradeToCastle,
                        FollowUpActions = new List<TXMActionBase>()
                        {
                            new AddActionTypeTriggerActionAction()
                            {
                                // Uses the same 5 points and RoundBonus4 tag as the outer trigger,
                                // so both upgrades report under one income source.
                                NewAction = new EarnScoreAction()
                                {
                                    Amount = 5,
                                    RoundAction = true,
                                    IncomeSource = IncomeSource.RoundBonus4
                                },
                                ActionType = ActionType.UpgradeToSanctuary
                            }
                        }
                    };
                    // The cleanup mirrors the trigger's shape: an outer cleanup for
                    // UpgradeToCastle with a follow-up cleanup for UpgradeToSanctuary. Removing
                    // either follow-up would leave one of the two triggers with no cleanup naming
                    // its ActionType.
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.UpgradeToCastle,
                        FollowUpActions = new List<TXMActionBase>()
                        {
                            new CleanupRoundActionAction()
                            {
                                ActionType = ActionType.UpgradeToSanctuary
                            }
                        }
                    };
                    // ReqAmount is 2 here, against 4 in types 0, 1, 2, 3 and 6, so the CultAir
                    // requirement for one Worker is half as large.
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 2,
                        RessourceType = RessourceType.CultAir,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Worker, 1}
                        },
                        IncomeSource = IncomeSource.RoundBonus4
                    };
                    break;

                // Type 5 is the type CreateAllRounds keeps out of the last two rounds. Its trigger
                // uses EarnScorePerShovelAction on Terraform, with Amount 2, instead of a flat
                // EarnScoreAction.
                case 5:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScorePerShovelAction()
                        {
                            Amount = 2,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus5
                        },
                        ActionType = ActionType.Terraform
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.Terraform
                    };
                    // ReqAmount 1 makes this the lowest end requirement of all types: one Coin
                    // against a CultEarth requirement of 1.
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 1,
                        RessourceType = RessourceType.CultEarth,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Coin, 1}
                        },
                        IncomeSource = IncomeSource.RoundBonus5
                    };
                    break;

                // Type 6 shares type 1's trigger (2 points on PlaceHouse). Only the end reward
                // differs.
                case 6:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 2,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus6
                        },
                        ActionType = ActionType.PlaceHouse
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.PlaceHouse
                    };
                    // The only EarnRessourcePerRessourceAction here that grants more than one
                    // unit: 4 ManaPool1 against CultFire 4.
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 4,
                        RessourceType = RessourceType.CultFire,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.ManaPool1, 4}
                        },
                        IncomeSource = IncomeSource.RoundBonus6
                    };
                    break;

                // Type 7 is type 4 with a CultFire end requirement instead of CultAir. The trigger
                // and cleanup chains are identical apart from the RoundBonus7 tags.
                case 7:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 5,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus7
                        },
                        ActionType = ActionType.UpgradeToCastle,
                        FollowUpActions = new List<TXMActionBase>()
                        {
                            new AddActionTypeTriggerActionAction()
                            {
                                NewAction = new EarnScoreAction()
                                {
                                    Amount = 5,
                                    RoundAction = true,
                                    IncomeSource = IncomeSource.RoundBonus7
                                },
                                ActionType = ActionType.UpgradeToSanctuary
                            }
                        }
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.UpgradeToCastle,
                        FollowUpActions = new List<TXMActionBase>()
                        {
                            new CleanupRoundActionAction()
                            {
                                ActionType = ActionType.UpgradeToSanctuary
                            }
                        }
                    };
                    r.EndRoundAction = new EarnRessourcePerRessourceAction()
                    {
                        ReqAmount = 2,
                        RessourceType = RessourceType.CultFire,
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Worker, 1}
                        },
                        IncomeSource = IncomeSource.RoundBonus7
                    };
                    break;

                // Type 8: 4 points on UpgradeToTemple.
                case 8:
                    r.BeginRoundAction = new AddActionTypeTriggerActionAction()
                    {
                        NewAction = new EarnScoreAction()
                        {
                            Amount = 4,
                            RoundAction = true,
                            IncomeSource = IncomeSource.RoundBonus8
                        },
                        ActionType = ActionType.UpgradeToTemple
                    };
                    r.EndRoundCleanUp = new CleanupRoundActionAction()
                    {
                        ActionType = ActionType.UpgradeToTemple
                    };
                    // The only round whose end reward is not an EarnRessourcePerRessourceAction.
                    // EarnCoinPerPlacedPriestAction carries just Amount 2 and no requirement
                    // fields.
                    r.EndRoundAction = new EarnCoinPerPlacedPriestAction()
                    {
                        Amount = 2,
                        IncomeSource = IncomeSource.RoundBonus8
                    };
                    break;
            }
            return r;
        }

        /// <summary>
        /// Returns the eight city bonus tiles keyed 0–7. Every tile starts with an empty Owners
        /// list and a BonusLeft count, which is 2 except for keys 5 and 7, where it is 1. The
        /// rewards are listed as separate actions. The tile's actions share the IncomeSource CityN
        /// for key N, except AddShipBonusAction on key 6, which sets none.
        /// </summary>
        public static Dictionary<int, CityBonus> CreateAllCityBoni()
        {
            // The dictionary key and the Id property agree only from key 3 upward; keys 0, 1 and 2
            // carry Ids 2, 0 and 1. The IncomeSource tags follow the key, so code that looks up a
            // tile has to choose between key and Id deliberately.
            return new Dictionary<int, CityBonus>()
            {
#region cityBoni
                {
                    0,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 0: 7 points, 2 Workers and 1 Key.
                               Amount = 7,
                               IncomeSource = IncomeSource.City0
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Worker,2 }},
                               IncomeSource = IncomeSource.City0
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City0
                           }
                        },
                        BonusLeft = 2,
                        Id = 2
                    }
                },
                {
                    1,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 1: the most points of the two-bonus tiles, 9, plus a Priest
                               // and 1 Key. Only the Priest reward carries a precondition.
                               Amount = 9,
                               IncomeSource = IncomeSource.City1
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Priest,1 }},
                               Preconditions = new List<PreconditionBase>()
                               {
                                   new MinRessourcesPrecondition()
                                   {
                                       // Needs at least 1 PriestsLeft. The score and Key rewards
                                       // on this tile have no such guard and apply on their own.
                                       MinRessources = new Dictionary<RessourceType, int>()
                                       {
                                           {RessourceType.PriestsLeft, 1}
                                       }
                                   }
                               },
                               IncomeSource = IncomeSource.City1
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City1
                           }
                        },
                        BonusLeft = 2,
                        Id = 0
                    }
                },
                {
                    2,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 2: 8 points, 1 each of CultAir, CultFire, CultEarth and
                               // CultWater granted by one action, and 1 Key.
                               Amount = 8,
                               IncomeSource = IncomeSource.City2
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>()
                               {
                                   {RessourceType.CultAir,1 },
                                   {RessourceType.CultFire,1 },
                                   {RessourceType.CultEarth,1 },
                                   {RessourceType.CultWater,1 }
                               },
                               IncomeSource = IncomeSource.City2
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City2
                           }
                        },
                        BonusLeft = 2,
                        Id = 1
                    }
                },
                {
                    3,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 3: 6 points, 8 ManaPool1 and 1 Key.
                               Amount = 6,
                               IncomeSource = IncomeSource.City3
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.ManaPool1, 8 }},
                               IncomeSource = IncomeSource.City3
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City3
                           }
                        },
                        BonusLeft = 2,
                        Id = 3
                    }
                },
                {
                    4,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 4: 5 points, 6 Coins and 1 Key.
                               Amount = 5,
                               IncomeSource = IncomeSource.City4
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Coin,6 }},
                               IncomeSource = IncomeSource.City4
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City4
                           }
                        },
                        BonusLeft = 2,
                        Id = 4
                    }
                },
                {
                    5,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnScoreAction()
                            {
                                // Key 5 trades points for breadth: only 2 points, but 2 of each
                                // cult type and 2 Keys. It is the only tile granting more than one
                                // Key, and its BonusLeft is 1.
                                Amount = 2,
                                IncomeSource = IncomeSource.City5
                            },
                            new EarnRessourceAction()
                            {
                                RessourceDict = new Dictionary<RessourceType, int>() {
                                    {RessourceType.CultAir,2 },
                                    {RessourceType.CultFire,2 },
                                    {RessourceType.CultEarth,2 },
                                    {RessourceType.CultWater,2 }
                                },
                                IncomeSource = IncomeSource.City5
                            },
                            new EarnRessourceAction()
                            {
                                RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,2 }},
                                IncomeSource = IncomeSource.City5
                            }
                        },
                        BonusLeft = 1,
                        Id = 5
                    }
                },
                {
                    6,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 6: 4 points, an AddShipBonusAction of Amount 1 (the only
                               // reward here without an IncomeSource), then 1 Key.
                               Amount = 4,
                               IncomeSource = IncomeSource.City6
                           },
                           new AddShipBonusAction()
                           {
                               Amount = 1,
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City6
                           }
                        },
                        BonusLeft = 2,
                        Id = 6
                    }
                },
                {
                    7,
                    new CityBonus()
                    {
                        Owners = new List<Guid>(),
                        Actions = new List<TXMActionBase>()
                        {
                           new EarnScoreAction()
                           {
                               // Key 7 has the highest score, 11, and only two actions: the points
                               // and 1 Key. Its BonusLeft is 1.
                               Amount = 11,
                               IncomeSource = IncomeSource.City7
                           },
                           new EarnRessourceAction()
                           {
                               RessourceDict = new Dictionary<RessourceType, int>() {{RessourceType.Key,1 }},
                               IncomeSource = IncomeSource.City7
                           }
                        },
                        BonusLeft = 1,
                        Id = 7
                    }
                },
                #endregion
            };
        }

        /// <summary>
        /// Returns twelve miracles keyed 0–11, each with Id equal to its key and an empty Owners
        /// list. Each starts with an EarnRessourceAction on one cult type, cycling Fire, Water,
        /// Air, Earth through keys 0–3, 4–7 and 8–11. Keys 0–3 grant 3 and nothing else, with
        /// UsageAmount 1. Keys 4–11 grant 2 (keys 4–7) or 1 (keys 8–11) plus a second effect, with
        /// UsageAmount 3.
        /// </summary>
        public static Dictionary<int, Miracle> CreateAllMiracles()
        {
            return new Dictionary<int, Miracle>()
            {
#region miracles
                {
                    0,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Keys 0–3 differ only in cult type and IncomeSource tag. They
                                // give the largest single cult gain among the miracles, at the
                                // cost of UsageAmount 1.
                                RessourceDict = new Dictionary<RessourceType,int>() { { RessourceType.CultFire, 3} },
                                IncomeSource = IncomeSource.Miracle0
                            },
                        },
                        UsageAmount = 1,
                        Id = 0,
                        Owners = new List<Guid>()
                    }
                },
                {
                    1,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                RessourceDict = new Dictionary<RessourceType,int>() { { RessourceType.CultWater, 3} },
                                IncomeSource = IncomeSource.Miracle1
                            },
                        },
                        UsageAmount = 1,
                        Id = 1,
                        Owners = new List<Guid>()
                    }
                },
                {
                    2,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                RessourceDict = new Dictionary<RessourceType,int>() { { RessourceType.CultAir, 3} },
                                IncomeSource = IncomeSource.Miracle2
                            },
                        },
                        UsageAmount = 1,
                        Id = 2,
                        Owners = new List<Guid>()
                    }
                },
                {
                    3,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                RessourceDict = new Dictionary<RessourceType,int>() { { RessourceType.CultEarth, 3} },
                                IncomeSource = IncomeSource.Miracle3
                            },
                        },
                        UsageAmount = 1,
                        Id = 3,
                        Owners = new List<Guid>()
                    }
                },
                {
                    4,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 4 pairs 2 CultFire with a ChangeCityCostAction that sets
                                // NewCost to 6. The second action has no IncomeSource.
                                RessourceDict = new Dictionary<RessourceType,int>() { { RessourceType.CultFire, 2} },
                                IncomeSource = IncomeSource.Miracle4
                            },
                            new ChangeCityCostAction()
                            {
                                NewCost = 6
                            }
                        },
                        UsageAmount = 3,
                        Id = 4,
                        Owners = new List<Guid>()
                    }
                },
                {
                    5,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 5 grants 2 CultWater and uses AddPlayerActionAction to give
                                // a new player action. That action is an EarnChosenCultAction of
                                // Amount 1 marked MiracleAction, the same action round scroll 7
                                // offers under the ScrollAction marker.
                                RessourceDict = new Dictionary<RessourceType,int>() { { RessourceType.CultWater, 2} },
                                IncomeSource = IncomeSource.Miracle5
                            },
                            new AddPlayerActionAction()
                            {
                                NewAction = new EarnChosenCultAction()
                                {
                                    Amount = 1,
                                    Marker = MarkerType.MiracleAction
                                }
                            }
                        },
                        UsageAmount = 3,
                        Id = 5,
                        Owners = new List<Guid>()
                    }
                },
                {
                    6,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Keys 6, 7 and 8 add an income action through
                                // AddIncomeActionAction. Its nested EarnRessourceAction carries
                                // the same Miracle tag as the immediate cult gain. Key 6's income
                                // is 4 ManaPool1.
                                RessourceDict = new Dictionary<RessourceType,int>() {
                                    { RessourceType.CultAir, 2}
                                },
                                IncomeSource = IncomeSource.Miracle6
                            },
                            new AddIncomeActionAction()
                            {
                                IncomeAction = new EarnRessourceAction()
                                {
                                    RessourceDict = new Dictionary<RessourceType,int>() {
                                        { RessourceType.ManaPool1, 4},
                                    },
                                    IncomeSource = IncomeSource.Miracle6
                                }
                            }
                        },
                        UsageAmount = 3,
                        Id = 6,
                        Owners = new List<Guid>()
                    }
                },
                {
                    7,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 7's income action combines 1 ManaPool1 and 1 Worker in one
                                // dictionary, so a single action grants both.
                                RessourceDict = new Dictionary<RessourceType,int>() {
                                    { RessourceType.CultEarth, 2}
                                },
                                IncomeSource = IncomeSource.Miracle7
                            },
                            new AddIncomeActionAction()
                            {
                                IncomeAction = new EarnRessourceAction()
                                {
                                    RessourceDict = new Dictionary<RessourceType,int>() {
                                        { RessourceType.ManaPool1, 1},
                                        { RessourceType.Worker, 1}
                                    },
                                    IncomeSource = IncomeSource.Miracle7
                                }
                            }
                        },
                        UsageAmount = 3,
                        Id = 7,
                        Owners = new List<Guid>()
                    }
                },
                {
                    8,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 8: 1 CultFire at once, and an income action of 3 Coins.
                                RessourceDict = new Dictionary<RessourceType,int>() {
                                    { RessourceType.CultFire, 1}
                                },
                                IncomeSource = IncomeSource.Miracle8
                            },
                            new AddIncomeActionAction()
                            {
                                IncomeAction = new EarnRessourceAction()
                                {
                                    RessourceDict = new Dictionary<RessourceType,int>() {
                                        { RessourceType.Coin, 3},
                                    },
                                    IncomeSource = IncomeSource.Miracle8
                                }
                            }
                        },
                        UsageAmount = 3,
                        Id = 8,
                        Owners = new List<Guid>()
                    }
                },
                {
                    9,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 9 attaches a 3-point EarnScoreAction to UpgradeToTradeHouse,
                                // the same amount round type 0 gives. Unlike the round triggers,
                                // it sets neither RoundAction nor an IncomeSource.
                                RessourceDict = new Dictionary<RessourceType,int>() {
                                    { RessourceType.CultWater, 1}
                                },
                                IncomeSource = IncomeSource.Miracle9
                            },
                            new AddActionTypeTriggerActionAction()
                            {
                                ActionType = ActionType.UpgradeToTradeHouse,
                                NewAction = new EarnScoreAction()
                                {
                                    Amount = 3
                                }
                            },
                        },
                        UsageAmount = 3,
                        Id = 9,
                        Owners = new List<Guid>()
                    }
                },
                {
                    10,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 10 attaches MiracleTradehouseSpecialAction to Pass rather
                                // than a score. It is the only miracle trigger whose attached
                                // action has its own precondition.
                                RessourceDict = new Dictionary<RessourceType,int>() {
                                    { RessourceType.CultAir, 1}
                                },
                                IncomeSource = IncomeSource.Miracle10
                            },
                            new AddActionTypeTriggerActionAction()
                            {
                                ActionType = ActionType.Pass,
                                NewAction = new MiracleTradehouseSpecialAction()
                                {
                                    Preconditions = new List<PreconditionBase>()
                                    {
                                        new MinRessourcesPrecondition()
                                        {
                                            // The special action needs at least 1 Tradehouses.
                                            MinRessources = new Dictionary<RessourceType, int>()
                                            {
                                                { RessourceType.Tradehouses,1 }
                                            }
                                        }
                                    }
                                }
                            },
                        },
                        UsageAmount = 3,
                        Id = 10,
                        Owners = new List<Guid>()
                    }
                },
                {
                    11,
                    new Miracle()
                    {
                        Actions = new List<TXMActionBase>()
                        {
                            new EarnRessourceAction()
                            {
                                // Key 11: 1 CultEarth and a 2-point EarnScoreAction on PlaceHouse,
                                // the same amount round types 1 and 6 give for that action.
                                RessourceDict = new Dictionary<RessourceType,int>() {
                                    { RessourceType.CultEarth, 1}
                                },
                                IncomeSource = IncomeSource.Miracle11
                            },
                            new AddActionTypeTriggerActionAction()
                            {
                                ActionType = ActionType.PlaceHouse,
                                NewAction = new EarnScoreAction()
                                {
                                    Amount = 2
                                }
                            },
                        },
                        UsageAmount = 3,
                        Id = 11,
                        Owners = new List<Guid>()
                    }
                },
                #endregion
            };
        }

        /// <summary>
        /// Returns amount scrolls of distinct types drawn from ten (0–9), in draw order. amount
        /// must not exceed 10, because the pool loses one entry per draw. An eleventh draw has
        /// nothing to index, and List&lt;int&gt; throws ArgumentOutOfRangeException for any index
        /// into an empty list. Zero or a negative amount skips the loop and returns an empty list.
        /// </summary>
        public static List<RoundScroll> CreateAllRoundScrolls(int amount, CoreClrRandom rand)
        {
            List<RoundScroll> l = new List<RoundScroll>();
            // Unlike CreateAllRounds, no type is excluded at any position. The only rule is
            // drawing without replacement.
            List<int> scrollTypes = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            for (int i = 0; i < amount; i++)
            {
                // As in CreateAllRounds, rand.Next(Count) indexes the pool directly, so it must
                // return a value between 0 and Count − 1.
                int nextType = scrollTypes[rand.Next(scrollTypes.Count)];
                scrollTypes.Remove(nextType);

                // The draw position i becomes the scroll's Id and the drawn type its Type.
                // Example: draws 7, 2, 9 give scrolls (Id 0, Type 7), (Id 1, Type 2), (Id 2, Type
                // 9).
                l.Add(CreateRoundScroll(nextType, i));
            }
            return l;
        }

        /// <summary>
        /// Builds a scroll of type index with the given id. Each type 0–9 adds exactly one income
        /// action. Types 4 and 7 add an entry to Actions, and types 2, 5, 8 and 9 add pass actions.
        /// Type 1 also sets BoatBonus. Every income entry is tagged IncomeSource.Scroll, so that
        /// tag does not tell scroll types apart.
        /// </summary>
        public static RoundScroll CreateRoundScroll(int index, int id)
        {
            // The three lists are created empty up front, so each case only adds. An index outside
            // 0–9 returns a scroll with Id and Type set and all three lists empty rather than
            // null.
            RoundScroll r = new RoundScroll()
            {
                IncomeActions = new List<EarnRessourceAction>(),
                Actions = new List<TXMActionBase>(),
                PassActions = new List<TXMActionBase>()
            };

            r.Id = id;
            r.Type = index;

            switch (index)
            {
                // Type 0: one Priest as income and nothing else.
                case 0:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Priest, 1}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    break;

                case 1:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.ManaPool1, 3}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    // Type 1 is the only scroll that sets BoatBonus, alongside an income of 3
                    // ManaPool1.
                    r.BoatBonus = 1;
                    break;

                case 2:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Coin, 2}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    // Type 2: 2 Coins income, and on pass an EarnScorePerRessourceAction of 1
                    // point keyed on Houses.
                    r.PassActions.Add(new EarnScorePerRessourceAction()
                    {
                        Amount = 1,
                        RessourceType = RessourceType.Houses,
                        IncomeSource = IncomeSource.Scroll
                    });
                    break;

                case 3:
                    // Type 3 grants 3 ManaPool1 and 1 Worker through one income action.
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.ManaPool1, 3},
                            {RessourceType.Worker, 1}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    break;

                case 4:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Coin, 2}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    // Type 4 offers a TerraformAction with FreeAmount 1, marked ScrollAction. Its
                    // preconditions match the 1-shovel power action without the ManaPool3 minimum,
                    // and it sets no PaymentDict.
                    r.Actions.Add(new TerraformAction()
                    {
                        Preconditions = new List<PreconditionBase>()
                        {
                            new EmptyFieldInreachPrecondition() {FreeShovel = true},
                            new FactionTypePrecondition(){FactionType = FactionType.Riverwalkers, Inverted = true}
                        },
                        FreeAmount = 1,
                        Marker = MarkerType.ScrollAction
                    });
                    break;

                case 5:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Worker, 1}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });

                    // Type 5: 1 Worker income, and on pass 2 points keyed on Tradehouses.
                    r.PassActions.Add(new EarnScorePerRessourceAction()
                    {
                        Amount = 2,
                        RessourceType = RessourceType.Tradehouses,
                        IncomeSource = IncomeSource.Scroll
                    });
                    break;

                case 6:
                    // Type 6 gives the largest coin income of any scroll, 6, and has no other
                    // effect.
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Coin, 6}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    break;

                case 7:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Coin, 4}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    // Type 7: 4 Coins, plus an EarnChosenCultAction of Amount 1 marked
                    // ScrollAction, the same action that miracle 5 hands out.
                    r.Actions.Add(new EarnChosenCultAction()
                    {
                        Amount = 1,
                        Marker = MarkerType.ScrollAction
                    });
                    break;

                case 8:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.Worker, 2}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    // Type 8 scores castles and sanctuaries on pass as two separate
                    // EarnScorePerRessourceAction entries, 4 points each, so the two counts are
                    // configured independently.
                    r.PassActions.Add(new EarnScorePerRessourceAction()
                    {
                        Amount = 4,
                        RessourceType = RessourceType.Castles,
                        IncomeSource = IncomeSource.Scroll
                    });
                    r.PassActions.Add(new EarnScorePerRessourceAction()
                    {
                        Amount = 4,
                        RessourceType = RessourceType.Sanctuaries,
                        IncomeSource = IncomeSource.Scroll
                    });
                    break;

                case 9:
                    r.IncomeActions.Add(new EarnRessourceAction()
                    {
                        RessourceDict = new Dictionary<RessourceType, int>()
                        {
                            {RessourceType.ManaPool1, 3}
                        },
                        IncomeSource = IncomeSource.Scroll
                    });
                    // Type 9: 3 ManaPool1 income and, on pass, an EarnScorePerShipLevelAction of
                    // Amount 3. Unlike the pass actions of types 2, 5 and 8, it sets no
                    // IncomeSource.
                    r.PassActions.Add(new EarnScorePerShipLevelAction()
                    {
                        Amount = 3
                    });
                    break;
            }
            return r;
        }

        /// <summary>
        /// Returns four new priest slots worth 3, 2, 2 and 2 CultEarned, with the 3-point slot
        /// first. Each call builds a separate list, so lists from separate calls share no objects.
        /// </summary>
        public static List<PriestSlot> CreatePriestSlots(RessourceType cultType)
        {
            return new List<PriestSlot>()
            {
                new PriestSlot()
                {
                    CultEarned = 3
                },
                new PriestSlot()
                {
                    CultEarned = 2
                },
                new PriestSlot()
                {
                    CultEarned = 2
                },
                new PriestSlot()
                {
                    CultEarned = 2
                }
            };
        }

        /// <summary>
        /// Returns the six power actions in a fixed order: bridge, priest, workers, coins, one
        /// shovel, two shovels. Each pays ManaPool3 (the bridge also pays a Bridge) and guards the
        /// payment with a MinRessourcesPrecondition listing the same amounts, so any cost change
        /// must be made in both dictionaries. enumerableNumber identifies each entry, and none of
        /// them sets an IncomeSource.
        /// </summary>
        public static List<TXMActionBase> CreatePowerActions()
        {
            return new List<TXMActionBase>()
            {
                new PlaceBridgeAction()
                {
                    // Bridge action: needs and pays 3 ManaPool3 and 1 Bridge.
                    // CanBuildBridgePrecondition is a separate check from the resource minimum,
                    // and both are listed.
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 3},
                                {RessourceType.Bridge, 1}
                            }
                        },
                        new CanBuildBridgePrecondition()
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 3},
                        {RessourceType.Bridge, 1}
                    },
                    enumerableNumber = EnumerableActions.PowerActionBridge
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Priest action: 3 ManaPool3 for 1 Priest.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 3}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 3}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Priest, 1}
                    },
                    enumerableNumber = EnumerableActions.PowerActionPriest
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Worker action: 4 ManaPool3 for 2 Workers.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 4}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 4}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Worker, 2}
                    },
                    enumerableNumber = EnumerableActions.PowerActionWorker
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Coin action: 4 ManaPool3 for 7 Coins, the same power price as the
                            // workers.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 4}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 4}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Coin, 7}
                    },
                    enumerableNumber = EnumerableActions.PowerActionCoin
                },
                new TerraformAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // 1-shovel terraform: costs 4 ManaPool3 and grants FreeAmount 1. It
                            // also requires an EmptyFieldInreachPrecondition with FreeShovel set,
                            // and its Riverwalkers check is inverted.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 4}
                            }
                        },
                        new EmptyFieldInreachPrecondition() {FreeShovel = true},
                         new FactionTypePrecondition(){FactionType = FactionType.Riverwalkers, Inverted = true}
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 4}
                    },
                    FreeAmount = 1,
                    enumerableNumber = EnumerableActions.PowerAction1Shovel
                },
                new TerraformAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // 2-shovel terraform: the same three preconditions, but 6 ManaPool3
                            // for FreeAmount 2.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 6}
                            }
                        },
                        new EmptyFieldInreachPrecondition() {FreeShovel = true},
                        new FactionTypePrecondition(){FactionType = FactionType.Riverwalkers, Inverted = true}
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 6}
                    },
                    FreeAmount = 2,
                    enumerableNumber = EnumerableActions.PowerAction2Shovels
                },
            };
        }

        /// <summary>
        /// Returns the eight exchange actions in a fixed order, tagged Exchange0 to Exchange7 in
        /// that order. In the first six, MinRessources covers every entry of PaymentDict. The last
        /// two are limited to Alchemists and convert between Coin and score.
        /// </summary>
        public static List<TXMActionBase> CreateExchangeActions()
        {
            return new List<TXMActionBase>()
            {
                new EarnRessourceAction()
                {
                    // Exchange 0: 2 ManaPool2 become 1 ManaPool3. It is the only action in this
                    // file that pays in ManaPool2.
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool2, 2}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool2, 2}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 1}
                    },
                    enumerableNumber = EnumerableActions.BurnPower,
                    IncomeSource = IncomeSource.Exchange0
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Exchange 1: 5 ManaPool3 for a Priest. PriestsLeft ≥ 1 is only
                            // checked, not paid. Example: a player holding 5 ManaPool3 and 0
                            // PriestsLeft fails this precondition.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 5},
                                {RessourceType.PriestsLeft, 1}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 5}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Priest, 1}
                    },
                    enumerableNumber = EnumerableActions.PowerForPriest,
                    IncomeSource = IncomeSource.Exchange1
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Exchange 2: 3 ManaPool3 for 1 Worker, one less than the power
                            // action's 4 for 2 Workers.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 3}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 3}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Worker, 1}
                    },
                    enumerableNumber = EnumerableActions.PowerForWorker,
                    IncomeSource = IncomeSource.Exchange2
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Exchange 3: 1 ManaPool3 for 1 Coin.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.ManaPool3, 1}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.ManaPool3, 1}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Coin, 1}
                    },
                    enumerableNumber = EnumerableActions.PowerForCoin,
                    IncomeSource = IncomeSource.Exchange3
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Exchange 4: 1 Priest for 1 Worker.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.Priest, 1}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Priest, 1}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Worker, 1}
                    },
                    enumerableNumber = EnumerableActions.PriestForWorker,
                    IncomeSource = IncomeSource.Exchange4
                },
                new EarnRessourceAction()
                {
                    Preconditions = new List<PreconditionBase>()
                    {
                        new MinRessourcesPrecondition()
                        {
                            // Exchange 5: 1 Worker for 1 Coin. Chaining exchanges 4 and 5 turns a
                            // Priest into a Coin.
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.Worker, 1}
                            }
                        }
                    },
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Worker, 1}
                    },
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Coin, 1}
                    },
                    enumerableNumber = EnumerableActions.WorkerForCoin,
                    IncomeSource = IncomeSource.Exchange5
                },
                new EarnScoreAction()
                {
                    Amount = 1,
                    PaymentDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Coin, 2}
                    },
                    Preconditions = new List<PreconditionBase>()
                    {
                        new FactionTypePrecondition()
                        {
                            // Exchange 6 is an EarnScoreAction: 1 point for 2 Coins. It applies
                            // only when the Alchemists faction check passes (not inverted here)
                            // and at least 2 Coins are held.
                            FactionType = FactionType.Alchemists
                        },
                        new MinRessourcesPrecondition()
                        {
                            MinRessources = new Dictionary<RessourceType, int>()
                            {
                                {RessourceType.Coin, 2}
                            }
                        }
                    },
                    enumerableNumber = EnumerableActions.CoinForScore,
                    IncomeSource = IncomeSource.Exchange6
                },
                new EarnRessourceAction()
                {
                    ScoreCost = 1,
                    RessourceDict = new Dictionary<RessourceType, int>()
                    {
                        {RessourceType.Coin, 1}
                    },
                    Preconditions = new List<PreconditionBase>()
                    {
                        new FactionTypePrecondition()
                        {
                            // Exchange 7 runs the other way at a different rate: ScoreCost 1 buys
                            // 1 Coin, Alchemists only, with a MinScorePrecondition of 1. It has no
                            // PaymentDict; ScoreCost carries the price.
                            FactionType = FactionType.Alchemists
                        },
                        new MinScorePrecondition()
                        {
                            Amount = 1
                        }
                    },
                    enumerableNumber = EnumerableActions.ScoreForCoin,
                    IncomeSource = IncomeSource.Exchange7
                }
            };
        }
    }
}
