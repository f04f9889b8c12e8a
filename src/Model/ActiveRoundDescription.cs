/*
 * Holds the mutable state of the turn in progress: whose move it is, the action being completed
 * and the actions queued behind it, the choices a player has replied with, and flags for shovel,
 * mana, teleport and end-of-turn handling. The copy constructor builds a separate snapshot,
 * ValueCopy overwrites an existing instance in place, and Clear resets one for reuse. Both copy
 * paths run every action through TXMActionBase.CopyAction instead of sharing the source's list.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model
{
    public class ActiveRoundDescription
    {
        /// <summary>
        /// SelectedInteger is a public field, not a property. Clear leaves it alone, as it does
        /// SelectedBool, SelectedRessource, SelectedInteger2, SelectedFaction and
        /// WaitingForEndTurn, so these keep their values across a Clear.
        /// </summary>
        public int SelectedInteger;

        public Guid CurrentPlayerID { get; set; }
        public TXMActionBase ActionToComplete { get; set; }
        public List<TXMActionBase> EnqueuedActions { get; set; }
        public FieldColor SelectedColor { get; set; }
        public ReplyType ReplyType { get; set; }
        public bool SelectedBool { get; set; }
        public RessourceType SelectedRessource { get; set; }
        public int SelectedInteger2 { get; set; }
        public FactionType SelectedFaction { get; set; }
        public int[] AdditionalActionCostAsArray { get; set; } // indices here are one less than RessourceType because None, Unknown and Mixed do not get counted
        /// <summary>
        /// This is used if we accept additional shovel to pay for priest placement. The values can include the current players ressources only
        /// </summary>
        public Dictionary<RessourceType, int> AdditionalActionCost { get; set; }

        public bool CanAffordShovel { get; set; }
        /// <summary>
        /// indicates that the gamelogic is currently processing mana choice to readd objects
        /// </summary>
        public bool AlreadyGettingMana { get; set; }
        /// <summary>
        /// indicates that the gamelogic is currently processing mana choice to readd objects
        /// </summary>
        public bool SomeoneCouldGetMana { get; set; }
        public int ShovelUsed { get; set; }
        public bool DontEnd { get; set; }
        public bool IsTeleporting { get; set; }
        /// <summary>
        /// Indicates that TEP gets called while some action is active
        /// </summary>
        public bool WaitingForEndTurn { get; set; }

        public bool MermaidCityAction { get; set; }
        
        public bool ActionHappened { get; set; }
        
        /// <summary>
        /// Allocates the cost array and the action list so that Clear and ValueCopy can use them
        /// without null checks. CanAffordShovel stays false here until Clear sets it to true.
        /// </summary>
        public ActiveRoundDescription()
        {
            AdditionalActionCostAsArray = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            EnqueuedActions = new List<TXMActionBase>();
        }

        /// <summary>
        /// Expects a non-null source whose EnqueuedActions is non-null and whose cost array holds
        /// at least NUM_RESOURCE_TYPES entries; otherwise it throws. AdditionalActionCost is not
        /// carried over, so it is null in the new instance.
        /// </summary>
        public ActiveRoundDescription(ActiveRoundDescription gameRoundDescription)
        {
            AlreadyGettingMana = gameRoundDescription.AlreadyGettingMana;
            SomeoneCouldGetMana = gameRoundDescription.SomeoneCouldGetMana;
            SelectedInteger = gameRoundDescription.SelectedInteger;
            CurrentPlayerID = gameRoundDescription.CurrentPlayerID;
            // A null ActionToComplete on the source stays null here rather than going to
            // CopyAction.
            if (gameRoundDescription.ActionToComplete != null) ActionToComplete = TXMActionBase.CopyAction(gameRoundDescription.ActionToComplete);
            EnqueuedActions = new List<TXMActionBase>();
            foreach (var action in gameRoundDescription.EnqueuedActions)
            {
                EnqueuedActions.Add(TXMActionBase.CopyAction(action));
            }
            SelectedColor = gameRoundDescription.SelectedColor;
            ReplyType = gameRoundDescription.ReplyType;
            SelectedBool = gameRoundDescription.SelectedBool;
            SelectedRessource = gameRoundDescription.SelectedRessource;
            SelectedInteger2 = gameRoundDescription.SelectedInteger2;
            SelectedFaction = gameRoundDescription.SelectedFaction;
            // A fresh array, filled entry by entry, so later cost changes on this instance do not
            // reach the source, and the reverse.
            AdditionalActionCostAsArray = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            for(var i = 0; i < (int)RessourceType.NUM_RESOURCE_TYPES; i++)
            {
                AdditionalActionCostAsArray[i] = gameRoundDescription.AdditionalActionCostAsArray[i];
            }

            CanAffordShovel = gameRoundDescription.CanAffordShovel;
            ShovelUsed = gameRoundDescription.ShovelUsed;
            DontEnd = gameRoundDescription.DontEnd;
            IsTeleporting = gameRoundDescription.IsTeleporting;
            WaitingForEndTurn = gameRoundDescription.WaitingForEndTurn;
            MermaidCityAction = gameRoundDescription.MermaidCityAction;
            ActionHappened = gameRoundDescription.ActionHappened;

        }

        /// <summary>
        /// Resets the turn state in place and keeps the existing list and array objects, so
        /// anything holding a reference to them sees the emptied contents. It relies on both being
        /// non-null, as the constructors ensure.
        /// </summary>
        public void Clear()
        {
            CurrentPlayerID = Guid.Empty;
            ActionToComplete = null;
            EnqueuedActions.Clear();
            SelectedColor = FieldColor.None;
            ReplyType = ReplyType.None;
            Array.Clear(AdditionalActionCostAsArray, 0, (int)RessourceType.NUM_RESOURCE_TYPES);
            // The reset value is true, not the false a newly constructed instance starts with.
            CanAffordShovel = true;
            AlreadyGettingMana = false;
            SomeoneCouldGetMana = false;
            DontEnd = false;
            IsTeleporting = false;
            ShovelUsed = 0;
            MermaidCityAction = false;
            ActionHappened = false;

        }
        /// <summary>
        /// Copies from this instance into the argument and reuses the target's list and array where
        /// they exist. Example: a target holding three queued actions, copied from a source holding
        /// one, ends up with exactly one copied action.
        /// </summary>
        public void ValueCopy(ActiveRoundDescription roundDescription)
        {
            roundDescription.AlreadyGettingMana = AlreadyGettingMana;
            roundDescription.SomeoneCouldGetMana = SomeoneCouldGetMana;
            roundDescription.SelectedInteger = SelectedInteger;
            roundDescription.CurrentPlayerID = CurrentPlayerID;
            // The else branch clears a stale action on the target, so the target never keeps an
            // action the source no longer has.
            if (ActionToComplete != null)
                roundDescription.ActionToComplete = TXMActionBase.CopyAction(ActionToComplete);
            else roundDescription.ActionToComplete = null;
            if (roundDescription.EnqueuedActions == null)
            {
                roundDescription.EnqueuedActions = new List<TXMActionBase>();
            }
            else roundDescription.EnqueuedActions.Clear();
            foreach (var action in EnqueuedActions)
            {
                roundDescription.EnqueuedActions.Add(TXMActionBase.CopyAction(action));
            }
            roundDescription.SelectedColor = SelectedColor;
            roundDescription.ReplyType = ReplyType;
            roundDescription.SelectedBool = SelectedBool;
            roundDescription.SelectedRessource = SelectedRessource;
            roundDescription.SelectedInteger2 = SelectedInteger2;
            roundDescription.SelectedFaction = SelectedFaction;
            // A target array that exists but is shorter than NUM_RESOURCE_TYPES makes the copy
            // loop below throw, because only a null array is replaced.
            if (roundDescription.AdditionalActionCostAsArray == null)
            {
                roundDescription.AdditionalActionCostAsArray = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            }
            else
            {
                Array.Clear(roundDescription.AdditionalActionCostAsArray,0, (int)RessourceType.NUM_RESOURCE_TYPES);
            }
            for (var i = 0; i < (int)RessourceType.NUM_RESOURCE_TYPES; i++)
            {
                roundDescription.AdditionalActionCostAsArray[i] = AdditionalActionCostAsArray[i];
            }
            // AdditionalActionCost is neither copied nor cleared here, so the target keeps
            // whatever dictionary it already had.
            roundDescription.CanAffordShovel = CanAffordShovel;
            roundDescription.ShovelUsed = ShovelUsed;
            roundDescription.DontEnd = DontEnd;
            roundDescription.IsTeleporting = IsTeleporting;
            roundDescription.WaitingForEndTurn = WaitingForEndTurn;
            roundDescription.MermaidCityAction = MermaidCityAction;
            roundDescription.ActionHappened = ActionHappened;
        }
    }
}
