/*
 * Abstract base for every action, holding the marker, action type, follow-up trigger type,
 * preconditions, follow-up actions, payment dictionary, score cost and several flags. SameData
 * compares two actions on part of these fields, and subclasses can extend it after calling the
 * base version. CopyAction makes a copy in two steps. First it dispatches on Type to the matching
 * subclass's static Copy, which builds a new instance with the subclass fields. Then it overwrites
 * that instance's base fields from the source and copies each follow-up action recursively.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public abstract class TXMActionBase
    {
        public MarkerType Marker { get; set; }

        /// <summary>
        /// Each subclass constructor sets this. CopyAction picks the subclass Copy by it, and that
        /// Copy casts to its own class, so Type must match the object's runtime class.
        /// </summary>
        public ActionType Type { get; set; }

        public ActionType FollowUpTriggerType { get; set; }

        /// <summary>
        /// SameData compares these only by each element's Type and position. CopyAction places the
        /// elements in a new list without copying each one.
        /// </summary>
        public List<PreconditionBase> Preconditions { get; set; }

        /// <summary>
        /// CopyAction copies these recursively, element by element, through CopyAction itself.
        /// </summary>
        public List<TXMActionBase> FollowUpActions { get; set; }

        /// <summary>
        /// The constructor fills this with an empty dictionary. CopyAction copies entries only when
        /// the source's dictionary is non-null; otherwise the copy keeps that empty one.
        /// </summary>
        public System.Collections.Generic.Dictionary<RessourceType, int> PaymentDict { get; set; }

        public int              ScoreCost { get; set; }

        public bool             Exhausted { get; set; }

        public bool             Repeatable { get; set; }

        public bool             RoundAction { get; set; }

        /// <summary>
        /// When this is not NONE, SameData treats two actions as matching as soon as both hold the
        /// same value, and skips the remaining checks.
        /// </summary>
        public EnumerableActions enumerableNumber { get; set; }

        /// <summary>
        /// Every subclass constructor chains here, so a new action starts with empty, non-null
        /// Preconditions, FollowUpActions and PaymentDict, which SameData and CopyAction read
        /// without null checks.
        /// </summary>
        public TXMActionBase()
        {
            Preconditions = new List<PreconditionBase>();
            FollowUpActions = new List<TXMActionBase>();
            PaymentDict = new System.Collections.Generic.Dictionary<RessourceType, int>();
        }

        /// <summary>
        /// Casts obj directly, so it must be a TXMActionBase. ScoreCost, PaymentDict, the three
        /// bool flags and FollowUpActions have no effect on the result.
        /// </summary>
        public virtual bool SameData(object obj)
        {
            var other = (TXMActionBase)(obj);

            // A differing enumerableNumber returns false first, even when every other field
            // matches.
            if (other.enumerableNumber != enumerableNumber)
                return false;

            // Both sides share the same non-NONE value at this point, so the match is settled
            // without looking at Marker, Type or preconditions.
            if (enumerableNumber != EnumerableActions.NONE)
                return true;

            if (other.Marker != Marker)
                return false;

            if (other.Type != Type)
                return false;

            if (other.FollowUpTriggerType != FollowUpTriggerType)
                return false;

            if (other.Preconditions.Count != Preconditions.Count)
                return false;

            // Preconditions match by position. Types [A, B] against [B, A] return false at index
            // 0, even though both lists hold the same kinds.
            for (int i = 0; i < other.Preconditions.Count; i++)
            {
                if (other.Preconditions[i].Type != Preconditions[i].Type)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copying goes through this method rather than the subclass Copy methods directly, because
        /// those set only subclass fields. A null action returns null.
        /// </summary>
        public static TXMActionBase CopyAction(TXMActionBase action)
        {
            if (action == null)
                return null;

            TXMActionBase copy;

            // Dispatch is by Type, not by runtime class. The chosen Copy builds a new instance
            // whose base fields are overwritten below.
            switch (action.Type)
            {
                case ActionType.Terraform:
                    copy = TerraformAction.Copy(action);
                break;
                case ActionType.TerraformToColor:
                    copy = TerraformToColorAction.Copy(action);
                break;
                case ActionType.PlaceHouse:
                    copy = PlaceHouseAction.Copy(action);
                break;
                case ActionType.UpgradeBuilding:
                    copy = UpgradeBuildingAction.Copy(action);
                break;
                case ActionType.UpgradeBoat:
                    copy = UpgradeBoatAction.Copy(action);
                break;
                case ActionType.UpgradeShovel:
                    copy = UpgradeShovelAction.Copy(action);
                break;
                case ActionType.PlacePriestForCult:
                    copy = PlacePriestForCultAction.Copy(action);
                break;
                case ActionType.SpendPriestForCult:
                    copy = SpendPriestForCultAction.Copy(action);
                break;
                case ActionType.PlaceBridge:
                    copy = PlaceBridgeAction.Copy(action);
                break;
                case ActionType.EarnRessource:
                    copy = EarnRessourceAction.Copy(action);
                break;
                case ActionType.Pass:
                    copy = Actions.PassAction.Copy(action);
                break;
                case ActionType.AddIncomeAction:
                    copy = AddIncomeActionAction.Copy(action);
                break;
                case ActionType.AddPlayerAction:
                    copy = Actions.AddPlayerActionAction.Copy(action);
                break;
                case ActionType.ChangeCityCost:
                    copy = ChangeCityCostAction.Copy(action);
                break;
                case ActionType.EarnScore:
                    copy = EarnScoreAction.Copy(action);
                break;
                case ActionType.Syphon:
                    copy = SyphonAction.Copy(action);
                break;
                case ActionType.Teleport:
                    copy = TeleportAction.Copy(action);
                break;
                case ActionType.EarnChosenCult:
                    copy = EarnChosenCultAction.Copy(action);
                break;
                case ActionType.DoubleAction:
                    copy = Actions.DoubleActionAction.Copy(action);
                break;
                case ActionType.ChoseMiracle:
                    copy = Actions.ChoseMiracleAction.Copy(action);
                break;
                case ActionType.IncreaseTeleportRange:
                    copy = IncreaseTeleportRangeAction.Copy(action);
                break;
                case ActionType.ScoreForRessource:
                    copy = Actions.ScoreForRessourceAction.Copy(action);
                break;
                case ActionType.PlaceHouseFreely:
                    copy = PlaceHouseFreelyAction.Copy(action);
                break;
                case ActionType.ChoseCityBonus:
                    copy = Actions.ChoseCityBonusAction.Copy(action);
                break;
                case ActionType.AddActionTypeTriggerAction:
                    copy = Actions.AddActionTypeTriggerActionAction.Copy(action);
                    break;
                case ActionType.ChangeTeleportCost:
                    copy = Actions.ChangeTeleportCostAction.Copy(action);
                break;
                case ActionType.Optional:
                    copy = Actions.OptionalAction.Copy(action);
                break;
                case ActionType.AddSpecialAbility:
                    copy = Actions.AddSpecialAbilityAction.Copy(action);
                    break;
                case ActionType.AddPlacementSpecialAbility:
                    copy = Actions.AddPlacementSpecialAbilityAction.Copy(action);
                    break;
                case ActionType.ChangeColor:
                    copy = Actions.ChangeColorAction.Copy(action);
                break;
                case ActionType.EarnNewManaToken:
                    copy = Actions.EarnNewManaTokenAction.Copy(action);
                break;
                case ActionType.CleanupRoundAction:
                    copy = Actions.CleanupRoundActionAction.Copy(action);
                break;
                case ActionType.EarnRessourcePerRessource:
                    copy = Actions.EarnRessourcePerRessourceAction.Copy(action);
                break;
                case ActionType.MiracleTradehouseSpecial:
                    copy = Actions.MiracleTradehouseSpecialAction.Copy(action);
                break;
                case ActionType.EarnScorePerRessource:
                    copy = Actions.EarnScorePerRessourceAction.Copy(action);
                break;
                case ActionType.SetVulcanColor:
                    copy = Actions.SetVulcanColorAction.Copy(action);
                break;
                case ActionType.ChangeActivePlayer:
                    copy = Actions.ChangeActivePlayerAction.Copy(action);
                break;
                case ActionType.ExchangeRoundScroll:
                    copy = Actions.ExchangeRoundScrollAction.Copy(action);
                break;
                case ActionType.AddCoinToUnusedScrolls:
                    copy = Actions.AddCoinToUnusedScrollsAction.Copy(action);
                break;
                case ActionType.EarnNeighboringMana:
                    copy = Actions.EarnNeighboringManaAction.Copy(action);
                break;
                case ActionType.EarnRessourcePerOpponent:
                    copy = Actions.EarnRessourcePerOpponentAction.Copy(action);
                break;
                case ActionType.ChoseFaction:
                    copy = Actions.ChoseFactionAction.Copy(action);
                break;
                case ActionType.EarnScorePerShovel:
                    copy = Actions.EarnScorePerShovelAction.Copy(action);
                break;
                case ActionType.RiverwalkerPlaceHouse:
                    copy = Actions.RiverwalkerPlaceHouseAction.Copy(action);
                break;
                case ActionType.PayChosenCult:
                    copy = Actions.PayChosenCultAction.Copy(action);
                break;
                case ActionType.NextUpgradeBoat:
                    copy = Actions.ExecuteNextUpgradeBoatAction.Copy(action);
                break;
                case ActionType.MermaidCityConnection:
                    copy = Actions.MermaidCityConnectionAction.Copy(action);
                break;
                case ActionType.EndTurn:
                    copy = Actions.EndTurnAction.Copy(action);
                break;
                case ActionType.PlayerTurn:
                    copy = Actions.PlayerTurnAction.Copy(action);
                break;
                case ActionType.SpendOrBurnPower:
                    copy = Actions.SpendOrBurnPowerAction.Copy(action);
                break;
                case ActionType.AddShipBonus:
                    copy = Actions.AddShipBonusAction.Copy(action);
                break;
                case ActionType.EarnScorePerShipLevel:
                    copy = Actions.EarnScorePerShipLevelAction.Copy(action);
                break;
                case ActionType.EarnManaPerShovel:
                    copy = Actions.EarnManaPerShovelAction.Copy(action);
                break;
                case ActionType.EarnCoinPerPlacedPriest:
                    copy = Actions.EarnCoinPerPlacedPriestAction.Copy(action);
                break;
                case ActionType.UpdateMap:
                    copy = Actions.UpdateMapAction.Copy(action);
                break;
                default:
                    // Any ActionType without a case ends up here, so a newly added action type
                    // needs its own case before it can be copied.
                    throw new System.Exception("Don't have copy constructor for " + action.Type);
            }

            // These assignments run after the subclass Copy and replace whatever its constructor
            // set. Type comes from the source, so it matches the value dispatched on.
            copy.Marker						= action.Marker;
            copy.Type						= action.Type;
            copy.FollowUpTriggerType		= action.FollowUpTriggerType;
            // The list itself is new, so adding or removing entries on the copy leaves the
            // source's list unchanged. The elements go in as they are.
            copy.Preconditions				= new List<PreconditionBase>(action.Preconditions);
            copy.FollowUpActions		    = new List<TXMActionBase>();

            // Each follow-up goes through CopyAction again, so nested follow-ups are copied at
            // every depth, and a null entry stays null.
            foreach (var af in action.FollowUpActions)
	            copy.FollowUpActions.Add(CopyAction(af));

            if (action.PaymentDict != null)
            {
                copy.PaymentDict = new System.Collections.Generic.Dictionary<RessourceType, int>();

                foreach (var kvp in action.PaymentDict)
                    copy.PaymentDict[kvp.Key] = kvp.Value;
            }
            // ScoreCost and the three flags are ints and bools, so plain assignment copies them
            // fully. Carrying enumerableNumber over keeps the copy matching the source under
            // SameData.
            copy.ScoreCost				= action.ScoreCost;
            copy.Exhausted				= action.Exhausted;
            copy.Repeatable				= action.Repeatable;
            copy.RoundAction			= action.RoundAction;
            copy.enumerableNumber		= action.enumerableNumber;

            return copy;
        }
    }
}
