/*
 * Defines a serializable action tagged UpdateMap with one CheckChangedPlayer flag.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class UpdateMapAction : TXMActionBase
    {
        public bool CheckChangedPlayer { get; set; }

        public UpdateMapAction ()
        {
            Type = ActionType.UpdateMap;
        }

        /// <summary>
        /// Only the CheckChangedPlayer flag is carried over; the cast throws InvalidCastException
        /// when given another action type.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            UpdateMapAction source = (UpdateMapAction)action;
            return new UpdateMapAction
            {
                CheckChangedPlayer = source.CheckChangedPlayer,
            };
        }
    }
}
