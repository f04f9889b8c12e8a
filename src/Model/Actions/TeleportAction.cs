/*
 * Defines a serializable action tagged Teleport with no data; Copy ignores its argument and
 * returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class TeleportAction : TXMActionBase
    {
        public TeleportAction()
        {
            Type = ActionType.Teleport;
        }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            return new TeleportAction
            {
            };
        }
    }
}
