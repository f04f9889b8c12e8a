/*
 * Action aimed at a TargetColor, with a shovel cost, free shovels, an EndOfRound flag and two
 * optional extra-cost dictionaries. Copy sets the scalar fields in one initializer and rebuilds
 * each dictionary separately.
 */
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class TerraformToColorAction : TXMActionBase
    {
        public TerraformToColorAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.TerraformToColor;
        }

        public FieldColor TargetColor { get; set; }

        public int        ShovelCost { get; set; }

        public int        FreeShovels { get; set; }

        public bool       EndOfRound { get; set; }

        /// <summary>
        /// The constructor creates neither extra-cost dictionary, so both are null until assigned,
        /// and Copy keeps a null as null.
        /// </summary>
        public System.Collections.Generic.Dictionary<RessourceType, int> AdditionalUnownedCost { get; set; }

        public System.Collections.Generic.Dictionary<RessourceType, int> AdditionalOwnedCost { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var ta = (TerraformToColorAction)action;

            var copy = new TerraformToColorAction() { TargetColor = ta.TargetColor, ShovelCost = ta.ShovelCost, FreeShovels = ta.FreeShovels, EndOfRound = ta.EndOfRound };
            // A non-null dictionary is rebuilt entry by entry into a new instance, so changing a
            // cost on the copy does not change the source action's dictionary.
            if (ta.AdditionalUnownedCost != null)
            {
                copy.AdditionalUnownedCost = new System.Collections.Generic.Dictionary<RessourceType, int>();

                foreach (var kvp in ta.AdditionalUnownedCost)
                    copy.AdditionalUnownedCost[kvp.Key] = kvp.Value;
            }

            if (ta.AdditionalOwnedCost != null)
            {
                copy.AdditionalOwnedCost = new System.Collections.Generic.Dictionary<RessourceType, int>();

                foreach (var kvp in ta.AdditionalOwnedCost)
                    copy.AdditionalOwnedCost[kvp.Key] = kvp.Value;
            }

            return copy;
        }
    }
}
