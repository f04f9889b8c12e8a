/*
 * Holds a miracle with its usage amount, actions and owner Guids, and copies these into a new
 * instance through the copy constructor or into an existing one through ValueCopy, passing every
 * action through TXMActionBase.CopyAction.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model.Actions;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class Miracle
    {
        public Int32 Id { get; set; }

        public Miracle() { }

        public Miracle(Miracle miracle)
        {
            Id = miracle.Id;
            UsageAmount = miracle.UsageAmount;
            Actions = new List<TXMActionBase>();
            foreach (TXMActionBase action in miracle.Actions)
            {
                Actions.Add(TXMActionBase.CopyAction(action));
            }
            Owners = new List<Guid>(miracle.Owners);
        }

        /// <summary>
        /// Reuses the target's Actions list when it exists, clearing it first; the source Actions
        /// and Owners must both be non-null, or the loop and the list constructor throw.
        /// </summary>
        public void ValueCopy(Miracle miracle)
        {
            miracle.Id = Id;
            miracle.UsageAmount = UsageAmount;
            if (miracle.Actions == null)
            {
                miracle.Actions = new List<TXMActionBase>();
            }
            else
            {
                miracle.Actions.Clear();
            }
            foreach (TXMActionBase action in Actions)
            {
                miracle.Actions.Add(TXMActionBase.CopyAction(action));
            }

            if (miracle.Owners == null)
            {
                miracle.Owners = new List<Guid>(Owners);
            }
            else
            {
                miracle.Owners = new List<Guid>();
                miracle.Owners.AddRange(Owners);
            }
        }

        public Int32 UsageAmount;
        public List<TXMActionBase> Actions;
        public List<Guid> Owners;
    }
}
