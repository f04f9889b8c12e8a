/*
 * Implements a fully connected feed-forward network of NNCell objects joined by NNWeight objects,
 * with an NNBias at index 0 of the input layer and of every hidden layer. The constructor links
 * each weight to its source and destination cells, shares the weights[layer][from][to] table with
 * the cells' outputWeights and inputWeights, and can load saved values. train runs setInputs and
 * refreshAll, stores target minus output in each output cell's error, calls updateHiddenErrors,
 * then updateWeights. saveWeights and loadWeights exchange the table as comma-separated text in
 * one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Concurrent;
using garvoVo.BaseLogic.Tools;
using System.Threading.Tasks;

namespace garvoVo.Logic.TXM.AI.Neural_Network
{
    public class NeuralNet {
        public readonly static float SCORE_SCALAR = 20.0f;

        /// <summary>
        /// Index 0 is the bias cell; setInputs writes data starting at index 1.
        /// </summary>
        public NNCell[] inputs;
        public NNCell[] outputs;
        /// <summary>
        /// hidden[i] holds nodesPerL[i + 1] cells, with a bias at index 0.
        /// </summary>
        public NNCell[][] hidden;

        /// <summary>
        /// weights[l][from][to] joins cell from in layer l to cell to in layer l + 1, where layer 0
        /// is the inputs and layer hidden.Length + 1 is the outputs; each row is the same array as
        /// that source cell's outputWeights.
        /// </summary>
        public NNWeight[][][] weights;
        /// <summary>
        /// One learning rate per weight layer, copied from learning[0] through
        /// learning[numHiddenLayers].
        /// </summary>
        float[] lRate;

        bool makeParallel;

        /// <summary>
        /// nodesPerL holds numHiddenLayers + 2 sizes, inputs first and outputs last, and the input
        /// and hidden sizes count the bias cell. types is indexed the same way but types[0] is not
        /// read, and learning needs numHiddenLayers + 1 rates. Example: {5, 9, 3} with one hidden
        /// layer gives 4 data inputs, 8 hidden neurons and 3 outputs.
        /// </summary>
        public NeuralNet(bool initialize, int numHiddenLayers, int[] nodesPerL, float[] learning,
                         NNNeuron.SQUASHING[] types, string weightsPath, garvoVo.BaseLogic.Tools.CoreClrRandom rand, bool parallel) {
            makeParallel = parallel;
            int allLayers = numHiddenLayers + 2;
            int numInputs = nodesPerL[0];
            int finIndex = numHiddenLayers + 1;
            int numOutputs = nodesPerL[finIndex];
            weights = new NNWeight[allLayers-1][][];
            lRate = new float[allLayers - 1];


            //     INPUTS
            inputs = new NNCell[numInputs];
            for (int i = 0; i < numInputs; i++) {
                if (i == 0) inputs[i] = new NNBias();
                else inputs[i] = new NNInputNode();
                inputs[i].outputWeights = new NNWeight[nodesPerL[1]];
            }

            //     OUTPUTS
            outputs = new NNCell[numOutputs];
            for (int i = 0; i < numOutputs; i++) {
                outputs[i] = new NNNeuron(types[finIndex]);
                outputs[i].inputWeights = new NNWeight[nodesPerL[numHiddenLayers]];
            }

            //     HIDDEN LAYERS
            hidden = new NNCell[numHiddenLayers][];
            for (int i = 0; i < numHiddenLayers; i++) {
                int nextLen = nodesPerL[i + 1];
                hidden[i] = new NNCell[nextLen];
                for (int n = 0; n < nextLen; n++) {
                    if (n == 0) hidden[i][n] = new NNBias();
                    else hidden[i][n] = new NNNeuron(types[i + 1]);
                    hidden[i][n].inputWeights = new NNWeight[nodesPerL[i]];
                    hidden[i][n].outputWeights = new NNWeight[nodesPerL[i + 2]];
                }
            }

            //     WEIGHTS
            for (int pass = 0; pass < finIndex; pass++) {
                lRate[pass] = learning[pass];

                int after = pass + 1;
                int limit = nodesPerL[pass];

                weights[pass] = new NNWeight[limit][];
                for (int bef = 0; bef < limit; bef++) {
                    // Source cells come from inputs for the first weight layer and from
                    // hidden[pass - 1] after that.
                    NNCell curCell = pass == 0 ? inputs[bef] : hidden[pass - 1][bef];
                    int afterLim = nodesPerL[after];
                    weights[pass][bef] = new NNWeight[afterLim];
                    for (int aft = 0; aft < nodesPerL[after]; aft++) {
                        // Destinations include each hidden layer's bias at index 0. Because
                        // NNBias.refresh does nothing, those weights never change its output, but
                        // they are still saved, loaded and updated.
                        NNCell dest = after == finIndex ? outputs[aft] : hidden[after - 1][aft];
                        // The scale is sqrt(2 / source layer size), counting the bias; for
                        // example, 65 source cells give about 0.175. Weights leaving a bias cell
                        // get 0.
                        float stdDev = ((curCell.GetType() == typeof(NNBias)) ? 0.0f : (float)Math.Sqrt(2.0 / nodesPerL[pass]));

                        if (types[after] == NNNeuron.SQUASHING.LIN_RECT) {
                            stdDev *= 1.0f;
                        }
                        weights[pass][bef][aft] = new NNWeight(curCell, dest, stdDev, rand);
                    }
                    // Replaces the array allocated for this cell earlier, so the cell and the
                    // table share one row.
                    curCell.outputWeights = weights[pass][bef];
                }

                // Fills each destination's inputWeights with the table column pointing at it, so
                // each weight is the same object from both ends.
                for (int dest = 0; dest < nodesPerL[after]; dest++) {
                    NNCell cur = after == finIndex ? outputs[dest] : hidden[after - 1][dest];
                    for (int curNode = 0; curNode < nodesPerL[pass]; curNode++)
                        cur.inputWeights[curNode] = weights[pass][curNode][dest];
                }
            }

            // Saved values overwrite the random ones only when initialize is false; the file must
            // match this exact layout.
            if (!initialize) loadWeights(weightsPath);
        }


        /// <summary>
        /// inData[i] goes to inputs[i + 1], skipping the bias, so inData may hold at most
        /// nodesPerL[0] - 1 values; a shorter array leaves the remaining inputs at their previous
        /// values.
        /// </summary>
        public void setInputs(float[] inData) {
            for (int i = 0; i < inData.Length; i++) {
                inputs[i + 1].output = inData[i];
            }
        }
        /// <summary>
        /// Layers are refreshed from the first hidden layer to the outputs; input cells are not
        /// refreshed, because their outputs come from setInputs.
        /// </summary>
        public void refreshAll() {
            for (int i = 0; i < hidden.Length; i++) refreshLayer(hidden[i]);
            refreshLayer(outputs);
        }
        void refreshLayer(NNCell[] layer) {
            // Runs in parallel only when layer[0] has more than 100 incoming weights, which is the
            // previous layer's size, since every cell in a layer has the same number.
            if (makeParallel && layer[0].inputWeights.Length > 100) {
                
                // All worker exceptions are collected and rethrown together in one exception.
                ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                Parallel.For(0, layer.Length, (int n) =>
                {
                    try {
                        layer[n].refresh();
                    }
                    catch (Exception e) {
                        exceptions.Enqueue(e);
                    }
                });
                if (!exceptions.IsEmpty) {
                    String excStr = "";
                    while (!exceptions.IsEmpty) {
                        Exception e = null;
                        if (exceptions.TryDequeue(out e)) {
                            excStr += e + "\n\n\n";
                        }
                    }
                    throw new Exception("Exception in NeuralNet::refreshLayer:\n" + excStr);
                }
            }
            else {
                for (int i = 0; i < layer.Length; i++) layer[i].refresh();
            }
        }


        /// <summary>
        /// Unlike refreshLayer, this goes parallel whenever makeParallel is set, regardless of
        /// layer size.
        /// </summary>
        public void errorLayer(NNCell[] layer)  {
            
            if (makeParallel) {
                ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                Parallel.For(0, layer.Length, (int n) =>
                {
                    try {
                        layer[n].errorUpdate();
                    }
                    catch (Exception e) {
                        exceptions.Enqueue(e);
                    }
                });
                if (!exceptions.IsEmpty) {
                    String excStr = "";
                    while (!exceptions.IsEmpty) {
                        Exception e = null;
                        if (exceptions.TryDequeue(out e)) {
                            excStr += e + "\n\n\n";
                        }
                    }
                    throw new Exception("Exception in NeuralNet::errorLayer:\n" + excStr);
                }
            }
            else {
                for (int i = 0; i < layer.Length; i++) layer[i].errorUpdate();
            }
        }
        /// <summary>
        /// Goes from the last hidden layer back to the first; output cell errors must already be
        /// set, as train does before calling this.
        /// </summary>
        public void updateHiddenErrors() {
            for (int i = hidden.Length - 1; i >= 0; i--) errorLayer(hidden[i]);
        }
        public void updateInputErrors() {
            errorLayer(inputs);
        }
        /// <summary>
        /// Layer 0 is the inputs, layers 1 to hidden.Length are hidden, and hidden.Length + 1 is
        /// the outputs; getLayer throws for any other number.
        /// </summary>
        public int layerSize(int layer) {
            return getLayer(layer).Length;
        }


        /// <summary>
        /// In parallel mode, layers still run one after another; only one layer's source cells are
        /// spread over threads, and each task touches only its own row of weights.
        /// </summary>
        public void updateWeights() {
            if (makeParallel) {
                for (int fromLayer = 0; fromLayer < hidden.Length + 1; ++fromLayer) {
                    ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                    Parallel.For(0, layerSize(fromLayer), (int fromNode) =>
                    {
                        try {
                            for (int whichWeight = 0; whichWeight < weights[fromLayer][fromNode].Length; ++whichWeight) {
                                weights[fromLayer][fromNode][whichWeight].updateError(lRate[fromLayer], "");
                            }
                        }
                        catch (Exception e) {
                            exceptions.Enqueue(e);
                        }
                    });
                    if (!exceptions.IsEmpty) {
                        String excStr = "";
                        while (!exceptions.IsEmpty) {
                            Exception e = null;
                            if (exceptions.TryDequeue(out e)) {
                                excStr += e + "\n\n\n";
                            }
                        }
                        throw new Exception("Exception in NeuralNet::updateWeights:\n" + excStr);
                    }
                }
            }
            else {
                for (int fromLayer = 0; fromLayer < hidden.Length + 1; ++fromLayer) {
                    for (int fromNode = 0; fromNode < layerSize(fromLayer); ++fromNode) {
                        for (int whichWeight = 0; whichWeight < weights[fromLayer][fromNode].Length; ++whichWeight) {
                            weights[fromLayer][fromNode][whichWeight].updateError(lRate[fromLayer], "");
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Writes one text line per source cell, layer by layer, holding its outgoing weights
        /// comma-separated in invariant culture; a cell feeding three cells gives a line such as
        /// "0.12,-0.5,0".
        /// </summary>
        public void saveWeights(string path) {
            StringBuilder final = new StringBuilder();
            for (int wLayer = 0; wLayer < hidden.Length + 1; wLayer++) {
                for (int frNode = 0; frNode < layerSize(wLayer); frNode++) {
                    for (int toNode = 0; toNode < weights[wLayer][frNode].Length; toNode++) {
                        final.Append(String.Format("{0},", weights[wLayer][frNode][toNode].value.ToString(CultureInfo.InvariantCulture)));
                    }
                    // Drops the row's trailing comma.
                    final.Remove(final.Length - 1, 1);
                    final.AppendLine();
                }
            }
            File.WriteAllText(path, final.ToString());
        }

        /// <summary>
        /// Reads all numbers in file order and assigns them in the same layer, source, destination
        /// order that saveWeights uses, so only the total sequence matters, not the line breaks.
        /// Fewer values than weights make the List indexer throw, extra values are ignored, and an
        /// empty line makes float.Parse throw.
        /// </summary>
        public void loadWeights(string path) {
            List<float> loadWeights = new List<float>();

            String[] lines;

            // FileShare.ReadWrite lets the file stay open for writing elsewhere while it is read.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using (var streamReader = new StreamReader(fs)) {
                    var myLines = new List<string>();

                    while (!streamReader.EndOfStream) myLines.Add(streamReader.ReadLine());
                    lines = myLines.ToArray();
                }
            }
            foreach (String s in lines) {
                foreach (String splitStr in s.Split(',')) {
                    loadWeights.Add(float.Parse(splitStr, CultureInfo.InvariantCulture));
                }
            }

            int ind = 0;
            for (int wLayer = 0; wLayer < hidden.Length + 1; wLayer++) {
                for (int frNode = 0; frNode < layerSize(wLayer); frNode++) {
                    for (int toNode = 0; toNode < weights[wLayer][frNode].Length; toNode++) {
                        weights[wLayer][frNode][toNode].value = loadWeights[ind++];
                    }
                }
            }
        }

        private NNCell[] getLayer(int layer) {
            if (layer == 0) return inputs;
            if (layer < 0) throw new Exception("Error!");
            if (layer <= hidden.Length) return hidden[layer - 1];
            if (layer == hidden.Length + 1) return outputs;
            throw new Exception("Error!");
        }

        /// <summary>
        /// retVal is the targets array itself, so the caller's targets are overwritten with target
        /// minus output; for example, target 1.0 and output 0.75 leave 0.25 in both retVal and the
        /// output cell's error.
        /// </summary>
        public float[] train(float[] inData, float[] targets) {
            setInputs(inData);
            refreshAll();
            float[] retVal = targets;

            for (int i = 0; i < outputs.Length; i++) {
                retVal[i] -= outputs[i].output;
                outputs[i].error = retVal[i];
            }
            updateHiddenErrors();
            updateWeights();
            return retVal;
        }

        /// <summary>
        /// Same steps as train, including overwriting the caller's targets.
        /// </summary>
        public float[] softTrain(float[] inData, float[] targets) {
            setInputs(inData);
            refreshAll();
            float[] retVal = targets;
            for (int i = 0; i < outputs.Length; i++) {
                retVal[i] -= outputs[i].output;
                outputs[i].error = retVal[i];
            }
            updateHiddenErrors();
            updateWeights();

            return retVal;
        }

        /// <summary>
        /// Softmaxes outputs and returns policy
        /// </summary>
        public float[] softmaxOutputs(bool[] legal, float temp) {
            // Subtracting the largest legal output keeps every exponent at or below 0, so Math.Exp
            // cannot overflow, and entries not marked legal stay 0. Example: legal outputs 2 and 1
            // with temp 1 give exp(0) = 1 and exp(-1) ≈ 0.368, so the policy is 0.731 and 0.269;
            // with temp 0.5 it becomes 0.881 and 0.119.
            float totalSum = 0;
            float[] policy = new float[outputs.Length];
            float maxOutput = float.MinValue;
            for (int i = 0; i < outputs.Length; i++) {
                if (legal[i]) maxOutput = Math.Max(maxOutput, outputs[i].output);
            }
            for (int i = 0; i < outputs.Length; i++) {
                if (legal[i]) {
                    policy[i] = (float)Math.Exp((outputs[i].output - maxOutput) / temp);
                }
                totalSum += policy[i];
            }
            // If no entry is legal, totalSum is 0 and every entry becomes NaN.
            for (int i = 0; i < outputs.Length; i++) {
                policy[i] /= totalSum;
            }
            return policy;
        }
    }
}
