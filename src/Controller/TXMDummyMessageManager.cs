/*
 * Supplies a message manager whose every member has an empty body, so game logic that reports
 * interactions, displays results or issues requests through ITXMMessageManager or
 * IMessageManagerBase can run against it with nothing shown, sent or stored. Each call returns at
 * once without reading its arguments or touching game state. Several Display methods exist twice,
 * once without and once with an optional priority flag; the C# overload rules decide which one a
 * call reaches, though both do the same nothing.
 */
using garvoVo.BaseLogic.BaseController;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Controller
{
    /// <summary>
    /// Has no fields, so every instance behaves the same and one instance can serve any number of
    /// games or players at once.
    /// </summary>
    public class TXMDummyMessageManager : ITXMMessageManager, IMessageManagerBase
    {
        #region implement ITXMMessageManager
        /// <summary>
        /// None of the Interaction methods prompts anyone, so no choice of color, field, scroll or
        /// anything else ever comes back through this object in answer to them.
        /// </summary>
        public void InteractionChooseVulcanColor(Guid playerId)
        {
        }

        public void InteractionPlaceHouseFreely(Guid playerId)
        {
        }

        public void InteractionExchangeScroll(Guid playerId)
        {
        }

        /// <summary>
        /// The list is never read, so a null or empty argument is accepted just like a full one.
        /// </summary>
        public void DisplayCoinBonusScrolls(List<int> coinbonusscrolls)
        {
        }

        public void DisplayPlaceBuilding(Guid playerId, int fieldId, BuildingType buildingType)
        {
        }

        public void DisplayVulcanColorChosen(FieldColor chosenColor)
        {
        }

        public void RequestCompleteChooseColor(FieldColor fieldColor, Guid playerId)
        {
        }

        public void RequestCompleteChooseInteger(int id, Guid playerId)
        {
        }

        public void InteractionChoseMiracle(Guid playerId)
        {
        }

        public void DisplayClaimedMiracle(Guid playerId, int miracleId)
        {
        }

        /// <summary>
        /// The earned dictionary and income source are ignored; resources are neither added nor
        /// shown here, so any bookkeeping has to happen in the caller before or after this call.
        /// </summary>
        public void DisplayRessourceEarned(Guid playerId, Dictionary<RessourceType, int> earnedRessources, IncomeSource source)
        {
        }

        public void DisplayChangeCityCost(Guid playerId, int newCost)
        {
        }

        public void DisplayAddPlayerAction(Guid playerId, TXMActionBase newAction)
        {
        }

        public void DisplayAddIncomeAction(Guid playerId, TXMActionBase newAction)
        {
        }

        public void DisplayAddActionTypeTrigger(Guid playerId, ActionType actionType, TXMActionBase newAction)
        {
        }

        public void DisplayAddSpecialAbility(Guid playerId, SpecialAbility newAbility)
        {
        }

        public void DisplayScrollReturned(Guid playerId, int scrollIndex)
        {
        }

        public void DisplayScrollTaken(Guid playerId, int scrollIndex)
        {
        }

        /// <summary>
        /// The noanimation, delay and nosaving flags change nothing here; nosaving defaults to
        /// false only for callers that omit it.
        /// </summary>
        public void InteractionPlayerTurn(Guid playerId, bool noanimation, bool delay, bool nosaving = false)
        {
        }

        public void DisplayBoatUpgraded(Guid playerId, int newBoatLevel)
        {
        }

        /// <summary>
        /// The payment array is not read or changed, so whatever the caller passed stays exactly as
        /// it was.
        /// </summary>
        public void DisplayPayedRessources(Guid playerId, int[] paymentDict)
        {
        }

        public void DisplayShovelUpgraded(Guid playerId, int newShovelCost)
        {
        }

        public void InteractionChoseBuildingToUpgrade(Guid playerId, BuildingType fromBuilding, BuildingType toBuilding)
        {
        }

        public void InteractionOptional(Guid playerId, string locaString, int locaValue)
        {
        }

        public void InteractionPlacePriestForCult(Guid playerId)
        {
        }

        public void InteractionSpendPriestForCult(Guid playerId)
        {
        }

        public void DisplayPriestPlaced(Guid playerId, RessourceType cult, int cultIndex)
        {
        }

        public void InteractionPlaceBridge(Guid playerId)
        {
        }

        public void DisplayBridgePlaced(Guid playerId, int fromFieldId, int toFieldId)
        {
        }

        public void DisplayEarnStartPlayerToken(Guid playerId)
        {
        }

        public void InteractionChooseTerraformField(Guid playerId, bool endOfRound)
        {
        }

        public void DisplayTerraformField(int fieldId, FieldColor newColor)
        {
        }

        public void InteractionChooseTerraformColor(Guid playerId, int fieldid, int freeshovels, bool endOfRound)
        {
        }

        /// <summary>
        /// The RequestComplete methods take the chosen value but neither check it nor pass it
        /// anywhere, so any value, valid or not, is silently dropped.
        /// </summary>
        public void RequestCompleteChooseBoolean(bool boolean, Guid playerId)
        {
        }

        public void RequestCompleteChooseRessource(RessourceType chosenRessource, Guid playerId)
        {
        }

        public void RequestCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId)
        {
        }

        public void RequestTerraform(Guid playerId)
        {
        }

        public void RequestPass(Guid playerId)
        {
        }

        public void DisplayEarnScorePerRessource(Guid playerId, RessourceType ressourceType, int earnedscore)
        {
        }

        public void DisplayRemoveActionTypeTrigger(Guid playerId, ActionType actionType, List<TXMActionBase> actionstoremove)
        {
        }

        public void DisplayEarnRessourcePerRessource(Guid playerId, int multiplicator, RessourceType fromRessource, Dictionary<RessourceType, int> ressourceDict)
        {
        }

        /// <summary>
        /// The score order list is ignored, so ties and winners alike end here without any output.
        /// </summary>
        public void DisplayDraw(List<Guid> scoreorder)
        {
        }

        public void DisplayVictory(List<Guid> scoreorder)
        {
        }

        public void RequestUpgradeBuilding(Guid playerId, BuildingType buildingType)
        {
        }

        public void DisplayEarnScore(Guid playerId, int amount, IncomeSource source)
        {
        }

        public void DisplayScoreForRessource(Guid playerId, RessourceType ressourceType, int requiredAmout, int scoreperamount, int gainedscore)
        {
        }

        public void DisplayNewTeleportRange(Guid playerId, int teleportRange)
        {
        }

        public void DisplayNewTeleportCost(Guid playerId, Dictionary<RessourceType, int> teleportCost)
        {
        }

        public void RequestPowerAction(Guid playerId, int actionIndex)
        {
        }

        public void InteractionEarnChosenCult(Guid playerId, int amount)
        {
        }

        public void RequestSpecialAction(Guid playerId, int actionIndex, bool priority)
        {
        }

        public void RequestUpgradeShovel(Guid playerId)
        {
        }

        public void RequestUpgradeShip(Guid playerId)
        {
        }

        public void RequestPlacePriest(Guid playerId)
        {
        }

        public void RequestSpendPriest(Guid playerId)
        {
        }

        /// <summary>
        /// A call passing only a playerId binds here rather than to the overload that has a
        /// priority flag, because C# prefers the candidate that needs no default argument filled
        /// in.
        /// </summary>
        public void DisplayPlacePriest(Guid playerId)
        {
        }

        public void DisplaySpendPriest(Guid playerId)
        {
        }

        /// <summary>
        /// The priority flag defaults to false and is ignored like every other argument.
        /// </summary>
        public void DisplayCompleteChooseColor(FieldColor fieldColor, Guid playerId, bool priority = false)
        {
        }

        public void DisplayCompleteChooseInteger(int id, Guid playerId, bool priority = false)
        {
        }

        public void DisplayCompleteChooseBoolean(bool boolean, Guid playerId, bool priority = false)
        {
        }

        public void DisplayCompleteChooseRessource(RessourceType chosenRessource, Guid playerId, bool priority = false)
        {
        }

        public void DisplayCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId, bool priority = false)
        {
        }

        public void DisplayTerraform(Guid playerId, bool priority = false)
        {
        }

        public void DisplayPass(Guid playerId, bool priority = false)
        {
        }

        public void DisplayUpgradeBuilding(Guid playerId, BuildingType buildingType, bool priority = false)
        {
        }

        public void DisplayPowerAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }

        public void DisplaySpecialAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }

        public void DisplayUpgradeShovel(Guid playerId, bool priority = false)
        {
        }

        public void DisplayUpgradeShip(Guid playerId, bool priority = false)
        {
        }

        public void InteractionChooseNewPlacementSpecialAbility(Guid playerId)
        {
        }

        public void DisplayNewBuildSpecialAbility(Guid playerId, FieldColor newColor)
        {
        }

        public void InteractionChooseNewHomeColor(Guid playerId)
        {
        }

        public void DisplayHomeColorChanged(Guid playerId, FieldColor newColor)
        {
        }

        public void InteractionChoseCityBonus(Guid playerId)
        {
        }

        public void DisplayDoubleAction(Guid playerId)
        {
        }

        public void DisplayEarnNewManaToken(Guid playerId, int amount)
        {
        }

        /// <summary>
        /// Faction choice prompts do nothing, so nothing picks a faction in response to this call.
        /// </summary>
        public void InteractionChooseFaction(Guid playerId)
        {
        }

        public void RequestCompleteChooseFaction(FactionType factionType, Guid playerId)
        {
        }

        public void DisplayFactionSelected(Guid playerId, FactionType factionType)
        {
        }

        public void InteractionTeleport(Guid playerId)
        {
        }

        public void RequestExchangeAction(Guid playerId, int actionIndex, bool priority)
        {
        }

        public void RequestFactionAction(Guid playerId, int actionIndex)
        {
        }
        #endregion

        #region implemte IMessageManagerBase
        /// <summary>
        /// No verbose flag is stored, so switching it on or off has no effect on any later call.
        /// </summary>
        public void ToggleVerboseMode(bool active)
        {
        }
        #endregion

        /// <summary>
        /// A two-argument call binds to this version, not to the later overload with priority, by
        /// the same C# rule of preferring the candidate without filled-in defaults.
        /// </summary>
        public void DisplayCompleteChooseFaction(FactionType factionType, Guid playerId)
        {
        }

        /// <summary>
        /// Calls with only playerId and actionIndex reach this version; the overload with priority
        /// is reached only when priority is passed.
        /// </summary>
        public void DisplayExchangeAction(Guid playerId, int actionIndex)
        {
        }

        public void DisplayFactionAction(Guid playerId, int actionIndex)
        {
        }

        public void DisplayCityBonusSelected(Guid playerId, int selectedCityBonus)
        {
        }

        public void DisplayPayedScore(Guid playerId, int scoreCost)
        {
        }

        /// <summary>
        /// InteractionPickFaction and InteractionChooseFaction are separate members, and both are
        /// empty here.
        /// </summary>
        public void InteractionPickFaction(Guid playerId)
        {
        }

        public void DisplayPlayerChoseFaction(Guid playerId, FactionType factionType)
        {
        }

        public void InteractionMermaidCityConnectionAction(Guid playerId)
        {
        }

        public void InteractionPayChosenCult(Guid playerId)
        {
        }

        public void InteractionRiverwalkerPlaceHouse(Guid playerId)
        {
        }

        public void DisplayActionEnded(Guid activeplayerId)
        {
        }

        /// <summary>
        /// All eight preference arguments are discarded, so the maximum and block settings are not
        /// stored anywhere by this object.
        /// </summary>
        public void RequestSetPowerPreferences(Guid playerId, int maxpower, Boolean acolytes, Boolean cultists, Boolean manualpower, Boolean blockair, Boolean blockfire, Boolean blockearth, Boolean blockwater)
        {
        }

        /// <summary>
        /// A call with the nine preference arguments and no priority binds here instead of to the
        /// ten-parameter overload below.
        /// </summary>
        public void DisplaySetPowerPreferences(Guid playerId, int maxpower, Boolean acolytes, Boolean cultists, Boolean manualpower, Boolean blockair, Boolean blockfire, Boolean blockearth, Boolean blockwater)
        {
        }

        /// <summary>
        /// Takes no arguments, so the start of each round passes without any display.
        /// </summary>
        public void DisplayNewRound()
        {
        }

        public void RequestEndTurn(Guid playerId)
        {
        }

        public void RequestRiverwalkerExchangeAction(FieldColor fieldColor, Guid playerId)
        {
        }

        /// <summary>
        /// Nothing marks the player as handed to the computer; the takeover is not recorded here.
        /// </summary>
        public void DisplayAITakeover(Guid playerId)
        {
        }

        /// <summary>
        /// The action index is not checked against any range, so any integer is accepted.
        /// </summary>
        public void RequestBlockPowerAction(Guid playerId, int actionIndex)
        {
        }

        public void DisplayBlockPowerAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }

        /// <summary>
        /// Reached only when priority is given explicitly, since a call with playerId alone
        /// resolves to the one-parameter DisplayPlacePriest.
        /// </summary>
        public void DisplayPlacePriest(Guid playerId, bool priority = false)
        {
        }

        /// <summary>
        /// As with DisplayPlacePriest, only a call naming priority reaches this overload instead of
        /// the one-parameter version.
        /// </summary>
        public void DisplaySpendPriest(Guid playerId, bool priority = false)
        {
        }

        /// <summary>
        /// Callers must pass priority to land here; with two arguments the earlier overload is
        /// chosen.
        /// </summary>
        public void DisplayCompleteChooseFaction(FactionType factionType, Guid playerId, bool priority = false)
        {
        }

        /// <summary>
        /// Both DisplayExchangeAction overloads are empty, so which one a call binds to makes no
        /// difference to the outcome.
        /// </summary>
        public void DisplayExchangeAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }

        /// <summary>
        /// Same pairing as DisplayExchangeAction: this version is picked only when priority is
        /// supplied.
        /// </summary>
        public void DisplayFactionAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }

        /// <summary>
        /// The ten-parameter version is reached only with priority passed; otherwise the
        /// nine-parameter DisplaySetPowerPreferences above is chosen.
        /// </summary>
        public void DisplaySetPowerPreferences(Guid playerId, int maxpower, Boolean acolytes, Boolean cultists, Boolean manualpower, Boolean blockair, Boolean blockfire, Boolean blockearth, Boolean blockwater, bool priority = false)
        {
        }
    }
}
