/*
 * Holds a city bonus with its remaining bonus count, action list and owner Guids, and copies these
 * into a new instance or into an existing one, passing every action through
 * TXMActionBase.CopyAction.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class CityBonus
    {
        public CityBonus()
        {
        }

        /// <summary>
        /// Overwrites the target in place: its existing Actions and Owners lists are cleared and
        /// refilled rather than replaced, so other references to those list objects see the new
        /// contents. The source lists must be non-null.
        /// </summary>
        public void ValueCopy(CityBonus city)
        {
            city.Id = Id;
            city.BonusLeft = BonusLeft;
            if (city.Actions == null)
            {
                city.Actions = new List<TXMActionBase>();
            }
            else
            {
                city.Actions.Clear();
            }
            foreach (TXMActionBase action in Actions)
            {
                city.Actions.Add(TXMActionBase.CopyAction(action));
            }

            if (city.Owners == null)
            {
                city.Owners = new List<Guid>(Owners);
            }
            else
            {
                city.Owners.Clear();
                city.Owners.AddRange(Owners);
            }
        }

        public CityBonus(CityBonus value)
        {
            Id = value.Id;
            BonusLeft = value.BonusLeft;
            Actions = new List<TXMActionBase>();
            foreach (TXMActionBase action in value.Actions)
            {
                Actions.Add(TXMActionBase.CopyAction(action));
            }
            Owners = new List<Guid>(value.Owners);
        }

        public Int32 Id;
        public Int32 BonusLeft;
        public List<TXMActionBase> Actions;
        public List<Guid> Owners;
    }
}
