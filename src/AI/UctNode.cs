/*
 * Node of a Monte Carlo search tree whose legal moves sit in parallel lists: masterActionList
 * holds integer move ids, and one typed list, picked by legalReturnType, holds the matching game
 * values. Children are created lazily and only in list order, so sons[i] always belongs to list
 * index i. Unexpanded moves can be swapped forward before creation, by best RAVE value or best
 * PUCT score, which keeps that alignment. A caller must set legalReturnType and call a create*List
 * method before selection, and must call addPriorProbabilities to switch a node to PUCT; playout
 * results are then backed up through updateValueTimes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;


namespace garvoVo.Logic.TXM.AI
{
    public class UctNode
    {
        /// <summary>
        /// Tells which typed list holds a node's legal moves (legalReturnType) and which FromFather
        /// field a child received (fatherReturnType); NONE makes addSon and deleteSonWithMove
        /// throw.
        /// </summary>
        public enum MoveReturnType
        {
            NONE,
            ACTION,
            INT,
            COLOR,
            BOOL,
            RESOURCE,
            INT2,
            FACTION
        }

        /// <summary>
        /// Only the FromFather field that matches fatherReturnType is filled by addSon; the others
        /// keep their defaults.
        /// </summary>
        public UctNode father { get; set; }
        public List<UctNode> sons = new List<UctNode>();
        public MoveReturnType fatherReturnType;
        public TXMActionBase      actionFromFather;
        public int                  intFromFather;
        public FieldColor        colorFromFather;
        public bool                 boolFromFather;
        public RessourceType  resourceTypeFromFather;
        public KeyValuePair<int, int>    int2FromFather;
        public FactionType   factionTypeFromFather;
        /// <summary>
        /// Integer id of the move that led here; it is the RAVE column index and is what UctTree
        /// compares when picking or keeping moves.
        /// </summary>
        public int        masterActionFromFather;
        /// <summary>
        /// Never set in this class apart from the constructor's NONE, so the caller assigns it
        /// before children are added.
        /// </summary>
        public MoveReturnType legalReturnType;
        public List<TXMActionBase> actionList;
        public List<int> intList;
        public List<FieldColor> colorList;
        public List<bool> boolList;
        public List<RessourceType> resourceTypeList;
        public List<KeyValuePair<int, int>> int2List;
        public List<FactionType> factionTypeList;
        /// <summary>
        /// Its Count defines numLegalMoves; the typed list for legalReturnType, and
        /// priorProbabilities when used, must keep the same length and order.
        /// </summary>
        public List<int> masterActionList;

        /// <summary>
        /// Used as -INF, the starting bound of every max search below.
        /// </summary>
        public static readonly float INF = 1000000;
        private readonly float DEFAULT_AVG_SCORE; //0.5 is right for traditional UCT

        public int timesVisited { get; set; }
        /// <summary>
        /// Unvisited nodes report DEFAULT_AVG_SCORE whatever was stored; the first updateValueTimes
        /// call overwrites the stored value, since the old average is weighted by zero visits.
        /// </summary>
        public float avgValue
        {
            get
            {
                if (timesVisited > 0)
                {
                    return safeAverage;
                }
                else
                {
                    return DEFAULT_AVG_SCORE;
                }
            }
            set { safeAverage = value; }
        }
        private float safeAverage; //Gets the safe average (avoids dividing by zero)
        /// <summary>
        /// Player index to move at this node; -1 until the caller sets it. It is the RAVE row index
        /// and is what whoPickedMove reads from the father.
        /// </summary>
        public int toPlay { get; set; }

        //PUCT stuff:
        public List<float> priorProbabilities;
        public bool usePriorProb;
        /// <summary>
        /// Fixed at 5 entries, so updateAllAvgRelativeScores needs score arrays of at most 5
        /// values.
        /// </summary>
        public float[] allAvgRelativeScores;

        /// <summary>
        /// The new node inherits its father's legalReturnType as fatherReturnType; its own move
        /// lists stay null until a create*List call.
        /// </summary>
        public UctNode(UctNode parent)
        {
            father = parent;
            if (parent == null) avgValue = 0;
            else avgValue = parent.avgValue;
            timesVisited = 0;
            toPlay = -1;
            legalReturnType = MoveReturnType.NONE;
            usePriorProb = false;
            allAvgRelativeScores = new float[5];

            if (parent == null)
            {
                fatherReturnType = MoveReturnType.NONE;
            }
            else
            {
                fatherReturnType = parent.legalReturnType;
            }
        }

        /// <summary>
        /// Needs masterActionList to have been set, so isTerminal, isBranch and selection all
        /// depend on a prior create*List call.
        /// </summary>
        public int numLegalMoves()
        {
            return masterActionList.Count;
        }

        /// <summary>
        /// Depth first, walking from the last son backwards so removals don't shift unvisited
        /// indexes; move lists of this node are left intact.
        /// </summary>
        public void deleteAllSons() //Recursive. Leaves don't have children
        {
            for (int i = sons.Count - 1; i >= 0; --i)
            {
                sons[i].deleteAllSons();
                sons.Remove(sons[i]);
            }
        }
        /// <summary>
        /// Removes the son and every parallel entry at the same index so the list alignment holds;
        /// the son at that index must already exist.
        /// </summary>
        public void deleteSonWithMove(int master)
        {
            int index = masterActionList.IndexOf(master);
            if (index < 0)
            {
                //Sanity check: move wasn't found
                throw new Exception("Can't find move");
            }

            sons[index].deleteAllSons();
            sons.RemoveAt(index);
            masterActionList.RemoveAt(index);
            if (usePriorProb) priorProbabilities.RemoveAt(index);
            switch (legalReturnType)
            {
                case MoveReturnType.ACTION:
                    actionList.RemoveAt(index);
                    break;
                case MoveReturnType.INT:
                    intList.RemoveAt(index);
                    break;
                case MoveReturnType.COLOR:
                    colorList.RemoveAt(index);
                    break;
                case MoveReturnType.BOOL:
                    boolList.RemoveAt(index);
                    break;
                case MoveReturnType.RESOURCE:
                    resourceTypeList.RemoveAt(index);
                    break;
                case MoveReturnType.INT2:
                    int2List.RemoveAt(index);
                    break;
                case MoveReturnType.FACTION:
                    factionTypeList.RemoveAt(index);
                    break;
                default:
                    throw new Exception("Unknown type");
            }
        }

        //Assumes it will be called in order of undecided move (index in table)
        private void addSon()
        {
            // No-op once every legal move has a son. Example: with 3 legal moves and 1 son, the
            // new son takes index 1 and gets masterActionList[1] and the typed value at 1.
            if (sons.Count == numLegalMoves()) return;
            int index = sons.Count;
            sons.Add(createSon());
            sons[index].masterActionFromFather = masterActionList[index];
            switch (legalReturnType)
            {
                case MoveReturnType.ACTION:
                    sons[index]   .actionFromFather = actionList[index];
                    break;
                case MoveReturnType.INT:
                    sons[index]   .intFromFather    = intList[index];
                    break;
                case MoveReturnType.COLOR:
                    sons[index] .colorFromFather    = colorList[index];
                    break;
                case MoveReturnType.BOOL:
                    sons[index]  .boolFromFather    = boolList[index];
                    break;
                case MoveReturnType.RESOURCE:
                    sons[index].resourceTypeFromFather    = resourceTypeList[index];
                    break;
                case MoveReturnType.INT2:
                    sons[index]  .int2FromFather    = int2List[index];
                    break;
                case MoveReturnType.FACTION:
                    sons[index].factionTypeFromFather    = factionTypeList[index];
                    break;
                default:
                    throw new Exception("adding son without a move type");
            }
        }

        private UctNode createSon()
        {
            return new UctNode(this);
        }

        public bool isLeaf()
        {
            return (sons.Count == 0);
        }

        public bool isTerminal() //has no legal moves, so is end of the line
        {
            return numLegalMoves() == 0;
        }

        public bool isBranch() //2+ legal moves, has more potential
        {
            return numLegalMoves() > 1;
        }

        public bool iGoAgain()
        {
            return whoPickedMove() == toPlay;
        }

        /// <summary>
        /// Incremental mean. Example: avg 0.5 after 2 visits, new value 1.0 gives (0.5*2 + 1.0)/3 =
        /// 0.667 and 3 visits.
        /// </summary>
        public void updateValueTimes(float newGameValue)
        {
            avgValue = (avgValue * timesVisited + newGameValue) / (timesVisited + 1);
            timesVisited++;
        }

        /// <summary>
        /// Stores the caller's list references, so later swaps and removals in this node also
        /// change those lists; legalReturnType is not set here.
        /// </summary>
        public void createActionList(List<TXMActionBase> treeMoveList, List<int> treeMasterList)
        {
            actionList = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createColorList(List<FieldColor> treeMoveList, List<int> treeMasterList)
        {
            colorList = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createBoolList(List<bool> treeMoveList, List<int> treeMasterList)
        {
            boolList = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createFactionTypeList(List<FactionType> treeMoveList, List<int> treeMasterList)
        {
            factionTypeList = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createIntList(List<int> treeMoveList, List<int> treeMasterList)
        {
            intList = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createInt2List(List<KeyValuePair<int, int>> treeMoveList, List<int> treeMasterList)
        {
            int2List = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createResourceTypeList(List<RessourceType> treeMoveList, List<int> treeMasterList)
        {
            resourceTypeList = treeMoveList;
            masterActionList = treeMasterList;
        }
        public void createMasterActionList(List<int> treeMoveList, List<int> treeMasterList)
        {
            masterActionList = treeMoveList;
            masterActionList = treeMasterList;
        }

        private UctNode root()
        {
            if (father == null) return this;
            else return father.root();
        }

        #region Tree Search

        /// <summary>
        /// Order of checks: no legal moves returns null, priors route to PUCT, any unexpanded move
        /// is expanded before any existing son is scored, and only a fully expanded node uses UCT
        /// or RAVE-UCT. createdNewNode is only ever set to true here, so the caller must reset it.
        /// </summary>
        public UctNode highestUctSon(float explConst, ref bool createdNewNode, float raveK, RAVE rave, bool useRave)
        {
            if (isTerminal()) return null;
            if (usePriorProb) return highestPuctSon(explConst, ref createdNewNode);
            if (sons.Count < numLegalMoves())
            {
                //Try to add new things to the map first
                if (sons.Count < numLegalMoves() - 1 & useRave)
                {
                    //Do Rave progressive widening (Second to last child doesn't do this, since it will just have 1 child at the end)
                    float maxVal = -INF;
                    int maxIndex = -1;
                    int nextSlot = sons.Count;  //At least as many sons as list positions, since sons can have more than 1 move in a sequence
                    // Scans only unexpanded positions; with equal RAVE values the earliest index
                    // wins because the test is strict.
                    for (int i = nextSlot; i < numLegalMoves(); ++i)
                    {
                        if (rave.raveActionValues[toPlay, masterActionList[i]] > maxVal)
                        {
                            maxVal = rave.raveActionValues[toPlay, masterActionList[i]];
                            maxIndex = i;
                        }
                    }
                    //Move maxIndex to nextSlot:
                    int masterTemp = masterActionList[nextSlot];
                    masterActionList[nextSlot] = masterActionList[maxIndex];
                    masterActionList[maxIndex] = masterTemp;
                    switch (legalReturnType)
                    {
                        case MoveReturnType.ACTION:
                            TXMActionBase actionTemp = actionList[nextSlot];
                            actionList[nextSlot] = actionList[maxIndex];
                            actionList[maxIndex] = actionTemp;
                            break;
                        case MoveReturnType.INT:
                            int intTemp = intList[nextSlot];
                            intList[nextSlot] = intList[maxIndex];
                            intList[maxIndex] = intTemp;
                            break;
                        case MoveReturnType.COLOR:
                            FieldColor colorTemp = colorList[nextSlot];
                            colorList[nextSlot] = colorList[maxIndex];
                            colorList[maxIndex] = colorTemp;
                            break;
                        case MoveReturnType.BOOL:
                            bool boolTemp = boolList[nextSlot];
                            boolList[nextSlot] = boolList[maxIndex];
                            boolList[maxIndex] = boolTemp;
                            break;
                        case MoveReturnType.RESOURCE:
                            RessourceType resourceTypeTemp = resourceTypeList[nextSlot];
                            resourceTypeList[nextSlot] = resourceTypeList[maxIndex];
                            resourceTypeList[maxIndex] = resourceTypeTemp;
                            break;
                        case MoveReturnType.INT2:
                            KeyValuePair<int, int> int2Temp = int2List[nextSlot];
                            int2List[nextSlot] = int2List[maxIndex];
                            int2List[maxIndex] = int2Temp;
                            break;
                        case MoveReturnType.FACTION:
                            FactionType factionTypeTemp = factionTypeList[nextSlot];
                            factionTypeList[nextSlot] = factionTypeList[maxIndex];
                            factionTypeList[maxIndex] = factionTypeTemp;
                            break;
                        default:
                            throw new Exception("unknown return type");
                    }
                }
                addSon();
                createdNewNode = true;
                return sons[sons.Count - 1];
            }

            //UCT stuff
            float uctValue;
            float maxValue = -INF;
            int maxIndex1 = -1;
            // Every legal move has a son at this point; ties keep the lowest index.
            for (int i1 = 0; i1 < numLegalMoves(); ++i1)
            {
                if (useRave) uctValue = sons[i1].getRaveUctValue(explConst, raveK, rave);
                else uctValue = sons[i1].getUctValue(explConst);
                if (uctValue > maxValue)
                {
                    maxIndex1 = i1;
                    maxValue = uctValue;
                }
            }
            return sons[maxIndex1];
        }

        /// <summary>
        /// Scores every legal move. An unexpanded move uses this node's avgValue with zero visits,
        /// which equals the son formula at timesVisited 0, so an unexplored move with a large prior
        /// can win over visited sons.
        /// </summary>
        public UctNode highestPuctSon(float explConst, ref bool createdNewNode)
        {
            //PUCT stuff:
            float uctValue;
            float maxValue = -INF;
            int maxIndex = -1;
            for (int i = 0; i < numLegalMoves(); ++i)
            {
                if (i < sons.Count) uctValue = sons[i].getPuctValue(explConst, priorProbabilities[i]);
                else uctValue = avgValue + priorProbabilities[i] * explConst * (float)Math.Sqrt(timesVisited);
                if (uctValue > maxValue)
                {
                    maxIndex = i;
                    maxValue = uctValue;
                }
            }
            // Stays -1 only when no score beat -INF, for example with NaN scores.
            if (maxIndex == -1)
            {
                throw new Exception("Something's wrong with scores");
            }
            // An unexpanded move won: it and its prior are swapped into slot sons.Count so the new
            // son gets that move and priorProbabilities stays aligned.
            if (maxIndex >= sons.Count)
            {
                if (maxIndex != sons.Count)
                {
                    //Reorganize things:
                    int masterTemp = masterActionList[sons.Count];
                    masterActionList[sons.Count] = masterActionList[maxIndex];
                    masterActionList[maxIndex] = masterTemp;
                    float probTemp = priorProbabilities[sons.Count];
                    priorProbabilities[sons.Count] = priorProbabilities[maxIndex];
                    priorProbabilities[maxIndex] = probTemp;
                    switch (legalReturnType)
                    {
                        case MoveReturnType.ACTION:
                            TXMActionBase actionTemp = actionList[sons.Count];
                            actionList[sons.Count] = actionList[maxIndex];
                            actionList[maxIndex] = actionTemp;
                            break;
                        case MoveReturnType.INT:
                            int intTemp = intList[sons.Count];
                            intList[sons.Count] = intList[maxIndex];
                            intList[maxIndex] = intTemp;
                            break;
                        case MoveReturnType.COLOR:
                            FieldColor colorTemp = colorList[sons.Count];
                            colorList[sons.Count] = colorList[maxIndex];
                            colorList[maxIndex] = colorTemp;
                            break;
                        case MoveReturnType.BOOL:
                            bool boolTemp = boolList[sons.Count];
                            boolList[sons.Count] = boolList[maxIndex];
                            boolList[maxIndex] = boolTemp;
                            break;
                        case MoveReturnType.RESOURCE:
                            RessourceType resourceTypeTemp = resourceTypeList[sons.Count];
                            resourceTypeList[sons.Count] = resourceTypeList[maxIndex];
                            resourceTypeList[maxIndex] = resourceTypeTemp;
                            break;
                        case MoveReturnType.INT2:
                            KeyValuePair<int, int> int2Temp = int2List[sons.Count];
                            int2List[sons.Count] = int2List[maxIndex];
                            int2List[maxIndex] = int2Temp;
                            break;
                        case MoveReturnType.FACTION:
                            FactionType factionTypeTemp = factionTypeList[sons.Count];
                            factionTypeList[sons.Count] = factionTypeList[maxIndex];
                            factionTypeList[maxIndex] = factionTypeTemp;
                            break;
                        default:
                            throw new Exception("unknown return type");
                    }
                }
                addSon();
                createdNewNode = true;
                return sons[sons.Count - 1];
            }
            return sons[maxIndex];
        }

        /// <summary>
        /// Returns -1 for an index outside the legal move range.
        /// </summary>
        public int getLegalMasterAction(int index)
        {
            if (index < 0 || index >= numLegalMoves()) return -1;
            else return masterActionList[index];
        }

        /// <summary>
        /// uct value = avg_reward + Cp * sqrt(2*ln(n_a)/n)
        /// </summary>
        public float getRaveUctValue(float explConst, float raveK, RAVE rave)
        {
            //rave script:
            float beta = (float)(Math.Sqrt(raveK / (3 * timesVisited + raveK)));
            // Beta moves weight from the RAVE value to the node average as visits grow. Example:
            // raveK 1000 and 0 visits give beta 1; at 1000 visits beta = sqrt(1000/4000) = 0.5.
            // The RAVE value is read at the father's player row and this node's move column, so
            // the father must exist.
            return (1 - beta) * avgValue + beta * rave.raveActionValues[father.toPlay, masterActionFromFather] + explConst * (float)Math.Sqrt(Math.Log(father.timesVisited) / timesVisited);
        }
        /// <summary>
        /// uct value = avg_reward + Cp * sqrt(2*ln(n_a)/n)
        /// </summary>
        public float getUctValue(float explConst)
        {
            // Example: explConst 1, father 100 visits, son 10 visits: sqrt(ln 100 / 10) =
            // sqrt(0.4605) = 0.679 is added to avgValue.
            return avgValue + explConst * (float)Math.Sqrt(Math.Log(father.timesVisited) / timesVisited);
        }
        /// <summary>
        /// Equation 1 and 2 in http://gvgai.net/papers/pdfs/2014ptspuctrave.pdf
        /// </summary>
        public float getPuctValue(float explConst, float priorProb)
        {
            // The division applies to the whole exploration product. Example: prior 0.25,
            // explConst 1.5, father 100 visits, son 4 visits: 0.25*1.5*10/5 = 0.75 added to
            // avgValue.
            return avgValue + priorProb * explConst * (float)Math.Sqrt(father.timesVisited) / (1 + timesVisited);
        }

        /// <summary>
        /// Returns -1 at the root, which has no father.
        /// </summary>
        public int whoPickedMove() //Who's move it would have been given to pick the last action
        {
            if (father == null) return -1;
            else return father.toPlay;
        }
        /// <summary>
        /// Compares the father's player to move with the player who picked the move into the
        /// father; false when this node has no father.
        /// </summary>
        private bool iPickedPriorMove()
        {
            if (father == null) return false;
            return (father.toPlay == father.whoPickedMove());
        }

        /// <summary>
        /// Linear search returning the first matching index, or -1 when the id is absent.
        /// </summary>
        public int whichSonHadMasterMove(int master)
        {
            for (int i = 0; i < masterActionList.Count; ++i)
            {
                if (masterActionList[i] == master)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Copies pp into a new list in the current masterActionList order and switches this node
        /// to PUCT selection; a length mismatch throws.
        /// </summary>
        public void addPriorProbabilities(float[] pp)
        {
            if (pp.Length != masterActionList.Count) throw new Exception("Wrong size");
            usePriorProb = true;
            priorProbabilities = new List<float>();
            foreach (float f in pp) priorProbabilities.Add(f);
        }

        /// <summary>
        /// Each -log(U) is an exponential sample, and normalizing them gives a uniform Dirichlet
        /// sample, which is then mixed into the priors. Example: weight 0.25, prior 0.4, noise 0.1
        /// gives 0.3 + 0.025 = 0.325. Priors that sum to 1 still sum to 1.
        /// </summary>
        public void addNoiseToProbabilities(float weight, CoreClrRandom rand)
        {
            float[] normSample = new float[priorProbabilities.Count];
            float normConst = 0.0f;
            for (int i = 0; i < priorProbabilities.Count; ++i)
            {
                normSample[i] = -(float)Math.Log(rand.NextDouble());
                normConst += normSample[i];
            }
            for (int i = 0; i < priorProbabilities.Count; ++i) normSample[i] /= normConst;

            for (int i = 0; i < priorProbabilities.Count; ++i)
            {
                //new_probabilities = (1 - weight) * priors + weight * normalized_distribution_sample (blended towards the normalized distribution sample)
                priorProbabilities[i] = (1 - weight) * priorProbabilities[i] + weight * normSample[i];
            }
        }

        /// <summary>
        /// Same running mean as updateValueTimes, but timesVisited is not incremented here, so it
        /// must run before updateValueTimes for the same playout or the old average would be
        /// overweighted.
        /// </summary>
        public void updateAllAvgRelativeScores(float[] newScores)
        {
            for (int i = 0; i < newScores.Length; ++i)
            {
                allAvgRelativeScores[i] = (timesVisited * allAvgRelativeScores[i] + newScores[i]) / (timesVisited + 1);
            }
        }

        #endregion Tree Search
    }
}
