/*
 * Records which player Guid occupies a priest slot and how much cult it earned, with a copy
 * constructor and an in-place ValueCopy into an existing slot.
 */
using System;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class PriestSlot
    {
        public PriestSlot()
        {
        }

        public PriestSlot(PriestSlot priestSlot)
        {
            Owner = new Guid(priestSlot.Owner.ToString());
            CultEarned = priestSlot.CultEarned;
        }

        public Guid Owner { get; set; }

        public Int32 CultEarned { get; set; }

        public void ValueCopy(PriestSlot slot)
        {
            slot.Owner = Owner;
            slot.CultEarned = CultEarned;
        }
    }
}
