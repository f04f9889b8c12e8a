/*
 * Creates players, gives them the rule data that every faction starts from, and checks whether a
 * player may build on a map field. CreatePlayer produces a Player with an id, a name and no
 * faction. A faction creator such as AlchemistsCreator then calls CreateBasePlayerInfo and
 * overwrites whatever its faction changes. CreateBasePlayerInfo writes two resource counts and
 * builds each action as plain data: a list of preconditions, a PaymentDict of costs, optional
 * follow-up actions and a trigger type. It also builds income tables as lists of
 * EarnRessourceAction. CheckPlayerFieldColor reports a forbidden field by throwing rather than by
 * returning a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers
{
    /// <summary>
    /// Stateless: every method works only on its arguments.
    /// </summary>
    public static class PlayerController
    {
        /// <summary>
        /// isAi goes to the Player constructor, and the other values are set by the object
        /// initializer after construction.
        /// </summary>
        public static Player CreatePlayer(string PlayerName, Guid playerID, bool isAi)
        {
            // An empty Guid means no id was supplied, so a new one is generated. Any other value
            // is used as given, including one that duplicates another player's id.
            if (playerID == Guid.Empty)
            {
                playerID = Guid.NewGuid();
            }
            // CurrentRoundScrollIndex starts at -1, outside the range of any list index. Faction
            // stays None until a faction creator assigns one, and Stats starts as a new Statistics
            // object.
            return new Player(isAi)
            {
                Id = playerID,
                Name = PlayerName,
                CurrentRoundScrollIndex = -1,
                Faction = FactionType.None,
                Stats = new Statistics()
            };
        }

        /// <summary>
        /// Must run before any faction-specific changes, because it assigns every action and income
        /// list below and would overwrite a faction's replacements. It indexes Ressources by
        /// casting RessourceType to int, so the array must already exist with room for those
        /// indexes. BuildCastleAction and BuildSanctuaryAction are not set here, so the faction
        /// creator has to provide them.
        /// </summary>
        public static void CreateBasePlayerInfo(Player player)
        {
            // Only PriestsLeft and Bridge are set here. Workers, coins and mana are left to the
            // faction creator, which can skip them on a refit.
            player.Ressources[(int)RessourceType.PriestsLeft] = 7;
            player.Ressources[(int)RessourceType.Bridge] = 3;
            // Terraforming is marked Repeatable and requires that the player can afford one shovel
            // or house (Amount 1) and has an empty field in reach. It carries no PaymentDict here.
            player.TerraformAction = new TerraformAction()
                {
                    Repeatable = true,
                    Preconditions = new List<PreconditionBase>()
                                        {
                                            new CanAffordShovelOrHousePrecondition() { Amount = 1 },
                                            new EmptyFieldInreachPrecondition()
                                        }
                };
            // Guarded by ShovelLeftToUpgradePrecondition and by a MinRessourcesPrecondition whose
            // amounts match PaymentDict exactly (1 priest, 2 workers, 5 coins), so the check
            // confirms the player can pay before the payment is taken. The follow-up awards 6
            // score.
            player.UpgradeShovelAction = new UpgradeShovelAction()
                {
                    Preconditions = new List<PreconditionBase>()
                                        {
                                            new ShovelLeftToUpgradePrecondition(),
                                            new MinRessourcesPrecondition()
                                                {
                                                    MinRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Priest, 1 },
                                                                            { RessourceType.Worker, 2 },
                                                                            { RessourceType.Coin, 5 }
                                                                        }
                                                }
                                        },
                    PaymentDict = new Dictionary<RessourceType, int>()
                                      {
                                          { RessourceType.Worker, 2 },
                                          { RessourceType.Priest, 1 },
                                          { RessourceType.Coin, 5 }
                                      },
                    FollowUpActions = new List<TXMActionBase>()
                                          {
                                              new EarnScoreAction(){Amount = 6}
                                          }
                };
            // Three boat upgrades with the same preconditions and cost, 1 priest and 4 coins each.
            // They differ only in the score follow-up (2, 3 and 4), so an entry's position in the
            // list decides its reward.
            player.UpgradeBoatActions = new List<TXMActionBase>()
                                            {
                                                new UpgradeBoatAction()
                                                    {
                                                        Preconditions = new List<PreconditionBase>()
                                                                            {
                                                                                new MinRessourcesPrecondition()
                                                                                    {
                                                                                        MinRessources = new Dictionary<RessourceType, int>()
                                                                                                            {
                                                                                                                { RessourceType.Priest, 1 }, { RessourceType.Coin, 4 }
                                                                                                            }
                                                                                    }
                                                                            },
                                                        PaymentDict = new Dictionary<RessourceType, int>()
                                                                          {
                                                                              { RessourceType.Priest, 1 }, { RessourceType.Coin, 4 }
                                                                          },
                                                        FollowUpActions = new List<TXMActionBase>()
                                                                          {
                                                                              new EarnScoreAction(){Amount = 2}
                                                                          }
                                                    },
                                                new UpgradeBoatAction()
                                                    {
                                                        Preconditions = new List<PreconditionBase>()
                                                                            {
                                                                                new MinRessourcesPrecondition()
                                                                                    {
                                                                                        MinRessources = new Dictionary<RessourceType, int>()
                                                                                                            {
                                                                                                                { RessourceType.Priest, 1 }, { RessourceType.Coin, 4 }
                                                                                                            }
                                                                                    }
                                                                            },
                                                        PaymentDict = new Dictionary<RessourceType, int>()
                                                                          {
                                                                              { RessourceType.Priest, 1 }, { RessourceType.Coin, 4 }
                                                                          },
                                                        FollowUpActions = new List<TXMActionBase>()
                                                                          {
                                                                              new EarnScoreAction(){Amount = 3}
                                                                          }
                                                    },
                                                new UpgradeBoatAction()
                                                    {
                                                        Preconditions = new List<PreconditionBase>()
                                                                            {
                                                                                new MinRessourcesPrecondition()
                                                                                    {
                                                                                        MinRessources = new Dictionary<RessourceType, int>()
                                                                                                            {
                                                                                                                { RessourceType.Priest, 1 }, { RessourceType.Coin, 4 }
                                                                                                            }
                                                                                    }
                                                                            },
                                                        PaymentDict = new Dictionary<RessourceType, int>()
                                                                          {
                                                                              { RessourceType.Priest, 1 }, { RessourceType.Coin, 4 }
                                                                          },
                                                        FollowUpActions = new List<TXMActionBase>()
                                                                          {
                                                                              new EarnScoreAction(){Amount = 4}
                                                                          }
                                                    },
                                            };
            // Placing a house needs the faction color to be available, at least 1 worker and 2
            // coins, and a MaxRessources limit of 7 on Houses. It pays 1 worker and 2 coins and
            // has no follow-ups or trigger type.
            player.BuildHouseAction = new PlaceHouseAction()
                {
                    Preconditions = new List<PreconditionBase>()
                                        {
                                            new FactionColorAvailaiblePrecondition(),
                                            new MinRessourcesPrecondition()
                                                {
                                                    MinRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Worker, 1 }, { RessourceType.Coin, 2 }
                                                                        }
                                                },
                                            new MaxRessourcesPrecondition()
                                                {
                                                    MaxRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Houses, 7 }
                                                                        }
                                                }
                                        },
                    PaymentDict = new Dictionary<RessourceType, int>()
                                      {
                                          { RessourceType.Worker, 1 }, { RessourceType.Coin, 2 }
                                      }
                };

            // The trade house upgrade consumes one Houses count along with 2 workers and 3 coins.
            // NoNeighborToHouseCoinPrecondition uses TotalCoinCost 6, which equals the 3 coins in
            // PaymentDict plus NoNeighborCoinCost 3, so those three numbers have to change
            // together. The MaxRessources limit on Tradehouses is 3.
            player.BuildTradeHouseAction = new UpgradeBuildingAction()
                {
                    Preconditions = new List<PreconditionBase>()
                                        {
                                            new NoNeighborToHouseCoinPrecondition(){TotalCoinCost = 6},
                                            new MaxRessourcesPrecondition()
                                                {
                                                    MaxRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Tradehouses, 3 }
                                                                        }
                                                },
                                            new MinRessourcesPrecondition()
                                                {
                                                    MinRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Houses, 1 },
                                                                            { RessourceType.Worker, 2 },
                                                                            { RessourceType.Coin, 3 }
                                                                        }
                                                }
                                        },
                    PaymentDict = new Dictionary<RessourceType, int>()
                                      {
                                          { RessourceType.Worker, 2 }, { RessourceType.Coin, 3 }, { RessourceType.Houses, 1 }
                                      },
                    NoNeighborCoinCost = 3,
                    FromBuilding = BuildingType.House,
                    ToBuilding = BuildingType.Tradehouse,
                    FollowUpTriggerType = ActionType.UpgradeToTradeHouse
                };

            // Turns a Tradehouse into a Temple, paying 2 workers, 5 coins and one Tradehouses
            // count, under a MaxRessources limit of 2 Temples. Its only follow-up is the miracle
            // choice, with no score award.
            player.BuildTempleAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>()
                                        {
                                            new MaxRessourcesPrecondition()
                                                {
                                                    MaxRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Temples, 2 }
                                                                        }
                                                },
                                                new MinRessourcesPrecondition()
                                                    {
                                                        MinRessources = new Dictionary<RessourceType, int>()
                                                                            {
                                                                                { RessourceType.Tradehouses, 1 },
                                                                                { RessourceType.Worker, 2 },
                                                                                { RessourceType.Coin, 5 }
                                                                            }
                                                    },
                                        },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Temple,
                PaymentDict = new Dictionary<RessourceType, int>()
                                     {
                                         { RessourceType.Worker, 2 }, { RessourceType.Coin, 5 }, { RessourceType.Tradehouses, 1 }
                                     },
                                     FollowUpActions = new List<TXMActionBase>()
                                                           {
                                                               new ChoseMiracleAction() 
                                                               {
                                                                   // The ChoseMiracleAction has its own
                                                                   // AvailableMiraclePrecondition, the same pattern the
                                                                   // Alchemists sanctuary upgrade uses.
                                                                   Preconditions = new List<PreconditionBase>()
                                                                                       {
                                                                                           new AvailableMiraclePrecondition()
                                                                                       }
                                                               }
                                                           },
                FollowUpTriggerType = ActionType.UpgradeToTemple
            };


            // Nine entries, and unlike the other income tables, entry 0 is not empty. Entry i
            // yields i+1 workers for i from 0 to 7, and the last two entries both yield 8, so
            // entries 7 and 8 give the same income.
            player.HouseIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 1}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 2}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 3}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 4}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 5}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 6}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 7}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 8}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Worker, 8}}},
                };

            // Base trade house income, five entries with entry 0 empty: 2 coins and 1 ManaPool1,
            // then 4 and 2, 6 and 4, and 8 and 6. AlchemistsCreator replaces this whole list after
            // calling this method.
            player.TradeHouseIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>()},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 2}, {RessourceType.ManaPool1, 1}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 4}, {RessourceType.ManaPool1, 2}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 6}, {RessourceType.ManaPool1, 4}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 8}, {RessourceType.ManaPool1, 6}}},
                };

            // Four entries: entry 0 is empty, then 1, 2 and 3 priests.
            player.TempleIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>()},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Priest, 1}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Priest, 2}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Priest, 3}}},
                };

            // Two entries: nothing, then 1 priest.
            player.SanctuaryIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>()},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Priest, 1}}},
                };

            // Two entries: nothing, then 2 ManaPool1. AlchemistsCreator swaps this for 6 coins.
            player.CastleIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>()},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.ManaPool1, 2}}},
                };

        }

        /// <summary>
        /// Throws when activeplayer may not build on field and returns normally otherwise, changing
        /// nothing. The player's own color is always allowed, and any other color listed in the
        /// switch needs the matching CanBuildOn ability.
        /// </summary>
        public static void CheckPlayerFieldColor(Player activeplayer, MapField field, Game game)
        {
            // A Colorless home field is resolved through game.ColorToColorless, so that player's
            // color comes from the Game rather than the Player. For example, Homefield Swamp gives
            // Swamp, while Homefield Colorless with ColorToColorless set to Desert gives Desert.
            var fieldcolor = activeplayer.Homefield == FieldColor.Colorless ? game.ColorToColorless : activeplayer.Homefield;
            // A matching color skips the ability check entirely, so Alchemists (Swamp) on a Swamp
            // field return here without an exception.
            if (fieldcolor != field.Color)
            {
                // Each case tests one SpecialAbility. For example, Alchemists on a Forest field
                // throw unless SpecialAbilities contains CanBuildOnForest. A field color with no
                // case here passes without an exception.
                switch (field.Color)
                {
                    case FieldColor.Desert:
                        // The message names the faction and the field color, and callers receive a
                        // plain Exception rather than a dedicated type.
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnDesert))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                    break;
                    case FieldColor.Fields:
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnFields))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                        break;
                    case FieldColor.Forest:
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnForest))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                        break;
                    case FieldColor.Lake:
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnLake))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                        break;
                    case FieldColor.Mountain:
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnMountain))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                        break;
                    case FieldColor.Swamp:
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnSwamp))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                        break;
                    case FieldColor.Wasteland:
                        if (!activeplayer.SpecialAbilities.Contains(SpecialAbility.CanBuildOnWasteland))
                            throw new Exception("Player " + activeplayer.Faction + " can't build on: " + field.Color);
                        break;
                }
            }
        }
    }
}
