/*
 * Declares a serializable precondition tagged MinRessources that holds a map of resource minimums,
 * which starts null, and a DisallowPower flag.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Preconditions
{
    [Serializable]
    public class MinRessourcesPrecondition : PreconditionBase
    {
        public MinRessourcesPrecondition()
        {
            Type = PreconditionType.MinRessources;
        }

        public Dictionary<RessourceType, int> MinRessources { get; set; }

        public bool DisallowPower { get; set; }
    }
}
