/*
 * Defines a serializable action tagged ScoreForRessource that holds a resource type, a required
 * amount, a score to gain and an InvertedAmount flag.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class ScoreForRessourceAction : TXMActionBase
    {
        public ScoreForRessourceAction ()
        {
            Type = ActionType.ScoreForRessource;
        }

        public RessourceType RessourceType { get; set; }

        public int RequiredAmout { get; set; }

        public int GainedScore { get; set; }

        public bool InvertedAmount { get; set; }

        /// <summary>
        /// All four properties are value-copied, including the flag; an action of another type
        /// throws InvalidCastException at the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            ScoreForRessourceAction source = (ScoreForRessourceAction)action;
            return new ScoreForRessourceAction
            {
                RessourceType = source.RessourceType,
                RequiredAmout = source.RequiredAmout,
                GainedScore = source.GainedScore,
                InvertedAmount = source.InvertedAmount,
            };
        }
    }
}
