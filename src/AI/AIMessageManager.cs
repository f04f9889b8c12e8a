/*
 * Connects the game engine to an AI player and a console log. Interaction callbacks log a line and
 * call the matching ItxmAI method with the Game, the player looked up in Game.Players and this
 * manager. Request methods log and pass the AI's choice on to GameLogicController, again with this
 * manager. Display methods only print, or do nothing, and all printing depends on Verbose. Turn
 * callbacks are only queued: InteractionPlayerTurn stores the player id, and each call to
 * RunNextQueuedCommand runs one stored turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.AI
{
    /// <summary>
    /// Methods with empty bodies drop the notification they receive, so the engine gets no reaction
    /// from this manager for those events.
    /// </summary>
    public class AIMessageManager : ITXMMessageManager
    {
        /// <summary>
        /// Player ids, in arrival order, whose turn was announced through InteractionPlayerTurn.
        /// RunNextQueuedCommand removes one id per call and also peeks at the next id to set
        /// Game.CurrentPlayerIndex.
        /// </summary>
        public Queue<Guid> QueuedCommands=new Queue<Guid>();

        /// <summary>
        /// Game and Ai must both be set before any callback arrives, because nearly every method
        /// reads Game.Players or calls Ai without a null check.
        /// </summary>
        public Game Game { get; set; }
        public ItxmAI Ai { get; set; }
        /// <summary>
        /// Guard for RunNextQueuedCommand. It is true while a turn runs, so a nested call made
        /// during Ai.PlayerTurn returns without taking another id. Turns announced during that time
        /// wait in QueuedCommands.
        /// </summary>
        public bool RunningCommand=false;

        /// <summary>
        /// Runs at most one queued turn per call, so the caller must keep calling until
        /// QueuedCommands is empty. It returns at once when the queue is empty or a turn is already
        /// running. After the AI's turn, if the engine still has enqueued actions, it runs an
        /// EarnRessourceAction follow-up for the same player and then points CurrentPlayerIndex at
        /// the next player to act.
        /// </summary>
        public void RunNextQueuedCommand()
        {
            if (QueuedCommands.Count == 0) return;
            if (RunningCommand) return;
            RunningCommand = true;
            // The id is taken off the queue before the AI plays. Any turn announced during this
            // turn is then placed behind the remaining ids.
            var Playerid = QueuedCommands.Dequeue();
            if (Verbose)
                this.NewMessage(Game.Players[Playerid].Name + "'s turn");
            // The AI reacts with Request calls on this manager, which can lead to more Interaction
            // and Display callbacks before this call returns.
            Ai.PlayerTurn(Game, Game.Players[Playerid], this);

            // Count is checked first, so the later Last() call is never made on an empty list.
            if (Game.RoundDescription.EnqueuedActions.Count > 0)
            {
                // Looks for the first MermaidCityConnection among the pending actions. When it
                // finds one, it drops the final pending action if that action is a
                // ChangeActivePlayer. Otherwise it prints a warning and leaves the list unchanged.
                foreach (TXMActionBase txmActionBase in Game.RoundDescription.EnqueuedActions)
                {
                    if (txmActionBase.Type == ActionType.MermaidCityConnection)
                    {
                        if (Game.RoundDescription.EnqueuedActions.Last().Type == ActionType.ChangeActivePlayer)
                        {
                            // The final entry is removed while the foreach is still active. The
                            // break right after this ends the enumeration, so the loop never
                            // continues over the changed list.
                            Game.RoundDescription.EnqueuedActions.RemoveAt(Game.RoundDescription.EnqueuedActions.Count - 1);
                        }else Console.WriteLine("Last action wasn't a change player???");
                        // Only the first MermaidCityConnection counts; later ones in the list are
                        // not checked.
                        break;
                    }
                }

                // Points the game back at the player whose turn just ran, both as current player
                // and as its position in PlayerOrder. This way the EarnRessourceAction follow-up
                // below is applied to that player.
                Game.SetCurrentPlayer(Playerid);
                Game.CurrentPlayerIndex = Game.PlayerOrder.IndexOf(Playerid);
                ActionController.DoFollowupAction(new EarnRessourceAction(), Game,Game.Players[Playerid], this, true);
                // On a Queue<Guid>, FirstOrDefault returns Guid.Empty when nothing is queued. A
                // queued Guid.Empty would be treated the same as an empty queue.
                var nextPlayerId = QueuedCommands.FirstOrDefault();
                // Example: if player B is queued next, CurrentPlayerIndex becomes the position of
                // B in PlayerOrder. If the queue is empty, it becomes the position of
                // Game.GetCurrentPlayer() instead.
                Game.CurrentPlayerIndex = Game.PlayerOrder.IndexOf(nextPlayerId==Guid.Empty ? Game.GetCurrentPlayer() : QueuedCommands.First());
            }

            // Clears the guard so the next call to RunNextQueuedCommand can take another id.
            RunningCommand = false;
        }

        /// <summary>
        /// Writes a separator line and then the text, but only when Verbose is set. Callers build
        /// the text before calling, so the Game.Players lookup inside their argument runs even when
        /// nothing is printed.
        /// </summary>
        private void NewMessage(string message)
        {
            if (!Verbose)
                return;
            Console.WriteLine("---------");
            Console.WriteLine(message);
        }

        /// <summary>
        /// Interaction handlers like this one follow the same pattern: log the request, then let Ai
        /// decide. They pass this manager on so the AI can call back into it with its answer.
        /// </summary>
        public void InteractionChooseVulcanColor(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " must select what color to build his first vulcan buildings on");
            Ai.ChooseVulcanColor(Game, Game.Players[playerId], this);

        }

        public void InteractionPlaceHouseFreely(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " must place a house anywhere");
            Ai.PlaceHouseFreely(Game, Game.Players[playerId], this);
        }

        public void InteractionExchangeScroll(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " must pick a new scroll");
            Ai.ExchangeScroll(Game, Game.Players[playerId], this);
        }

        /// <summary>
        /// Reads exactly the first three entries and uses each one as an index into
        /// Game.RoundScrolls. A list with fewer than three entries throws, and any further entries
        /// are ignored. Example: [2, 5, 0] prints "2 - " with the BonusCoins of scroll 2, then the
        /// same for scrolls 5 and 0.
        /// </summary>
        public void DisplayCoinBonusScrolls(List<int> coinbonusscrolls)
        {
            NewMessage("The follwing scrolls have adjusted coin values: " + coinbonusscrolls[0] + " - " +
                       Game.RoundScrolls[coinbonusscrolls[0]].BonusCoins + ", " + 
                       coinbonusscrolls[1] + " - " +
                Game.RoundScrolls[coinbonusscrolls[1]].BonusCoins + ", " +
                       coinbonusscrolls[2] + " - " +
                Game.RoundScrolls[coinbonusscrolls[2]].BonusCoins);
        }

        /// <summary>
        /// Returns before doing any work when not verbose. Otherwise it adds the player's current
        /// count of the resource that matches the building type.
        /// </summary>
        public void DisplayPlaceBuilding(Guid playerId, int fieldId, BuildingType buildingType)
        {
            if (!Verbose) return;
            string message = Game.Players[playerId].Name + " placed a " + buildingType + " on field " + fieldId;
            // A BuildingType not listed here gets no count added to the message. Example: House on
            // field 12 with Ressources[House] = 3 reads "... placed a House on field 12 and now
            // has 3".
            switch (buildingType)
            {
                case BuildingType.House:
                    // RessourceType is cast to int to index the player's Ressources array.
                    message += " and now has " + Game.Players[playerId].Ressources[(int)RessourceType.House];
                    break;
                case BuildingType.Castle:
                    message += " and now has " + Game.Players[playerId].Ressources[(int)RessourceType.Castle];
                    break;
                case BuildingType.Sanctuary:
                    message += " and now has " + Game.Players[playerId].Ressources[(int)RessourceType.Sanctuary];
                    break;
                case BuildingType.Temple:
                    message += " and now has " + Game.Players[playerId].Ressources[(int)RessourceType.Temple];
                    break;
                case BuildingType.Tradehouse:
                    message += " and now has " + Game.Players[playerId].Ressources[(int)RessourceType.Tradehouse];
                    break;
            }
            NewMessage(message);
           
        }

        public void DisplayVulcanColorChosen(FieldColor chosenColor)
        {
            this.NewMessage("The new vulcan color is: " + chosenColor);
        }

        /// <summary>
        /// Request methods like this one log the choice and then forward it to GameLogicController
        /// together with the Game and this manager.
        /// </summary>
        public void RequestCompleteChooseColor(FieldColor fieldColor, Guid playerId)
        {
            NewMessage("Choosing color " + fieldColor);
            GameLogicController.RequestCompleteChooseColor(Game, fieldColor, playerId,this);
        }

        public void RequestCompleteChooseInteger(int id, Guid playerId)
        {
            NewMessage("Choosing integer " + id);
            GameLogicController.RequestCompleteChooseInteger(Game, id, playerId, this);
        }

        public void InteractionChoseMiracle(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " must chose a miracle");
            Ai.ChoseMiracle(Game, Game.Players[playerId], this);
        }

        public void DisplayClaimedMiracle(Guid playerId, int miracleId)
        {
            this.NewMessage(Game.Players[playerId].Name + " claimed miracle " + miracleId);
        }

        /// <summary>
        /// Prints a header and then one line per earned resource, in the dictionary's order. The
        /// source argument is not used.
        /// </summary>
        public void DisplayRessourceEarned(Guid playerId, Dictionary<RessourceType, int> earnedRessources, IncomeSource source)
        {
            if (!Verbose) return;
            NewMessage(Game.Players[playerId].Name + " earned the following ressources.");
            if(Verbose)
                foreach (var pair in earnedRessources)
                {
                    Console.WriteLine(pair.Key+": "+pair.Value);
                }
        }

        public void DisplayChangeCityCost(Guid playerId, int newCost)
        {
            this.NewMessage(Game.Players[playerId].Name + " has a new city cost of: " + newCost);
        }

        public void DisplayAddPlayerAction(Guid playerId, TXMActionBase newAction)
        {
            this.NewMessage(Game.Players[playerId].Name + " has a new action");
        }

        public void DisplayAddIncomeAction(Guid playerId, TXMActionBase newAction)
        {
            this.NewMessage(Game.Players[playerId].Name + " has a new income action");
        }

        /// <summary>
        /// Prints the trigger's action type in the header and the Type of the new action on a
        /// second line.
        /// </summary>
        public void DisplayAddActionTypeTrigger(Guid playerId, ActionType actionType, TXMActionBase newAction)
        {
            if (!Verbose) return;
            this.NewMessage(Game.Players[playerId].Name + " has a new action type trigger for: " + actionType);
            if(Verbose)
                Console.WriteLine(newAction.Type);
        }

        public void DisplayAddSpecialAbility(Guid playerId, SpecialAbility newAbility)
        {
            this.NewMessage(Game.Players[playerId].Name + " has a new ability: " + newAbility);
        }

        public void DisplayScrollReturned(Guid playerId, int scrollIndex)
        {
            this.NewMessage(Game.Players[playerId].Name + " returned scroll: " + scrollIndex);
        }

        public void DisplayScrollTaken(Guid playerId, int scrollIndex)
        {
            this.NewMessage(Game.Players[playerId].Name + " took scroll: " + scrollIndex);
        }

        /// <summary>
        /// Only stores the id. The turn does not start until RunNextQueuedCommand is called, and
        /// the hideanimation, delay and nosaving arguments are not used. If the same id is stored
        /// twice, that player gets two turns.
        /// </summary>
        public void InteractionPlayerTurn(Guid playerId, bool hideanimation, bool delay, bool nosaving = false)
        {
            this.QueuedCommands.Enqueue(playerId);
        }

        public void DisplayBoatUpgraded(Guid playerId, int newBoatLevel)
        {
            this.NewMessage(Game.Players[playerId].Name + " upgraded the boat to: " + newBoatLevel);
        }

        /// <summary>
        /// Goes through every RessourceType from Coin up to, but not including, NUM_RESOURCE_TYPES
        /// and prints only the non-zero entries. paymentDict must therefore have an element for
        /// each of those values. Example: if only the Coin entry is 4, the output is "Coin: 4".
        /// </summary>
        public void DisplayPayedRessources(Guid playerId, int[] paymentDict)
        {
            if (!Verbose) return;
            NewMessage(Game.Players[playerId].Name + " payed the following ressources.");
            if(Verbose)
                for (var index = RessourceType.Coin; index < RessourceType.NUM_RESOURCE_TYPES; index++)
                {
                    if (paymentDict[(int) (index)] != 0)
                        Console.WriteLine(index + ": " + paymentDict[(int) (index)]);
                }
        }

        public void DisplayShovelUpgraded(Guid playerId, int newShovelCost)
        {
            this.NewMessage(Game.Players[playerId].Name + " decreased the shovel costs to: " + newShovelCost);
        }

        /// <summary>
        /// Checking Verbose here as well skips building the message string when nothing would be
        /// printed. The AI is asked to choose either way.
        /// </summary>
        public void InteractionChoseBuildingToUpgrade(Guid playerId, BuildingType fromBuilding, BuildingType toBuilding)
        {
            if(Verbose)
                NewMessage(Game.Players[playerId].Name + " needs to choose where to upgrade from " + fromBuilding + " to " + toBuilding );
            Ai.ChoseBuildingToUpgrade(fromBuilding, toBuilding, Game, Game.Players[playerId],this);
        }
        
        /// <summary>
        /// The message is built whether or not Verbose is set. For the
        /// "Optional_EarnNeighboringMana" option it also shows a power value taken from the action
        /// that is waiting to be completed.
        /// </summary>
        public void InteractionOptional(Guid playerId, string locaString, int locaValue)
        {
            var message = Game.Players[playerId].Name + " needs to decide the option " + locaString + " with the value " +
                          locaValue;
            if (locaString == "Optional_EarnNeighboringMana")
            {
                // Casts the first precondition of ActionToComplete to MinScorePrecondition, which
                // throws if that precondition is of another type. Example: Amount 2 gives power 3.
                var power = 1+((MinScorePrecondition)Game.RoundDescription.ActionToComplete.Preconditions[0]).Amount;
                message += " and power: " + power;
            }
                
                NewMessage(message
                );
            Ai.Optional(locaString, locaValue , Game, Game.Players[playerId], this);
        }

        /// <summary>
        /// Like the next handler, it checks Verbose before building the text and always asks the
        /// AI.
        /// </summary>
        public void InteractionPlacePriestForCult(Guid playerId)
        {
            if(Verbose)
                NewMessage(Game.Players[playerId].Name + " needs to place a priest in a cult.");
            Ai.PlacePriestForCult(Game, Game.Players[playerId], this);
        }

        public void InteractionSpendPriestForCult(Guid playerId)
        {
            if(Verbose)
                NewMessage(Game.Players[playerId].Name + " needs to spend a priest for a cult point.");
            Ai.SpendPriestForCult(Game, Game.Players[playerId], this);
        }

        public void DisplayPriestPlaced(Guid playerId, RessourceType cult, int cultIndex)
        {
        }

        /// <summary>
        /// This is the overload that logs. The cult index is printed followed by a period, for
        /// example "placed a priest on the 2. of the CultFire track".
        /// </summary>
        public void DisplayPlacePriest(Guid playerId, RessourceType cult, int cultIndex)
        {
            NewMessage(Game.Players[playerId].Name + " placed a priest on the "+cultIndex+". of the " +cult + " track");
        }

        public void InteractionPlaceBridge(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " needs to place a bridge.");
            Ai.PlaceBridge(Game, Game.Players[playerId], this);
        }

        public void DisplayBridgePlaced(Guid playerId, int fromFieldId, int toFieldId)
        {
            NewMessage(Game.Players[playerId].Name + " placed a bridge between " + fromFieldId+" and "+toFieldId);
        }

        public void DisplayEarnStartPlayerToken(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " is now startplayer");
        }

        public void InteractionChooseTerraformField(Guid playerId,bool endOfRound)
        {
            NewMessage(Game.Players[playerId].Name + " needs to chose a field to terraform.");
            Ai.ChooseTerraformField(Game, Game.Players[playerId], this, endOfRound);
        }

        public void DisplayTerraformField(int fieldId, FieldColor newColor)
        {
            this.NewMessage(fieldId + " has been terraformed to " + newColor);
        }

        /// <summary>
        /// Adds an extra end-of-round line only when endOfRound and Verbose are both true. The
        /// field and free-shovel count are passed to the AI unchanged.
        /// </summary>
        public void InteractionChooseTerraformColor(Guid playerId, int fieldid, int freeshovels, bool endOfRound)
        {
            NewMessage(Game.Players[playerId].Name + " needs to chose a color to terraform to.");
            if(endOfRound && Verbose) Console.WriteLine("It's the end of the round.");
            Ai.ChooseTerraformColor(Game, Game.Players[playerId], this, fieldid, freeshovels, endOfRound);
        }

        public void RequestCompleteChooseBoolean(bool boolean, Guid playerId)
        {
            NewMessage("Choosing boolean " + boolean);
            GameLogicController.RequestCompleteChooseBoolean(Game, boolean, playerId, this);
        }

        public void RequestCompleteChooseRessource(RessourceType chosenRessource, Guid playerId)
        {
            this.NewMessage("Choosing ressource " + chosenRessource);
            GameLogicController.RequestCompleteChooseRessource(Game, chosenRessource, playerId, this);
        }

        /// <summary>
        /// Logs both chosen integers and forwards the pair together.
        /// </summary>
        public void RequestCompleteChooseInteger2(int chosenInteger1, int chosenInteger2, Guid playerId)
        {
            NewMessage("Choosing integer " + chosenInteger1 + " and " + chosenInteger2);
            GameLogicController.RequestCompleteChooseInteger2(Game, chosenInteger1,chosenInteger2,playerId, this);
        }

        public void RequestTerraform(Guid playerId)
        {
            NewMessage("Requesting to terraform");
            GameLogicController.RequestTerraform(Game, playerId, this);
        }

        public void RequestPass(Guid playerId)
        {
            NewMessage("Requesting to pass");
            GameLogicController.RequestPass(Game,playerId,this);
        }

        /// <summary>
        /// Logs the score earned through a resource type; the score itself has already been decided
        /// by the caller.
        /// </summary>
        public void DisplayEarnScorePerRessource(Guid playerId, RessourceType ressourceType, int earnedscore)
        {
            NewMessage(Game.Players[playerId].Name + " earned " + earnedscore + " points with his " + ressourceType);
        }

        /// <summary>
        /// Prints the trigger type in the header, then the Type of each action being removed, one
        /// per line.
        /// </summary>
        public void DisplayRemoveActionTypeTrigger(Guid playerId, ActionType actionType, List<TXMActionBase> actionstoremove)
        {
            if (!Verbose) return;
            this.NewMessage(Game.Players[playerId].Name + " removed the following trigger actions for: " + actionType);
            if(Verbose)
                foreach (var action in actionstoremove)
                {
                    Console.WriteLine(action.Type);
                }
        }

        /// <summary>
        /// Each printed value is the dictionary value multiplied by multiplicator. The count in the
        /// header is the player's current stock of fromRessource. Example: a pair Coin: 2 with
        /// multiplicator 3 prints "Coin : 6".
        /// </summary>
        public void DisplayEarnRessourcePerRessource(Guid playerId, int multiplicator, RessourceType fromRessource, Dictionary<RessourceType, int> ressourceDict)
        {
            if (!Verbose) return;
            NewMessage(Game.Players[playerId].Name + " earned the following ressrouces for having " + Game.Players[playerId].Ressources[(int)fromRessource] + " " + fromRessource);
            if(Verbose)
                foreach (KeyValuePair<RessourceType, int> pair in ressourceDict)
                {
                    Console.WriteLine(pair.Key+" : "+pair.Value*multiplicator);
                }
        }

        /// <summary>
        /// Prints each player's score breakdown in the order given by scoreorder.
        /// </summary>
        public void DisplayDraw(List<Guid> scoreorder)
        {
            if (!Verbose) return;
            NewMessage("The game ended with a draw");
            foreach (var playerid in scoreorder)
            {
                DisplayScore(playerid);
            }
        }

        /// <summary>
        /// Writes straight to the console with no separator. The four cult types it reads must be
        /// present in CultScores, or the lookup throws.
        /// </summary>
        public void DisplayScore(Guid playerid)
        {
            if (!Verbose) return;
            Player player = Game.Players[playerid];
            Console.WriteLine(player.Name+" "+player.Faction + " - Points: " + player.Score + ", AreaScore: "+ player.ScoreDetail.AreaScore + ", FIScore: "+ player.ScoreDetail.FIAreaScore + 
                ", RessourceScore: " + player.ScoreDetail.RessourceScore + ", CultFire: " + player.ScoreDetail.CultScores[RessourceType.CultFire] + 
                ", CultEarth: " + player.ScoreDetail.CultScores[RessourceType.CultEarth]+ ", CultAir: " + player.ScoreDetail.CultScores[RessourceType.CultAir] +
                ", CultWater: " + player.ScoreDetail.CultScores[RessourceType.CultWater]);
            Console.WriteLine("     Total Score: "+player.ScoreDetail.TotalScore);
        }

        /// <summary>
        /// Takes scoreorder[0] as the winner, so an empty list throws. It then prints every listed
        /// player's breakdown in order.
        /// </summary>
        public void DisplayVictory(List<Guid> scoreorder)
        {
            if (!Verbose) return;
            NewMessage("The game ended with a winner: "+ Game.Players[scoreorder[0]].Name);
            foreach (var playerid in scoreorder)
            {
                DisplayScore(playerid);
            }
        }

        public void RequestUpgradeBuilding(Guid playerId, BuildingType buildingType)
        {
            NewMessage("Requesting to upgrade to "+buildingType);
            GameLogicController.RequestUpgradeBuilding(Game, playerId, buildingType, this);
        }

        /// <summary>
        /// The IncomeSource argument is not shown in the message.
        /// </summary>
        public void DisplayEarnScore(Guid playerId, int amount, IncomeSource source)
        {
            NewMessage(Game.Players[playerId].Name + " earned " + amount + " points");
        }

        /// <summary>
        /// requiredAmout and scoreperamount are not used. The count shown is the player's current
        /// stock of the resource, read at the time of the call.
        /// </summary>
        public void DisplayScoreForRessource(Guid playerId, RessourceType ressourceType, int requiredAmout, int scoreperamount, int gainedscore)
        {
            this.NewMessage(Game.Players[playerId].Name + " earned " + gainedscore +" points for having " + Game.Players[playerId].Ressources[(int)ressourceType] + " " + ressourceType);
        }

        public void DisplayNewTeleportRange(Guid playerId, int teleportRange)
        {
            this.NewMessage(Game.Players[playerId].Name + " increased his teleporter range to " + teleportRange);
        }

        /// <summary>
        /// Prints a header and then one line per resource in the new teleport cost.
        /// </summary>
        public void DisplayNewTeleportCost(Guid playerId, Dictionary<RessourceType, int> teleportCost)
        {
            if (!Verbose) return;
            NewMessage(Game.Players[playerId].Name + " has new teleporter costs");
            foreach (KeyValuePair<RessourceType, int> pair in teleportCost)
            {
                Console.WriteLine(pair.Key + ": "+pair.Value);
            }
        }

        public void RequestPowerAction(Guid playerId, int actionIndex)
        {
            NewMessage("Requesting to do poweraction: "+actionIndex);
            GameLogicController.RequestPowerAction(Game,playerId,actionIndex,this);
        }

        public void RequestBlockPowerAction(Guid playerId, int actionIndex)
        {
            NewMessage("Requesting to block poweraction: "+actionIndex);
            GameLogicController.RequestBlockPowerAction(Game, playerId, actionIndex, this);
        }

        public void InteractionEarnChosenCult(Guid playerId, int amount)
        {
            NewMessage(Game.Players[playerId].Name+" needs to chose a cult to earn "+ amount);
            Ai.EarnChosenCult(Game, Game.Players[playerId],this,amount);
        }

        /// <summary>
        /// The priority flag is accepted but not passed on to GameLogicController.
        /// </summary>
        public void RequestSpecialAction(Guid playerId, int actionIndex, bool priority)
        {
            NewMessage("Requesting to do specialaction: " + actionIndex);
            GameLogicController.RequestSpecialAction(Game, playerId, actionIndex, this);
        }

        public void RequestUpgradeShovel(Guid playerId)
        {
            NewMessage("Requesting to upgrade the shovel");
            GameLogicController.RequestUpgradeShovel(Game, playerId, this);
        }

        public void RequestUpgradeShip(Guid playerId)
        {
            NewMessage("Requesting to upgrade the ship");
            GameLogicController.RequestUpgradeShip(Game, playerId, this);
        }

        public void RequestPlacePriest(Guid playerId)
        {
            NewMessage("Requesting to place a priest");
            GameLogicController.RequestPlacePriest(Game, playerId, this);
        }

        public void RequestSpendPriest(Guid playerId)
        {
            NewMessage("Requesting to spend a priest");
            GameLogicController.RequestSpendPriest(Game, playerId, this);
        }

        public void RequestRiverwalkerExchangeAction(FieldColor fieldColor, Guid playerId)
        {
            NewMessage("RequestRiverwalkerExchangeAction");
            GameLogicController.RequestRiverwalkerExchangeAction(Game, playerId,fieldColor,this);
        }

        /// <summary>
        /// This overload, which has no cult arguments, prints nothing. Logging of priest placement
        /// happens in the overload that takes the cult and index.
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
            NewMessage(Game.Players[playerId].Name + " needs to chose a new color to be allowed to place on.");
            Ai.ChooseNewPlacementSpecialAbility(Game, Game.Players[playerId], this);
        }

        public void DisplayNewBuildSpecialAbility(Guid playerId, FieldColor newColor)
        {
            NewMessage(Game.Players[playerId].Name + " can now build on " + newColor);
        }

        public void InteractionChooseNewHomeColor(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " needs to chose a new home color.");
            Ai.ChooseNewHomeColor(Game, Game.Players[playerId], this);
        }

        public void DisplayHomeColorChanged(Guid playerId, FieldColor newColor)
        {
            NewMessage(Game.Players[playerId].Name + " has changed his home color to " + newColor);
        }

        public void InteractionChoseCityBonus(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " needs to chose a city bonus.");
            Ai.ChoseCityBonus(Game, Game.Players[playerId], this);
        }

        public void DisplayDoubleAction(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " is doing a float action.");
        }

        public void DisplayEarnNewManaToken(Guid playerId, int amount)
        {
            NewMessage(Game.Players[playerId].Name + " earned " + amount + " new power tokens.");
        }

        public void RequestCompleteChooseFaction(FactionType factionType, Guid playerId)
        {
            NewMessage("Requesting to select the faction " + factionType);
            GameLogicController.RequestCompleteChooseFaction(Game, factionType, playerId, this);
        }

        public void DisplayFactionSelected(Guid playerId, FactionType factionType)
        {
            NewMessage(Game.Players[playerId].Name + " selected the faction: " + factionType);
        }

        public void InteractionTeleport(Guid playerId)
        {
            this.NewMessage(Game.Players[playerId].Name + " needs to select a field to teleport to.");
            Ai.Teleport(Game, Game.Players[playerId], this);
        }

        /// <summary>
        /// Like RequestSpecialAction, this accepts priority but does not pass it on.
        /// </summary>
        public void RequestExchangeAction(Guid playerId, int actionIndex, bool priority)
        {
            NewMessage("Requesting to use the exchange action of index "+actionIndex);
            GameLogicController.RequestExchangeAction(Game, playerId, actionIndex, this);
        }

        public void RequestFactionAction(Guid playerId, int actionIndex)
        {
            NewMessage("Requesting to use the faction action of index " + actionIndex);
            GameLogicController.RequestFactionAction(Game, playerId, actionIndex, this);
        }

        /// <summary>
        /// Switches all console output of this manager on or off. NewMessage and the early returns
        /// in the Display methods read this flag.
        /// </summary>
        public void ToggleVerboseMode(bool active)
        {
            this.Verbose = active;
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

        /// <summary>
        /// An auto-property that starts as false, so nothing is printed until
        /// ToggleVerboseMode(true) or the setter is used.
        /// </summary>
        public bool Verbose { get; set; }

        public void DisplayCityBonusSelected(Guid playerId, int selectedCityBonus)
        {
            NewMessage(Game.Players[playerId].Name+" needs selected the following city bonus: " + selectedCityBonus);
        }

        public void DisplayPayedScore(Guid playerId, int scoreCost)
        {
            NewMessage(Game.Players[playerId].Name + " payed " + scoreCost +" score points");
        }

        public void InteractionChooseFaction(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " needs to select a faction to play.");
            Ai.ChooseFaction(Game, Game.Players[playerId], this);
        }

        public void DisplayPlayerChoseFaction(Guid playerId, FactionType factionType)
        {
            NewMessage(Game.Players[playerId].Name + " is playing as " + factionType);
        }

        /// <summary>
        /// The AI answers this through its Request calls. RunNextQueuedCommand later handles a
        /// MermaidCityConnection that is still enqueued once the turn has finished.
        /// </summary>
        public void InteractionMermaidCityConnectionAction(Guid activeplayerId)
        {
            NewMessage(Game.Players[activeplayerId].Name + " needs to select a river field to connect a city.");
            Ai.MermaidCityConnection(Game, Game.Players[activeplayerId],this);
        }

        public void InteractionPayChosenCult(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " needs to select a cult to pay with.");
            Ai.PayChosenCult(Game, Game.Players[playerId], this);
        }

        public void InteractionRiverwalkerPlaceHouse(Guid playerId)
        {
            NewMessage(Game.Players[playerId].Name + " needs to select a field to build a house on as a riverwalker.");
            Ai.RiverwalkerPlaceHouse(Game, Game.Players[playerId], this);
        }

        public void DisplayActionEnded(Guid activeplayerId)
        {
        }

        /// <summary>
        /// The preferences are neither stored nor forwarded to GameLogicController.
        /// </summary>
        public void RequestSetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair,
            bool blockfire, bool blockearth, bool blockwater)
        {
            
        }

        public void DisplaySetPowerPreferences(Guid playerId, int maxpower, bool acolytes, bool cultists, bool manualpower, bool blockair,
            bool blockfire, bool blockearth, bool blockwater, bool priority = false)
        {
            
        }

        public void DisplayNewRound()
        {
        }

        /// <summary>
        /// Forwards nothing; an end-turn request made through this manager has no effect.
        /// </summary>
        public void RequestEndTurn(Guid playerId)
        {
            
        }

        public void DisplayAITakeover(Guid playerId)
        {
            
        }
    }
}
