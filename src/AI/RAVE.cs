/*
 * Keeps, for each of five player slots and each master action index, a running mean of results,
 * the number of results and a flag for whether the action has been updated since the last
 * clearUpdated. The columns follow MasterAction's index space, and the constructor also refills
 * the caller's bridge dictionary so that MasterPlaceBridge can be used.
 */
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.AI
{
  public class RAVE
  {
    public int[,] raveActionCount;
    public float[,] raveActionValues;
    public bool[,] raveActionUpdated;

    public RAVE(Game game, Dictionary<int, int> bridgeIndexDict)
    {
      raveActionCount = new int[5, (int)MasterAction.MasterActionNum.NUM_MASTER_ACTIONS];
      raveActionValues = new float[5, (int)MasterAction.MasterActionNum.NUM_MASTER_ACTIONS];
      raveActionUpdated = new bool[5, (int)MasterAction.MasterActionNum.NUM_MASTER_ACTIONS];
      MasterAction.initializeBridgeIndexDict(game, bridgeIndexDict);
    }

    public void clearUpdated()
    {
      for (int i = 0; i < raveActionUpdated.GetLength(0); i++)
      {
        for (int j = 0; j < raveActionUpdated.GetLength(1); j++)
        {
          raveActionUpdated[i, j] = false;
        }
      }
    }

    public void updateRave(int player, int masterAction, float result)
    {
      // Incremental mean: a value of 0.5 over 3 results plus a result of 1 gives (1.5 + 1) / 4 =
      // 0.625.
      raveActionValues[player, masterAction] = (raveActionValues[player, masterAction] * raveActionCount[player, masterAction] + result) / (raveActionCount[player, masterAction] + 1);
      raveActionCount[player, masterAction]++;
      raveActionUpdated[player, masterAction] = true;
    }

    public void printAllRaveStatistics()
    {
      int stopper1 = 3;
      int stopper2 = (int)MasterAction.MasterActionNum.NUM_MASTER_ACTIONS;
      for (int i = 0; i < stopper1; i++)
      {
        for (int j = 0; j < stopper2; j++)
        {
        }
      }
    }

    /// <summary>
    /// Shrinks the counts, truncating toward zero, while keeping the means, so later results move
    /// the mean more; with factor 0.5, a count of 3 becomes 1.
    /// </summary>
    public void reduceRaveCountsByFactor(double factor)
    {
      for (int i = 0; i < raveActionCount.GetLength(0); i++)
      {
        for (int j = 0; j < raveActionCount.GetLength(1); j++)
        {
          raveActionCount[i, j] = (int)(raveActionCount[i, j] * factor);
        }
      }
    }
  }
}
