/*
 * Configures a Player as the Giants faction on Wasteland. After the shared base setup it
 * optionally seeds starting resources and the boat range. It then installs the terraform action,
 * the castle income table and the castle and sanctuary upgrades. Unlike the Dragonlords setup, it
 * never assigns UpgradeShovelAction or the shovel worker costs, so those keep whatever the player
 * holds after CreateBasePlayerInfo or earlier play.
 */
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>Static class that provided a creator for this faction.</summary>
    public static class GiantsCreator
    {
        /// <summary>
        /// Creates the specific bases for chosen faction
        /// </summary>
        /// <param name="player">Player to be altered</param>
        /// <param name="refit">True if the changes should be kept the same than the existing.</param>
        public static void Create(Player player, bool refit)
        {
            // Called before the faction fields are written, so the assignments below take
            // precedence over the shared defaults.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Giants;
            player.Homefield = FieldColor.Wasteland;

            // On refit only these resource counts and the boat range are kept; every action below
            // is replaced on each call.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Fire] = 1;
                player.Ressources[(int)RessourceType.Air] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }

            // Terraforming always converts to Wasteland at a fixed ShovelCost of 2. The
            // precondition's Amount of 2 matches it, so the affordability check and the charged
            // cost agree, and changing one means changing the other.
            player.TerraformAction = new TerraformToColorAction()
            {
                TargetColor = FieldColor.Wasteland,
                Preconditions = new List<PreconditionBase>() { new CanAffordShovelOrHousePrecondition() { Amount = 2 } },
                ShovelCost = 2,
                FollowUpTriggerType = ActionType.Terraform
            };

            // Two entries: the first is an empty dictionary and yields nothing, the second gives 4
            // ManaPool1.
            player.CastleIncomeActions = new List<EarnRessourceAction>()
            {
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { } },
                new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>() { { RessourceType.ManaPool1, 4 } } }
            };

            // The castle upgrade requires that no castle is held yet, plus exactly the tradehouse,
            // 4 workers and 6 coins that PaymentDict then charges.
            player.BuildCastleAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>() { new MaxRessourcesPrecondition(){ MaxRessources = new Dictionary<RessourceType, int>() { { RessourceType.Castles, 0 } } },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Tradehouses, 1 },
                            { RessourceType.Worker,4 }, { RessourceType.Coin, 6 } },

                    }
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 }, { RessourceType.Coin, 6 }, { RessourceType.Tradehouses, 1 } },
                FollowUpActions = new List<TXMActionBase>()
                {
                    new AddPlayerActionAction()
                    {
                        // Instead of paying resources, the castle follow-up adds a new player
                        // action: a terraform with FreeAmount 2, marked as a faction action and
                        // gated by EmptyFieldInreachPrecondition.
                        NewAction = new TerraformAction()
                        {
                            FreeAmount = 2,
                            Preconditions = new List<PreconditionBase>(){ new EmptyFieldInreachPrecondition() },
                            Marker = MarkerType.FactionAction
                        }
                    },
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };

            // Same pattern as the castle: a temple is the input, sanctuaries are capped at 0, and
            // 4 workers and 6 coins are both checked and charged.
            player.BuildSanctuaryAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>() { new MaxRessourcesPrecondition(){ MaxRessources = new Dictionary<RessourceType, int>() { { RessourceType.Sanctuaries, 0 } } },
                    new MinRessourcesPrecondition()
                    {
                        MinRessources = new Dictionary<RessourceType, int>() { { RessourceType.Temples, 1 },
                            { RessourceType.Worker,4 }, { RessourceType.Coin, 6 } },

                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>() { { RessourceType.Worker, 4 }, { RessourceType.Coin, 6 }, { RessourceType.Temples, 1 } },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>()
                {
                    new ChoseMiracleAction()
                    {
                        // The miracle choice only goes ahead while AvailableMiraclePrecondition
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
