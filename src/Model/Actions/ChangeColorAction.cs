/*
 * Defines a serializable action tagged ChangeColor with no data; Copy ignores its argument and
 * returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ChangeColorAction : TXMActionBase
    {
        public ChangeColorAction()
        {
            Type = ActionType.ChangeColor;
        }


        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new ChangeColorAction
            {
            };
        }
    }
}
