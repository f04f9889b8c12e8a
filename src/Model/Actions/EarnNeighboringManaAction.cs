/*
 * Defines a serializable action tagged EarnNeighboringMana that carries a target field id, an
 * AlreadyAccepted flag and an integer UID.
 */
using System;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [Serializable]
    public class EarnNeighboringManaAction : TXMActionBase
    {
        public EarnNeighboringManaAction ()
        {
            Type = ActionType.EarnNeighboringMana;
        }

        public int TargetField { get; set; }

        public bool AlreadyAccepted { get; set; }

        public int UID { get; set; }

        /// <summary>
        /// All three properties are copied, including AlreadyAccepted, so a copy made after
        /// acceptance stays accepted; a wrong input type fails the cast.
        /// </summary>
        public static TXMActionBase Copy (TXMActionBase action)
        {
            EarnNeighboringManaAction source = (EarnNeighboringManaAction)action;
            return new EarnNeighboringManaAction
            {
                TargetField = source.TargetField,
                AlreadyAccepted = source.AlreadyAccepted,
                UID = source.UID,
            };
        }
    }
}
