/*
 * Turns incoming request messages into one integer code kept in currentMasterAction, and ignores
 * every display and interaction callback. The constructor builds a TypeSwitch that maps each
 * request message type to one Request method, and HandleMessage hands any message object to it.
 * Most Request methods look up the player, the pending action in game.RoundDescription, or an
 * action list on game, then store the value returned by a MasterAction factory. For choice
 * messages, the factory is picked by the type of the action still waiting to be completed, not by
 * the message. The public game field must be assigned before such messages are handled, and
 * currentMasterAction keeps its last value, starting at -1, until another request overwrites it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.Base.garvoVoMessaging;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Messages.Messages;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

#endregion

namespace garvoVo.Logic.TXM.Messages.Manager
{
    /// <summary>
    /// Implements ITXMMessageManager, but only the Request handlers change state; every Display and
    /// Interaction member has an empty body, so calling one has no effect on game or
    /// currentMasterAction.
    /// </summary>
    public class MasterActionMessageManager : ITXMMessageManager
    {
        /// <summary>
        /// Dispatch table built once in the constructor; HandleMessage passes every message through
        /// it, and its Case registrations decide which Request method runs for each message type.
        /// </summary>
        private readonly garvoVo.BaseLogic.Tools.TypeSwitch ts;

        private void RequestAITakeOver(Guid playerId)
        {
        }

        /// <summary>
        /// Like every Interaction method in this class, the body is empty: being asked for input
        /// records nothing, and a code is stored only when the matching Request message is handled.
        /// </summary>
        public void InteractionChooseVulcanColor(Guid playerId)
        {
            //should never happen
        }

        public void InteractionPlaceHouseFreely(Guid playerId)
        {
        }

        public void InteractionExchangeScroll(Guid playerId)
        {
            //DISPLAY
        }

        /// <summary>
        /// Display callbacks such as this one do nothing here; only the Request handlers write
        /// currentMasterAction.
        /// </summary>
        public void DisplayCoinBonusScrolls(List<int> coinbonusscrolls)
        {
            //DISPLAY
        }

        public void DisplayPlaceBuilding(Guid playerId, int fieldId, BuildingType buildingType)
        {
            //display
        }

        public void DisplayVulcanColorChosen(FieldColor chosenColor)
        {
            //display
        } 
        
        /// <summary>
        /// The color alone is passed on, and the pending action decides what it means: the same
        /// value becomes a terraform color, a Vulcan color, a new home color or a new placement
        /// ability depending on ActionToComplete.Type.
        /// </summary>
        public void RequestCompleteChooseColor(FieldColor fieldColor, Guid playerId)
        {
            // game and its RoundDescription.ActionToComplete must be set before this runs; with a
            // null game the lookup throws NullReferenceException before any case is tried.
            switch (game.RoundDescription.ActionToComplete.Type)
            {
                // A pending Terraform accepts both a color here and a field id in
                // RequestCompleteChooseInteger; which one is recorded depends on which message
                // type arrives.
                case ActionType.Terraform:
                    currentMasterAction = MasterAction.MasterChooseTerraformColor(fieldColor);
                    break;
                case ActionType.SetVulcanColor:
                    currentMasterAction = MasterAction.MasterChooseVulcanColor(fieldColor);
                    break;
                case ActionType.ChangeColor:
                    currentMasterAction = MasterAction.MasterChooseNewHomeColor(fieldColor);
                    break;
                case ActionType.AddPlacementSpecialAbility:
                    currentMasterAction = MasterAction.MasterChooseNewPlacementSpecialAbility(fieldColor);
                    break;
                // Any other pending action type throws a plain Exception before assigning, so
                // currentMasterAction keeps the code from the previous request.
                default:
                    throw new Exception("unrecognized action");
                    
            }
        }

        //used for ExchangeScroll, ChooseCityBonus, ChooseMiracle, TerraformToColor (chosing field), UpgradeBuilding

        public void RequestCompleteChooseInteger(int id, Guid playerId)
        {
            // The integer is a field id, bonus index, miracle index, scroll index or building
            // choice depending on the pending action; factories that need board or player data
            // receive game together with the id.
            switch (game.RoundDescription.ActionToComplete.Type)
            {
                case ActionType.PlaceHouseFreely:
                    currentMasterAction = MasterAction.MasterPlaceHouseFreely(game, id);
                    break;
                case ActionType.ChoseCityBonus:
                    currentMasterAction =MasterAction.MasterChoseCityBonus(id);
                    break;
                case ActionType.ChoseMiracle:
                    currentMasterAction = MasterAction.MasterChoseMiracle(id);
                    break;
                case ActionType.ExchangeRoundScroll:
                    currentMasterAction = MasterAction.MasterExchangeScroll(game, id);
                    break;
                case ActionType.MermaidCityConnection:
                    currentMasterAction = MasterAction.MasterMermaidCityConnection(game, id);
                    break;
                case ActionType.RiverwalkerPlaceHouse:
                    currentMasterAction = MasterAction.MasterRiverwalkerPlaceHouse(game, id);
                    break;
                // Terraform and TerraformToColor share MasterChooseTerraformField, so the same
                // field id yields the same code for both pending action types.
                case ActionType.Terraform:
                    currentMasterAction = MasterAction.MasterChooseTerraformField(game, id);
                    break;
                case ActionType.TerraformToColor:
                    currentMasterAction = MasterAction.MasterChooseTerraformField(game, id);
                    break;
                case ActionType.UpgradeBuilding:
                    currentMasterAction = MasterAction.MasterChoseBuildingToUpgrade(game, id);
                    break;
                // Pending action types not listed, including every color, resource and boolean
                // choice, throw here and leave currentMasterAction unchanged.
                default:
                    throw new Exception("Unrecognized action");
            }
        }

        public void InteractionChoseMiracle(Guid playerId)
        {
            //no ai for miracles
        }

        public void DisplayClaimedMiracle(Guid playerId, int miracleId)
        {
            //display
        }

        public void DisplayRessourceEarned(Guid playerId,
            Dictionary<RessourceType, int> earnedRessources, IncomeSource source)
        {
            //display
        }

        public void DisplayChangeCityCost(Guid playerId, int newCost)
        {
            //display
        }

        public void DisplayAddPlayerAction(Guid playerId, TXMActionBase newAction)
        {
            //display
        }

        public void DisplayAddIncomeAction(Guid playerId, TXMActionBase newAction)
        {
            //display
        }

        public void DisplayAddActionTypeTrigger(Guid playerId, ActionType actionType, TXMActionBase newAction)
        {
            //display
        }

        public void DisplayAddSpecialAbility(Guid playerId, SpecialAbility newAbility)
        {
            //display
        }

        public void DisplayScrollReturned(Guid playerId, int scrollIndex)
        {
            //display
        }

        public void DisplayScrollTaken(Guid playerId, int scrollIndex)
        {
            //display
        }

        /// <summary>
        /// Empty like the other Interaction methods; the flags for animation, delay and saving have
        /// no effect in this class.
        /// </summary>
        public void InteractionPlayerTurn(Guid playerId, bool hideanimation, bool delay, bool nosaving = false)
        {
            //no ai here
        }

        public void DisplayBoatUpgraded(Guid playerId, int newBoatLevel)
        {
            //display
        }

        public void DisplayPayedRessources(Guid playerId, int[] paymentDict)
        {
            //display
        }

        public void DisplayShovelUpgraded(Guid playerId, int newShovelCost)
        {
            //display
        }
        /// <summary>
        /// A building choice made after a scroll exchange comes back as
        /// RequestCompleteChooseInteger with UpgradeBuilding pending, which is where its code is
        /// built.
        /// </summary>
        public void InteractionChoseBuildingToUpgrade(Guid playerId, BuildingType fromBuilding,
            BuildingType toBuilding)
        {
            //no ai here, done in ExchangeScroll etc
        }
        public void InteractionOptional(Guid playerId, string locaString, int locaValue)
        {
            //no ai yet
        }

        public void InteractionPlacePriestForCult(Guid playerId)
        {
            //no ai
        }

        public void InteractionSpendPriestForCult(Guid playerId)
        {
            //no ai
        }

        public void DisplayPriestPlaced(Guid playerId, RessourceType cult, int cultIndex)
        {
            //display
        }

        public void InteractionPlaceBridge(Guid playerId)
        {
            // player must do it manually
        }

        public void DisplayBridgePlaced(Guid playerId, int fromFieldId, int toFieldId)
        {
            //display
        }

        public void DisplayEarnStartPlayerToken(Guid playerId)
        {
            //display
        }

        public void InteractionChooseTerraformField(Guid playerId, bool endOfRound)
        {
            //no human interaction
        }

        public void DisplayTerraformField(int fieldId, FieldColor newColor)
        {
            //display
        }

        public void InteractionChooseTerraformColor(Guid playerId, int fieldid, int freeshovels, bool endOfRound)
        {
            //no human interaction
        }

        /// <summary>
        /// Rebuilds the localisation key and value of the pending optional question and passes
        /// them, with the player and the boolean answer, to MasterOptional.
        /// </summary>
        public void RequestCompleteChooseBoolean(bool boolean, Guid playerId)
        {
            string locaString;
            int locaValue;
            // SpendOrBurnPower is handled apart, with a fixed key and the value 5, because the
            // action is not read as an OptionalAction on that path.
            if (game.RoundDescription.ActionToComplete.Type == ActionType.SpendOrBurnPower)
            {
                
                locaString = "Optional_SpendOrBurnPower";
                locaValue = 5;
            }
            else
            {
                // Every other pending action must be an OptionalAction; if it is not, the cast
                // throws InvalidCastException and nothing is recorded.
                locaString = ((OptionalAction) game.RoundDescription.ActionToComplete).LocaString;
                locaValue = ((OptionalAction) game.RoundDescription.ActionToComplete).LocaValue;
            }
            //grabbing info from game.RoundDescription as the string and value are not included in the message (but they should be)
            currentMasterAction = MasterAction.MasterOptional(
                locaString
        , locaValue
        , game
        , game.Players[playerId]
        , boolean);
        }

        public void RequestCompleteChooseRessource(RessourceType chosenRessource, Guid playerId)
        {
            // The chosen resource is forwarded unchanged; only the pending type picks between
            // placing a priest, spending a priest, earning a chosen cult or paying a chosen cult.
            switch (game.RoundDescription.ActionToComplete.Type)
            {
                case ActionType.PlacePriestForCult:
                    currentMasterAction = MasterAction.MasterPlacePriestForCult(chosenRessource);
                    break;
                case ActionType.SpendPriestForCult:
                    currentMasterAction = MasterAction.MasterSpendPriestForCult(chosenRessource);
                    break;
                case ActionType.EarnChosenCult:
                    currentMasterAction = MasterAction.MasterEarnChosenCult(chosenRessource);
                    break;
                case ActionType.PayChosenCult:
                    currentMasterAction = MasterAction.MasterPayChosenCult(chosenRessource);
                    break;
                // Any other pending type throws, so a resource choice is only valid while one of
                // these four actions waits for completion.
                default:
                    throw new Exception("unrecognized action");
            }
        }

        public void RequestCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId)
        {
            // Unlike the other choice handlers it does not consult the pending action: the two
            // integers are always passed to MasterPlaceBridge together with the bridgeIndexDict
            // supplied to the constructor.
            currentMasterAction = MasterAction.MasterPlaceBridge(chosenInteger1, chosenInteger2, bridgeIndexDict);
        }

        public void RequestTerraform(Guid playerId)
        {
            // Passes the TerraformAction object held by the player, so playerId must be a key of
            // game.Players.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                game.Players[playerId].TerraformAction);
        }

        public void RequestPass(Guid playerId)
        {
            // A new PassAction is created for each request instead of reading one stored on the
            // player.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                new PassAction());
        }

        public void DisplayEarnScorePerRessource(Guid playerId, RessourceType ressourceType, int earnedscore)
        {
            //display
        }

        public void DisplayRemoveActionTypeTrigger(Guid playerId, ActionType actionType,
            List<TXMActionBase> actionstoremove)
        {
            //display
        }

        public void DisplayEarnRessourcePerRessource(Guid playerId, int multiplicator, RessourceType fromRessource,
            Dictionary<RessourceType, int> ressourceDict)
        {
            //display
        }

        public void DisplayDraw(List<Guid> scoreorder)
        {
            //display
        }

        private static void DisplayScore(Guid playerid)
        {
            //display
        }

        public void DisplayVictory(List<Guid> scoreorder)
        {
            //display
        }

        public void RequestUpgradeBuilding(Guid playerId, BuildingType buildingType)
        {
            // Each of the four upgrade targets maps to the build action stored on the player; a
            // BuildingType outside these four throws "Unknown type" and records nothing.
            switch (buildingType)
            {
                case BuildingType.Tradehouse:
                    currentMasterAction = MasterAction.MasterPlayerTurn(game,game.Players[playerId],
                    game.Players[playerId].BuildTradeHouseAction);
                    break;
                case BuildingType.Temple:
                    currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                    game.Players[playerId].BuildTempleAction);
                    break;
                case BuildingType.Castle:
                    currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                    game.Players[playerId].BuildCastleAction);
                    break;
                case BuildingType.Sanctuary:
                    currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                    game.Players[playerId].BuildSanctuaryAction);
                    break;
                default:
                    throw new Exception("Unknown type");
            }
        }

        public void DisplayEarnScore(Guid playerId, int amount, IncomeSource source)
        {
            //display
        }

        public void DisplayScoreForRessource(Guid playerId, RessourceType ressourceType, int requiredAmout,
            int scoreperamount,
            int gainedscore)
        {
            //display
        }

        public void DisplayNewTeleportRange(Guid playerId, int teleportRange)
        {
            //display
        }

        public void DisplayNewTeleportCost(Guid playerId, Dictionary<RessourceType, int> teleportCost)
        {
            //display
        }

        public void RequestPowerAction(Guid playerId, int actionIndex)
        {
            // actionIndex selects from game.PowerActions, a list held by the game itself, unlike
            // the per-player lists used by special and faction actions; the index is used as
            // given, with no range check here.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                game.PowerActions[actionIndex]);
        }

        public void RequestBlockPowerAction(Guid playerId, int actionIndex)
        {
        }

        public void InteractionEarnChosenCult(Guid playerId, int amount)
        {
            //no ai
        }

        public void RequestSpecialAction(Guid playerId, int actionIndex, bool priority)
        {
           // The priority flag is not used in building the code; actionIndex selects from the
           // player's AdditionalActions.
           currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                game.Players[playerId].AdditionalActions[actionIndex]);
        }

        public void RequestUpgradeShovel(Guid playerId)
        {
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                game.Players[playerId].UpgradeShovelAction);
        }

        public void RequestUpgradeShip(Guid playerId)
        {
            // The boat upgrade list is indexed by how far the boat is above its minimum level:
            // with CurrentBoat 2 and MinBoat 1 the entry at index 1 is used, and at the minimum
            // level index 0.
            var player = game.Players[playerId];
            //updating action in case Add_AdditionalAction was used.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, player,
                player.UpgradeBoatActions[player.CurrentBoat - player.MinBoat]);
        }

        public void RequestPlacePriest(Guid playerId)
        {
            // A new PlacePriestForCultAction is built per request; the cult itself is chosen
            // separately through RequestCompleteChooseRessource while PlacePriestForCult is the
            // pending action.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                new PlacePriestForCultAction());
        }

        public void RequestSpendPriest(Guid playerId)
        {
            // Same pattern as placing a priest; the cult is chosen later through
            // RequestCompleteChooseRessource while SpendPriestForCult is pending.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                new SpendPriestForCultAction());
        }

        public void RequestRiverwalkerExchangeAction(FieldColor fieldColor, Guid playerId)
        {
        }

        public void DisplayPlacePriest(Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplaySpendPriest(Guid playerId, bool priority = false)
        {
            //display
        }

        /// <summary>
        /// The DisplayComplete and Display request methods repeat the Request signatures with an
        /// extra priority flag, but they do nothing here.
        /// </summary>
        public void DisplayCompleteChooseColor(FieldColor fieldColor, Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayCompleteChooseInteger(int id, Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayCompleteChooseBoolean(bool boolean, Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayCompleteChooseRessource(RessourceType chosenRessource, Guid playerId,
            bool priority = false)
        {
            //display
        }

        public void DisplayCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId,
            bool priority = false)
        {
            //display
        }

        public void DisplayTerraform(Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayPass(Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayUpgradeBuilding(Guid playerId, BuildingType buildingType, bool priority = false)
        {
            //display
        }

        public void DisplayPowerAction(Guid playerId, int actionIndex, bool priority = false)
        {
            //display
        }

        public void DisplayBlockPowerAction(Guid playerId, int actionIndex, bool priority = false)
        {
            //display
        }

        public void DisplaySpecialAction(Guid playerId, int actionIndex, bool priority = false)
        {
            //display
        }

        public void DisplayUpgradeShovel(Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayUpgradeShip(Guid playerId, bool priority = false)
        {
            //display
        }

        public void InteractionChooseNewPlacementSpecialAbility(Guid playerId)
        {
            //no ai
        }

        public void DisplayNewBuildSpecialAbility(Guid playerId, FieldColor newColor)
        {
            //display
        }

        public void InteractionChooseNewHomeColor(Guid playerId)
        {
            //no ai
        }

        public void DisplayHomeColorChanged(Guid playerId, FieldColor newColor)
        {
            //display
        }
        public void InteractionChoseCityBonus(Guid playerId)
        {
            //no ai
        }

        public void DisplayDoubleAction(Guid playerId)
        {
            //display
        }

        public void DisplayEarnNewManaToken(Guid playerId, int amount)
        {
            //display
        }

        public void RequestCompleteChooseFaction(FactionType factionType, Guid playerId)
        {
            // The faction choice does not consult game or the pending action, so this is the one
            // handler that works before game is assigned.
            currentMasterAction = MasterAction.MasterChooseFaction(factionType);
        }

        public void DisplayFactionSelected(Guid playerId, FactionType factionType)
        {
            //display
        }

        public void InteractionTeleport(Guid playerId)
        {
            //no ai
        }

        public void RequestExchangeAction(Guid playerId, int actionIndex, bool priority)
        {
            // BurnPower and CoinForScore exchanges are not turned into a player turn; for them
            // currentMasterAction becomes -99, and the early return skips MasterPlayerTurn.
            if (game.ExchangeActions[actionIndex].enumerableNumber == EnumerableActions.BurnPower ||
                game.ExchangeActions[actionIndex].enumerableNumber == EnumerableActions.CoinForScore)
            {
                currentMasterAction = -99;
                return;
            }
            // Every other exchange action goes through MasterPlayerTurn like the other turn
            // requests, taken from the game-wide ExchangeActions list by actionIndex.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                game.ExchangeActions[actionIndex]);
        }

        public void RequestFactionAction(Guid playerId, int actionIndex)
        {
            // Faction actions come from the player's own FactionActions list, so the same
            // actionIndex can mean different actions for different players.
            currentMasterAction = MasterAction.MasterPlayerTurn(game, game.Players[playerId],
                game.Players[playerId].FactionActions[actionIndex]);
        }


        public void ToggleVerboseMode(bool active)
        {
            // Only the flag is stored; turning verbose mode on or off changes no other state in
            // this class.
            Verbose = active;
        }

        public void DisplayCompleteChooseFaction(FactionType factionType, Guid playerId, bool priority = false)
        {
            //display
        }

        public void DisplayExchangeAction(Guid playerId, int actionIndex, bool priority = false)
        {
            //display
        }

        public void DisplayFactionAction(Guid playerId, int actionIndex, bool priority = false)
        {
            //display
        }

        public void DisplayCityBonusSelected(Guid playerId, int selectedCityBonus)
        {
            //display
        }

        public void DisplayPayedScore(Guid playerId, int scoreCost)
        {
            //display
        }

        public void InteractionChooseFaction(Guid playerId)
        {
            //no ai
        }

        public void DisplayPlayerChoseFaction(Guid playerId, FactionType factionType)
        {
            //display
        }

        public bool Verbose { get; set; }

        public void InteractionMermaidCityConnectionAction(Guid activeplayerId)
        {
            //no ai
        }

        public void InteractionPayChosenCult(Guid playerId)
        {
            //no ai
        }

        public void InteractionRiverwalkerPlaceHouse(Guid playerId)
        {
            //no ai
        }

        public void DisplayActionEnded(Guid activeplayerId)
        {
            //display
        }

        public void RequestSetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists,
            bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater)
        {
            //could set priests through logic and mana through map, but does not matter
        }

        public void DisplaySetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists,
            bool manualpower, bool blockair, bool blockfire, bool blockearth, bool blockwater,
            bool priority = false)
        {
            //display
        }

        public void DisplayNewRound()
        {
            //display
        }

        public void RequestEndTurn(Guid playerId)
        {
            //should never be sent by server to client
        }


        /// <summary>
        /// The message object is given to the TypeSwitch built in the constructor; the Case
        /// registered for its type unpacks its fields and calls the matching Request method.
        /// </summary>
        public void HandleMessage(object concreteStreamMessage)
        {
            ts.Switch(concreteStreamMessage);
        }

        public void DisplayAITakeover(Guid playerId)
        {
            //display
        }

        /// <summary>
        /// Supplied by the constructor and passed unchanged to MasterPlaceBridge with each
        /// two-integer bridge choice.
        /// </summary>
        private readonly Dictionary<int, int> bridgeIndexDict;
        /// <summary>
        /// Public and not set by the constructor; handlers that look up players, action lists or
        /// the pending action read it, so it must be assigned before those messages are handled.
        /// </summary>
        public Game game;
        /// <summary>
        /// Holds the code from the most recent request that produced one: -1 from the constructor,
        /// -99 for the two special exchange actions, otherwise the value returned by a MasterAction
        /// factory.
        /// </summary>
        public int currentMasterAction;

        public MasterActionMessageManager(Dictionary<int,int> bridgeIndexDict)
        {
            // -1 is the value until the first request writes a code.
            currentMasterAction = -1;
            this.bridgeIndexDict = bridgeIndexDict;
            // Each Case binds one message type to a handler by unpacking the message fields into
            // arguments; exchange and special actions are always registered with priority false.
            ts = new garvoVo.BaseLogic.Tools.TypeSwitch()
                .Case<RequestFactionActionMessage>(step => RequestFactionAction(step.PlayerId, step.ActionIndex))
                .Case<RequestExchangeActionMessage>(
                    step => RequestExchangeAction(step.PlayerId, step.ActionIndex, false))
                .Case<RequestCompleteChooseFactionMessage>(
                    step => RequestCompleteChooseFaction(step.FactionType, step.PlayerId))
                .Case<RequestSpendPriestMessage>(step => RequestSpendPriest(step.PlayerId))
                .Case<RequestPlacePriestMessage>(step => RequestPlacePriest(step.PlayerId))
                .Case<RequestUpgradeShovelMessage>(step => RequestUpgradeShovel(step.PlayerId))
                .Case<RequestUpgradeShipMessage>(step => RequestUpgradeShip(step.PlayerId))
                .Case<RequestUpgradeBuildingMessage>(step => RequestUpgradeBuilding(step.PlayerId, step.BuildingType))
                .Case<RequestTerraformMessage>(step => RequestTerraform(step.PlayerId))
                .Case<RequestSpecialActionMessage>(
                    step => RequestSpecialAction(step.PlayerId, step.ActionIndex, false))
                .Case<RequestPowerActionMessage>(step => RequestPowerAction(step.PlayerId, step.ActionIndex))
                .Case<RequestBlockPowerActionMessage>(step => RequestBlockPowerAction(step.PlayerId, step.ActionIndex))
                .Case<RequestPassMessage>(step => RequestPass(step.PlayerId))
                .Case<RequestCompleteChooseRessourceMessage>(
                    step => RequestCompleteChooseRessource(step.ChosenRessource, step.PlayerId))
                .Case<RequestCompleteChooseInteger2Message>(
                    step => RequestCompleteChooseInteger2(step.ChosenInteger1, step.ChosenInteger2, step.PlayerId))
                .Case<RequestCompleteChooseIntegerMessage>(
                    step => RequestCompleteChooseInteger(step.Id, step.PlayerId))
                .Case<RequestCompleteChooseColorMessage>(
                    step => RequestCompleteChooseColor(step.FieldColor, step.PlayerId))
                .Case<RequestRequestRiverwalkerExchangeActionMessage>(
                    step => RequestRiverwalkerExchangeAction(step.FieldColor, step.PlayerId))
                .Case<RequestCompleteChooseBooleanMessage>(
                    step => RequestCompleteChooseBoolean(step.Boolean, step.PlayerId))
                .Case<NotifyEndTurnMessage>(step => RequestEndTurn(step.PlayerId))
                .Case<RequestSetPowerPreferencesMessage>(
                    step =>
                    RequestSetPowerPreferences(step.PlayerId, step.Maxpower, step.Acolytes, step.Cultists, step.ManualPower,
                        step.BlockAir, step.BlockFire, step.BlockEarth, step.BlockWater))
                .Case<NotifyAiTakeOverMessage>(step => RequestAITakeOver(step.PlayerId))
                ;
        }
    }
}
