/*
 * Plays one player's side of the game by picking uniformly at random from the option lists that
 * BaseAiLogic produces, and answers each prompt through the ITXMMessageManager it is handed.
 * PlayerTurn picks the main action, empties the per-kind choice queues and maps the action to one
 * request; the other public methods each answer a single kind of sub-choice. Each of those draws a
 * random index first. When evaluatingMoves is true it records the pick in the queue for its value
 * kind and sends it; otherwise it sends the oldest recorded pick from that queue. Several methods
 * share one queue, so replayed answers line up only when prompts arrive in the order they were
 * recorded.
 */
using garvoVo.Logic.TXM.Model.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.BaseLogic.Tools;
using garvoVo.BaseLogic.AI;

namespace garvoVo.Logic.TXM.AI
{
    public class TXMRandomAI : ItxmAI
    {
        /// <summary>
        /// Taken from the game passed to the constructor. Every choice method draws from it before
        /// it checks the mode, so each prompt uses one draw whether it records or replays.
        /// </summary>
        private CoreClrRandom rand;

        private ITXMMessageManager normalMessageManager;
        private Guid evaluationPlayer;

        /// <summary>
        /// Switches every choice method between two modes: true records the random pick into a
        /// queue and sends it, false sends the oldest queued pick. It starts true, and PlayerTurn
        /// sets it to true again at the start of each turn.
        /// </summary>
        private bool evaluatingMoves = true;

        private Game gameCopy;
        private Game gameOriginal;

        public AIMessageManager AiMessageManager = new AIMessageManager();

        private TXMActionBase selectedAction;
        private int numIterations = 0;

        //besonderheiten v.a. Gaia
        private Queue<int> selectedIntegers = new Queue<int>();
        /// <summary>
        /// FIFO records of picks, one queue per value kind, and each queue is shared by every
        /// method that answers that kind. For example, selectedColors serves the vulcan, terraform,
        /// placement-ability and home color prompts, and selectedRessourceTypes serves both priest
        /// prompts and both chosen-cult prompts.
        /// </summary>
        private Queue<FieldColor> selectedColors = new Queue<FieldColor>();
        private Queue<bool> selectedBooleans = new Queue<bool>();
        private Queue<RessourceType> selectedRessourceTypes = new Queue<RessourceType>();
        private Queue<KeyValuePair<int, int>> selectedIntegers2 = new Queue<KeyValuePair<int, int>>();
        private Queue<FactionType> selectedFactions = new Queue<FactionType>();
        /// <summary>
        /// Set by MermaidCityConnection and read by the next ChoseCityBonus, which resets it and
        /// sends one extra InteractionPlayerTurn request.
        /// </summary>
        private bool mermaidCitySpecial = false;

        public TXMRandomAI(Game game)
        {
            this.rand = game.RandGenerator;
        }

        /// <summary>
        /// Follows the pattern every choice method below shares: the random index is drawn even in
        /// replay mode, where it goes unused, and replay dequeues from selectedColors, which throws
        /// InvalidOperationException if nothing was recorded.
        /// </summary>
        public void ChooseVulcanColor(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<FieldColor> list = BaseAiLogic.AllChooseVulcanColorActions(game, player);
            // BaseAiLogic must return at least one option, because list[rnd] needs a valid index.
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedColors.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseColor(list[rnd], player.Id);
                return;
            }

            FieldColor selectedColor = selectedColors.Dequeue();

            messageManager.RequestCompleteChooseColor(selectedColor, player.Id);
        }

        public void PlaceHouseFreely(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllPlaceHouseFreelyActions(game, player, false);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                // selectedIntegers is shared by nine methods. If a turn records house field 17
                // here and then city bonus 3 in ChoseCityBonus, replay hands 17 to whichever
                // integer prompt comes first, so the prompts must repeat in the same order.
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            // During FirstBuildingPlacement, replay answers with the fresh random pick and takes
            // nothing from selectedIntegers.
            if (game.GamePhase == GamePhases.FirstBuildingPlacement)
            {
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        public void ExchangeScroll(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllExchangeScrollActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            // During FirstScrollSelection, replay uses the fresh random pick in the same way and
            // takes nothing from the queue.
            if (game.GamePhase == GamePhases.FirstScrollSelection)
            {
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        public void ChoseMiracle(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllChooseMiracleActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        /// <summary>
        /// Chooses a random main action for the turn, clears everything recorded for the previous
        /// turn, and turns the chosen action into exactly one request, or two when the action is an
        /// exchange.
        /// </summary>
        public void PlayerTurn(Game game, Player player, ITXMMessageManager messageManager)
        {
            if (game == null) return; //game ended, no turn left to answer

            List<TXMActionBase> list = BaseAiLogic.AllPlayerTurnActions(game, player, false, false, false, new int[2]);
            // Resetting to record mode here means every sub-choice made in this turn is recorded
            // afresh.
            evaluatingMoves = true;

            int rnd = rand.Next(list.Count);
            TXMActionBase action = list[rnd];

            selectedAction = action;

            // This only prints a console marker when the picked action reports Exhausted; the
            // action is still sent.
            if (action.Exhausted)
            {
                Console.WriteLine("Debug!");
            }

            // Each turn starts with empty queues, so replay never hands out picks from an earlier
            // turn. selectedIntegers gets a new instance, while the other queues are cleared in
            // place.
            selectedIntegers = new Queue<int>();
            selectedColors.Clear();
            selectedBooleans.Clear();
            selectedRessourceTypes.Clear();
            selectedIntegers2.Clear();
            selectedFactions.Clear();

            numIterations = 0;

            // Matching runs in a fixed order and the first hit wins. First come type checks for
            // the boat and shovel upgrades. Then SameData is checked against additional actions,
            // power actions, the four building upgrades, house building or terraforming, faction
            // actions and exchange actions. Last come type checks for pass and the two priest
            // actions.
            if (ActionType.UpgradeBoat == action.Type)
            {
                messageManager.RequestUpgradeShip(player.Id);
                return;
            }

            if (ActionType.UpgradeShovel == action.Type)
            {
                messageManager.RequestUpgradeShovel(player.Id);
                return;
            }

            // index stays -1 until a loop finds a match. Every match returns at once, so each
            // later loop starts again with -1.
            int index = -1;
            for (int i = 0;i < player.AdditionalActions.Count; i++)
            {
                if (player.AdditionalActions[i].SameData(action))
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                // The index sent is the position in player.AdditionalActions, not the position in
                // the random list.
                messageManager.RequestSpecialAction(player.Id, index, false);
                return;
            }

            for (int i = 0; i < game.PowerActions.Count; i++)
            {
                if (game.PowerActions[i].SameData(action))
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                // The index sent is the position in the game's shared PowerActions list.
                messageManager.RequestPowerAction(player.Id, index);
                return;
            }

            if (player.BuildCastleAction.SameData(action))
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Castle);
                return;
            }

            if (player.BuildSanctuaryAction.SameData(action))
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Sanctuary);
                return;
            }

            if (player.BuildTradeHouseAction.SameData(action))
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Tradehouse);
                return;
            }

            if (player.BuildTempleAction.SameData(action))
            {
                messageManager.RequestUpgradeBuilding(player.Id, BuildingType.Temple);
                return;
            }

            // Building a house and terraforming both map to the same RequestTerraform; only the
            // field and color prompts that follow tell them apart.
            if (player.BuildHouseAction.SameData(action) || player.TerraformAction.SameData(action))
            {
                messageManager.RequestTerraform(player.Id);
                return;
            }

            for (int i = 0; i < player.FactionActions.Count; i++)
            {
                if (player.FactionActions[i].SameData(action))
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                messageManager.RequestFactionAction(player.Id, index);
                return;
            }

            for (int i = 0; i < game.ExchangeActions.Count; i++)
            {
                if (game.ExchangeActions[i].SameData(action))
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                // An exchange does not end the turn here: after requesting it, PlayerTurn calls
                // itself, recomputes the option list, picks a further main action and empties the
                // queues again.
                messageManager.RequestExchangeAction(player.Id, index, true);
                //because gaia needs to choose terraform
                PlayerTurn(game, player, messageManager);
                return;
            }

            if (ActionType.Pass == action.Type)
            {
                messageManager.RequestPass(player.Id);
                return;
            }

            if (ActionType.SpendPriestForCult == action.Type)
            {
                messageManager.RequestSpendPriest(player.Id);
                return;
            }

            if (ActionType.PlacePriestForCult == action.Type)
            {
                messageManager.RequestPlacePriest(player.Id);
                return;
            }

            // Reached when the picked action matches none of the checks above, so BaseAiLogic must
            // only offer actions that one of them covers.
            throw new Exception("Unable to match action type");
        }

        public void ChoseBuildingToUpgrade(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllChooseBuildingToUpgradeActions(fromBuilding, toBuilding, game, player, false);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        public void Optional(string locaString, int locaValue, Game game, Player player, ITXMMessageManager messageManager)
        {
            // The fifth argument is true here, unlike the false passed by PlaceHouseFreely and
            // ChoseBuildingToUpgrade; its meaning lies in BaseAiLogic.
            List<bool> list = BaseAiLogic.AllOptionalActions(locaString, locaValue, game, player, true);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedBooleans.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseBoolean(list[rnd], player.Id);
                return;
            }

            // In replay mode, the neighboring-mana offer is answered with a fresh random pick and
            // leaves selectedBooleans untouched. Every other optional prompt dequeues a recorded
            // boolean.
            if (locaString == "Optional_EarnNeighboringMana")
            {
                messageManager.RequestCompleteChooseBoolean(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseBoolean(selectedBooleans.Dequeue(), player.Id);
        }

        public void PlacePriestForCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<RessourceType> list = BaseAiLogic.AllPlacePriestForCultActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                // Placing and spending priests, and earning or paying a chosen cult, all share
                // selectedRessourceTypes, so their replay order must match the recorded order.
                selectedRessourceTypes.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseRessource(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseRessource(selectedRessourceTypes.Dequeue(), player.Id);
        }

        public void SpendPriestForCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<RessourceType> list = BaseAiLogic.AllSpendPriestForCultActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedRessourceTypes.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseRessource(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseRessource(selectedRessourceTypes.Dequeue(), player.Id);
        }

        public void PlaceBridge(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<KeyValuePair<int, int>> list = BaseAiLogic.AllPlaceBridgeActions(game, player);
            int rnd = rand.Next(list.Count);
            KeyValuePair<int, int> keyPair = list[rnd];

            int value1 = keyPair.Key;
            int value2 = keyPair.Value;

            if (evaluatingMoves)
            {
                // The two integers are stored as one entry, so a replay sends them back together
                // as the same pair.
                selectedIntegers2.Enqueue(new KeyValuePair<int, int>(value1, value2));
                messageManager.RequestCompleteChooseInteger2(value1, value2, player.Id);
                return;
            }

            KeyValuePair<int, int> selectedPair = selectedIntegers2.Dequeue();
            messageManager.RequestCompleteChooseInteger2(selectedPair.Key, selectedPair.Value, player.Id);
        }

        public void ChooseTerraformField(Game game, Player player, ITXMMessageManager messageManager, bool EndOfRound)
        {
            // The last argument is true, while ChooseTerraformColor passes false to its
            // BaseAiLogic call; both values are passed straight through.
            List<int> list = BaseAiLogic.AllChooseTerraformFieldActions(game, player, EndOfRound, true);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            //endofround bei gaia special
            if (EndOfRound && selectedIntegers.Count == 0)
            {
                // At end of round with nothing recorded, replay falls back to the fresh random
                // pick instead of dequeuing from an empty queue. When entries remain, it dequeues
                // even at end of round.
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        public void ChooseTerraformColor(Game game, Player player, ITXMMessageManager messageManager, int fieldid, int freeshovels, bool endOfRound)
        {
            List<FieldColor> list = BaseAiLogic.AllChooseTerraformColorActions(game, player, fieldid, freeshovels, endOfRound, false);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedColors.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseColor(list[rnd], player.Id);
                return;
            }

            //endofround bei gaia special
            if (endOfRound && selectedColors.Count == 0)
            {
                // This is the same end-of-round fallback for colors: an empty selectedColors makes
                // replay send the fresh random color.
                messageManager.RequestCompleteChooseColor(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseColor(selectedColors.Dequeue(), player.Id);
        }

        public void EarnChosenCult(Game game, Player player, ITXMMessageManager messageManager, int amount)
        {
            List<RessourceType> list = BaseAiLogic.AllEarnChosenCultActions(game, player, amount);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedRessourceTypes.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseRessource(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseRessource(selectedRessourceTypes.Dequeue(), player.Id);
        }

        public void ChooseNewPlacementSpecialAbility(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<FieldColor> list = BaseAiLogic.AllChooseNewPlacementSpecialAbilityActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedColors.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseColor(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseColor(selectedColors.Dequeue(), player.Id);
        }

        public void ChooseNewHomeColor(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<FieldColor> list = BaseAiLogic.AllChooseNewHomeColorActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedColors.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseColor(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseColor(selectedColors.Dequeue(), player.Id);
        }

        public void ChoseCityBonus(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllChoseCityBonusActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);

                // The flag is cleared before the extra InteractionPlayerTurn call, so that call
                // happens once per mermaid connection, in either mode.
                if (mermaidCitySpecial)
                {
                    mermaidCitySpecial = false;
                    messageManager.InteractionPlayerTurn(player.Id, true, true, false);
                }

                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);

            // Replay repeats the same follow-up as record mode, so a replayed turn sends the same
            // extra request.
            if (mermaidCitySpecial)
            {
                mermaidCitySpecial = false;
                
                messageManager.InteractionPlayerTurn(player.Id, true, true, false);
            }
        }

        public void Teleport(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllTeleportActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        /// <summary>
        /// In record mode this calls PlayerTurn with nulls, which returns at its null-game guard
        /// without drawing a number or touching any queue; in replay mode it does nothing.
        /// </summary>
        public void GameEnded()
        {
            //only uneeded messages left in queue
            if (evaluatingMoves)
                this.PlayerTurn(null, null, null);
        }

        public void ChooseFaction(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<FactionType> list = BaseAiLogic.AllChooseFactionActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedFactions.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseFaction(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseFaction(selectedFactions.Dequeue(), player.Id);
        }

        public void MermaidCityConnection(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllMermaidCityConnectionActions(game, player);
            int rnd = rand.Next(list.Count);

            // The flag is set before the mode check, so both recording and replay set up the
            // follow-up in the next ChoseCityBonus.
            mermaidCitySpecial = true;

            if (evaluatingMoves)
            {
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }

        public void PayChosenCult(Game game, Player player, ITXMMessageManager messageManager)
        {
            // The amount comes from the pending action in the game's round description; the cast
            // throws InvalidCastException if that action is not a PayChosenCultAction.
            int amount = ((PayChosenCultAction)game.RoundDescription.ActionToComplete).Amount;

            List<RessourceType> list = BaseAiLogic.AllPayChosenCultActions(game, player, amount);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                selectedRessourceTypes.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseRessource(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseRessource(selectedRessourceTypes.Dequeue(), player.Id);
        }

        public void RiverwalkerPlaceHouse(Game game, Player player, ITXMMessageManager messageManager)
        {
            List<int> list = BaseAiLogic.AllRiverwalkerPlaceHouseActions(game, player);
            int rnd = rand.Next(list.Count);

            if (evaluatingMoves)
            {
                // The riverwalker house field also goes into selectedIntegers, so it counts toward
                // the shared integer order along with terraform fields and city bonuses.
                selectedIntegers.Enqueue(list[rnd]);
                messageManager.RequestCompleteChooseInteger(list[rnd], player.Id);
                return;
            }

            messageManager.RequestCompleteChooseInteger(selectedIntegers.Dequeue(), player.Id);
        }
    }
}
