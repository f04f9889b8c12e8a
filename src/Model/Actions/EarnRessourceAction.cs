/*
 * Action that carries resource amounts in RessourceDict, plus a MergedResourceDict, an
 * IncomeSource and a flag. Copy rebuilds both dictionaries as new instances. SameData adds a
 * key-by-key RessourceDict check to the base comparison, and the other three members are not
 * compared.
 */
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.Model.Actions
{
    [System.Serializable]
    public class EarnRessourceAction : TXMActionBase
    {
	    public EarnRessourceAction() : base()
	    {
		    Type		        = global::garvoVo.Logic.TXM.Model.ActionType.EarnRessource;

		    // Only MergedResourceDict starts as an empty dictionary; RessourceDict stays null
		    // until a caller assigns it.
		    MergedResourceDict = new System.Collections.Generic.Dictionary<global::garvoVo.Logic.TXM.Model.RessourceType, int>();
	    }

	    public System.Collections.Generic.Dictionary<global::garvoVo.Logic.TXM.Model.RessourceType, int> RessourceDict         { get; set; } = null;			

	    public System.Collections.Generic.Dictionary<global::garvoVo.Logic.TXM.Model.RessourceType, int> MergedResourceDict    { get; set; } = null;

	    public IncomeSource IncomeSource {  get; set; }

        public bool         ForceRiverwalkerPriest { get; set; } = false;

        public static TXMActionBase Copy(TXMActionBase action)
	    {
		    var ea	= (EarnRessourceAction)action;
		    var copy	= new EarnRessourceAction();

		    // Copy and SameData read RessourceDict without a null check, so it must be set before
		    // either runs.
		    copy.RessourceDict = new System.Collections.Generic.Dictionary<global::garvoVo.Logic.TXM.Model.RessourceType, int>();
		    foreach (var kvp in ea.RessourceDict)
		    {
			    copy.RessourceDict[kvp.Key] = kvp.Value;
		    }

		    copy.MergedResourceDict = new System.Collections.Generic.Dictionary<global::garvoVo.Logic.TXM.Model.RessourceType, int>();
		    foreach (var kvp in ea.MergedResourceDict)
		    {
			    copy.MergedResourceDict[kvp.Key] = kvp.Value;
		    }

		    copy.IncomeSource = ea.IncomeSource;

            copy.ForceRiverwalkerPriest = ea.ForceRiverwalkerPriest;

		    return copy;
	    }

        public override bool SameData(object obj)
        {
	        if (!base.SameData(obj))
		        return false;

	        var ea = (EarnRessourceAction)(obj);

	        // Equal counts let the loop check just one direction. For example, {A:2} against {A:3}
	        // fails at the value check, and {A:2} against {B:2} fails at ContainsKey.
	        if (RessourceDict.Count != ea.RessourceDict.Count)
		        return false;

	        foreach (var kvp in RessourceDict)
	        {
		        if (!ea.RessourceDict.ContainsKey(kvp.Key))
			        return false;

		        if(ea.RessourceDict[kvp.Key] != kvp.Value)
			        return false;
	        }

	        return true;
        }
    }
}
