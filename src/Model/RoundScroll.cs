/*
 * Models a round scroll: its income, regular and pass action lists, boat bonus, bonus coins, id,
 * type and current and previous owner. The copy constructor builds a fresh instance from another
 * scroll, while ValueCopy overwrites an existing one and reuses its lists when present; both pass
 * every action through TXMActionBase.CopyAction.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class RoundScroll
    {
        public RoundScroll() { }

        /// <summary>
        /// All three source lists must be non-null, since each is enumerated without a check.
        /// </summary>
        public RoundScroll(RoundScroll scroll)
        {
            IncomeActions = new List<EarnRessourceAction>();
            foreach (EarnRessourceAction income in scroll.IncomeActions)
            {
                // The cast back to EarnRessourceAction throws InvalidCastException unless
                // CopyAction returns that type for an income action.
                IncomeActions.Add((EarnRessourceAction)TXMActionBase.CopyAction(income));
            }
            Actions = new List<TXMActionBase>();
            foreach (TXMActionBase action in scroll.Actions)
            {
                Actions.Add(TXMActionBase.CopyAction(action));
            }
            PassActions = new List<TXMActionBase>();
            foreach (TXMActionBase action in scroll.PassActions)
            {
                PassActions.Add(TXMActionBase.CopyAction(action));
            }

            BoatBonus = scroll.BoatBonus;
            // Converting the Guid to text and back yields an equal Guid; PreviousOwner below is
            // assigned directly, which gives the same value because Guid is a struct.
            CurrentOwner = new Guid(scroll.CurrentOwner.ToString());
            PreviousOwner = scroll.PreviousOwner;
            BonusCoins = scroll.BonusCoins;
            Id = scroll.Id;
            Type = scroll.Type;
        }

        public List<EarnRessourceAction> IncomeActions { get; set; }

        public List<TXMActionBase> Actions { get; set; }

        public List<TXMActionBase> PassActions { get; set; }

        public Int32 BoatBonus { get; set; }

        public Guid CurrentOwner { get; set; }

        public Guid PreviousOwner { get; set; }

        public Int32 BonusCoins { get; set; }

        public Int32 Id { get; set; }

        public Int32 Type { get; set; }

        /// <summary>
        /// Each target list is cleared and refilled when it exists, so callers holding a reference
        /// to it see the copied contents; a null list is replaced by a new one.
        /// </summary>
        public void ValueCopy(RoundScroll scroll)
        {
            if (scroll.IncomeActions == null)
            {
                scroll.IncomeActions = new List<EarnRessourceAction>();
            }
            else
            {
                scroll.IncomeActions.Clear();
            }
            foreach (EarnRessourceAction income in IncomeActions)
            {
                scroll.IncomeActions.Add((EarnRessourceAction)TXMActionBase.CopyAction(income));
            }
            if (scroll.Actions == null)
            {
                scroll.Actions = new List<TXMActionBase>();
            }
            else
            {
                scroll.Actions.Clear();
            }
            foreach (TXMActionBase action in Actions)
            {
                scroll.Actions.Add(TXMActionBase.CopyAction(action));
            }
            if (scroll.PassActions == null)
            {
                scroll.PassActions = new List<TXMActionBase>();
            }
            else
            {
                scroll.PassActions.Clear();
            }
            foreach (TXMActionBase action in PassActions)
            {
                scroll.PassActions.Add(TXMActionBase.CopyAction(action));
            }

            scroll.BoatBonus = BoatBonus;
            scroll.CurrentOwner = new Guid(CurrentOwner.ToString());
            scroll.PreviousOwner = PreviousOwner;
            scroll.BonusCoins = BonusCoins;
            scroll.Id = Id;
            scroll.Type = Type;
        }
    }
}
