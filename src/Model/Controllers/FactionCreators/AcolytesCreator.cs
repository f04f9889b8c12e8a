/*
 * Sets up a player as the Acolytes faction. It first applies the shared base player setup, then
 * overwrites the faction, home field, starting stock and the faction's action objects. Starting
 * resources, boat range and shovel worker costs are written only on a fresh setup; when refit is
 * true they keep their current values, but every action object below is still replaced. Each
 * action is built as an object graph of preconditions, payment dictionaries and follow-up actions.
 * This method only assigns that graph to the player and runs none of it.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Controllers.FactionCreators
{
    /// <summary>
    /// This class creates the player mat and starting positions
    /// of the faction of the <see cref="FactionType.Acolytes"/>.
    /// </summary>
    public static class AcolytesCreator
    {
        /// <summary>
        /// Creates the Acolytes.
        /// </summary>
        /// <param name="player">The player owning the faction.</param>
        /// <param name="refit">True, if the player is already on the board and creates a new faction.</param>
        public static void Create(Player player, bool refit)
        {
            // Runs before every faction-specific assignment, so the values set below take
            // precedence over anything the base setup writes to the same fields.
            PlayerController.CreateBasePlayerInfo(player);
            player.Faction = FactionType.Acolytes;
            player.Homefield = FieldColor.Volcano;

            #region Starting Ressources

            // A refit player is already on the board, so this block is skipped and the existing
            // resources, boat and shovel settings carry over unchanged.
            if (!refit)
            {
                player.Ressources[(int)RessourceType.Worker] = 3;
                player.Ressources[(int)RessourceType.Coin] = 15;
                player.Ressources[(int)RessourceType.Fire] = 3;
                player.Ressources[(int)RessourceType.Water] = 3;
                player.Ressources[(int)RessourceType.Air] = 3;
                player.Ressources[(int)RessourceType.Earth] = 3;
                player.Ressources[(int)RessourceType.ManaPool1] = 6;
                player.Ressources[(int)RessourceType.ManaPool2] = 6;
                // The boat range runs from 0 to 3. CurrentBoat is not set here, so it keeps
                // whatever value the player already has.
                player.MinBoat = 0;
                player.MaxBoat = 3;
                // Minimum, maximum and current shovel worker cost all get the value -1. Only a
                // fresh setup writes them, while UpgradeShovelAction is cleared below regardless
                // of refit.
                player.MinShovelWorkerCost = -1;
                player.MaxShovelWorkerCost = -1;
                player.ShovelWorkerCost = -1;
            }

            #endregion

            #region Special Actions

            #region Upgrade Shovel

            // Nulling the shovel upgrade replaces any action left on the player by the base setup
            // or by a previous faction on refit.
            player.UpgradeShovelAction = null;

            #endregion

            #region Terraform

            // Terraforming always targets Volcano, the same color as the home field set above. The
            // precondition repeats the action's surcharges: NotOwnedCost matches
            // AdditionalUnownedCost at 3 AnyCult, and TotalCost of 4 equals the owned 1 plus the
            // unowned 3. A change to either surcharge therefore needs a matching change in the
            // precondition.
            player.TerraformAction = new TerraformToColorAction
            {
                TargetColor = FieldColor.Volcano,
                AdditionalOwnedCost = new Dictionary<RessourceType, int>() {
                    {RessourceType.AnyCult, 1}},
                AdditionalUnownedCost = new Dictionary<RessourceType, int>() {
                    {RessourceType.AnyCult, 3}},
                Preconditions = new List<PreconditionBase> {
                    new ColorFromOtherPlayerTotalCostPrecondition
                    { TotalCost = new Dictionary<RessourceType, int> {{RessourceType.AnyCult, 4}},
                      NotOwnedCost = new Dictionary<RessourceType, int> {{RessourceType.AnyCult, 3}}}},
            };

            #endregion

            #region Increase Income

            // Nine entries with worker amounts 0, 1, 2, 3, 3, 4, 5, 6, 6. The first entry gives no
            // workers, and the fourth/fifth and eighth/ninth pairs give the same amount.
            player.HouseIncomeActions = new List<EarnRessourceAction>
            {
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 0}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 1}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 2}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 3}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 3}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 4}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 5}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 6}}},
                new EarnRessourceAction {RessourceDict = new Dictionary<RessourceType, int>
                { {RessourceType.Worker, 6}}},
            };

            #endregion

            #region Upgrade Building

            // The castle needs zero castles held and at least one tradehouse, 4 workers and 8
            // coin. These minimums equal PaymentDict entry for entry, so both dictionaries have to
            // be edited together to stay consistent.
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
                            {RessourceType.Worker,4},
                            {RessourceType.Coin,8}
                        }
                    },
                },
                FromBuilding = BuildingType.Tradehouse,
                ToBuilding = BuildingType.Castle,
                PaymentDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 8},
                    {RessourceType.Tradehouses, 1}},
                FollowUpActions = new List<TXMActionBase>
                {
                    new AddSpecialAbilityAction
                    {
                        // Completing the upgrade grants the EarnAdditionalCultWithPriest ability,
                        // with the follow-up tied to ActionType.UpgradeToCastle.
                        NewAbility =SpecialAbility.EarnAdditionalCultWithPriest, 
                    },
                },
                FollowUpTriggerType = ActionType.UpgradeToCastle,
            };

            // Follows the castle pattern with temples in place of tradehouses. It needs zero
            // sanctuaries held and at least one temple, 4 workers and 8 coin, which are exactly
            // the amounts PaymentDict takes.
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
                            {RessourceType.Worker,4},
                            {RessourceType.Coin,8}
                        }
                    },
                },
                PaymentDict = new Dictionary<RessourceType, int> {
                    {RessourceType.Worker, 4},
                    {RessourceType.Coin, 8},
                    {RessourceType.Temples, 1}},
                FromBuilding = BuildingType.Temple,
                ToBuilding = BuildingType.Sanctuary,
                FollowUpActions = new List<TXMActionBase>
                {
                    new ChoseMiracleAction
                    {
                        // The miracle choice carries its own AvailableMiraclePrecondition, so this
                        // follow-up is gated separately from the upgrade itself.
                        Preconditions = new List<PreconditionBase>
                        {
                            new AvailableMiraclePrecondition()
                        }
                    },
                },
                FollowUpTriggerType = ActionType.UpgradeToSanctuary,
            };

            #endregion

            #endregion
        }
    }
}
