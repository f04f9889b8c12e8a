/*
 * Declares a serializable precondition tagged FieldColorInReach that names the required field
 * color.
 */
using System;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class FieldColorInReachPrecondition : PreconditionBase
    {
        public FieldColor Color { get; set; }

        public FieldColorInReachPrecondition()
        {
            Type = PreconditionType.FieldColorInReach;
        }
    }
}
