/*
 * Defines a serializable action tagged IncreaseTeleportRange that carries an integer
 * RangeIncrease.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class IncreaseTeleportRangeAction : TXMActionBase
    {
        public IncreaseTeleportRangeAction()
        {
            Type = ActionType.IncreaseTeleportRange;
        }

        public int RangeIncrease { get; set; }


        /// <summary>
        /// Only RangeIncrease is carried over to the new instance; an action of another type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            IncreaseTeleportRangeAction source = (IncreaseTeleportRangeAction)action;
            return new IncreaseTeleportRangeAction
            {
                RangeIncrease = source.RangeIncrease,
            };
        }
    }
}
