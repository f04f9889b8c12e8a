/*
 * Configures a Player as the Dragonlords faction on a Volcano home field. It first runs the shared
 * base setup. On a fresh setup it then seeds starting resources, the boat range and the shovel
 * worker costs. On every call it installs the faction's terraform, house-income, castle and
 * sanctuary actions. Each action is a plain object whose preconditions, payments and follow-ups
 * are dictionaries keyed by RessourceType, so the costs can be read directly from this method.
 */
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>Static class that provided a creator for this faction.</summary>
    public static class DragonlordsCreator
    {
        /// <summary>
        /// Creates the specific bases for chosen faction
        /// </summary>
        /// <param name="player">Player to be altered</param>
        /// <param name="refit">True if the changes should be kept the same than the existing.</param>
        public static void Create(Player player, bool refit)
        {
            // Runs before any faction value is written, so the assignments below replace whatever
            // the base setup left rather than the other way round.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Dragonlords;
            player.Homefield = FieldColor.Volcano;

            // With refit true, resource counts, boat range and shovel worker costs keep their
            // current values, while faction, home field and every action below are still rebuilt.
            if (!refit)
            {
                // Resources are addressed by casting the enum to int, so each RessourceType value
                // is used directly as the index into Ressources.
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Fire] = 2;
                player.Ressources[(int)RessourceType.ManaPool1] = 4;
                player.Ressources[(int)RessourceType.ManaPool2] = 4;
                // The boat range spans 0 to 3 and is written only on a fresh setup.
                player.MinBoat = 0;
                player.MaxBoat = 3;

                // All three shovel worker cost fields get the same -1, and only when not
                // refitting; the other faction creators in this document leave them untouched.
                player.MinShovelWorkerCost = -1;
                player.MaxShovelWorkerCost = -1;
                player.ShovelWorkerCost = -1;
            }

            // Cleared on every call, refits included, so this faction ends up with no shovel
            // upgrade action whatever the base setup assigned.
            player.UpgradeShovelAction = null;
            // Terraforming always targets Volcano and adds 1 ManaPool1 whether or not the field is
            // owned; no ShovelCost is set here, unlike the Giants configuration.
            player.TerraformAction = new TerraformToColorAction()
            {
                TargetColor = FieldColor.Volcano,
                AdditionalOwnedCost = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 1 } },
                AdditionalUnownedCost = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 1 } },
                Preconditions = new List<PreconditionBase>()
                {
                    new ColorFromOtherPlayerTotalCostPrecondition()
                    {
                        // The precondition's TotalCost of 2 ManaPool1 is twice each additional
                        // cost above, and its NotOwnedCost of 1 equals AdditionalUnownedCost, so
                        // changing the costs above means revisiting these numbers too.
                        TotalCost = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 2 } },
                        NotOwnedCost = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 1 } }
                    }
                }
            };

            // Nine entries with worker amounts 0, 1, 2, 3, 3, 4, 5, 6, 6: the first yields nothing
            // and the values repeat at 3 and 6, so neighbouring entries are not always one apart.
            player.HouseIncomeActions = new List<EarnRessourceAction>()
            {
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 0 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 1 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 2 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 3 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 3 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 5 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 6 } } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 6 } } },
            };

            // The cap of 0 Castles lets the upgrade pass only while no castle is held; the minimum
            // lists exactly the tradehouse, 4 workers and 8 coins that PaymentDict then charges,
            // so passing the check means the payment can be covered.
            player.BuildCastleAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>() { new MaxRessourcesPrecondition(){ MaxRessources = new Dictionary<RessourceType, int>() { { RessourceType.Castles, 0 } } },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Tradehouses, 1 },
                            { RessourceType.Worker,4 }, { RessourceType.Coin, 8 } },

                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 }, { RessourceType.Coin, 8 }, { RessourceType.Tradehouses, 1 } },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                FollowUpActions = new List<TXMActionBase>()
                {
                    new EarnRessourcePerOpponentAction()
                    {
                        // Fired on UpgradeToCastle, this follow-up pays 1 ManaPool1 through an
                        // opponent-based earn action rather than a flat grant.
                        RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 1 } }
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };


            // Mirrors the castle upgrade: sanctuaries capped at 0, a temple converted instead of a
            // tradehouse, and the same 4 workers and 8 coins both checked and charged.
            player.BuildSanctuaryAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>() { new MaxRessourcesPrecondition(){ MaxRessources = new Dictionary<RessourceType, int>() { { RessourceType.Sanctuaries, 0 } } },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Temples, 1 },
                            { RessourceType.Worker,4 }, { RessourceType.Coin, 8 } },

                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 }, { RessourceType.Coin, 8 }, { RessourceType.Temples, 1 } },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>()
                {
                    new ChoseMiracleAction()
                    {
                        // The miracle choice carries its own precondition, so this follow-up also
                        // depends on a miracle being available when the sanctuary is built.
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
