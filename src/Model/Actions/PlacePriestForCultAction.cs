/*
 * Defines a serializable action tagged PlacePriestForCult with no data; Copy ignores its argument
 * and returns a new instance.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class PlacePriestForCultAction : TXMActionBase
    {
        public PlacePriestForCultAction ()
        {
            Type = ActionType.PlacePriestForCult;
        }

        public static TXMActionBase Copy (TXMActionBase action)
        {
            return new PlacePriestForCultAction
            {
            };
        }
    }
}
