/*
 * Combines a stack of hexagonal convolution layers or residual blocks with a fully connected score
 * network and 307 linear move heads, and trains, saves, loads and gradient-checks them as one
 * model. runNet pushes board inputs through the grid stack. It then copies the last grid's per-hex
 * channels plus the non-grid inputs into the score network, and builds each move logit from the
 * last grid and the score network's last hidden layer. train relies on the logits and activations
 * left by the preceding runNet on the same position: moveAndScoreErrors turns them into errors,
 * which then flow back through the score network, the move heads and the grid stack in that order.
 * saveWeights, loadWeights and checkLoadIntegrity share one comma-separated layout and walk it in
 * the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using garvoVo.BaseLogic.Tools;
using System.IO;
using static garvoVo.Logic.TXM.AI.TXMAlphaAI;

namespace garvoVo.Logic.TXM.AI.Neural_Network
{
    /// <summary>
    /// Holds two heads on a shared grid trunk: a policy over a fixed table of 307 move indices, and
    /// a vector of score differences. All activations and errors live in the layer objects between
    /// calls, so one instance handles one position at a time.
    /// </summary>
    public class AlphaNet
    {
        readonly int numHexes = NUM_HEXES;
        readonly int inputsPerField = INPUTS_PER_FIELD;
        readonly int FILTER_SIZE = 7;

        /// <summary>
        /// One score output per player other than the first, because each target is that player's
        /// score minus allScores[0].
        /// </summary>
        int numFilterLayers, numResidualBlocks, numOtherInputs, numPlayerScores = MAX_PLAYERS - 1;
        public NNHexConvLayer[] filterLayers;
        public NNResidualBlock[] residualBlocks;
        public NeuralNet scoreNet;

        /// <summary>
        /// Indexed [move][hex][channel]: one weight per cell of the last grid for every move, so
        /// each move logit is a full dot product with the grid.
        /// </summary>
        NNWeight[][][] gridToMoveWeights;
        /// <summary>
        /// Indexed [move][hidden cell] over the score network's last hidden layer; these weights
        /// are added onto the grid dot product to form the logit.
        /// </summary>
        NNWeight[][] hiddenToMoveWeights;
        float trailingSqError, evaluationSqError, lRate, moveLearnRate;
        /// <summary>
        /// Raw logits filled by runNet; no softmax is applied here, so values are only comparable
        /// within one run.
        /// </summary>
        public float[] moveOutputs;
        /// <summary>
        /// Per-move error (target minus probability) written by moveAndScoreErrors and read by
        /// train; it is zero for every move not in the current list.
        /// </summary>
        float[] moveErrors;

        bool makeParallel, useResidual;

        /// <summary>
        /// With initialize false, the weights come from weightsFile after every part has been
        /// built. lr drives the grid layers and move heads directly, and the score network gets a
        /// tenth of it.
        /// </summary>
        public AlphaNet(bool initialize, int numConvSections, int filterChannels,int numHidLay, int[] hidLayerSize,
            float lr, string weightsFile, CoreClrRandom rand, bool parallel, bool residual, bool dampenMoveLearning = false)
        {
            makeParallel = parallel;
            useResidual = residual;

            trailingSqError = evaluationSqError = 2.5f;

            // In residual mode a single convolution layer serves as the stem feeding the residual
            // blocks; otherwise numConvSections plain convolution layers are chained.
            numFilterLayers = useResidual ? 1 : numConvSections;
            numResidualBlocks = useResidual ? numConvSections : 0;

            lRate = moveLearnRate = lr;
            // For example, lr = 0.01 gives move heads a rate of 0.0005 while grid layers keep
            // 0.01.
            if (dampenMoveLearning) moveLearnRate *= 0.05f;
            moveOutputs = new float[307];
            moveErrors = new float[307];

            filterLayers = new NNHexConvLayer[numFilterLayers];
            // The input vector holds numHexes*inputsPerField grid values first, then these extra
            // values, which each convolution layer and the score network receive as flat inputs.
            numOtherInputs = NUM_4P_INPUTS - numHexes*inputsPerField;

            //Inputs are {hex_filter, otherInputs}, where hex filters use convDims,
            //otherInputs are just concatenated as 1D NN inputs to be combined with the rest of the hex_filters
            for (int c = 0; c < numFilterLayers;c++)
            {
                // Every layer works on a 13 by 9 grid; only the first reads the raw inputsPerField
                // channels, and later layers read the previous layer's filterChannels outputs.
                var convDims = new int[] {13, 9, c == 0 ? inputsPerField : filterChannels };
                filterLayers[c] = new NNHexConvLayer(true, convDims, filterChannels, numOtherInputs, c == 0, lRate, rand, parallel);
            }

            // Flattened size of the last grid, one value per hex and channel, which becomes the
            // score network's grid input block.
            int hexInputs = numHexes * filterChannels;

            //Residual only
            residualBlocks = new NNResidualBlock[numResidualBlocks];
            for (int c = 0; c < numResidualBlocks; c++)
            {
                var convDims = new int[] { 13, 9, filterChannels };
                // Residual blocks keep filterChannels in and out, so the stem's output shape and
                // the score network's input size stay the same whatever the block count.
                residualBlocks[c] = new NNResidualBlock(true, convDims, lRate, rand, parallel);
            }

            //The 0th num hidden indecates biases in the same way hexInputs and numOtherInputs indicate the number of nodes
            int inputsForScoreNet = 1 + hexInputs + numOtherInputs;
            // Layer sizes run input, hidden layers, output. Entry 0 counts the bias plus the grid
            // and extra inputs, and the last entry is numPlayerScores.
            int[] numHidden = new int[numHidLay + 2];
            float[] hiddenLearning = new float[numHidLay + 2];
            NNNeuron.SQUASHING[] hidSquash = new NNNeuron.SQUASHING[numHidLay + 2];
            numHidden[0] = inputsForScoreNet;

            for (int c = 0; c < numHidLay; c++)
            {
                numHidden[c + 1] = hidLayerSize[c];
                // Together with the next assignment, every entry of hiddenLearning ends up as
                // lRate * 0.1.
                hiddenLearning[c] = lRate * 0.1f;
                hidSquash[c + 1] = NNNeuron.SQUASHING.LIN_RECT;
            }
            hiddenLearning[numHidLay] = hiddenLearning[numHidLay+1] = lRate * 0.1f;
            numHidden[numHidLay + 1] = numPlayerScores;
            // The score outputs are linear, so they can take any sign; their targets are score
            // differences divided by NeuralNet.SCORE_SCALAR.
            hidSquash[numHidLay + 1] = NNNeuron.SQUASHING.LINEAR;

            gridToMoveWeights = new NNWeight[moveOutputs.Length][][];
            hiddenToMoveWeights = new NNWeight[moveOutputs.Length][];

            // Initial range shrinks with the fan-in of the grid. For example,
            // numHexes*filterChannels = 100 gives sqrt(0.01)*2 = 0.2.
            float moveWeightRandRange = (float)Math.Sqrt(1.0/(numHexes*filterChannels))*2f;
            for (int m = 0; m < moveOutputs.Length; m++)
            {
                gridToMoveWeights[m] = new NNWeight[numHexes][];
                for (int hexLoc = 0; hexLoc < numHexes; hexLoc++)
                {
                    gridToMoveWeights[m][hexLoc] = new NNWeight[filterChannels];
                    for (int outChan = 0; outChan < filterChannels; outChan++)
                    {
                        // Move-head weights have no father or son cell, so their gradients are
                        // formed explicitly in train and checked with
                        // testUnconnectedWeightGradient.
                        gridToMoveWeights[m][hexLoc][outChan] = new NNWeight(null, null, moveWeightRandRange, rand);
                    }
                }

                // Sized from the last configured hidden layer, so numHidLay must be at least 1 or
                // this index is -1.
                hiddenToMoveWeights[m] = new NNWeight[hidLayerSize[numHidLay-1]];
                for (int hid = 0; hid < hidLayerSize[numHidLay-1]; hid++)
                {
                    hiddenToMoveWeights[m][hid] = new NNWeight(null, null, moveWeightRandRange, rand);
                }
            }

            scoreNet = new NeuralNet(true, numHidLay, numHidden, hiddenLearning, hidSquash,
                weightsFile, rand, parallel);

            // Loading happens after all arrays exist, because loadWeights only overwrites the
            // values of weights that are already allocated.
            if (!initialize)
            {
                //loadWeights initializes the inputs while InitWeights sets them as 0
                loadWeights(weightsFile);
            }
        }

        /// <summary>
        /// Converts packed inputs to floats and runs the float overload; startFromLayer is passed
        /// through unchanged.
        /// </summary>
        public void runNet(ulong[] int64Inputs, int startFromLayer = 0)
        {
            float[] inputs = UInt64Tofloat(int64Inputs);
            runNet(inputs, startFromLayer);
        }

        /// <summary>
        /// Forward pass. A one-element array is accepted by the gradient checks, which rerun the
        /// net without the original input vector.
        /// </summary>
        public void runNet(float[] inputs, int startFromLayer = 0)
        {
            int c = 0;
            var lastGridLayer = filterLayers[numFilterLayers-1];
            // Residual blocks keep the stem's channel count, so this count fits whichever grid
            // ends up feeding the heads.
            var numChannels = lastGridLayer.outputGridByChannel[0].Length;
            int hexTotalFeats = numHexes * numChannels;

            filterLayers[0].setInputs(inputs);

            //Convolutions from one map to the next
            for (int c2 = startFromLayer; c2 < numFilterLayers; c2++)
            {
                // Layers before startFromLayer are not refreshed and keep their earlier outputs;
                // each later layer copies the previous layer's output grid before recomputing.
                if (c2 > 0)
                {
                    filterLayers[c2].inputsFromOtherOutputs(filterLayers[c2 - 1]);
                }
                filterLayers[c2].refreshLayer();
            }

            // Block 0 reads the convolution stem (filterLayers[0]) and each later block reads the
            // block before it; this loop runs no times outside residual mode.
            for (int c2 = 0; c2 < numResidualBlocks; c2++)
            {
                if (c2 == 0)
                {
                    residualBlocks[0].inputsFromOtherOutputs(filterLayers[0]);
                }
                else
                {
                    residualBlocks[c2].inputsFromOtherOutputs(residualBlocks[c2 - 1]);
                }
                residualBlocks[c2].refreshBlock();
            }

            c = 0;
            // The layout is hex-major then channel, followed by the extra inputs. train relies on
            // this order through weightNum, which starts at 1 because score-network input 0 is the
            // bias.
            float[] scoreInputs = new float[hexTotalFeats + numOtherInputs];


            if (useResidual)
            {
                for (int c2 = 0; c2 < numHexes; c2++)
                {
                    for (int c3 = 0; c3 < numChannels; c3++)
                    {
                        scoreInputs[c++] = residualBlocks[numResidualBlocks - 1].outputGridByChannel[c2][c3];
                    }
                }
            }
            else
            {
                for (int c2 = 0; c2 < numHexes; c2++)
                {
                    for (int c3 = 0; c3 < numChannels; c3++)
                    {
                        scoreInputs[c++] = filterLayers[numFilterLayers -1].outputGridByChannel[c2][c3];
                    }
                }
            }

            // A full input vector supplies the extra inputs from just after the grid block, at
            // index numHexes*inputsPerField.
            if (inputs.Length > 1)
            {
                int start2 = numHexes * inputsPerField;
                for (int c2 = 0; c2 < numOtherInputs;c2++)
                {
                    scoreInputs[c++] = inputs[c2 + start2];
                }
            }
            else
            {
                // With a one-element dummy array, the extra inputs are taken back from the score
                // network's current input cells instead of the array.
                for (int c2 = 0; c2 < numOtherInputs; c2++)
                {
                    scoreInputs[c++] = scoreNet.inputs[c].output;
                }
            }

            // The score network must run before the move heads, because each logit reads the
            // outputs of its last hidden layer.
            scoreNet.setInputs(scoreInputs);
            scoreNet.refreshAll();

            // Each logit is a linear sum: the grid dot product plus the hidden-layer dot product,
            // with no bias term of its own.
            for (int c2 = 0; c2 < moveOutputs.Length; c2++)
            {
                float gridVals = 0; ;
                if(useResidual)
                {
                    for (int c3 = 0; c3 < numHexes; c3++)
                    for (int c4 = 0; c4 < numChannels; c4++)
                    {
                        gridVals += gridToMoveWeights[c2][c3][c4].value * residualBlocks[numResidualBlocks-1].outputGridByChannel[c3][c4];
                    }
                }
                else
                {
                    for (int c3 = 0; c3 < numHexes; c3++)
                        for (int c4 = 0; c4 < numChannels; c4++)
                        {
                            gridVals += gridToMoveWeights[c2][c3][c4].value * filterLayers[numFilterLayers - 1].outputGridByChannel[c3][c4];
                        }
                }

                for (int c3 = 0; c3 < hiddenToMoveWeights[c2].Length; c3++)
                {
                    gridVals += hiddenToMoveWeights[c2][c3].value * scoreNet.hidden.Last()[c3].output;
                }

                moveOutputs[c2] = gridVals;
            }
        }

        /// <summary>
        /// Prints probabilities, then target and guessed score differences on one console line.
        /// Guesses are multiplied back by SCORE_SCALAR so that both are in raw score units.
        /// </summary>
        public void printProbsAndScores(float[] probs, List<float> allScores)
        {
            foreach (float v in probs)
            {
                Console.Write("{0} ", v.ToString("F"));
            }

            Console.Write("Target Scores: ");
            // Starts at 1 because each target is printed as a difference from allScores[0].
            for (int c = 1; c < allScores.Count; c++)
            {
                Console.Write("{0} ", allScores[c] - allScores[0]);
            }

            Console.Write("Guess Scores: ");
            for (int c = 0; c < allScores.Count - 1; c++)
            {
                Console.Write("{0} ", scoreNet.outputs[c].output*NeuralNet.SCORE_SCALAR);
            }

            Console.WriteLine("");
        }

        /// <summary>
        /// Treats allMasterMoves[0] as the chosen move and the rest as its alternatives. It writes
        /// softmax errors into moveErrors and score errors into the output cells, and returns the
        /// chosen move's probability and the score loss. allMasterMoves must hold at least one
        /// move.
        /// </summary>
        public float[] moveAndScoreErrors(List<int> allMasterMoves, List<float> allScores, bool averageError = true)
        {
            float[] rVal = new float[2];
            // Cleared first so that moves outside the current list carry no error from an earlier
            // position into train.
            for (int c = 0; c < moveErrors.Length; c++)
            {
                moveErrors[c] = 0;
            }

            float[] moveProbs = new float[allMasterMoves.Count];
            float normalize = 0;

            //Logsoftmax
            float maxLogit = -9999999;
            // Subtracting the largest listed logit keeps Math.Exp from overflowing; only the
            // listed moves take part, so unlisted logits never affect the probabilities.
            foreach (int sel in allMasterMoves)
            {
                if (moveOutputs[sel] > maxLogit)
                {
                    maxLogit = moveOutputs[sel];
                }
            }

            // Example: listed moves 5 and 9 with logits 2.0 and 1.0 give exp(0) = 1 and exp(-1) =
            // 0.368, so normalize = 1.368 and the probabilities are 0.731 and 0.269.
            for (int c = 0; c < moveProbs.Count(); c++)
            {
                moveProbs[c] = (float)Math.Exp(moveOutputs[allMasterMoves[c]] - maxLogit);
                normalize += moveProbs[c];
            }

            for (int c = 0; c < moveProbs.Count(); c++)
            {
                moveProbs[c] = moveProbs[c] / normalize;
            }

            // Target minus probability: in the example, move 5 gets 0.269 and move 9 gets -0.269.
            // A move listed twice counts twice in the softmax, and its later entry's error
            // overwrites the earlier one.
            moveErrors[allMasterMoves[0]] = 1f - moveProbs[0];
            for (int c3 = 1; c3 < moveProbs.Count(); c3++)
            {
                moveErrors[allMasterMoves[c3]] = -moveProbs[c3];
            }
            // With a single listed move this is 1 and every move error is 0.
            rVal[0] = moveProbs[0];

            //Mean squared loss
            for (int c = 0; c < numPlayerScores; c++)
            {
                // Reset so that outputs with no matching score entry carry no stale error.
                scoreNet.outputs[c].error = 0;
            }

            for (int c = 1; c < allScores.Count; c++)
            {
                int i2 = c - 1;
                // Example: allScores {10, 14} gives target (14 - 10) / SCORE_SCALAR for output 0.
                float ts = (allScores[c] - allScores[0]) / NeuralNet.SCORE_SCALAR;
                scoreNet.outputs[i2].error = 2f * (ts - scoreNet.outputs[i2].output);
                // error = 2*(target - output), so error squared / 4 is the plain squared
                // difference added to the loss.
                rVal[1] += scoreNet.outputs[i2].error * scoreNet.outputs[i2].error / 4f;
            }

            if (averageError)
            {
                // Mean over opponents; with a single score entry this divides 0 by 0 and yields
                // NaN.
                rVal[1] /= allScores.Count - 1;
            }

            return rVal;
        }

        /// <summary>
        /// Runs one learning step on the activations left by the last runNet. Move and score errors
        /// are merged into the shared layers before anything is propagated, so each layer sees its
        /// full error in one pass. With testOnly the grid stack and move heads keep their weights,
        /// and doGradTest then runs a fixed finite-difference check.
        /// </summary>
        public float[] train(List<int> allMasterMoves, List<float> allScores, bool testOnly, bool doGradTest = false)
        {
            var lastGridLayer = filterLayers[numFilterLayers-1];
            var numChannels = lastGridLayer.outputGridByChannel[0].Length;

            int numMoves = allMasterMoves.Count;
            // Uses the averaged score loss, whereas the gradient checks compare against the
            // unaveraged sum.
            float[] rVal = moveAndScoreErrors(allMasterMoves, allScores);

            //Moveerrors will now store the error coming from move choices.
            //Errors will only be backpropogated once in proper order, after both
            //move selection and score estimations have added their errors

            scoreNet.errorLayer(scoreNet.hidden.Last());

            // Move-head error reaches the hidden layer only when there are alternatives; a single
            // move has probability 1 and contributes nothing.
            if (numMoves > 1)
            {
                //When there are multiple moves, the first feature activates on 0 moves selected; dBias unaffected
                for (int c = 1; c < scoreNet.hidden.Last().Count(); c++)
                {
                    // The rectifier gate: a cell whose output is at or below EPSILON passes no
                    // gradient, so it takes no move error.
                    if (scoreNet.hidden.Last()[c].output > NNWeight.EPSILON)
                    {
                        foreach (int move in allMasterMoves)
                        {
                            scoreNet.hidden.Last()[c].error += moveErrors[move] * hiddenToMoveWeights[move][c].value;
                        }
                    }
                }
            }

            // With the last hidden layer's error complete, the earlier hidden layers are errored
            // from the top down.
            for (int c = scoreNet.hidden.Length - 2; c >= 0; c--)
            {
                scoreNet.errorLayer(scoreNet.hidden[c]);
            }

            scoreNet.updateInputErrors();
            // Called whatever testOnly is, since the testOnly check comes further down.
            scoreNet.updateWeights();

            // Grid errors are cleared here because the assignments below fill only active cells;
            // inactive cells must read zero during backprop.
            for (int c = 0; c < numFilterLayers; c++)
            {
                filterLayers[c].clearError();
            }
            for (int c = 0; c < numResidualBlocks; c++)
            {
                residualBlocks[c].clearError();
            }

            // Starts at 1 to skip the score network's bias input, matching the scoreInputs layout
            // built in runNet.
            int weightNum = 1;
            if (useResidual)
            {
                for (int c = 0; c < numHexes; c++)
                {
                    for (int c2 = 0; c2 < numChannels; c2++)
                    {
                        if (residualBlocks.Last().outputGridByChannel[c][c2] > NNWeight.EPSILON)
                        {
                            // Plain assignment is safe only because of the clear above; the
                            // move-head terms are then summed on top of it.
                            residualBlocks.Last().outputError[c][c2] = scoreNet.inputs[weightNum].error;

                            foreach (int move in allMasterMoves)
                            {
                                residualBlocks.Last().outputError[c][c2] += moveErrors[move] * gridToMoveWeights[move][c][c2].value;
                            }
                        }
                        // Incremented for inactive cells too, so weightNum stays aligned with the
                        // flattened hex and channel order.
                        weightNum++;
                    }
                }
            }
            else
            {
                for (int c = 0; c < numHexes; c++)
                {
                    for (int c2 = 0; c2 < numChannels; c2++)
                    {
                        if (lastGridLayer.outputGridByChannel[c][c2] > NNWeight.EPSILON)
                        {
                            lastGridLayer.outputError[c][c2] = scoreNet.inputs[weightNum].error;

                            foreach (int move in allMasterMoves)
                            {
                                lastGridLayer.outputError[c][c2] += moveErrors[move] * gridToMoveWeights[move][c][c2].value;
                            }
                        }
                        weightNum++;
                    }
                }
            }

            // Weights change only outside test mode; with a single move the move heads are left
            // alone, because their errors are all zero.
            if (!testOnly)
            {
                //Go back up
                if (numMoves > 1)
                {
                    // Parallel only beyond five moves. Each iteration writes only the weight rows
                    // of its own move index and reads shared activations.
                    if (makeParallel && numMoves > 5)
                    {
                        ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                        Parallel.ForEach(allMasterMoves, (int move) =>
                        {
                            try
                            {
                                if (useResidual)
                                {
                                    //gridToMoveWeights is a 3d object. The third feature is across different grids, as each grid position can select different features
                                    for (int c = 0; c < numHexes; c++)
                                    {
                                        for (int c2 = 0; c2 < numChannels; c2++)
                                        {
                                            // The gradient for each weight is the move error times
                                            // the grid activation it multiplies in runNet.
                                            gridToMoveWeights[move][c][c2].updateError(moveLearnRate, moveErrors[move], residualBlocks.Last().outputGridByChannel[c][c2]);
                                        }
                                    }
                                }
                                else
                                {
                                    //gridToMoveWeights is a 3d object. The third feature is across different grids, as each grid position can select different features
                                    for (int c = 0; c < numHexes; c++)
                                    {
                                        for (int c2 = 0; c2 < numChannels; c2++)
                                        {
                                            gridToMoveWeights[move][c][c2].updateError(moveLearnRate, moveErrors[move], lastGridLayer.outputGridByChannel[c][c2]);
                                        }
                                    }
                                }

                                // Same rule for the hidden contribution: move error times the
                                // hidden cell's output.
                                for (int c = 0; c < scoreNet.hidden.Last().Count(); c++)
                                {
                                    hiddenToMoveWeights[move][c].updateError(moveLearnRate, moveErrors[move], scoreNet.hidden.Last()[c].output);
                                }
                            }
                            catch (Exception e) { exceptions.Enqueue(e); }
                        });

                        // Failures inside the loop are queued rather than thrown, then reported
                        // together as one exception whose message concatenates every queued
                        // exception.
                        if (!exceptions.IsEmpty)
                        {
                            string message = "";

                            Exception ex = null;
                            while (!exceptions.IsEmpty)
                            {
                                if (exceptions.TryDequeue(out ex))
                                {
                                    message += ex + "\n\n\n";
                                }
                            }

                            throw new Exception("Exception in AlphaNet::train:\n" + message);
                        }
                    }
                    else
                    {
                        // Serial path with the same updates as the parallel branch, used when
                        // parallelism is off or there are five moves or fewer.
                        foreach (int move in allMasterMoves)
                        {//gridToMoveWeights is a 3d object. The third feature is across different grids, as each grid position can select different features
                            if(useResidual)
                            {
                                for (int c = 0; c < numHexes; c++)
                                {
                                    for (int c2 = 0; c2 < numChannels; c2++)
                                    {
                                        gridToMoveWeights[move][c][c2].updateError(moveLearnRate, moveErrors[move], residualBlocks.Last().outputGridByChannel[c][c2]);
                                    }
                                }
                            }
                            else
                            { 
                                //gridToMoveWeights is a 3d object. The third feature is across different grids, as each grid position can select different features
                                for (int c = 0; c < numHexes; c++)
                                {
                                    for (int c2 = 0; c2 < numChannels; c2++)
                                    {
                                        gridToMoveWeights[move][c][c2].updateError(moveLearnRate, moveErrors[move], lastGridLayer.outputGridByChannel[c][c2]);
                                    }
                                }
                            }

                            for (int c = 0; c < scoreNet.hidden.Last().Count(); c++)
                            {
                                hiddenToMoveWeights[move][c].updateError(moveLearnRate, moveErrors[move], scoreNet.hidden.Last()[c].output);
                            }
                        }
                    }
                }

                // Blocks are trained last to first; each adjusts its weights and then hands its
                // input error to the block above it, and block 0 hands it to the stem.
                for (int c = numResidualBlocks - 1; c >= 0; c--)
                {
                    residualBlocks[c].calculateInputErrorAndAdjustWeights();
                    if (c > 0)
                    {
                        residualBlocks[c-1].pullErrorFromBelow(residualBlocks[c]);
                    }
                    else
                    {
                        // In residual mode lastGridLayer is filterLayers[0], the only convolution
                        // layer, so the stem receives the residual error here before its own
                        // update below.
                        lastGridLayer.pullErrorFromBelow(residualBlocks[0]);
                    }
                }

                //Note: Errors from score net must be integrated prior to calling this; otherwise lag of one input step occurs
                for (int c = numFilterLayers - 1; c >= 0; c--)
                {
                    //The input layer does not accept error and the forward layers seek the given layer below
                    filterLayers[c].calculateInputErrorAndAdjustWeights();
                    // Each layer passes error to the layer above it, and layer 0, the input layer,
                    // passes none further.
                    if (c > 0)
                    {
                        filterLayers[c - 1].pullErrorFromBelow(filterLayers[c]);
                    }
                }
            }
            else
            {
                if (doGradTest)
                {
                    // Fixed probe: layer 0, filter position 1, input channel 15, output channel
                    // 20, compared against the output errors just computed.
                    testErrorGradient(0, 1, 15, 20, allMasterMoves, allScores);
                }

                return rVal;
            }

            return rVal;
        }
        /// <summary>
        /// Writes the saveWeights layout but leaves out selected rows and columns tied to certain
        /// input indices, plus one output column. The header is the same as in saveWeights and is
        /// not reduced.
        /// </summary>
        public void convertWeightsTo4P(string weightsFile)
        {
            StringBuilder sb = new StringBuilder();

            int gridChannels = filterLayers[0].outputGridByChannel[0].Length;

            // Header: filter layer count, residual block count, grid channels, hidden layer count,
            // then each hidden layer size; loadWeights validates the last three kinds.
            sb.Append($"{numFilterLayers},");
            sb.Append($"{numResidualBlocks},");
            sb.Append($"{gridChannels},");
            sb.Append($"{scoreNet.hidden.Length},");
            foreach (NNCell[] c in scoreNet.hidden)
            {
                sb.Append($"{c.Length},");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine();

            foreach (NNHexConvLayer nNConvLayer in filterLayers)
            {
                for (int c3 = 0; c3 < nNConvLayer.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < nNConvLayer.inputChannels; c4++)
                    {
                        // Whole weight rows for these input channel indices are left out; every
                        // other channel is written with one value per filter channel.
                        switch (c4)
                        {
                            case 14:
                            case 19:
                            case 24:
                            case 29:
                            case 34://Default move filter
                            case 65:
                            case 66:
                            case 67:
                            case 68:
                            case 69:
                            case 70://Start moves
                            case 75://max score
                                continue;
                        }
                        for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                        {
                            sb.Append(CultureInfo.InvariantCulture, $"{nNConvLayer.weights[c3][c4][c5].value},");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        sb.AppendLine();
                    }
                for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                {
                    sb.Append(CultureInfo.InvariantCulture, $"{nNConvLayer.biasWeights[c5].value},");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();

                // For each output channel, the extra-input weights are written except for indices
                // below 1065 whose remainder mod 213 is 174 or 201, and indices 852 through 1068.
                for (int c4 = 0; c4 < nNConvLayer.filterChannels;c4++)
                {
                    for(int c3 = 0; c3 < numOtherInputs;c3++)
                    {
                        //Reduced network
                        if (c3 < 213 * 5 && ((c3 % 213) == (2 * 87) || (c3 % 213) == (3 * 67))) continue;
                        if (c3 >= 852 && c3 < 1069) continue;

                        sb.Append(CultureInfo.InvariantCulture, $"{nNConvLayer.otherWeights[c4][c3].value},");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.AppendLine();
                }
            }

            foreach (NNResidualBlock block in residualBlocks)
            {
                for (int c3 = 0; c3 < block.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < block.numChannels; c4++)
                    {
                        for(int c5 = 0; c5 < block.numChannels;c5++)
                        {
                            sb.Append(CultureInfo.InvariantCulture, $"{block.weightsToMiddle[c3][c4][c5].value},{block.weightsToOutput[c3][c4][c5].value},");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        sb.AppendLine();
                    }

                for (int c5 = 0; c5 < block.numChannels; c5++)
                {
                    sb.Append(CultureInfo.InvariantCulture, $"{block.biasWeightsToMiddle[c5].value},{block.biasWeightsToOutput[c5].value},");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();
            }


            for (int c = 0; c < scoreNet.hidden.Length + 1; c++)
            {
                for (int c3 = 0; c3 < scoreNet.layerSize(c); c3++)
                {
                    //Reduced network
                    int badNode = Math.Max(0, c3 - numHexes * gridChannels - 1);
                    // badNode maps a score-network row to its extra-input index. The bias row and
                    // the grid rows clamp to 0 and are always kept; for example, row
                    // numHexes*gridChannels + 175 maps to 174 and is dropped.
                    if (badNode < 213 * 5 && ((badNode % 213) == (2 * 87) || (badNode % 213) == (3 * 67))) continue;
                    if (badNode >= 852 && badNode < 1069) continue;
                    for (int c4 = 0; c4 < scoreNet.weights[c][c3].Length; c4++)
                    {
                        // In the final weight layer, the entry at position 3 of every row is left
                        // out.
                        if (c == scoreNet.hidden.Length && c4 == 3)
                            continue;
                        sb.Append(CultureInfo.InvariantCulture, $"{scoreNet.weights[c][c3][c4].value},");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.AppendLine();
                }
            }

            //Move selection weights. Should eventually be opt indep
            for (int movei = 0; movei < 307; movei++)
            {
                // Per move: numHexes rows of grid weights, then one row of hidden-layer weights.
                for (int hexLoc = 0; hexLoc < numHexes; hexLoc++)
                {
                    for (int outChan = 0; outChan < filterLayers.Last().filterChannels; outChan++)
                    {
                        sb.Append(CultureInfo.InvariantCulture, $"{gridToMoveWeights[movei][hexLoc][outChan].value},");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.AppendLine();
                }

                for (int c3 = 0; c3 < scoreNet.hidden.Last().Count(); c3++)
                {
                    sb.Append(CultureInfo.InvariantCulture, $"{hiddenToMoveWeights[movei][c3].value},");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();
            }

            File.WriteAllText(weightsFile, sb.ToString());
        }

        /// <summary>
        /// Writes every weight as comma-separated text with invariant culture, one row per source
        /// unit. loadWeights and checkLoadIntegrity read this file back value by value in the same
        /// order.
        /// </summary>
        public void saveWeights(string weightsFile)
        {
            StringBuilder sb = new StringBuilder();

            int gridChannels = filterLayers[0].outputGridByChannel[0].Length;

            sb.Append($"{numFilterLayers},");
            sb.Append($"{numResidualBlocks},");
            sb.Append($"{gridChannels},");
            sb.Append($"{scoreNet.hidden.Length},");
            foreach (NNCell[] c in scoreNet.hidden)
            {
                sb.Append($"{c.Length},");
            }
            sb.Remove(sb.Length-1, 1);
            sb.AppendLine();

            foreach(NNHexConvLayer nNConvLayer in filterLayers)
            { 
                // One row per filter position and input channel, each holding filterChannels
                // values.
                for (int c3 = 0; c3 < nNConvLayer.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < nNConvLayer.inputChannels; c4++)
                    {
                        for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                        {
                            sb.Append(CultureInfo.InvariantCulture, $"{nNConvLayer.weights[c3][c4][c5].value},");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        sb.AppendLine();
                    }

                // A single row with one bias per filter channel.
                for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                {
                    sb.Append(CultureInfo.InvariantCulture, $"{nNConvLayer.biasWeights[c5].value},");
                }
                sb.Remove(sb.Length-1, 1);
                sb.AppendLine();

                // filterChannels rows, each holding numOtherInputs weights for the flat extra
                // inputs.
                for (int c4 = 0; c4 < nNConvLayer.filterChannels;c4++)
                {
                    for(int c3 = 0; c3 < numOtherInputs;c3++)
                    {
                        sb.Append(CultureInfo.InvariantCulture, $"{nNConvLayer.otherWeights[c4][c3].value},");
                    }
                    sb.Remove(sb.Length-1, 1);
                    sb.AppendLine();
                }
            }

            foreach (NNResidualBlock block in residualBlocks)
            {
                for (int c3 = 0; c3 < block.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < block.numChannels; c4++)
                    {
                        for (int c5 = 0; c5 < block.numChannels; c5++)
                        {
                            // The middle and output weights are interleaved as pairs in one row,
                            // so the loader must read them back two at a time in the same order.
                            sb.Append(CultureInfo.InvariantCulture, $"{block.weightsToMiddle[c3][c4][c5].value},{block.weightsToOutput[c3][c4][c5].value},");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        sb.AppendLine();
                    }

                for (int c5 = 0; c5 < block.numChannels; c5++)
                {
                    sb.Append(CultureInfo.InvariantCulture, $"{block.biasWeightsToMiddle[c5].value},{block.biasWeightsToOutput[c5].value},");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();
            }


            // hidden.Length + 1 weight layers, which includes the one into the outputs; each row
            // holds the weights leaving one source node.
            for (int c = 0; c < scoreNet.hidden.Length + 1; c++)
            {
                for (int c3 = 0; c3 < scoreNet.layerSize(c); c3++)
                {
                    for (int c4 = 0; c4 < scoreNet.weights[c][c3].Length; c4++)
                    {
                        sb.Append(CultureInfo.InvariantCulture, $"{scoreNet.weights[c][c3][c4].value},");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.AppendLine();
                }
            }

            //Move selection weights. Should eventually be opt indep
            for (int movei = 0; movei < 307; movei++)
            {
                // Always 307 moves, numHexes rows of grid weights each, then the hidden-layer row.
                for(int hexLoc = 0; hexLoc < numHexes; hexLoc++)
                {
                    for(int outChan = 0; outChan < filterLayers.Last().filterChannels; outChan++)
                    {
                        sb.Append(CultureInfo.InvariantCulture, $"{gridToMoveWeights[movei][hexLoc][outChan].value},");
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.AppendLine();
                }

                for (int c3 = 0; c3 < scoreNet.hidden.Last().Count(); c3++)
                {
                    sb.Append(CultureInfo.InvariantCulture, $"{hiddenToMoveWeights[movei][c3].value},");
                }
                sb.Remove(sb.Length-1, 1);
                sb.AppendLine();
            }

            File.WriteAllText(weightsFile, sb.ToString());
        }

        /// <summary>
        /// Reads a file written by saveWeights into the weight objects that already exist. When
        /// additionalMasterMoves is given, only the listed moves read head weights from the file,
        /// in ascending move order, and every other move is set to 0.01.
        /// </summary>
        public void loadWeights(string weightsFile, List<int> additionalMasterMoves = null)
        {
            var lines = File.ReadAllLines(weightsFile);

            List<float> allWeights = new List<float>();

            // Line breaks carry no meaning; every value is flattened into one list and consumed in
            // sequence through c.
            foreach (string line in lines)
            {
                string[] subWeights = line.Split(',');

                foreach (string s in subWeights)
                {
                    allWeights.Add(float.Parse(s, CultureInfo.InvariantCulture));
                }
            }

            int c = 0;

            var firstGridLayer = filterLayers[0];
            var gridChannels = firstGridLayer.outputGridByChannel[0].Length;

            // These counts are taken from the file, but the loops below walk the arrays built by
            // the constructor.
            numFilterLayers = (int)allWeights[c++];
            numResidualBlocks = (int)allWeights[c++];

            // Grid channels, hidden layer count and each hidden layer size must match the built
            // network; otherwise it throws before any weight is touched.
            if (gridChannels != (int)allWeights[c++])
            {
                throw new Exception("Wrong network size");
            }
            if (scoreNet.hidden.Length != allWeights[c++])
            {
                throw new Exception("Wrong network size");
            }
            foreach (NNCell[] cel in scoreNet.hidden)
            {
                if (cel.Length != allWeights[c++])
                {
                    throw new Exception("Wrong network size");
                }
            }

            // Same order as saveWeights: filter weights, biases, then extra-input weights for each
            // convolution layer.
            foreach (NNHexConvLayer nNConvLayer in filterLayers)
            {
                for (int c3 = 0; c3 < nNConvLayer.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < nNConvLayer.inputChannels; c4++)
                        for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                        {
                            nNConvLayer.weights[c3][c4][c5].value = allWeights[c++];
                        }
                for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                {
                    nNConvLayer.biasWeights[c5].value = allWeights[c++];
                }

                for (int c4 = 0; c4 < nNConvLayer.filterChannels; c4++)
                {
                    for (int c3 = 0; c3 < numOtherInputs; c3++)
                    {
                        nNConvLayer.otherWeights[c4][c3].value = allWeights[c++];
                    }
                }
            }

            // Read as interleaved pairs, matching the way saveWeights writes them.
            foreach (NNResidualBlock block in residualBlocks)
            {
                for (int c3 = 0; c3 < block.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < block.numChannels; c4++)
                        for (int c5 = 0; c5 < block.numChannels; c5++)
                        { 
                            block.weightsToMiddle[c3][c4][c5].value = allWeights[c++];
                            block.weightsToOutput[c3][c4][c5].value = allWeights[c++];
                        }
                
                for (int c5 = 0; c5 < block.numChannels; c5++)
                {
                    block.biasWeightsToMiddle[c5].value = allWeights[c++];
                    block.biasWeightsToOutput[c5].value = allWeights[c++];
                }
            }

            // Score network weights, layer by layer, including the weights into the outputs.
            for (int c2 = 0; c2 < scoreNet.hidden.Length + 1; c2++)
            {
                for (int c3 = 0; c3 < scoreNet.layerSize(c2); c3++)
                {
                    for (int c4 = 0; c4 < scoreNet.weights[c2][c3].Length; c4++)
                    {
                        scoreNet.weights[c2][c3][c4].value = allWeights[c++];
                    }
                }
            }

            //Move selection self-learning
            for (int movei = 0; movei < 307; movei++)
            {
                // A move left out of the list consumes no file values, so the file must hold head
                // rows only for the listed moves.
                bool withdraw = additionalMasterMoves != null && !additionalMasterMoves.Contains(movei);

                for (int hexLoc = 0; hexLoc < numHexes; hexLoc++)
                {
                    for (int outChan = 0; outChan < filterLayers.Last().filterChannels; outChan++)
                    {
                        if (withdraw)
                        {
                            // Every weight of a withdrawn move is set to the same constant, so its
                            // logit no longer depends on learned move-specific weights.
                            gridToMoveWeights[movei][hexLoc][outChan].value = 0.01f;
                        }
                        else
                        {
                            gridToMoveWeights[movei][hexLoc][outChan].value = allWeights[c++];
                        }
                    }
                }

                for (int c3 = 0; c3 < scoreNet.hidden.Last().Count(); c3++)
                {
                    if (withdraw)
                    {
                        hiddenToMoveWeights[movei][c3].value = 0.01f;
                    }
                    else
                    {
                        hiddenToMoveWeights[movei][c3].value = allWeights[c++];
                    }
                }
            }
        }

        //Loads the weight file and throws an exception if any weight is "different enough"
        public void checkLoadIntegrity(string weightsFile)
        {
            // Walks the saveWeights layout and compares each value with the loaded weight to
            // within 0.0001. The exception message is c after it has been incremented, so a
            // mismatch at flat index 40 reports 41.
            var lines = File.ReadAllLines(weightsFile);

            List<float> allWeights = new List<float>();

            foreach (string line in lines)
            {
                string[] subWeights = line.Split(',');

                foreach (string s in subWeights)
                {
                    allWeights.Add(float.Parse(s, CultureInfo.InvariantCulture));
                }
            }

            int c = 0;

            // The layer counts are reassigned from the file; the channel count and hidden sizes
            // are skipped without checking.
            numFilterLayers = (int)allWeights[c++];
            numResidualBlocks = (int)allWeights[c++];
            c++;

            c++;
            foreach (NNCell[] cel in scoreNet.hidden)
            {
                c++;
            }

            foreach (NNHexConvLayer nNConvLayer in filterLayers)
            {
                for (int c3 = 0; c3 < nNConvLayer.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < nNConvLayer.inputChannels; c4++)
                        for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                        {
                            if(Math.Abs(nNConvLayer.weights[c3][c4][c5].value - allWeights[c++]) > 0.0001)
                            {
                                throw new Exception(c.ToString());
                            }
                        }

                for (int c5 = 0; c5 < nNConvLayer.filterChannels; c5++)
                {
                    if (Math.Abs(nNConvLayer.biasWeights[c5].value - allWeights[c++]) > 0.0001)
                    {
                        throw new Exception(c.ToString());
                    }
                }

                for (int c4 = 0; c4 < nNConvLayer.filterChannels; c4++)
                {
                    for (int c3 = 0; c3 < numOtherInputs; c3++)
                    {
                        if (Math.Abs(nNConvLayer.otherWeights[c4][c3].value - allWeights[c++]) > 0.0001)
                        {
                            throw new Exception(c.ToString());
                        }
                    }
                }
            }

            foreach (NNResidualBlock block in residualBlocks)
            {
                for (int c3 = 0; c3 < block.FILTER_SIZE; c3++)
                    for (int c4 = 0; c4 < block.numChannels; c4++)
                        for (int c5 = 0; c5 < block.numChannels; c5++)
                        {
                            if (Math.Abs(block.weightsToMiddle[c3][c4][c5].value - allWeights[c++]) > 0.0001)
                            {
                                throw new Exception(c.ToString());
                            }
                            if (Math.Abs(block.weightsToOutput[c3][c4][c5].value - allWeights[c++]) > 0.0001)
                            {
                                throw new Exception(c.ToString());
                            }
                        }

                for (int c5 = 0; c5 < block.numChannels; c5++)
                {
                    if (Math.Abs(block.biasWeightsToMiddle[c5].value - allWeights[c++]) > 0.0001)
                    {
                        throw new Exception(c.ToString());
                    }
                    if (Math.Abs(block.biasWeightsToOutput[c5].value - allWeights[c++]) > 0.0001)
                    {
                        throw new Exception(c.ToString());
                    }
                }
            }

            for (int c2 = 0; c2 < scoreNet.hidden.Length + 1; c2++)
            {
                for (int c3 = 0; c3 < scoreNet.layerSize(c2); c3++)
                {
                    for (int c4 = 0; c4 < scoreNet.weights[c2][c3].Length; c4++)
                    {
                        if (Math.Abs(scoreNet.weights[c2][c3][c4].value - allWeights[c++]) > 0.0001)
                        {
                            throw new Exception(c.ToString());
                        }
                    }
                }
            }

            //Move selection self-learning
            for (int movei = 0; movei < 307; movei++)
            {
                // Expects head rows for all 307 moves, so a file loaded with additionalMasterMoves
                // will not line up here.
                for (int hexLoc = 0; hexLoc < numHexes; hexLoc++)
                {
                    for (int outChan = 0; outChan < filterLayers.Last().filterChannels; outChan++)
                    {
                        if (Math.Abs(gridToMoveWeights[movei][hexLoc][outChan].value - allWeights[c++]) > 0.0001)
                        {
                            throw new Exception(c.ToString());
                        }
                    }
                }

                for (int c3 = 0; c3 < scoreNet.hidden.Last().Count(); c3++)
                {
                    if (Math.Abs(hiddenToMoveWeights[movei][c3].value - allWeights[c++]) > 0.0001)
                    {
                        throw new Exception(c.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Finite-difference check for a weight that has no father or son cell, such as a move-head
        /// weight. The caller passes in the activation and error that train would use.
        /// </summary>
        public void testUnconnectedWeightGradient(NNWeight w, float fatherVal, float sonErr, List<int> allMasterMoves, List<float> allScores)
        {
            float deltaX = 0.000001f;
            float value = w.value;
            // Errors are stored as target minus output, the negative gradient, so the expected
            // derivative of the loss is -error * activation.
            float want = (-1) * sonErr * fatherVal;

            w.value = value + deltaX;

            float[] dummy = new float[1];
            // The one-element array makes runNet reuse its current extra inputs.
            runNet(dummy);
            float[] fVal = moveAndScoreErrors(allMasterMoves, allScores, false);
            // Loss: the negative log probability of the chosen move plus the unaveraged squared
            // score error.
            float totalError = (float)(-Math.Log(fVal[0])) + fVal[1];

            w.value = value - deltaX;
            runNet(dummy);
            fVal = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError2 = (float)(-Math.Log(fVal[0])) + fVal[1];

            // The weight is restored, but activations and moveOutputs still come from the value -
            // deltaX pass until runNet is called again.
            w.value = value;

            // Central difference: (loss at w + deltaX minus loss at w - deltaX) / (2 * deltaX).
            // Relative near 0 means the stored gradient matches.
            float obs = (totalError - totalError2) / (2 * deltaX);

            Console.WriteLine("Want: {0}  Obs: {1}  Relative: {2}  Moves: {3}  Players: {4}",
            want, obs, (want - obs) / want, allMasterMoves.Count, allScores.Count);
        }

        /// <summary>
        /// Same central-difference check for a weight linking two cells, with the expected gradient
        /// read from the weight's own father output and son error.
        /// </summary>
        public void testConnectedWeightGradient(NNWeight w, List<int> allMasterMoves, List<float> allScores)
        {
            float deltaX = 0.0001f;
            float value = w.value;

            float want = (-1) * w.son.error * w.father.output;

            //Activations may or may not change variables in batch move learning, so they need to be modified inline.
            w.value = value + deltaX;

            float[] dummy = new float[1];
            runNet(dummy); //Should not learn
            float[] fVal = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError = (float)(-Math.Log(fVal[0])) + fVal[1];

            w.value = value - deltaX;
            runNet(dummy);
            fVal = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError2 = (float)(-Math.Log(fVal[0])) + fVal[1];

            w.value = value;

            float obs = (totalError - totalError2) / (2 * deltaX);

            Console.WriteLine("Want: {0}  Obs: {1}  Relative: {2}  Moves: {3}  Players: {4}",
                want, obs, (want - obs) / want, allMasterMoves.Count, allScores.Count);
        }

        /// <summary>
        /// Checks one convolution weight against the output errors that train stored. A negative
        /// inChan selects the bias of outChan instead.
        /// </summary>
        public void testErrorGradient(int layerNum, int filterLoc, int inChan, int outChan, List<int> allMasterMoves, List<float> allScores)
        {
            bool nlInp = inChan < 0;

            NNHexConvLayer layer = filterLayers[layerNum];

            NNWeight w;
            if (nlInp)
            {
                w = layer.biasWeights[outChan];
            }
            else
            {
                w = layer.weights[filterLoc][inChan][outChan];
            }

            float deltaX = 0.0001f;
            float value = w.value;

            float want = 0;
            // The expected gradient sums over every output hex that reads an input through
            // filterLoc; the mapping gives -1 when that position falls off the grid.
            for (int c = 0; c < numHexes; c++)
            {
                int inHex = layer.outToInMapping[c][filterLoc];
                if (inHex > -1)
                {
                    // A bias acts as a constant input of 1 at every hex.
                    float act = nlInp ? 1 : layer.inputGridByChannel[inHex][inChan];
                    want -= layer.outputError[c][outChan] * act;
                }
            }

            //Advance to firing nodes
            Console.WriteLine("Base");
            w.value = value + deltaX;

            float[] dummy = new float[1];
            runNet(dummy);
            Console.WriteLine("Up");
            float[] fVal = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError = (float)(-Math.Log(fVal[0])) + fVal[1];

            w.value = value - deltaX;
            runNet(dummy);
            Console.WriteLine("Down");
            float[] fVal2 = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError2 = (float)(-Math.Log(fVal2[0])) + fVal2[1];

            w.value = value;

            float obs = (totalError - totalError2) / (2 * deltaX);

            Console.WriteLine($"LayerNum {layerNum}  FilterLoc {filterLoc}  InChan {inChan}  OutChan {outChan}  Want: {want}  Obs: {obs}  Relative: {(want - obs) / want}");
        }

        /// <summary>
        /// Residual version: topToMiddle selects the input-to-middle convolution and its middle
        /// errors, otherwise the middle-to-output convolution and its output errors.
        /// </summary>
        public void testResidualErrorGradient(int layerNum, int filterLoc, int inChan, int outChan,
            bool topToMiddle, List<int> allMasterMoves, List<float> allScores)
        {
            bool nlInp = inChan < 0;

            NNResidualBlock layer = residualBlocks[layerNum];

            NNWeight w;
            if (nlInp)
            {
                if (topToMiddle)
                {
                    w = layer.biasWeightsToMiddle[outChan];
                }
                else
                {
                    w = layer.biasWeightsToOutput[outChan];
                }
            }
            else
            {
                if (topToMiddle)
                {
                    w = layer.weightsToMiddle[filterLoc][inChan][outChan];
                }
                else
                {
                    w = layer.weightsToOutput[filterLoc][inChan][outChan];
                }
            }

            float deltaX = 0.0001f;
            float value = w.value;

            float want = 0;
            for (int c = 0; c < numHexes; c++)
            {
                int inHex = layer.outToInMapping[c][filterLoc];
                if (inHex > -1)
                {
                    // The activation comes from the block input for the first convolution and from
                    // the middle grid for the second, matching the weight chosen above.
                    float act = nlInp ? 1 : topToMiddle ? layer.inputGridByChannel[inHex][inChan] : layer.middleGridByChannel[inHex][inChan];
                    want -= (topToMiddle ? layer.middleError[c][outChan] : layer.outputError[c][outChan]) * act;
                }
            }

            //Advance to firing nodes
            Console.WriteLine("Base");
            w.value = value + deltaX;

            float[] dummy = new float[1];
            runNet(dummy);
            Console.WriteLine("Up");
            float[] fVal = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError = (float)(-Math.Log(fVal[0])) + fVal[1];

            w.value = value - deltaX;
            runNet(dummy);
            Console.WriteLine("Down");
            float[] fVal2 = moveAndScoreErrors(allMasterMoves, allScores, false);
            float totalError2 = (float)(-Math.Log(fVal2[0])) + fVal2[1];

            w.value = value;

            // Same central difference and loss as the other checks; the weight is restored just
            // before this, but network state reflects the lower perturbation.
            float obs = (totalError - totalError2) / (2 * deltaX);

            Console.WriteLine($"LayerNum {layerNum}  FilterLoc {filterLoc}  InChan {inChan}  OutChan {outChan}  Want: {want}  Obs: {obs}  Relative: {(want - obs) / want}");
        }
    }
}
