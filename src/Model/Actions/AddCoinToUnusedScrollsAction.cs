/*
 * Defines a serializable action tagged AddCoinToUnusedScrolls with no data of its own; its Copy
 * ignores the argument and returns a fresh instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class AddCoinToUnusedScrollsAction : TXMActionBase
    {
        public AddCoinToUnusedScrollsAction ()
        {
            Type = ActionType.AddCoinToUnusedScrolls;
        }

        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new AddCoinToUnusedScrollsAction
            {
            };
        }
    }
}
