/*
 * Sets up a Player as the Alchemists faction: it applies the shared defaults from
 * PlayerController.CreateBasePlayerInfo, then replaces or adds the parts that are specific to this
 * faction. The order inside Create matters, because the base call also assigns
 * TradeHouseIncomeActions and CastleIncomeActions, and the assignments here only take effect
 * because they come after it. Starting resources and boat limits are written only when refit is
 * false. Income tables and the castle and sanctuary upgrade actions are rebuilt on every call.
 * Each upgrade action pairs a MinRessourcesPrecondition with a PaymentDict that holds the same
 * building, worker and coin amounts.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>
    /// Holds no state, and every call changes only the Player passed in.
    /// </summary>
    public static class AlchemistsCreator
    {
        /// <summary>
        /// With refit true, the existing resource counts and MinBoat and MaxBoat stay as they are,
        /// and only the faction's actions and income tables are installed again.
        /// </summary>
        public static void Create(Player player, bool refit)
        {
            // Besides the shared actions, this resets PriestsLeft to 7 and Bridge to 3 even when
            // refit is true.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Alchemists;
            // CheckPlayerFieldColor compares Homefield with a field's color, so Alchemists can
            // build on Swamp fields without any CanBuildOn special ability, while every other
            // listed color still needs one.
            player.Homefield = Model.Map.FieldColor.Swamp ;
            if (refit == false)
            {
                player.Ressources[(int) RessourceType.Worker] = 3;
                player.Ressources[(int) RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Fire] = 1;
                player.Ressources[(int)RessourceType.Water] = 1;
                // The base call does not touch either mana pool, so these starting values of 5 and
                // 7 are the only ones set.
                player.Ressources[(int)RessourceType.ManaPool1] = 5;
                player.Ressources[(int)RessourceType.ManaPool2] = 7;
                // MaxBoat 3 equals the number of UpgradeBoatActions that the base call creates.
                player.MinBoat = 0;
                player.MaxBoat = 3;
            }

            // Replaces the base trade house income list. Entry 0 is empty, and entries 1 and 2
            // match the base (2 coins and 1 ManaPool1, then 4 and 2). The later entries differ:
            // entry 3 gives 7 coins and 3 ManaPool1 where the base gives 6 and 4, and entry 4
            // gives 11 and 4 where the base gives 8 and 6.
            player.TradeHouseIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>()},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 2}, {RessourceType.ManaPool1, 1}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 4}, {RessourceType.ManaPool1, 2}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 7}, {RessourceType.ManaPool1, 3}}},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 11}, {RessourceType.ManaPool1, 4}}},
                };
            // Replaces the base castle income: entry 1 yields 6 coins instead of the base 2
            // ManaPool1.
            player.CastleIncomeActions = new List<EarnRessourceAction>()
                {
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>()},
                    new EarnRessourceAction(){ RessourceDict = new Dictionary<RessourceType, int>(){{RessourceType.Coin, 6}}},
                };

            // CreateBasePlayerInfo does not assign BuildCastleAction, so it is supplied here. The
            // upgrade turns a Tradehouse into a Castle under a MaxRessources limit of 0 Castles.
            // It checks for at least 1 trade house, 4 workers and 6 coins, then pays exactly those
            // amounts, which removes one from the Tradehouses count.
            player.BuildCastleAction = new UpgradeBuildingAction()
                {
                    Preconditions = new List<PreconditionBase>()
                                        {
                                            new MaxRessourcesPrecondition()
                                                {
                                                    MaxRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Castles, 0 }
                                                                        }
                                                },
                                            new MinRessourcesPrecondition()
                                                {
                                                    MinRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Tradehouses, 1 },
                                                                            { RessourceType.Worker, 4 },
                                                                            { RessourceType.Coin, 6 }
                                                                        }
                                                }
                                        },
                    PaymentDict = new Dictionary<RessourceType, int>()
                                      {
                                          { RessourceType.Worker, 4 }, { RessourceType.Coin, 6 }, { RessourceType.Tradehouses, 1 }
                                      },
                    FromBuilding = BuildingType.Tradehouse,
                    ToBuilding = BuildingType.Castle,
                    FollowUpActions = new List<TXMActionBase>()
                                          {
                                              new EarnRessourceAction()
                                                  {
                                                      // After the upgrade, the follow-ups grant 12
                                                      // ManaPool1 and add an EarnManaPerShovelAction with
                                                      // Amount 2 as a trigger on ActionType.Terraform.
                                                      RessourceDict = new Dictionary<RessourceType, int>()
                                                                          {
                                                                              { RessourceType.ManaPool1, 12 }
                                                                          }
                                                  },
                                              new AddActionTypeTriggerActionAction(){
                                                              ActionType = ActionType.Terraform,
                                                              NewAction = new EarnManaPerShovelAction()
                                                                              {
                                                                                  Amount = 2
                                                                              }
                                                                          }
                                          },
                    FollowUpTriggerType = ActionType.UpgradeToCastle
                };

            // The base call does not set this either. It turns a Temple into a Sanctuary under a
            // MaxRessources limit of 0 Sanctuaries, and costs 4 workers, 6 coins and one Temples
            // count. These are the same amounts its MinRessourcesPrecondition checks, so changing
            // one without the other would let the check and the payment disagree.
            player.BuildSanctuaryAction = new UpgradeBuildingAction()
            {
                Preconditions = new List<PreconditionBase>()
                                        {
                                            new MaxRessourcesPrecondition()
                                                {
                                                    MaxRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Sanctuaries, 0 }
                                                                        }
                                                },
                                            new MinRessourcesPrecondition()
                                                {
                                                    MinRessources = new Dictionary<RessourceType, int>()
                                                                        {
                                                                            { RessourceType.Temples, 1 },
                                                                            { RessourceType.Worker, 4 },
                                                                            { RessourceType.Coin, 6 }
                                                                        }
                                                }
                                        },
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                PaymentDict = new Dictionary<RessourceType,int>()
                                {
                                    {RessourceType.Worker, 4},
                                    {RessourceType.Coin, 6},
                                    {RessourceType.Temples, 1}
                                },
                                FollowUpActions = new List<TXMActionBase>()
                                                      {
                                                          new ChoseMiracleAction()
                                                          {
                                                              // The miracle choice carries its own
                                                              // AvailableMiraclePrecondition, the same setup the
                                                              // base temple upgrade uses, so the choice is gated
                                                              // separately from the upgrade itself.
                                                              Preconditions = new List<PreconditionBase>()
                                                                                  {
                                                                                      new AvailableMiraclePrecondition()
                                                                                  }
                                                          }
                                                      },
                    FollowUpTriggerType = ActionType.UpgradeToSanctuary
            };

        }
    }
}
