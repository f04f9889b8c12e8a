/*
 * Gathers every call between the rules code and its surroundings into one contract, so each
 * implementer must supply all of these members for the game to report, ask and act through it.
 * Most members name the player concerned by a Guid, but game-wide ones such as
 * DisplayCoinBonusScrolls, DisplayVulcanColorChosen, DisplayTerraformField, DisplayVictory and
 * DisplayNewRound take none. An open choice is answered through the RequestCompleteChoose members,
 * one for each ReplyType other than None: Boolean, Faction, Color, Integer, Integer2 and
 * Ressource. Amounts use a Dictionary keyed by RessourceType in DisplayRessourceEarned and
 * DisplayNewTeleportCost, but an int array in DisplayPayedRessources.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model
{
    /// <summary>
    /// What the game logic calls to show a change (Display*), to ask a player for a choice (Interaction*)
    /// and to send a player's move (Request*). Implemented by the server, AI, reload, master-action and dummy managers.
    /// </summary>
    public interface ITXMMessageManager
    {
        void InteractionChooseVulcanColor(Guid playerId);
        void InteractionPlaceHouseFreely(Guid playerId);
        void InteractionExchangeScroll(Guid playerId);
        void DisplayCoinBonusScrolls(List<int> coinbonusscrolls);
        void DisplayPlaceBuilding(Guid playerId, int fieldId, BuildingType buildingType);
        void DisplayVulcanColorChosen(FieldColor chosenColor);
        /// <summary>
        /// Like every RequestCompleteChoose member and RequestRiverwalkerExchangeAction, this puts
        /// the chosen value first and playerId last, the reverse of the other members, so each call
        /// must follow that order.
        /// </summary>
        void RequestCompleteChooseColor(FieldColor fieldColor, Guid playerId);
        void RequestCompleteChooseInteger(int id, Guid playerId);
        void InteractionChoseMiracle(Guid playerId);
        void DisplayClaimedMiracle(Guid playerId, int miracleId);
        /// <summary>
        /// RessourceType has no slot for score, so score is reported by DisplayEarnScore instead,
        /// which takes the same IncomeSource values.
        /// </summary>
        void DisplayRessourceEarned(Guid playerId, Dictionary<RessourceType, int> earnedRessources, IncomeSource source);
        void DisplayChangeCityCost(Guid playerId, int newCost);
        void DisplayAddPlayerAction(Guid playerId, TXMActionBase newAction);
        void DisplayAddIncomeAction(Guid playerId, TXMActionBase newAction);
        /// <summary>
        /// Adds one action per call, while DisplayRemoveActionTypeTrigger takes a list, so several
        /// triggers of one ActionType can be removed in a single call.
        /// </summary>
        void DisplayAddActionTypeTrigger(Guid playerId, ActionType actionType, TXMActionBase newAction);
        void DisplayAddSpecialAbility(Guid playerId, SpecialAbility newAbility);
        void DisplayScrollReturned(Guid playerId, int scrollIndex);
        void DisplayScrollTaken(Guid playerId, int scrollIndex);
        /// <summary>
        /// nosaving is the only parameter in this interface with a default value, so callers that
        /// omit it pass false.
        /// </summary>
        void InteractionPlayerTurn(Guid playerId, bool noanimation, bool delay, bool nosaving = false);
        void DisplayBoatUpgraded(Guid playerId, int newBoatLevel);
        /// <summary>
        /// The amounts come as an int array rather than a Dictionary as in DisplayRessourceEarned.
        /// An array indexed by RessourceType needs NUM_RESOURCE_TYPES, that is 20, slots to reach
        /// every type, including Key at 19.
        /// </summary>
        void DisplayPayedRessources(Guid playerId, int[] paymentDict);
        void DisplayShovelUpgraded(Guid playerId, int newShovelCost);
        void InteractionChoseBuildingToUpgrade(Guid playerId, BuildingType fromBuilding, BuildingType toBuilding);
        void InteractionOptional(Guid playerId, string locaString, int locaValue);
        void InteractionPlacePriestForCult(Guid playerId);
        void InteractionSpendPriestForCult(Guid playerId);
        void DisplayPriestPlaced(Guid playerId, RessourceType cult, int cultIndex);
        void InteractionPlaceBridge(Guid playerId);
        void DisplayBridgePlaced(Guid playerId, int fromFieldId, int toFieldId);
        void DisplayEarnStartPlayerToken(Guid playerId);
        void InteractionChooseTerraformField(Guid playerId, bool endOfRound);
        void DisplayTerraformField(int fieldId, FieldColor newColor);
        /// <summary>
        /// Unlike InteractionChooseTerraformField, this carries a field id and a count of free
        /// shovels, and both carry endOfRound.
        /// </summary>
        void InteractionChooseTerraformColor(Guid playerId, int fieldid, int freeshovels, bool endOfRound);
        void RequestCompleteChooseBoolean(bool boolean, Guid playerId);
        void RequestCompleteChooseRessource(RessourceType chosenRessource, Guid playerId);
        void RequestCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId);
        void RequestTerraform(Guid playerId);
        void RequestPass(Guid playerId);
        void DisplayRemoveActionTypeTrigger(Guid playerId, ActionType actionType, List<TXMActionBase> actionstoremove);
        void DisplayVictory(List<Guid> scoreorder);
        void RequestUpgradeBuilding(Guid playerId, BuildingType buildingType);
        void DisplayEarnScore(Guid playerId, int amount, IncomeSource source);
        void DisplayScoreForRessource(Guid playerId, RessourceType ressourceType, int requiredAmout, int scoreperamount, int gainedscore);
        void DisplayNewTeleportRange(Guid playerId, int teleportRange);
        void DisplayNewTeleportCost(Guid playerId, Dictionary<RessourceType, int> teleportCost);
        void RequestPowerAction(Guid playerId, int actionIndex);
        void InteractionEarnChosenCult(Guid playerId, int amount);
        /// <summary>
        /// RequestSpecialAction and RequestExchangeAction carry a priority flag that
        /// RequestPowerAction and RequestFactionAction lack.
        /// </summary>
        void RequestSpecialAction(Guid playerId, int actionIndex, bool priority);
        void RequestUpgradeShovel(Guid playerId);
        void RequestUpgradeShip(Guid playerId);
        void RequestPlacePriest(Guid playerId);
        void RequestSpendPriest(Guid playerId);
        void InteractionChooseNewPlacementSpecialAbility(Guid playerId);
        void DisplayNewBuildSpecialAbility(Guid playerId, FieldColor newColor);
        void InteractionChooseNewHomeColor(Guid playerId);
        void DisplayHomeColorChanged(Guid playerId, FieldColor newColor);
        void InteractionChoseCityBonus(Guid playerId);
        void DisplayDoubleAction(Guid playerId);
        void DisplayEarnNewManaToken(Guid playerId, int amount);
        void InteractionChooseFaction(Guid playerId);
        void RequestCompleteChooseFaction(FactionType factionType, Guid playerId);
        void InteractionTeleport(Guid playerId);
        void RequestExchangeAction(Guid playerId, int actionIndex, bool priority);
        void RequestFactionAction(Guid playerId, int actionIndex);
        void DisplayCityBonusSelected(Guid playerId, int selectedCityBonus);
        void DisplayPayedScore(Guid playerId, int scoreCost);
        void DisplayPlayerChoseFaction(Guid playerId, FactionType factionType);
        void InteractionMermaidCityConnectionAction(Guid playerId);
        void InteractionPayChosenCult(Guid playerId);
        void InteractionRiverwalkerPlaceHouse(Guid playerId);
        void DisplayActionEnded(Guid activeplayerId);
        /// <summary>
        /// All seven flags after maxpower are Boolean, so swapped arguments still compile. Callers
        /// must keep the order acolytes, cultists, manualpower, then the block flags for air, fire,
        /// earth and water.
        /// </summary>
        void RequestSetPowerPreferences(Guid playerId, int maxpower, Boolean acolytes, Boolean cultists, Boolean manualpower, Boolean blockair, Boolean blockfire, Boolean blockearth, Boolean blockwater);
        void DisplayNewRound();
        void RequestEndTurn(Guid playerId);
        void RequestBlockPowerAction(Guid playerId, int actionIndex);
        void RequestRiverwalkerExchangeAction(FieldColor fieldColor, Guid playerId);
        void DisplayAITakeover(Guid playerId);
    }
}
