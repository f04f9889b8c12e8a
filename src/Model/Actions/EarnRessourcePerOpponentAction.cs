/*
 * Defines a serializable action tagged EarnRessourcePerOpponent that carries a map from resource
 * type to amount.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnRessourcePerOpponentAction : TXMActionBase
    {
        public EarnRessourcePerOpponentAction ()
        {
            Type = ActionType.EarnRessourcePerOpponent;
        }

        public Dictionary<RessourceType, int> RessourceDict { get; set; }

        /// <summary>
        /// Builds a new dictionary from the source's entries, so the two actions never share the
        /// map; a null RessourceDict makes the dictionary constructor throw ArgumentNullException.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnRessourcePerOpponentAction source = (EarnRessourcePerOpponentAction)action;
            return new EarnRessourcePerOpponentAction
            {
                RessourceDict = new Dictionary<RessourceType, int>(source.RessourceDict),
            };
        }
    }
}
