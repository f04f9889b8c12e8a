/*
 * Sets a Player up as the Auren faction. Create first calls PlayerController.CreateBasePlayerInfo,
 * then writes the faction and home field, and writes the starting resources and boat limits only
 * when refit is false. It then replaces only the castle and sanctuary upgrade actions, so every
 * other action stays as the base setup left it. Each upgrade is built as a tree of preconditions,
 * a payment and follow-up actions, which is stored on the player for other code to evaluate later.
 */
namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    using System.Collections.Generic;

    using garvoVo.Logic.TXM.Model.Actions;
    using garvoVo.Logic.TXM.Model.Map;
    using garvoVo.Logic.TXM.Model.Preconditions;

    public static class AurenCreator
    {
        public static void Create(Player player, bool refit)
        {
            #region Base Init
            // This runs before the faction values, so the assignments that follow are the last
            // writes to the fields they touch.
            PlayerController.CreateBasePlayerInfo(player);

            // These values should be calculated only according to the faction
            player.Faction = FactionType.Auren;
            player.Homefield = FieldColor.Forest;
            #endregion
            #region Starting Resources
            // On a refit the player's current resources and boat limits are kept. The faction,
            // home field and upgrade actions below are written in both cases.
            if (!refit)
            {
                // Ressources is indexed by the RessourceType enum value cast to int, so each line
                // sets one slot. Any slot not named here keeps whatever the base setup stored.
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Water] = 1;
                player.Ressources[(int)RessourceType.Air] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;
                // These set the boat range to 0 through 3.
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }

            #endregion

            #region Actions

            // Castle upgrade from a trade house. The Castles limit of 0 allows it only while the
            // player holds no castle. The Min amounts of 1 trade house, 4 workers and 6 coins
            // match PaymentDict exactly, so passing the check means the player holds at least what
            // will be paid.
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
                            {RessourceType.Coin, 6},
                        }
                    }
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 6},
                    {RessourceType.Tradehouses, 1}
                },
                FollowUpActions = new List<TXMActionBase>
                {
                    new ChoseMiracleAction
                    {
                        // The miracle choice is offered only when AvailableMiraclePrecondition
                        // holds, so this follow-up can be skipped.
                        Preconditions = new List<PreconditionBase>
                        {
                            new AvailableMiraclePrecondition()
                        }
                    },
                    new AddPlayerActionAction
                    {
                        NewAction = new EarnChosenCultAction
                        {
                            Preconditions = new List<PreconditionBase>
                            {
                                new MinRessourcesPrecondition
                                {
                                    // The granted action has its own guard of at least one castle.
                                    // It then earns 2 on a chosen cult and carries the
                                    // FactionAction marker.
                                    MinRessources = new Dictionary<RessourceType, int>
                                    {
                                        {RessourceType.Castles, 1},
                                    }
                                }
                            },
                            Amount = 2,
                            Marker = MarkerType.FactionAction
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };
            // Sanctuary upgrade from a temple, limited to a single sanctuary. It costs 4 workers
            // and 8 coins, and unlike the castle its only follow-up is the miracle choice.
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
                            {RessourceType.Coin, 8}
                        }
                    }
                },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                PaymentDict = new Dictionary<RessourceType, int>
                {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 8},
                    {RessourceType.Temples, 1}
                },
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
        }
    }
}
