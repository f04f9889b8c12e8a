/*
 * Configures a Player for the Witches faction. After the base setup it sets the faction and Forest
 * home field, then, in two separate refit checks, the starting resources and a boat range of 0 to
 * 3. Castle and sanctuary upgrade actions and a score trigger for the city bonus choice are
 * rebuilt on every call. The castle follow-up wraps a PlaceHouseFreelyAction in an
 * AddPlayerActionAction, and, unlike the Dwarves setup, this method leaves teleport settings, boat
 * upgrade actions and trade-house income untouched.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Controllers;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Controller.FactionCreators
{
    public class WitchesCreator
    {
        /// <summary>
        /// With refit true, both guarded blocks are skipped, keeping current resources and boat
        /// limits while the actions and trigger below are still replaced.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Runs first, so faction, home field and the actions assigned below take precedence
            // over anything the base setup put in those fields.
            PlayerController.CreateBasePlayerInfo(player);

            player.Faction = FactionType.Witches;
            player.Homefield = FieldColor.Forest;
            // base ressources
            if (refit == false)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                // Air 2 stands where the Dwarves get Earth 2; Worker, Coin and both mana pool
                // amounts are the same.
                player.Ressources[(int)RessourceType.Air] = 2;
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;
            }

            // boat range from zero up to three

            if (refit == false)
            {
                player.MinBoat = 0;
                // MaxBoat is 3 here against 0 for the Dwarves, and no boat upgrade list is touched
                // in this method.
                player.MaxBoat = 3;
            }

            // setup food/build costs
            player.BuildCastleAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>()
                {
                    new MaxRessourcesPrecondition
                    {
                        // Same Castles 0 max check and Tradehouses 1, Worker 4, Coin 6 min check
                        // as the Dwarves castle; PaymentDict repeats these amounts and must change
                        // with them.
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
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    { RessourceType.Worker , 4},
                    { RessourceType.Coin , 6},
                    { RessourceType.Tradehouses , 1},
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle,
                FollowUpActions = new System.Collections.Generic.List<TXMActionBase>()
                {
                    new AddPlayerActionAction
                    {
                        // The wrapped action carries its own preconditions, Houses at most 7 in a
                        // max check plus OwnFieldLeftPrecondition, and the FactionAction marker;
                        // none of these apply to the castle upgrade itself.
                        NewAction = new PlaceHouseFreelyAction
                        {
                            Preconditions = new List<PreconditionBase>()
                            {
                                new MaxRessourcesPrecondition
                                {
                                    MaxRessources = new Dictionary<RessourceType, int>()
                                    {
                                        {RessourceType.Houses,  7 }
                                    }
                                },
                                new OwnFieldLeftPrecondition()
                            },
                            Marker = MarkerType.FactionAction
                        }
                    }
                }
            };

            player.BuildSanctuaryAction = new UpgradeBuildingAction
            {
                Preconditions = new List<PreconditionBase>()
                {
                    new MaxRessourcesPrecondition
                    {
                        // Sanctuary setup matches the Dwarves one: Sanctuaries 0 max, Temples 1,
                        // Worker 4, Coin 6 min, the same payment and the same miracle follow-up.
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
                        Preconditions = new List<PreconditionBase>()
                        {
                            new AvailableMiraclePrecondition()
                        }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary

            };

            // trigger action for city bonus of faction

            player.ActionTypeTriggers[ActionType.ChoseCityBonus] = new List<TXMActionBase>();

            // Amount 5 on ChoseCityBonus; recreating the list first keeps a single entry however
            // often Create runs.
            player.ActionTypeTriggers[ActionType.ChoseCityBonus].Add(new EarnScoreAction
            {
                Amount = 5,
            });

        }
    }
}
