/*
 * Action that holds an EarnRessourceAction as IncomeAction. Its Copy passes that inner action
 * through CopyAction, so the copy gets its own instance.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class AddIncomeActionAction : TXMActionBase
    {
        public AddIncomeActionAction() : base()
        {
            Type                = global::garvoVo.Logic.TXM.Model.ActionType.AddIncomeAction;
        }

        public EarnRessourceAction IncomeAction { get; set; }

        public static TXMActionBase Copy(TXMActionBase action)
        {
            var aa = (AddIncomeActionAction)action;

            // A null IncomeAction stays null, because CopyAction returns null for it.
            return new AddIncomeActionAction() {  IncomeAction = (EarnRessourceAction)CopyAction(aa.IncomeAction) };
        }
    }
}
