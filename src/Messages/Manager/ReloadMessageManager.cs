/*
 * Replays a stream of recorded player messages against a game while staying silent. HandleMessage
 * passes each message object to a type switch built in the constructor. The switch unpacks the
 * message's fields and calls the matching Request method. Each Request method forwards the call to
 * GameLogicController, along with the current Game and this manager as the last argument. Every
 * Display and Interaction method on the manager has an empty body, so calls made back into it
 * during a replay show nothing and prompt for nothing. SetGame must run before the first message,
 * because Game starts as null and every forwarding call passes it on without a check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using garvoVo.BaseLogic.BaseController;
using garvoVo.BaseLogic.BaseModel;
using garvoVo.BaseLogic.garvoVoMessaging;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.Base.garvoVoMessaging;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Messages;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using Game = garvoVo.Logic.TXM.Model.Game;

namespace garvoVo.Logic.TXM.Messages.Manager
{
    /// <summary>
    /// Implements three manager interfaces at once. That lets the same instance be handed to
    /// GameLogicController wherever any of those manager roles is expected.
    /// </summary>
    public class ReloadMessageManager : ITXMMessageManager, IMessageManagerBase, IReloadMessageManager
    {
        #region Member variables

        /// <summary>
        /// The game every forwarded request acts on. It is null until SetGame assigns it, and no
        /// Request method checks it before passing it to GameLogicController.
        /// </summary>
        public Game Game = null;
        /// <summary>
        /// Maps a message's runtime type to the handler that unpacks it. It is built once in the
        /// constructor and only read by HandleMessage.
        /// </summary>
        private readonly TypeSwitch ts;
        private bool consoleentries;

        #endregion

        #region Constructor

        public ReloadMessageManager()
        {
           // Each case reads the fields of one message type and calls the Request method of the
           // same action. RequestExchangeAction and RequestSpecialAction take a priority flag, and
           // the switch passes false for both. Two Notify messages are routed here like requests:
           // NotifyEndTurnMessage goes to RequestEndTurn, and NotifyAiTakeOverMessage goes to
           // RequestAITakeOver. A new message type is only replayed once a case for it is added to
           // this chain.
           ts = new TypeSwitch()
               .Case<RequestFactionActionMessage>(step => RequestFactionAction(step.PlayerId, step.ActionIndex))
               .Case<RequestExchangeActionMessage>(step => RequestExchangeAction(step.PlayerId, step.ActionIndex, false))
               .Case<RequestCompleteChooseFactionMessage>(step => RequestCompleteChooseFaction(
                   step.FactionType, step.PlayerId))
               .Case<RequestSpendPriestMessage>(step => RequestSpendPriest(step.PlayerId))
               .Case<RequestPlacePriestMessage>(step => RequestPlacePriest(step.PlayerId))
               .Case<RequestUpgradeShovelMessage>(step => RequestUpgradeShovel(step.PlayerId))
               .Case<RequestUpgradeShipMessage>(step => RequestUpgradeShip(step.PlayerId))
               .Case<RequestUpgradeBuildingMessage>(step => RequestUpgradeBuilding(step.PlayerId, step.BuildingType))
               .Case<RequestTerraformMessage>(step => RequestTerraform(step.PlayerId))
               .Case<RequestSpecialActionMessage>(step => RequestSpecialAction(step.PlayerId, step.ActionIndex, false))
               .Case<RequestPowerActionMessage>(step => RequestPowerAction(step.PlayerId, step.ActionIndex))
               .Case<RequestBlockPowerActionMessage>(step => RequestBlockPowerAction(step.PlayerId, step.ActionIndex))
               .Case<RequestPassMessage>(step => RequestPass(step.PlayerId))
               .Case<RequestCompleteChooseRessourceMessage>(step => RequestCompleteChooseRessource(
                   step.ChosenRessource, step.PlayerId))
               .Case<RequestCompleteChooseInteger2Message>(step => RequestCompleteChooseInteger2(
                   step.ChosenInteger1, step.ChosenInteger2, step.PlayerId))
               .Case<RequestCompleteChooseIntegerMessage>(step => RequestCompleteChooseInteger(
                   step.Id, step.PlayerId))
               .Case<RequestCompleteChooseColorMessage>(step => RequestCompleteChooseColor(
                   step.FieldColor, step.PlayerId))
               .Case<RequestRequestRiverwalkerExchangeActionMessage>(step => RequestRiverwalkerExchangeAction(
                   step.FieldColor, step.PlayerId))
               .Case<RequestCompleteChooseBooleanMessage>(step => RequestCompleteChooseBoolean(
                   step.Boolean, step.PlayerId))
               .Case<NotifyEndTurnMessage>(step => RequestEndTurn(step.PlayerId))
               .Case<RequestSetPowerPreferencesMessage>(step => RequestSetPowerPreferences(
                   step.PlayerId, step.Maxpower, step.Acolytes, step.Cultists, step.ManualPower, step.BlockAir, step.BlockFire, step.BlockEarth, step.BlockWater))
               .Case<NotifyAiTakeOverMessage>(step => RequestAITakeOver(step.PlayerId));
               
        }

        #endregion

        #region Requests

        /// <summary>
        /// Private, so its only caller is the NotifyAiTakeOverMessage case in the type switch. It
        /// hands the player over to AI control through the controller, using the current Game.
        /// </summary>
        private void RequestAITakeOver(Guid playerId)
        {
            GameLogicController.AITakeOver(Game, playerId, this);
        }

        /// <summary>
        /// Interaction methods would normally ask a player to decide something. Here they do
        /// nothing, so during a replay a decision reaches the game only as a RequestCompleteChoose
        /// message that is dispatched through HandleMessage.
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
        /// Display methods are no-ops in this manager, so forwarded requests change the game state
        /// without producing any visible output.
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

        /// <summary>
        /// Completes a pending colour choice by passing the colour taken from a
        /// RequestCompleteChooseColorMessage to the controller.
        /// </summary>
        public void RequestCompleteChooseColor(FieldColor fieldColor, Guid playerId)
        {
            GameLogicController.RequestCompleteChooseColor(Game, fieldColor, playerId, this);
        }

        /// <summary>
        /// The message and this method take the colour first, but the controller call takes
        /// playerId before fieldColor. Keep that order if the signature changes.
        /// </summary>
        public void RequestRiverwalkerExchangeAction(FieldColor fieldColor, Guid playerId)
        {
            GameLogicController.RequestRiverwalkerExchangeAction(Game, playerId, fieldColor, this);
        }

        /// <summary>
        /// The id field of RequestCompleteChooseIntegerMessage is forwarded as the chosen integer,
        /// with no range check here.
        /// </summary>
        public void RequestCompleteChooseInteger(int id, Guid playerId)
        {
            GameLogicController.RequestCompleteChooseInteger(Game, id, playerId, this);
        }

        public void InteractionChoseMiracle(Guid playerId)
        {
        }

        public void DisplayClaimedMiracle(Guid playerId, int miracleId)
        {
        }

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
        /// The turn prompt is ignored, including its hideanimation, delay and nosaving flags.
        /// During a replay the next step comes only from the next message handled.
        /// </summary>
        public void InteractionPlayerTurn(Guid playerId, bool hideanimation, bool delay, bool nosaving = false)
        {
        }

        public void DisplayBoatUpgraded(Guid playerId, int newBoatLevel)
        {
        }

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

        /// <summary>
        /// Both terraform prompts are empty. The field and colour the player picked must arrive
        /// through later replayed requests.
        /// </summary>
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
        /// Forwards a yes/no answer to whatever choice the controller has pending for this player.
        /// </summary>
        public void RequestCompleteChooseBoolean(bool boolean, Guid playerId)
        {
            GameLogicController.RequestCompleteChooseBoolean(Game, boolean, playerId, this);
        }

        /// <summary>
        /// Forwards the resource the player picked to complete a pending resource choice.
        /// </summary>
        public void RequestCompleteChooseRessource(RessourceType chosenRessource, Guid playerId)
        {
            GameLogicController.RequestCompleteChooseRessource(Game, chosenRessource, playerId, this);
        }

        /// <summary>
        /// Both integers go to the controller in the order the message stores them: ChosenInteger1,
        /// then ChosenInteger2.
        /// </summary>
        public void RequestCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId)
        {
            GameLogicController.RequestCompleteChooseInteger2(Game, chosenInteger1, chosenInteger2, playerId, this);
        }

        /// <summary>
        /// Starts a terraform action for the player. Any follow-up prompts land on the empty
        /// Interaction methods of this manager.
        /// </summary>
        public void RequestTerraform(Guid playerId)
        {
            GameLogicController.RequestTerraform(Game, playerId, this);
        }

        /// <summary>
        /// Forwards the player's pass for the current round to the controller.
        /// </summary>
        public void RequestPass(Guid playerId)
        {
            GameLogicController.RequestPass(Game, playerId, this);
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

        public void DisplayDraw(List<Guid> scoreorder)
        {
        }

        private static void DisplayScore(Guid playerid)
        {
        }

        /// <summary>
        /// End-of-game results are not shown during a replay. Only the state held in Game is
        /// affected.
        /// </summary>
        public void DisplayVictory(List<Guid> scoreorder)
        {
 
        }

        /// <summary>
        /// Forwards the building type taken from the message unchanged. Whether the upgrade is
        /// allowed is decided by the controller.
        /// </summary>
        public void RequestUpgradeBuilding(Guid playerId, BuildingType buildingType)
        {
            GameLogicController.RequestUpgradeBuilding(Game, playerId, buildingType, this);
        }

        public void DisplayEarnScore(Guid playerId, int amount, IncomeSource source)
        {
        }

        public void DisplayScoreForRessource(Guid playerId, RessourceType ressourceType, int requiredAmout, int scoreperamount,int gainedscore)
        {
        }

        public void DisplayNewTeleportRange(Guid playerId, int teleportRange)
        {
        }

        public void DisplayNewTeleportCost(Guid playerId, Dictionary<RessourceType, int> teleportCost)
        {
        }

        /// <summary>
        /// The action index is passed straight through. Any validation of it is left to the
        /// controller.
        /// </summary>
        public void RequestPowerAction(Guid playerId, int actionIndex)
        {
            GameLogicController.RequestPowerAction(Game, playerId, actionIndex, this);
        }

        /// <summary>
        /// Uses the same index convention as RequestPowerAction, but calls the controller's
        /// blocking variant instead.
        /// </summary>
        public void RequestBlockPowerAction(Guid playerId, int actionIndex)
        {
            GameLogicController.RequestBlockPowerAction(Game, playerId, actionIndex, this);
        }

        public void InteractionEarnChosenCult(Guid playerId, int amount)
        {
        }

        /// <summary>
        /// The priority argument is accepted but not passed on, because the controller call has no
        /// such parameter. The switch always supplies false for it.
        /// </summary>
        public void RequestSpecialAction(Guid playerId, int actionIndex, bool priority)
        {
            GameLogicController.RequestSpecialAction(Game, playerId, actionIndex, this);
        }

        public void RequestUpgradeShovel(Guid playerId)
        {
            GameLogicController.RequestUpgradeShovel(Game, playerId, this);
        }

        public void RequestUpgradeShip(Guid playerId)
        {
            GameLogicController.RequestUpgradeShip(Game, playerId, this);
        }

        public void RequestPlacePriest(Guid playerId)
        {
            GameLogicController.RequestPlacePriest(Game, playerId, this);
        }

        public void RequestSpendPriest(Guid playerId)
        {
            GameLogicController.RequestSpendPriest(Game, playerId, this);
        }

        /// <summary>
        /// The Display counterparts of the Request methods are empty here as well, so repeating an
        /// action produces no echo of it.
        /// </summary>
        public void DisplayPlacePriest(Guid playerId, bool priority = false)
        {
        }

        public void DisplaySpendPriest(Guid playerId, bool priority = false)
        {
        }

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

        public void DisplayBlockPowerAction(Guid playerId, int actionIndex, bool priority = false)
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
        /// Completes the faction choice for the player, with the faction type taken from
        /// RequestCompleteChooseFactionMessage.
        /// </summary>
        public void RequestCompleteChooseFaction(FactionType factionType, Guid playerId)
        {
            GameLogicController.RequestCompleteChooseFaction(Game, factionType, playerId, this);
        }

        public void DisplayFactionSelected(Guid playerId, FactionType factionType)
        {
        }

        public void InteractionTeleport(Guid playerId)
        {
        }

        /// <summary>
        /// As with RequestSpecialAction, priority is dropped, and only the player and the action
        /// index reach the controller.
        /// </summary>
        public void RequestExchangeAction(Guid playerId, int actionIndex, bool priority)
        {
            GameLogicController.RequestExchangeAction(Game, playerId, actionIndex, this);
        }

        /// <summary>
        /// Forwards the faction-specific action at actionIndex for the player.
        /// </summary>
        public void RequestFactionAction(Guid playerId, int actionIndex)
        {
            GameLogicController.RequestFactionAction(Game, playerId, actionIndex, this);
        }

        /// <summary>
        /// Only stores the flag in Verbose. Nothing else in this class reads it.
        /// </summary>
        public void ToggleVerboseMode(bool active)
        {
            Verbose = active;
        }

        public void DisplayCompleteChooseFaction(FactionType factionType, Guid playerId, bool priority = false)
        {
        }

        public void DisplayExchangeAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }

        public void DisplayFactionAction(Guid playerId, int actionIndex, bool priority = false)
        {
        }
        
        public void DisplayCityBonusSelected(Guid playerId, int selectedCityBonus)
        {
        }

        public void DisplayPayedScore(Guid playerId, int scoreCost)
        {
        }

        public void InteractionChooseFaction(Guid playerId)
        {
        }

        public void DisplayPlayerChoseFaction(Guid playerId, FactionType factionType)
        {

        }

        /// <summary>
        /// A plain auto-property, written by ToggleVerboseMode.
        /// </summary>
        public bool Verbose { get; set; }

        public void InteractionMermaidCityConnectionAction(Guid activeplayerId)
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
        /// All nine preference values are forwarded in the same order they are declared. The type
        /// switch fills them from Maxpower, Acolytes, Cultists, ManualPower and the four Block
        /// fields of the message.
        /// </summary>
        public void RequestSetPowerPreferences( Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater)
        {
            GameLogicController.RequestSetPowerPreferences(Game, playerId, maxpower, acolytes, cultists, manualpower, blockair, blockfire, blockearth, blockwater, this);
        }

        public void DisplaySetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater, bool priority = false)
        {
        }

        public void DisplayNewRound()
        {
        }

        /// <summary>
        /// Reached from NotifyEndTurnMessage rather than from a Request message. It closes the
        /// player's turn in the current Game.
        /// </summary>
        public void RequestEndTurn(Guid playerId)
        {
            GameLogicController.RequestEndTurn(Game, playerId, this);
        }

        #endregion

        #region Reload Relevance

        /// <summary>
        /// Dispatches on the runtime type of the object passed in. Whatever action the matched case
        /// triggers runs synchronously, before this call returns.
        /// </summary>
        public void HandleMessage(object concreteStreamMessage)
        {
            ts.Switch(concreteStreamMessage);
        }

        #endregion

        /// <summary>
        /// An AI takeover triggered by RequestAITakeOver is not announced during a replay.
        /// </summary>
        public void DisplayAITakeover(Guid playerId)
        {
        }
        /// <summary>
        /// Call this before HandleMessage. The cast throws InvalidCastException if the object is
        /// not this game type. A null argument passes the cast and leaves Game null.
        /// </summary>
        public void SetGame(IBaseGameBase game)
        {
            Game = (Game) game;
        }
    }
}
