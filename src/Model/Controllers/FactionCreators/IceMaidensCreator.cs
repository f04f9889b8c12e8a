/*
 * Configures a Player as the IceMaidens faction on Ice. After the shared base setup it optionally
 * seeds starting resources and the boat range. It then installs a shovel upgrade, house and castle
 * income tables, and the castle and sanctuary upgrades. TerraformAction is never assigned here, so
 * terraforming stays as CreateBasePlayerInfo or earlier state left it. The castle upgrade pays
 * nothing at once; its follow-up registers a further action that is tied to the Pass action type.
 */
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>Static class that provided a creator for this faction.</summary>
    public static class IceMaidensCreator
    {
        /// <summary>
        /// Creates the specific bases for chosen faction
        /// </summary>
        /// <param name="player">Player to be altered</param>
        /// <param name="refit">True if the changes should be kept the same than the existing.</param>
        public static void Create(Player player, bool refit)
        {
            // Runs first, so the faction values assigned afterwards take precedence over the
            // shared defaults.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.IceMaidens;
            player.Homefield = FieldColor.Ice;

            // Skipped on refit, leaving current resource counts and the boat range in place; the
            // actions below are rebuilt on every call.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Water] = 1;
                player.Ressources[(int)RessourceType.Air] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 6;
                player.Ressources[(int)RessourceType.ManaPool2] = 6;
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }
                        
            // The shovel upgrade requires a shovel level left to upgrade plus 1 priest, 1 worker
            // and 5 coins. It charges exactly those three and awards 6 score as its follow-up.
            player.UpgradeShovelAction = new UpgradeShovelAction()
            {
                Preconditions = new List<PreconditionBase>() { new ShovelLeftToUpgradePrecondition(),
                 new MinRessourcesPrecondition(){ MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Priest, 1 }, { RessourceType.Worker, 1 }, { RessourceType.Coin, 5 } } } },
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 1 }, { RessourceType.Priest, 1 }, { RessourceType.Coin, 5 } },
                FollowUpActions = new List<TXMActionBase>() { new EarnScoreAction() { Amount = 6 } }
            };
            // Nine entries with worker amounts 1 through 9, each one more than the previous. This
            // differs from the Dragonlords table, which starts at 0 and repeats values.
            player.HouseIncomeActions = new List<EarnRessourceAction>()
            {
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 1 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 2 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 3 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 5 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 6 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 7 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 8 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 9 } } }
            };
            // Two entries: the first is empty and yields nothing, the second gives 4 ManaPool1.
            player.CastleIncomeActions = new List<EarnRessourceAction>()
            {
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 4 } } }
            };

            // The castle upgrade requires that no castle is held yet and the tradehouse, 4 workers
            // and 6 coins that PaymentDict charges.
            player.BuildCastleAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>() { new MaxRessourcesPrecondition(){ MaxRessources = new Dictionary<RessourceType, int>() { { RessourceType.Castles, 0 } } },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Tradehouses, 1 },
                            { RessourceType.Worker,4 }, { RessourceType.Coin, 6 } },

                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 }, { RessourceType.Coin, 6 }, { RessourceType.Tradehouses, 1 } },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpTriggerType = ActionType.UpgradeToCastle,
                FollowUpActions = new List<TXMActionBase>()
                {
                    new AddActionTypeTriggerActionAction()
                    {
                        // Rather than scoring now, the follow-up attaches a new action to the Pass
                        // action type. That action is an EarnScorePerRessourceAction over Temples
                        // with Amount 3 and IncomeSource None.
                        ActionType = ActionType.Pass,
                        NewAction = new EarnScorePerRessourceAction(){ RessourceType = RessourceType.Temples, Amount = 3, IncomeSource = IncomeSource.None }
                    }
                }
                
            };

            // The sanctuary upgrade follows the castle pattern with a temple as input, a cap of 0
            // sanctuaries, and the same 4 workers and 6 coins checked and charged.
            player.BuildSanctuaryAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>() { new MaxRessourcesPrecondition(){ MaxRessources = new Dictionary<RessourceType, int>() { { RessourceType.Sanctuaries, 0 } } },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Temples, 1 },
                            { RessourceType.Worker,4 }, { RessourceType.Coin, 6 } },

                    }
                },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 }, { RessourceType.Coin, 6 }, { RessourceType.Temples, 1 } },
                FollowUpActions = new List<TXMActionBase>()
                {
                    new ChoseMiracleAction()
                    {
                        // The miracle choice only proceeds while AvailableMiraclePrecondition
                        // holds.
                        Preconditions = new List<PreconditionBase>()
                        {
                            new AvailableMiraclePrecondition()
                        }
                    },
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary
            };

        }
    }
}
