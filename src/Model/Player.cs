/*
 * Holds one player's game state: resource counts in an array indexed by RessourceType, per-faction
 * costs and ranges, the action objects used for building and leveling, income and trigger lists,
 * and score-related flags. Player(bool) sets up a fresh player with empty collections and starting
 * values. The copy constructor builds a new Player from another, and ValueCopy writes this
 * player's values into an existing instance, reusing the target's lists where they exist. Both
 * copy paths pass action objects through TXMActionBase.CopyAction and rebuild most lists, but
 * TeleportCost, ScoreDetail and Stats are assigned by reference, so source and copy share them.
 * Both read the source's collections without null checks, so the source needs them set as
 * Player(bool) does.
 */
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic;
using garvoVo.BaseLogic.BaseModel;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class Player : IBasePlayer<Player, Statistics>, IBasePlayerBase
    {
        /// <summary>
        /// Player(bool) leaves Homefield and Faction at their enum defaults; both copy paths assign
        /// them directly.
        /// </summary>
        public Map.FieldColor Homefield;

        public FactionType Faction;

        /// <summary>
        /// Counts per resource, indexed by casting a RessourceType to int; both constructors that
        /// allocate it size it to RessourceType.NUM_RESOURCE_TYPES, and both copy paths loop over
        /// exactly that many entries.
        /// </summary>
        public int[] Ressources;

        /// <summary>
        /// Indicates, whether the player has syphoned a stone from another player and therefore will take his turn right after the actual one.
        /// Note: this information is not a part of the game state and therefore not copied with the player.
        /// </summary>
        public bool TakeTurnAfterSyphon;

        /// <summary>
        /// The initializer runs in every constructor, including the copy constructor, and neither
        /// copy path assigns this field, so a copy built by the copy constructor gets true and a
        /// ValueCopy target keeps its own value, whatever the source holds.
        /// </summary>
        public bool ManualPower = true;

        #region IBasePlayer<Player, Statistics> Members

        /// <summary>
        /// Holds the GUID of the player
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Holds the name of the player
        /// </summary>
        public string Name { get; set; }

        public float Score { get; set; }

        public string ImageUrl { get; set; }

        public Statistics Stats { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// Indicates, whether the player is a dumb bot or not.
        /// </summary>
        public bool IsAI { get; set; }   

        /// <summary>
        /// Player(bool) does not set MinBoat or MaxBoat, so they stay 0 until assigned; CurrentBoat
        /// is set to 0 there.
        /// </summary>
        public int MinBoat { get; set; }

        public int MaxBoat { get; set; }

        public int CurrentBoat { get; set; }

        public int TeleportRange { get; set; }

        /// <summary>
        /// Both copy paths assign this dictionary by reference, so a copied player and its source
        /// share one TeleportCost instance and a cost change on one shows on the other.
        /// </summary>
        public Dictionary<RessourceType, int> TeleportCost { get; set; }

        public int ShovelWorkerCost { get; set; }
        public int MinShovelWorkerCost { get; set; }
        public int MaxShovelWorkerCost { get; set; }

        #endregion

        #region Faction Leveling

        /// <summary>
        /// Player(bool) leaves this and the other single build and terraform actions below null;
        /// both copy paths hand them to TXMActionBase.CopyAction as they are.
        /// </summary>
        public TXMActionBase UpgradeShovelAction { get; set; }

        public List<TXMActionBase> UpgradeBoatActions { get; set; }

        public TXMActionBase TerraformAction { get; set; }

        public TXMActionBase BuildHouseAction { get; set; }

        public TXMActionBase BuildTradeHouseAction { get; set; }

        public TXMActionBase BuildTempleAction { get; set; }

        public TXMActionBase BuildCastleAction { get; set; }

        public TXMActionBase BuildSanctuaryAction { get; set; }

        #endregion

        #region AdditionalActions

        /// <summary>
        /// Maps an ActionType to the actions listed under it. Both copy paths build a fresh list
        /// for each key and fill it through TXMActionBase.CopyAction, so neither the dictionary nor
        /// its lists are shared with the source.
        /// </summary>
        public Dictionary<ActionType, List<TXMActionBase>> ActionTypeTriggers { get; set; }

        public int CityPowerCost { get; set; }

        /// <summary>
        /// ValueCopy always replaces the target's list with a new one built from the source,
        /// instead of clearing and refilling it as it does for OwnedFields and the two range lists.
        /// </summary>
        public List<int> ClaimedMiracles { get; set; }

        /// <summary>
        /// These three int lists are copied element by element on both copy paths, so adding or
        /// removing a field on a copy does not change the source.
        /// </summary>
        public List<int> OwnedFields { get; set; }

        public List<int> OpenFieldsInRange { get; set; }

        public List<int> FieldsInTeleportRange { get; set; }

        #endregion

        #region Income Actions

        /// <summary>
        /// ValueCopy deep-copies only AdditionalIncomeActions and assigns the five building income
        /// lists below by reference, while the copy constructor rebuilds all six through
        /// CopyAction; a player filled by ValueCopy therefore shares its building income lists with
        /// the source.
        /// </summary>
        public List<Actions.EarnRessourceAction> AdditionalIncomeActions { get; set; }
        public List<Actions.EarnRessourceAction> HouseIncomeActions { get; set; }
        public List<Actions.EarnRessourceAction> TradeHouseIncomeActions { get; set; }
        public List<Actions.EarnRessourceAction> CastleIncomeActions { get; set; }
        public List<Actions.EarnRessourceAction> TempleIncomeActions { get; set; }
        public List<Actions.EarnRessourceAction> SanctuaryIncomeActions { get; set; }

        public int CurrentRoundScrollIndex { get; set; }

        #endregion

        #region Special Abilities

        public List<TXMActionBase> FactionActions { get; set; }

        /// <summary>
        /// Both copy paths create a new list holding the same SpecialAbility objects, so the list
        /// is separate but its elements are shared with the source.
        /// </summary>
        public List<SpecialAbility> SpecialAbilities { get; set; }

        public List<TXMActionBase> AdditionalActions { get; set; }

        public bool HasPassed { get; set; }

        #endregion

        #region ScoreRelativeValues

        /// <summary>
        /// Assigned by reference on both copy paths, so a copy and its source read and update the
        /// same score breakdown.
        /// </summary>
        public TXMScoreDetail ScoreDetail { get; set; }

        public int ScoreSacrificeForPower { get; set; }

        public bool RejectPowerFromShapeshifters { get; set; }
        public bool RejectPowerFromCultist { get; set; }

        public bool RejectFire10 { get; set; }
        public bool RejectAir10 { get; set; }
        public bool RejectEarth10 { get; set; }
        public bool RejectWater10 { get; set; }

        #endregion

        /// <summary>
        /// Leaves every list, both dictionaries and Ressources null. ValueCopy accepts such a
        /// player as its target, because it creates each missing list and the array, but neither
        /// copy path can use it as a source, since both enumerate the source's collections without
        /// null checks.
        /// </summary>
        public Player()
        {

        }

        public Player(bool isAI)
        {
            IsAI = isAI;
            SpecialAbilities = new List<SpecialAbility>();
            // A new int array already holds zeros, so among the assignments below only Bridge,
            // which starts at 3, changes a value.
            Ressources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            ActionTypeTriggers = new Dictionary<ActionType, List<TXMActionBase>>();
            ClaimedMiracles = new List<int>();
            AdditionalIncomeActions = new List<Actions.EarnRessourceAction>();
            HouseIncomeActions = new List<Actions.EarnRessourceAction>();
            TradeHouseIncomeActions = new List<Actions.EarnRessourceAction>();
            CastleIncomeActions = new List<Actions.EarnRessourceAction>();
            TempleIncomeActions = new List<Actions.EarnRessourceAction>();
            SanctuaryIncomeActions = new List<Actions.EarnRessourceAction>();
            UpgradeBoatActions = new List<TXMActionBase>();

            TeleportCost = new Dictionary<RessourceType, int>();
            OwnedFields = new List<int>();
            OpenFieldsInRange = new List<int>();
            FieldsInTeleportRange = new List<int>();
            ScoreDetail = new TXMScoreDetail();
            ScoreDetail.CultScores = new Dictionary<RessourceType, int>();
            ScoreDetail.Clear();

            Ressources[(int)RessourceType.Coin] = 0;
            Ressources[(int)RessourceType.Worker] = 0;
            Ressources[(int)RessourceType.Priest] = 0;
            Ressources[(int)RessourceType.CultFire] = 0;
            Ressources[(int)RessourceType.CultWater] = 0;
            Ressources[(int)RessourceType.CultEarth] = 0;
            Ressources[(int)RessourceType.CultAir] = 0;
            Ressources[(int)RessourceType.ManaPool1] = 0;
            Ressources[(int)RessourceType.ManaPool2] = 0;
            Ressources[(int)RessourceType.ManaPool3] = 0;
            Ressources[(int)RessourceType.Bridge] = 3;
            Ressources[(int)RessourceType.Houses] = 0;
            Ressources[(int)RessourceType.Tradehouses] = 0;
            Ressources[(int)RessourceType.Castles] = 0;
            Ressources[(int)RessourceType.Temples] = 0;
            Ressources[(int)RessourceType.Sanctuaries] = 0;
            Ressources[(int)RessourceType.AnyCult] = 0;

            FactionActions = new List<TXMActionBase>(); 
            AdditionalActions = new List<TXMActionBase>();

            // Starting values: CurrentBoat and TeleportRange 0, CityPowerCost 7, ShovelWorkerCost
            // 3 at the top of its 1 to 3 range, and Score 20.
            CurrentBoat = 0;
            TeleportRange = 0;
            CityPowerCost = 7;
            MaxShovelWorkerCost = 3;
            MinShovelWorkerCost = 1;
            ShovelWorkerCost = 3;
            Score = 20;
        }

        /// <summary>
        /// Copies this player's state into an existing Player. Where the target already has a list,
        /// it is cleared and refilled rather than replaced, so code that holds a reference to one
        /// of the target's lists sees the new contents; missing lists are created. Ids, names,
        /// Stats, enums and scalar values are assigned directly.
        /// </summary>
        public void ValueCopy(Player player)
        {
            player.Id = Id;
            player.Name = Name;
            player.Score = Score;
            player.ImageUrl = ImageUrl;
            player.Stats = Stats;
            player.IsAI = IsAI;
            player.Homefield = Homefield;
            player.Faction = Faction;
            // A target made with the parameterless constructor has no array yet; an existing array
            // is overwritten in place for NUM_RESOURCE_TYPES entries.
            if (player.Ressources == null)
            {
                player.Ressources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            }

            for (int i = 0; i < (int)RessourceType.NUM_RESOURCE_TYPES; i++)
            {
                player.Ressources[i] = Ressources[i];
            }
            player.MinBoat = MinBoat;
            player.MaxBoat = MaxBoat;
            player.CurrentBoat = CurrentBoat;
            player.TeleportRange = TeleportRange;
            player.TeleportCost = TeleportCost;
            player.ShovelWorkerCost = ShovelWorkerCost;
            player.MinShovelWorkerCost = MinShovelWorkerCost;
            player.MaxShovelWorkerCost = MaxShovelWorkerCost;

            player.UpgradeShovelAction = TXMActionBase.CopyAction(UpgradeShovelAction);
            if (player.UpgradeBoatActions == null)
            {
                player.UpgradeBoatActions = new List<TXMActionBase>();
            }
            else
            {
                player.UpgradeBoatActions.Clear();
            }
            // Clearing before the refill keeps the target's list object but drops its old actions,
            // so afterwards it holds one copied action per source action, in source order.
            foreach (TXMActionBase act in UpgradeBoatActions)
            {
                player.UpgradeBoatActions.Add(TXMActionBase.CopyAction(act));
            }
            player.TerraformAction = TXMActionBase.CopyAction(TerraformAction);
            player.BuildHouseAction = TXMActionBase.CopyAction(BuildHouseAction);
            player.BuildTradeHouseAction = TXMActionBase.CopyAction(BuildTradeHouseAction);
            player.BuildTempleAction = TXMActionBase.CopyAction(BuildTempleAction);
            player.BuildCastleAction = TXMActionBase.CopyAction(BuildCastleAction);
            player.BuildSanctuaryAction = TXMActionBase.CopyAction(BuildSanctuaryAction);

            if (player.ActionTypeTriggers == null)
            {
                player.ActionTypeTriggers = new Dictionary<ActionType, List<TXMActionBase>>();
            }
            else
            {
                // Clearing first removes keys the source lacks; each source key then gets a new
                // list rather than reusing the target's old one for that key.
                player.ActionTypeTriggers.Clear();
            }
            foreach (var act in ActionTypeTriggers)
            {
                player.ActionTypeTriggers[act.Key] = new List<TXMActionBase>();
                foreach (var v in act.Value)
                {
                    player.ActionTypeTriggers[act.Key].Add(TXMActionBase.CopyAction(v));
                }
            }

            player.CityPowerCost = CityPowerCost;
            player.ClaimedMiracles = new List<int>(ClaimedMiracles);
            if (player.OwnedFields == null)
            {
                player.OwnedFields = new List<int>(OwnedFields);
            }
            else
            {
                player.OwnedFields.Clear();
                player.OwnedFields.AddRange(OwnedFields);
            }

            if (player.OpenFieldsInRange == null)
            {
                player.OpenFieldsInRange = new List<int>(OpenFieldsInRange);
            }
            else
            {
                player.OpenFieldsInRange.Clear();
                player.OpenFieldsInRange.AddRange(OpenFieldsInRange);
            }

            if (player.FieldsInTeleportRange == null)
            {
                player.FieldsInTeleportRange = new List<int>(FieldsInTeleportRange);
            }
            else
            {
                player.FieldsInTeleportRange.Clear();
                player.FieldsInTeleportRange.AddRange(FieldsInTeleportRange);
            }

            if (player.AdditionalIncomeActions == null)
            {
                player.AdditionalIncomeActions = new List<Actions.EarnRessourceAction>();
            }
            else
            {
                player.AdditionalIncomeActions.Clear();
            }
            foreach (var act in AdditionalIncomeActions)
            {
                player.AdditionalIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }

            // These five are the source's own list instances, so adding or removing an income
            // action on either player changes both.
            player.HouseIncomeActions = HouseIncomeActions;
            player.TradeHouseIncomeActions = TradeHouseIncomeActions;
            player.CastleIncomeActions = CastleIncomeActions;
            player.TempleIncomeActions = TempleIncomeActions;
            player.SanctuaryIncomeActions = SanctuaryIncomeActions;
            player.CurrentRoundScrollIndex = CurrentRoundScrollIndex;

            if (player.FactionActions == null)
            {
                player.FactionActions = new List<TXMActionBase>();
            }
            else
            {
                player.FactionActions.Clear();
            }
            foreach (TXMActionBase act in FactionActions)
            {
                player.FactionActions.Add(TXMActionBase.CopyAction(act));
            }

            if (player.SpecialAbilities == null)
            {
                player.SpecialAbilities = new List<SpecialAbility>(SpecialAbilities);
            }
            else
            {
                player.SpecialAbilities.Clear();
                player.SpecialAbilities.AddRange(SpecialAbilities);
            }

            if (player.AdditionalActions == null)
            {
                player.AdditionalActions = new List<TXMActionBase>();
            }
            else
            {
                player.AdditionalActions.Clear();
            }
            foreach (var act in AdditionalActions)
            {
                player.AdditionalActions.Add(TXMActionBase.CopyAction(act));
            }

            player.HasPassed = HasPassed;

            player.ScoreDetail = ScoreDetail;

            player.RejectPowerFromShapeshifters = RejectPowerFromShapeshifters;
            player.RejectPowerFromCultist = RejectPowerFromCultist;
            player.RejectFire10 = RejectFire10;
            player.RejectAir10 = RejectAir10;
            player.RejectEarth10 = RejectEarth10;
            player.RejectWater10 = RejectWater10;

            player.ScoreSacrificeForPower = ScoreSacrificeForPower;
        }

        /// <summary>
        /// Builds a new player from value: Ressources and every list are newly allocated, with
        /// actions passed through CopyAction. value must have all collections non-null and
        /// Ressources at least NUM_RESOURCE_TYPES long. TakeTurnAfterSyphon and DroppedOut are not
        /// copied and start false.
        /// </summary>
        public Player(Player value)
        {
            Id = value.Id;
            Name = value.Name;
            Score = value.Score;
            ImageUrl = value.ImageUrl;
            Stats = value.Stats;
            IsAI = value.IsAI;

            Homefield = value.Homefield;
            Faction = value.Faction;
            // Always allocated here, unlike ValueCopy, which overwrites the target's existing
            // array.
            Ressources = new int[(int)RessourceType.NUM_RESOURCE_TYPES];
            for (int i = 0; i < (int)RessourceType.NUM_RESOURCE_TYPES; i++)
            {
                Ressources[i] = value.Ressources[i];
            }
            MinBoat = value.MinBoat;
            MaxBoat = value.MaxBoat;
            CurrentBoat = value.CurrentBoat;
            TeleportRange = value.TeleportRange;
            TeleportCost = value.TeleportCost;
            ShovelWorkerCost = value.ShovelWorkerCost;
            MinShovelWorkerCost = value.MinShovelWorkerCost;
            MaxShovelWorkerCost = value.MaxShovelWorkerCost;

            UpgradeShovelAction = TXMActionBase.CopyAction(value.UpgradeShovelAction);
            UpgradeBoatActions = new List<TXMActionBase>();
            foreach (TXMActionBase act in value.UpgradeBoatActions)
            {
                UpgradeBoatActions.Add(TXMActionBase.CopyAction(act));
            }
            TerraformAction = TXMActionBase.CopyAction(value.TerraformAction);
            BuildHouseAction = TXMActionBase.CopyAction(value.BuildHouseAction);
            BuildTradeHouseAction = TXMActionBase.CopyAction(value.BuildTradeHouseAction);
            BuildTempleAction = TXMActionBase.CopyAction(value.BuildTempleAction);
            BuildCastleAction = TXMActionBase.CopyAction(value.BuildCastleAction);
            BuildSanctuaryAction = TXMActionBase.CopyAction(value.BuildSanctuaryAction);

            // Rebuilt key by key, as in ValueCopy.
            ActionTypeTriggers = new Dictionary<ActionType, List<TXMActionBase>>();
            foreach(var act in value.ActionTypeTriggers)
            {
                ActionTypeTriggers[act.Key] = new List<TXMActionBase>();
                foreach (var v in act.Value)
                {
                    ActionTypeTriggers[act.Key].Add(TXMActionBase.CopyAction(v));
                }
            }

            CityPowerCost = value.CityPowerCost;
            ClaimedMiracles = new List<int>(value.ClaimedMiracles);
            //clone objects

            OwnedFields = new List<int>(value.OwnedFields);
            OpenFieldsInRange = new List<int>(value.OpenFieldsInRange);
            FieldsInTeleportRange = new List<int>(value.FieldsInTeleportRange);
            AdditionalIncomeActions = new List<Actions.EarnRessourceAction>();
            foreach (var act in value.AdditionalIncomeActions)
            {
                AdditionalIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }

            // Unlike ValueCopy, the building income lists are rebuilt here with copied actions, so
            // this player does not share them with value.
            HouseIncomeActions = new List<Actions.EarnRessourceAction>();
            foreach (var act in value.HouseIncomeActions)
            {
                HouseIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }

            TradeHouseIncomeActions = new List<Actions.EarnRessourceAction>();
            foreach (var act in value.TradeHouseIncomeActions)
            {
                TradeHouseIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }

            CastleIncomeActions = new List<Actions.EarnRessourceAction>();
            foreach (var act in value.CastleIncomeActions)
            {
                CastleIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }

            TempleIncomeActions = new List<Actions.EarnRessourceAction>();
            foreach (var act in value.TempleIncomeActions)
            {
                TempleIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }

            SanctuaryIncomeActions = new List<Actions.EarnRessourceAction>();
            foreach (var act in value.SanctuaryIncomeActions)
            {
                SanctuaryIncomeActions.Add((Actions.EarnRessourceAction)TXMActionBase.CopyAction(act));
            }
            CurrentRoundScrollIndex = value.CurrentRoundScrollIndex;

            FactionActions = new List<TXMActionBase>();
            foreach (TXMActionBase act in value.FactionActions)
            {
                FactionActions.Add(TXMActionBase.CopyAction(act));
            }
            SpecialAbilities = new List<SpecialAbility>(value.SpecialAbilities);
            AdditionalActions = new List<TXMActionBase>();
            foreach (var act in value.AdditionalActions)
            {
                AdditionalActions.Add(TXMActionBase.CopyAction(act));
            }
            HasPassed = value.HasPassed;

            ScoreDetail = value.ScoreDetail;

            RejectPowerFromShapeshifters = value.RejectPowerFromShapeshifters;
            RejectPowerFromCultist = value.RejectPowerFromCultist;
            RejectFire10 = value.RejectFire10;
            RejectAir10 = value.RejectAir10;
            RejectEarth10 = value.RejectEarth10;
            RejectWater10 = value.RejectWater10;

            ScoreSacrificeForPower = value.ScoreSacrificeForPower;
        }

        /// <summary>
        /// Returns the Stats object itself typed as IGameStatistics; the result is null if Stats
        /// was never set.
        /// </summary>
        public IGameStatistics BaseStatistics()
        {
            return Stats;
        }

        #region IPlayerBase<Player> Members

        /// <summary>
        /// Not set by any constructor or by ValueCopy, so it is false on every new instance and
        /// copies do not carry it over.
        /// </summary>
        public bool DroppedOut { get; set; }

        #endregion
    }
}
