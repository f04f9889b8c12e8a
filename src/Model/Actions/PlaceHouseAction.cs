/*
 * Action that targets one field by TargetFieldId. Copy carries over that id only, and CopyAction
 * adds the shared base state, follow-ups included, once Copy returns.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class PlaceHouseAction : TXMActionBase
    {
        public PlaceHouseAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.PlaceHouse;
        }

        public int TargetFieldId { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var ph = (PlaceHouseAction)action;

            return new PlaceHouseAction() { TargetFieldId = ph.TargetFieldId };
        }
    }
}
