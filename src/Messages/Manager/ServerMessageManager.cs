/*
 * Routes game events on the server between the connected receivers, the game logic and a built-in
 * AI. Request handlers wrap a player's choice in a message and pass it to ProcessReceivers from
 * the base class. When that player is AI-controlled, they also apply the choice at once through
 * GameLogicController, passing this manager in so the controller can call back into it.
 * Interaction handlers ask the AI to decide when the prompted player is AI-controlled, and return
 * without effect for human players. Most Display handlers have empty bodies, while surrender and
 * AI-takeover notices are forwarded as messages; every handler works on the Game and AI objects
 * held by the base class.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.Base.garvoVoMessaging;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Messages;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.BaseLogic.garvoVoMessaging;
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Messages.Manager
{
    /// <summary>
    /// Builds on ServerMessageManagerBase, which supplies the Game and AI members, ProcessReceivers
    /// and the base RequestEndTurn used below. Each handler passes this to the controller or AI, so
    /// their callbacks re-enter this same object. A single request for an AI player can therefore
    /// fan out into more Request, Interaction and Display calls on the same call stack.
    /// </summary>
    public class ServerMessageManager : ServerMessageManagerBase, ITXMMessageManager
    {

        /// <summary>
        /// This handler and the other empty Display handlers down to DisplayVulcanColorChosen
        /// accept the notification and change nothing on the server. Work added to one of them
        /// would run for every player, since none of them checks the player or the AI flag.
        /// </summary>
        public void DisplayAddActionTypeTrigger(Guid playerId, ActionType actionType, TXMActionBase newAction)
        {

        }

        public void DisplayAddIncomeAction(Guid playerId, TXMActionBase newAction)
        {
            
        }

        public void DisplayAddPlayerAction(Guid playerId, TXMActionBase newAction)
        {
            
        }

        public void DisplayAddSpecialAbility(Guid playerId, SpecialAbility newAbility)
        {
            
        }

        public void DisplayBoatUpgraded(Guid playerId, int newBoatLevel)
        {
            
        }

        public void DisplayBridgePlaced(Guid playerId, int fromFieldId, int toFieldId)
        {
            
        }
        /// <summary>
        /// Receives the id of the active player when an action ends; the server takes no action on
        /// it here.
        /// </summary>
        public void DisplayActionEnded(Guid activeplayerId)
        {

        }
        public void DisplayChangeCityCost(Guid playerId, int newCost)
        {
            
        }

        public void DisplayCityBonusSelected(Guid playerId, int selectedCityBonus)
        {
            
        }

        public void DisplayClaimedMiracle(Guid playerId, int miracleId)
        {
            
        }

        /// <summary>
        /// The list of scroll indices is received but not stored; nothing in this class keeps it.
        /// </summary>
        public void DisplayCoinBonusScrolls(List<int> coinbonusscrolls)
        {
            
        }

        public void DisplayCompleteChooseBoolean(bool boolean, Guid playerId, bool priority = false)
        {
            
        }

        public void DisplayCompleteChooseColor(FieldColor fieldColor, Guid playerId, bool priority = false)
        {
            
        }

        public void DisplayCompleteChooseFaction(FactionType factionType, Guid playerId, bool priority = false)
        {

        }

        public void DisplayCompleteChooseInteger(int id, Guid playerId, bool priority = false)
        {

        }

        public void DisplayCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId, bool priority = false)
        {
            
        }

        public void DisplayCompleteChooseRessource(RessourceType chosenRessource, Guid playerId, bool priority = false)
        {

        }

        public void DisplayDoubleAction(Guid playerId)
        {
            
        }

        /// <summary>
        /// Receives the final score order for a drawn game; nothing is sent or stored here, unlike
        /// DisplaySurrender further down.
        /// </summary>
        public void DisplayDraw(List<Guid> scoreorder)
        {
            
        }

        public void DisplayEarnNewManaToken(Guid playerId, int amount)
        {
            
        }

        public void DisplayEarnRessourcePerRessource(Guid playerId, int multiplicator, RessourceType fromRessource, Dictionary<RessourceType, int> ressourceDict)
        {
            
        }

        public void DisplayEarnScore(Guid playerId, int amount, IncomeSource source)
        {
            
        }

        public void DisplayEarnScorePerRessource(Guid playerId, RessourceType ressourceType, int earnedscore)
        {
            
        }

        public void DisplayEarnStartPlayerToken(Guid playerId)
        {
            
        }

        public void DisplayExchangeAction(Guid playerId, int actionIndex, bool priority = false)
        {
            
        }

        public void DisplayFactionAction(Guid playerId, int actionIndex, bool priority = false)
        {
            
        }

        public void DisplayFactionSelected(Guid playerId, FactionType factionType)
        {
            
        }

        public void DisplayHomeColorChanged(Guid playerId, FieldColor newColor)
        {
            
        }

        public void DisplayNewBuildSpecialAbility(Guid playerId, FieldColor newColor)
        {
            
        }

        public void DisplayNewTeleportCost(Guid playerId, Dictionary<RessourceType, int> teleportCost)
        {
            
        }

        public void DisplayNewTeleportRange(Guid playerId, int teleportRange)
        {
            
        }

        public void DisplayPass(Guid playerId, bool priority = false)
        {
            
        }

        public void DisplayPayedRessources(Guid playerId, int[] paymentDict)
        {
            
        }

        public void DisplayPayedScore(Guid playerId, int scoreCost)
        {
            
        }

        public void DisplayPlaceBuilding(Guid playerId, int fieldId, BuildingType buildingType)
        {
            
        }

        /// <summary>
        /// Follows the same request pattern as the Request handlers further down: the message goes
        /// to the receivers first, and then an AI player's choice is applied at once. It sits among
        /// the Display handlers but is the only one in this block with a body.
        /// </summary>
        public void RequestRiverwalkerExchangeAction(FieldColor fieldColor, Guid playerId)
        {
            // Casts the base-class Game to the concrete Game type. An object of another type
            // throws InvalidCastException here, before any message is built or sent.
            Game game = (Game) Game;
            RequestRequestRiverwalkerExchangeActionMessage message = new RequestRequestRiverwalkerExchangeActionMessage(fieldColor, playerId);
            // The second argument is true only when playerId is not the current player. Example:
            // with player A to move, A's request passes false and player B's request passes true.
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            // For a human player the method ends once the message is sent, and no game state is
            // changed here.
            if (game.Players[playerId].IsAI)
            {
                LogString("RequestRequestRiverwalkerExchangeActionMessage, GameLogicController.RequestRequestRiverwalkerExchangeActionMessage");
                // The controller gets this manager, so any follow-up prompts it raises for the
                // same AI player come back into the Interaction handlers of this class.
                GameLogicController.RequestRiverwalkerExchangeAction(game, playerId, fieldColor, this);
            }
        }

        public void DisplayPlacePriest(Guid playerId, bool priority = false)
        {
            
        }

        public void DisplayPlayerChoseFaction(Guid playerId, FactionType factionType)
        {
            
        }

        public void DisplayPowerAction(Guid playerId, int actionIndex, bool priority = false)
        {
            
        }

        public void DisplayPriestPlaced(Guid playerId, RessourceType cult, int cultIndex)
        {
            
        }
        public void DisplayRemoveActionTypeTrigger(Guid playerId, ActionType actionType, List<TXMActionBase> actionstoremove)
        {
            
        }

        public void DisplayRessourceEarned(Guid playerId, Dictionary<RessourceType, int> earnedRessources, IncomeSource source)
        {
            
        }

        public void DisplayScoreForRessource(Guid playerId, RessourceType ressourceType, int requiredAmout,
            int scoreperamount, int gainedscore)
        {
            
        }

        public void DisplayScrollReturned(Guid playerId, int scrollIndex)
        {
            
        }

        public void DisplayScrollTaken(Guid playerId, int scrollIndex)
        {
            
        }

        public void DisplayShovelUpgraded(Guid playerId, int newShovelCost)
        {
            
        }

        public void DisplaySpecialAction(Guid playerId, int actionIndex, bool priority = false)
        {
            
        }

        public void DisplaySpendPriest(Guid playerId, bool priority = false)
        {
            
        }

        public void DisplayTerraform(Guid playerId, bool priority = false)
        {

        }

        public void DisplayTerraformField(int fieldId, FieldColor newColor)
        {
            
        }

        public void DisplayUpgradeBuilding(Guid playerId, BuildingType buildingType, bool priority = false)
        {

        }

        public void DisplayUpgradeShip(Guid playerId, bool priority = false)
        {

        }

        public void DisplayUpgradeShovel(Guid playerId, bool priority = false)
        {

        }

        /// <summary>
        /// Receives the final score order at the end of the game; the server takes no action on it
        /// here.
        /// </summary>
        public void DisplayVictory(List<Guid> scoreorder)
        {
            
        }

        public void DisplayVulcanColorChosen(FieldColor chosenColor)
        {
            
        }

        

        /// <summary>
        /// Interaction handlers share one shape. They look up the prompted player and, only if that
        /// player is AI-controlled, hand the decision to the AI together with the game, the player
        /// object and this manager.
        /// </summary>
        public void InteractionMermaidCityConnectionAction(Guid activeplayerId)
        {
            Game game = (Game) Game;
            // Indexes Players with the given id both for the IsAI check and again for the AI call.
            // Both lookups use the same key, so they see the same player object unless the
            // collection changes in between.
            if (game.Players[activeplayerId].IsAI)
            {
                // The cast of AI to ItxmAI throws InvalidCastException if AI holds an object
                // without that interface, and a null AI fails with NullReferenceException.
                LogString("InteractionMermaidCityConnectionAction, AI.MermaidCityConnection");
                ((ItxmAI) AI).MermaidCityConnection(game, game.Players[activeplayerId], this);
            }
        }

        /// <summary>
        /// Runs only for AI players; the AI gets this manager so it can answer through
        /// RequestCompleteChooseFaction or another Request handler of this class.
        /// </summary>
        public void InteractionChooseFaction(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChooseFaction, AI.ChooseFaction");
                ((ItxmAI) AI).ChooseFaction(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Same lookup and IsAI guard as the other Interaction handlers; the AI picks the new home
        /// colour for the player.
        /// </summary>
        public void InteractionChooseNewHomeColor(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChooseNewHomeColor, AI.ChooseFaction");
                ((ItxmAI) AI).ChooseNewHomeColor(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Lets an AI player choose a placement special ability. The cast here is written without
        /// spaces but behaves the same as in the other handlers.
        /// </summary>
        public void InteractionChooseNewPlacementSpecialAbility(Guid playerId)
        {
            Game game = (Game)Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChooseNewPlacementSpecialAbility, AI.ChooseNewPlacementSpecialAbility");
                ((ItxmAI)AI).ChooseNewPlacementSpecialAbility(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Passes fieldid, freeshovels and endOfRound to the AI unchanged, after the game, player
        /// and manager arguments. A human player gets no effect from this call.
        /// </summary>
        public void InteractionChooseTerraformColor(Guid playerId, int fieldid, int freeshovels, bool endOfRound)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChooseTerraformColor, AI.ChooseTerraformColor");
                ((ItxmAI) AI).ChooseTerraformColor(game, game.Players[playerId], this, fieldid, freeshovels, endOfRound);
            }
        }

        /// <summary>
        /// endOfRound is passed through as the last AI argument, so the AI can tell an end-of-round
        /// terraform from one during a turn.
        /// </summary>
        public void InteractionChooseTerraformField(Guid playerId, bool endOfRound)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChooseTerraformField, AI.ChooseTerraformField");
                ((ItxmAI) AI).ChooseTerraformField(game, game.Players[playerId], this, endOfRound);
            }
        }

        /// <summary>
        /// Same pattern with no extra arguments; only the prompted player's IsAI flag decides
        /// whether the AI is asked.
        /// </summary>
        public void InteractionChooseVulcanColor(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChooseVulcanColor, AI.ChooseVulcanColor");
                ((ItxmAI) AI).ChooseVulcanColor(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// The AI method takes fromBuilding and toBuilding before the game and player, unlike most
        /// AI calls here, which start with the game. Swapping the two building types would pass the
        /// upgrade in reverse.
        /// </summary>
        public void InteractionChoseBuildingToUpgrade(Guid playerId, BuildingType fromBuilding, BuildingType toBuilding)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChoseBuildingToUpgrade, AI.ChoseBuildingToUpgrade");
                ((ItxmAI) AI).ChoseBuildingToUpgrade(fromBuilding, toBuilding, game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Asks the AI to pick a city bonus for an AI player; the pick is expected back through a
        /// Request handler that gets this manager.
        /// </summary>
        public void InteractionChoseCityBonus(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChoseCityBonus, AI.ChoseCityBonus");
                ((ItxmAI) AI).ChoseCityBonus(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Same guard and lookup as its neighbours; nothing else is read from the game before the
        /// AI is called.
        /// </summary>
        public void InteractionChoseMiracle(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionChoseMiracle, AI.ChoseMiracle");
                ((ItxmAI) AI).ChoseMiracle(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// amount goes to the AI as the last argument, after the manager.
        /// </summary>
        public void InteractionEarnChosenCult(Guid playerId, int amount)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionEarnChosenCult, AI.EarnChosenCult");
                ((ItxmAI) AI).EarnChosenCult(game, game.Players[playerId], this, amount);
            }
        }

        /// <summary>
        /// Hands a scroll exchange decision to the AI for an AI player only.
        /// </summary>
        public void InteractionExchangeScroll(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionExchangeScroll, AI.ExchangeScroll");
                ((ItxmAI) AI).ExchangeScroll(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// locaString and locaValue come first in the AI call, before the game. They are forwarded
        /// as given, with no check for a null or empty string.
        /// </summary>
        public void InteractionOptional(Guid playerId, string locaString, int locaValue)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionOptional, AI.Optional");
                ((ItxmAI) AI).Optional(locaString, locaValue, game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Asks the AI where to place a bridge; its answer re-enters this manager through the
        /// reference passed in.
        /// </summary>
        public void InteractionPlaceBridge(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionPlaceBridge, AI.PlaceBridge");
                ((ItxmAI) AI).PlaceBridge(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Same shape as the other placement prompts; only AI players are handled here.
        /// </summary>
        public void InteractionPlaceHouseFreely(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionPlaceHouseFreely, AI.PlaceHouseFreely");
                ((ItxmAI) AI).PlaceHouseFreely(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// The AI chooses a cult track for the priest of an AI player.
        /// </summary>
        public void InteractionPlacePriestForCult(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionPlacePriestForCult, AI.PlacePriestForCult");
                ((ItxmAI) AI).PlacePriestForCult(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Only logs. Unlike the other Interaction handlers, it neither checks IsAI nor calls the
        /// AI, and within this class an AI turn is started only by RequestExchangeAction.
        /// </summary>
        public void InteractionPlayerTurn(Guid playerId, bool noanimation, bool delay, bool nosaving = false)
        {
            LogString("InteractionPlayerTurn");
        }
        
        /// <summary>
        /// Hands the choice of spending a priest on a cult to the AI for an AI player.
        /// </summary>
        public void InteractionSpendPriestForCult(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionSpendPriestForCult, AI.SpendPriestForCult");
                ((ItxmAI) AI).SpendPriestForCult(game, game.Players[playerId], this);
            }
        }
        /// <summary>
        /// Same guard and lookup; the AI decides which cult to pay.
        /// </summary>
        public void InteractionPayChosenCult(Guid playerId)
        {
            Game game = (Game)Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionPayChosenCult, AI.PayChosenCult");
                ((ItxmAI)AI).PayChosenCult(game, game.Players[playerId], this);
            }
        }
        /// <summary>
        /// Asks the AI where an AI player places a house under this prompt.
        /// </summary>
        public void InteractionRiverwalkerPlaceHouse(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionRiverwalkerPlaceHouse, AI.RiverwalkerPlaceHouse");
                ((ItxmAI) AI).RiverwalkerPlaceHouse(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Asks the AI for a teleport choice; a human player gets no effect here.
        /// </summary>
        public void InteractionTeleport(Guid playerId)
        {
            Game game = (Game) Game;
            if (game.Players[playerId].IsAI)
            {
                LogString("InteractionTeleport, AI.Teleport");
                ((ItxmAI) AI).Teleport(game, game.Players[playerId], this);
            }
        }

        /// <summary>
        /// Each caller passes a label naming the handler and the AI or controller call it leads to.
        /// The body is empty, so these calls have no side effect.
        /// </summary>
        private void LogString(string s)
        {
        }

        /// <summary>
        /// The message is built and sent before the controller applies the choice, so receivers get
        /// the request even when the player is AI-controlled and the choice is then applied right
        /// here.
        /// </summary>
        public void RequestCompleteChooseBoolean(bool boolean, Guid playerId)
        {
            Game game = (Game) Game;
            RequestCompleteChooseBooleanMessage message = new RequestCompleteChooseBooleanMessage(boolean, playerId);
            // The flag is computed from the current player before the controller runs, so a turn
            // change made by the controller does not alter what was sent.
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestCompleteChooseBoolean, GameLogicController.RequestCompleteChooseBoolean");
                GameLogicController.RequestCompleteChooseBoolean(game, boolean, playerId, this);
            }
        }

        /// <summary>
        /// Same order of steps: message, receivers, then controller for an AI player. The colour is
        /// passed first both to the message and to the controller.
        /// </summary>
        public void RequestCompleteChooseColor(FieldColor fieldColor, Guid playerId)
        {
            Game game = (Game) Game;
            RequestCompleteChooseColorMessage message = new RequestCompleteChooseColorMessage(fieldColor, playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestCompleteChooseColor, GameLogicController.RequestCompleteChooseColor");
                GameLogicController.RequestCompleteChooseColor(game, fieldColor, playerId, this);
            }
        }

        /// <summary>
        /// The faction choice goes into the message and, for an AI player, straight into the
        /// controller with this manager for its callbacks.
        /// </summary>
        public void RequestCompleteChooseFaction(FactionType factionType, Guid playerId)
        {
            Game game = (Game) Game;
            RequestCompleteChooseFactionMessage message = new RequestCompleteChooseFactionMessage(factionType, playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestCompleteChooseFactionMessage, GameLogicController.RequestCompleteChooseFaction");
                GameLogicController.RequestCompleteChooseFaction(game, factionType, playerId, this);
            }
        }

        /// <summary>
        /// The chosen integer is forwarded as given. This class does no range check, so any limit
        /// on id rests with the controller.
        /// </summary>
        public void RequestCompleteChooseInteger(int id, Guid playerId)
        {
            Game game = (Game) Game;
            RequestCompleteChooseIntegerMessage message = new RequestCompleteChooseIntegerMessage(id, playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestCompleteChooseInteger, GameLogicController.RequestCompleteChooseInteger");
                GameLogicController.RequestCompleteChooseInteger(game, id, playerId, this);
            }
        }

        /// <summary>
        /// The two integers keep the same order in the message and in the controller call, so a
        /// swap on one side only would reverse them for one of the two paths.
        /// </summary>
        public void RequestCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId)
        {
            Game game = (Game) Game;
            RequestCompleteChooseInteger2Message message = new RequestCompleteChooseInteger2Message(chosenInteger1, chosenInteger2, playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestCompleteChooseInteger2, GameLogicController.RequestCompleteChooseInteger2");
                GameLogicController.RequestCompleteChooseInteger2(game, chosenInteger1, chosenInteger2, playerId, this);
            }
        }

        /// <summary>
        /// The chosen resource goes into the message and, for an AI player, into the controller.
        /// </summary>
        public void RequestCompleteChooseRessource(RessourceType chosenRessource, Guid playerId)
        {
            Game game = (Game) Game;
            RequestCompleteChooseRessourceMessage message = new RequestCompleteChooseRessourceMessage(chosenRessource, playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestCompleteChooseRessource, GameLogicController.RequestCompleteChooseRessource");
                GameLogicController.RequestCompleteChooseRessource(game, chosenRessource, playerId, this);
            }
        }

        /// <summary>
        /// The message holds only playerId and actionIndex; priority is not put into it.
        /// </summary>
        public void RequestExchangeAction(Guid playerId, int actionIndex, bool priority)
        {
            Game game = (Game) Game;
            RequestExchangeActionMessage message = new RequestExchangeActionMessage(playerId, actionIndex);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                // After the controller applies the exchange, AI.PlayerTurn is started for the
                // player who is current at that moment. GetCurrentPlayer is read after the
                // controller call, so a turn change is picked up. Example: if AI player A
                // exchanges and the controller passes the turn to B, PlayerTurn runs for B.
                LogString("RequestExchangeAction, GameLogicController.RequestCompleteChooseRessource\nAI.PlayerTurn");
                GameLogicController.RequestExchangeAction(game, playerId, actionIndex, this);
                ((ItxmAI) AI).PlayerTurn(game, game.Players[game.GetCurrentPlayer()], this);
            }
        }

        /// <summary>
        /// Same pattern as the other Request handlers; actionIndex is forwarded without bounds
        /// checks in this class.
        /// </summary>
        public void RequestFactionAction(Guid playerId, int actionIndex)
        {
            Game game = (Game) Game;
            RequestFactionActionMessage message = new RequestFactionActionMessage(playerId, actionIndex);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestFactionAction, GameLogicController.RequestFactionAction");
                GameLogicController.RequestFactionAction(game, playerId, actionIndex, this);
            }
        }

        /// <summary>
        /// A pass for an AI player is applied to the game at once through the controller.
        /// </summary>
        public void RequestPass(Guid playerId)
        {
            Game game = (Game) Game;
            RequestPassMessage message = new RequestPassMessage(playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestPass, GameLogicController.RequestPass");
                GameLogicController.RequestPass(game, playerId, this);
            }
        }

        /// <summary>
        /// Sends the priest placement request, then applies it directly for an AI player.
        /// </summary>
        public void RequestPlacePriest(Guid playerId)
        {
            Game game = (Game) Game;
            RequestPlacePriestMessage message = new RequestPlacePriestMessage(playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestPlacePriest, GameLogicController.RequestPlacePriest");
                GameLogicController.RequestPlacePriest(game, playerId, this);
            }
        }

        /// <summary>
        /// actionIndex goes into both the message and the controller call unchanged.
        /// </summary>
        public void RequestPowerAction(Guid playerId, int actionIndex)
        {
            Game game = (Game) Game;
            RequestPowerActionMessage message = new RequestPowerActionMessage(playerId, actionIndex);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestPowerAction, GameLogicController.RequestPowerAction");
                GameLogicController.RequestPowerAction(game, playerId, actionIndex, this);
            }
        }

        /// <summary>
        /// Like RequestExchangeAction it takes priority, but it does not start AI.PlayerTurn after
        /// the controller call.
        /// </summary>
        public void RequestSpecialAction(Guid playerId, int actionIndex, bool priority)
        {
            Game game = (Game) Game;
            RequestSpecialActionMessage message = new RequestSpecialActionMessage(playerId, actionIndex);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestSpecialAction, GameLogicController.RequestSpecialAction");
                GameLogicController.RequestSpecialAction(game, playerId, actionIndex, this);
            }
        }

        /// <summary>
        /// Sends the spend-priest request, then applies it for an AI player through the controller.
        /// </summary>
        public void RequestSpendPriest(Guid playerId)
        {
            Game game = (Game) Game;
            RequestSpendPriestMessage message = new RequestSpendPriestMessage(playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestSpendPriest, GameLogicController.RequestSpendPriest");
                GameLogicController.RequestSpendPriest(game, playerId, this);
            }
        }

        /// <summary>
        /// A terraform request carries only the player id; the field and colour are chosen later
        /// through the Interaction prompts.
        /// </summary>
        public void RequestTerraform(Guid playerId)
        {
            Game game = (Game) Game;
            RequestTerraformMessage message = new RequestTerraformMessage(playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestTerraform, GameLogicController.RequestTerraform");
                GameLogicController.RequestTerraform(game, playerId, this);
            }
        }

        /// <summary>
        /// buildingType is passed after playerId in both the message and the controller call.
        /// </summary>
        public void RequestUpgradeBuilding(Guid playerId, BuildingType buildingType)
        {
            Game game = (Game) Game;
            RequestUpgradeBuildingMessage message = new RequestUpgradeBuildingMessage(playerId, buildingType);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestUpgradeBuilding, GameLogicController.RequestUpgradeBuilding");
                GameLogicController.RequestUpgradeBuilding(game, playerId, buildingType, this);
            }
        }

        /// <summary>
        /// Sends a ship upgrade request and applies it directly when the player is AI-controlled.
        /// </summary>
        public void RequestUpgradeShip(Guid playerId)
        {
            Game game = (Game) Game;
            RequestUpgradeShipMessage message = new RequestUpgradeShipMessage(playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestUpgradeShip, GameLogicController.RequestUpgradeShip");
                GameLogicController.RequestUpgradeShip(game, playerId, this);
            }
        }

        /// <summary>
        /// Same as RequestUpgradeShip, but for the shovel upgrade.
        /// </summary>
        public void RequestUpgradeShovel(Guid playerId)
        {
            Game game = (Game) Game;
            RequestUpgradeShovelMessage message = new RequestUpgradeShovelMessage(playerId);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestUpgradeShovel, GameLogicController.RequestUpgradeShovel");
                GameLogicController.RequestUpgradeShovel(game, playerId, this);
            }
        }
        /// <summary>
        /// All eight preference values go into the message and the controller in the same order.
        /// Seven of them are adjacent bools, so moving one on only one side would still compile and
        /// would silently mix them up.
        /// </summary>
        public void RequestSetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater)
        {
            Game game = (Game)Game;
            RequestSetPowerPreferencesMessage message = new RequestSetPowerPreferencesMessage(playerId, maxpower, acolytes, cultists, manualpower, blockair, blockfire, blockearth, blockwater);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                LogString("RequestSetPowerPreferences, GameLogicController.RequestSetPowerPreferences");
                GameLogicController.RequestSetPowerPreferences(game, playerId, maxpower, acolytes, cultists, manualpower, blockair, blockfire, blockearth, blockwater, this);
            }
        }
        /// <summary>
        /// The flag is received and nothing changes; no verbose state is kept in this class.
        /// </summary>
        public void ToggleVerboseMode(bool active)
        {
        }

        /// <summary>
        /// Sets the AI object that every Interaction handler and RequestExchangeAction cast to
        /// ItxmAI. That cast needs the object assigned here to implement the interface, or those
        /// calls throw.
        /// </summary>
        protected override void InitializeAI()
        {
            AI = new TXMUctAI(false, (Game) Game, 1000, true, 2, FactionType.None);
        }

        /// <summary>
        /// Power preferences are received here with nothing sent or stored; the request side of
        /// them is RequestSetPowerPreferences above.
        /// </summary>
        public void DisplaySetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater, bool priority = false)
        {

        }

        public void DisplayNewRound()
        {

        }

        /// <summary>
        /// Differs from DisplayAITakeOver below only in letter case. C# treats them as two separate
        /// methods, and this one has an empty body.
        /// </summary>
        public void DisplayAITakeover(Guid playerId)
        {
            
        }
        /// <summary>
        /// Passes false as the second ProcessReceivers argument whatever player surrendered, rather
        /// than comparing with the current player. It does not read Game, so it needs no cast.
        /// </summary>
        public void DisplaySurrender(Guid surrenderId)
        {
            var message = new NotifySurrenderActionStreamMessage(surrenderId);
            ProcessReceivers(message, false);
        }
        #region ITXMMessageManager

        /// <summary>
        /// Sends a takeover notice to the receivers with the flag fixed at false, in the same way
        /// as DisplaySurrender.
        /// </summary>
        public void DisplayAITakeOver(Guid userId)
        {
            NotifyAiTakeOverMessage message = new NotifyAiTakeOverMessage(userId);
            ProcessReceivers(message, false);
        }

        /// <summary>
        /// Same send-then-apply pattern as the other Request handlers, without a LogString call.
        /// </summary>
        public void RequestBlockPowerAction(Guid playerId, int actionIndex)
        {
            Game game = (Game)Game;
            RequestBlockPowerActionMessage message = new RequestBlockPowerActionMessage(playerId, actionIndex);
            ProcessReceivers(message, !playerId.Equals(game.GetCurrentPlayer()));

            if (game.Players[playerId].IsAI)
            {
                GameLogicController.RequestBlockPowerAction(game, playerId, actionIndex, this);
            }
        }

        /// <summary>
        /// Empty, like the other Display handlers; a blocked power action is sent to receivers only
        /// by RequestBlockPowerAction.
        /// </summary>
        public void DisplayBlockPowerAction(Guid playerId, int actionIndex, bool priority = false)
        {

        }

        /// <summary>
        /// Explicit interface implementation, so it is only reachable through an ITXMMessageManager
        /// reference. It calls the base RequestEndTurn directly, with no message and no IsAI check
        /// here.
        /// </summary>
        void ITXMMessageManager.RequestEndTurn(Guid playerId)
        {
            base.RequestEndTurn(playerId);
        }

        #endregion
    }
}
