/*
 * Sets a Player up as the Cultists faction in the same order as the other creators. It runs the
 * base setup, sets the faction and the Fields home terrain, sets starting resources and boat range
 * unless refit is true, then builds new castle and sanctuary upgrade actions. Unlike
 * ChaosMagiciansCreator, it assigns no temple action and no castle income here.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Preconditions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    public static class CultistsCreator
    {
        /// <summary>
        /// With refit true, only the resource and boat block is skipped; both upgrade actions are
        /// rebuilt either way.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Runs before the faction lines, so their values replace anything the base setup put
            // in the same properties.
            PlayerController.CreateBasePlayerInfo(player);

            player.Faction = FactionType.Cultists;
            player.Homefield = FieldColor.Fields;

            if (!refit)
            {
                // Starting stock is three workers, 15 coins, one Earth and one Fire, with the mana
                // pools set to 5 and 7.
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Earth] = 1;
                player.Ressources[(int)RessourceType.Fire] = 1;
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }

            // Castle from a tradehouse: Castles is held at 0, and MinRessources equals the
            // PaymentDict of 1 tradehouse, 4 workers and 8 coins.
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
                            {RessourceType.Coin, 8}
                        }
                    }
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,4},
                    {RessourceType.Coin,8},
                    {RessourceType.Tradehouses,1},
                },
                FollowUpActions = new List<TXMActionBase>()
                {
                    new EarnScoreAction()
                    {
                        // The castle's only follow-up is a flat score gain of 7.
                        Amount = 7,
                    }
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle
            };

            // Sanctuary from a temple for 4 workers, 8 coins and 1 temple, with Sanctuaries held
            // at 0.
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
                            {RessourceType.Coin, 8}
                        }
                    }
                },
                PaymentDict = new Dictionary<RessourceType, int>()
                {
                    {RessourceType.Worker,4},
                    {RessourceType.Coin,8},
                    {RessourceType.Temples,1},
                },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>() {
                    new ChoseMiracleAction() {
                        // One miracle choice with no nested follow-up, where the ChaosMagicians
                        // sanctuary chains two.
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
