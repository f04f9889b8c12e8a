/*
 * Declares a serializable precondition tagged MaxRessources that holds a map of resource caps,
 * which starts null.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class MaxRessourcesPrecondition : PreconditionBase
    {
        public MaxRessourcesPrecondition()
        {
            Type = PreconditionType.MaxRessources;
        }

        public Dictionary<RessourceType, int> MaxRessources { get; set; }
    }
}
