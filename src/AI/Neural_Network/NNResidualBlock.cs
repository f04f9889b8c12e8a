/*
 * Implements one residual block over a hex grid: two seven-tap hex convolutions, each followed by
 * ReLU, with a skip connection that adds the block's input to the second convolution before its
 * ReLU. Activations and errors are stored per hex as arrays of channel values. outToInMapping is
 * built once in the constructor and gives each hex its six neighbors and itself, with -1 for slots
 * that fall off the grid. The forward pass is setInputs or inputsFromOtherOutputs, then
 * refreshBlock. The backward pass is clearError, then filling outputError (for example with
 * pullErrorFromBelow), then calculateInputErrorAndAdjustWeights, which reads the activations left
 * by the last refreshBlock.
 */
using System;
using garvoVo.BaseLogic;
using System.Collections.Concurrent;
using garvoVo.BaseLogic.Tools;
using System.Threading.Tasks;

namespace garvoVo.Logic.TXM.AI.Neural_Network
{
    public class NNResidualBlock
    {
        /// <summary>
        /// Slots 0 to 5 are the six neighbor directions and slot 6 is the hex itself;
        /// createinToOutMapping writes these slot numbers directly, so this value cannot change
        /// without changing that method.
        /// </summary>
        public readonly int FILTER_SIZE = 7;


        // The integer is an Array index, -1 indicates not a neighbor.
        public int numHexes;
        /// <summary>
        /// For each hex, the neighbor index held in each slot: 4 is the previous index in the same
        /// column, 1 is the next one, 0 and 5 lie in the previous column, 2 and 3 lie in the next
        /// column, and 6 is the hex itself.
        /// </summary>
        public int[][] inToOutMapping;
        /// <summary>
        /// Equal to inToOutMapping with slots 0 to 5 rotated by three, so each direction holds its
        /// opposite; the forward and backward passes read only this table.
        /// </summary>
        public int[][] outToInMapping;
        /// <summary>
        /// Input, middle and output grids all have this many channels, which the skip connection
        /// requires.
        /// </summary>
        public int numChannels;

        /// <summary>
        /// Indexed [hex][channel]. The second half of refreshBlock reads it again for the skip
        /// connection, and the backward pass uses it as a ReLU gate, so it must not change between
        /// refreshBlock and calculateInputErrorAndAdjustWeights.
        /// </summary>
        public float[][] inputGridByChannel;
        /// <summary>
        /// ReLU output of the first convolution; the backward pass uses it both as the gate for
        /// middleError and as the source activation when updating weightsToOutput.
        /// </summary>
        public float[][] middleGridByChannel;
        public float[][] outputGridByChannel;

        /// <summary>
        /// Same shape as the grids. inputError and middleError are built up with +=, so they must
        /// be zeroed by clearError before each backward pass.
        /// </summary>
        public float[][] inputError;
        public float[][] middleError;
        public float[][] outputError;

        /// <summary>
        /// Indexed [filter slot][input channel][output channel] and shared by every hex, so each
        /// convolution has one 7 x C x C kernel.
        /// </summary>
        public NNWeight[][][] weightsToMiddle;
        public NNWeight[][][] weightsToOutput;

        /// <summary>
        /// One bias per output channel, added to that channel at every hex.
        /// </summary>
        public NNWeight[] biasWeightsToMiddle;
        public NNWeight[] biasWeightsToOutput;

        float lRate;

        bool makeParallel;

        /// <summary>
        /// inDim holds {column length, number of columns, channels}. numHexes is the product of the
        /// first two, and the hex index is column * inDim[0] + row.
        /// </summary>
        public NNResidualBlock(bool initialize, int[] inDim, float learning, CoreClrRandom rand, bool parallel) {
            makeParallel = parallel;
            numChannels = inDim[2];
            numHexes = inDim[0] * inDim[1];
            createinToOutMapping(inDim);
            lRate = learning;
            // Fan-in is seven taps times the channel count; for 32 channels that gives 0.25 / 224
            // ≈ 0.00112, so stDev ≈ 0.0334.
            float stDev = (float)Math.Sqrt(0.25 / (FILTER_SIZE * inDim[2]));
            // They say that it's more stable this way. This is variance, sqrt it to get stdev.

            inputGridByChannel = new float[numHexes][];
            inputError = new float[numHexes][];
            for (int hex = 0; hex < numHexes; ++hex) {
                inputGridByChannel[hex] = new float[numChannels];
                inputError[hex] = new float[numChannels];
                for (int channel = 0; channel < numChannels; ++channel)
                    inputGridByChannel[hex][channel] = inputError[hex][channel] = 0;
            }


            middleGridByChannel = new float[numHexes][];
            middleError = new float[numHexes][];
            for (int hex = 0; hex < numHexes; ++hex) {
                middleGridByChannel[hex] = new float[numChannels];
                middleError[hex] = new float[numChannels];
                for (int channel = 0; channel < numChannels; ++channel) {
                    middleGridByChannel[hex][channel] = middleError[hex][channel] = 0;
                }
            }


            outputGridByChannel = new float[numHexes][];
            outputError = new float[numHexes][];
            for (int hex = 0; hex < numHexes; ++hex) {
                outputGridByChannel[hex] = new float[numChannels];
                outputError[hex] = new float[numChannels];
                for (int channel = 0; channel < numChannels; ++channel) {
                    outputGridByChannel[hex][channel] = outputError[hex][channel] = 0;
                }
            }

            // The weights are created without end cells. This block reads .value itself and passes
            // the error and the source activation to updateError explicitly.
            weightsToMiddle = new NNWeight[FILTER_SIZE][][];
            weightsToOutput = new NNWeight[FILTER_SIZE][][];
            biasWeightsToMiddle = new NNWeight[numChannels];
            biasWeightsToOutput = new NNWeight[numChannels];
            for (int filter = 0; filter < FILTER_SIZE; ++filter) {
                weightsToMiddle[filter] = new NNWeight[numChannels][];
                weightsToOutput[filter] = new NNWeight[numChannels][];
                for (int ci = 0; ci < numChannels; ++ci) {
                    weightsToMiddle[filter][ci] = new NNWeight[numChannels];
                    weightsToOutput[filter][ci] = new NNWeight[numChannels];
                    for (int co = 0; co < numChannels; ++co) {
                        weightsToMiddle[filter][ci][co] = new NNWeight(null, null, stDev, rand);
                        weightsToOutput[filter][ci][co] = new NNWeight(null, null, stDev, rand);
                        if (filter == 0 && ci == 0) {   // Only once per output channel
                            // Bias weights are requested with a standard deviation of 0 instead of
                            // stDev.
                            biasWeightsToMiddle[co] = new NNWeight(null, null, 0f, rand);
                            biasWeightsToOutput[co] = new NNWeight(null, null, 0f, rand);
                        }
                    }
                }
            }
        }







        /// <summary>
        /// Runs the forward pass as two complete sweeps. Every middle value must exist before the
        /// second sweep starts, because each output hex reads the middle values of up to six
        /// neighbors. Slots holding -1 are skipped, so off-grid neighbors count as zero. Within a
        /// hex both branches add terms in the same order, so the parallel and sequential results
        /// are identical.
        /// </summary>
        public void refreshBlock() {
            if (makeParallel) {
                // Worker exceptions are queued instead of escaping Parallel.For, then all of them
                // are joined into one message. The second sweep reuses the queue, which is empty
                // whenever the first sweep did not throw.
                ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                Parallel.For(0, numHexes, (int midHex) =>
                {
                    try {
                        // Each iteration writes only its own middleGridByChannel[midHex] row, so
                        // no locks are needed here.
                        for (int co = 0; co < numChannels; co++) {
                            float convolution = biasWeightsToMiddle[co].value;
                            for (int filter = 0; filter < FILTER_SIZE; filter++) {
                                int inHex = outToInMapping[midHex][filter];
                                if (inHex > -1)
                                    for (int ci = 0; ci < numChannels; ++ci) {
                                        convolution += inputGridByChannel[inHex][ci] * weightsToMiddle[filter][ci][co].value;
                                    }
                            }
                            // ReLU: a negative sum becomes 0.
                            middleGridByChannel[midHex][co] = convolution < 0.0f ? 0.0f : convolution;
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
                    throw new Exception("Exception in NNResidualBlocks::refreshBlock, FirstHalf:\n" + excStr);
                }

                // Parallel.For returns only after all iterations finish, so every middle value is
                // final before this sweep begins.
                Parallel.For(0, numHexes, (int outHex) =>
                {
                    try {
                        for (int co = 0; co < numChannels; ++co) {
                            float convolution = biasWeightsToOutput[co].value;
                            for (int filter = 0; filter < FILTER_SIZE; filter++) {
                                int midHex = outToInMapping[outHex][filter];
                                if (midHex > -1)
                                    for (int ci = 0; ci < numChannels; ++ci) {
                                        convolution += middleGridByChannel[midHex][ci] * weightsToOutput[filter][ci][co].value;
                                    }
                            }
                            // Skip connection: the block's own input for the same hex and channel
                            // is added before the ReLU.
                            convolution += inputGridByChannel[outHex][co];
                            outputGridByChannel[outHex][co] = convolution < 0.0f ? 0.0f : convolution;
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
                    throw new Exception("Exception in NNResidualBlocks::refreshBlock, second half:\n" + excStr);
                }
            }
            else {
                // Sequential branch with the same two sweeps in the same order.
                for (int hex = 0; hex < numHexes; ++hex) {
                    // Do the first conv layer using the input, store to the middle.
                    for (int ch = 0; ch < numChannels; ++ch) {
                        float convolution = biasWeightsToMiddle[ch].value;  // Init to the bias for this channel.
                        for (int fValue = 0; fValue < FILTER_SIZE; ++fValue) {
                            int neighIndex = outToInMapping[hex][fValue];
                            if (neighIndex > -1)
                                for (int ci = 0; ci < numChannels; ++ci) {
                                    convolution += inputGridByChannel[neighIndex][ci] * weightsToMiddle[fValue][ci][ch].value;
                                }
                        }
                        middleGridByChannel[hex][ch] = convolution < 0.0f ? 0.0f : convolution;
                    }
                }
                for (int hex = 0; hex < numHexes; ++hex) {
                    // Now do the second half, store to the output.
                    for (int ch = 0; ch < numChannels; ++ch) {
                        float convolution = biasWeightsToOutput[ch].value;
                        for (int fValue = 0; fValue < FILTER_SIZE; ++fValue) {
                            int neighIndex = outToInMapping[hex][fValue];
                            if (neighIndex > -1)
                                for (int ci = 0; ci < numChannels; ++ci) {
                                    convolution += middleGridByChannel[neighIndex][ci] * weightsToOutput[fValue][ci][ch].value;
                                }
                        }
                        convolution += inputGridByChannel[hex][ch];
                        outputGridByChannel[hex][ch] = convolution < 0.0f ? 0.0f : convolution;
                    }
                }
            }
        }

        /// <summary>
        /// Copies values element by element into this block's own arrays, so later changes to
        /// other's outputs do not reach this block. other must have at least numHexes rows of
        /// numChannels values.
        /// </summary>
        public void inputsFromOtherOutputs(NNResidualBlock other) {
            for (int hex = 0; hex < numHexes; ++hex) {
                for (int ch = 0; ch < numChannels; ++ch) {
                    inputGridByChannel[hex][ch] = other.outputGridByChannel[hex][ch];
                }
            }
        }
        /// <summary>
        /// Same copy, taken from a convolution layer's output grid.
        /// </summary>
        public void inputsFromOtherOutputs(NNHexConvLayer other) {
            for (int hex = 0; hex < numHexes; ++hex) {
                for (int ch = 0; ch < numChannels; ++ch) {
                    inputGridByChannel[hex][ch] = other.outputGridByChannel[hex][ch];
                }
            }
        }
        /// <summary>
        /// Call this before each calculateInputErrorAndAdjustWeights, because that method adds into
        /// inputError and middleError; otherwise errors from the previous pass would carry over.
        /// </summary>
        public void clearError() {
            for (int hex = 0; hex < numHexes; ++hex) {
                for (int ch = 0; ch < numChannels; ++ch) {
                    inputError[hex][ch] = 0.0f;
                    middleError[hex][ch] = 0.0f;
                    outputError[hex][ch] = 0.0f;
                }
            }
        }
        /// <summary>
        /// Chains the backward pass by copying values: call it only after
        /// other.calculateInputErrorAndAdjustWeights has filled other.inputError.
        /// </summary>
        public void pullErrorFromBelow(NNResidualBlock other) {
            // The other "contains" the future layer, since we're going backwards.
            for (int hex = 0; hex < numHexes; ++hex) {
                for (int ch = 0; ch < numChannels; ++ch)
                    outputError[hex][ch] = other.inputError[hex][ch];
            }
        }
        /// <summary>
        /// Builds the neighbor tables for an offset layout. In an odd column, the side neighbors
        /// are the same row and the row below in each adjacent column; in an even column, they are
        /// the same row and the row above. Example with inDim[0] = 5: hex 13 (column 2, row 3,
        /// even) gets slots {8, 14, 18, 17, 12, 7, 13}. Hex 8 (column 1, row 3, odd) has 13 in slot
        /// 3, matching 13's slot 0.
        /// </summary>
        private void createinToOutMapping(int[] inputDimensions) {
            inToOutMapping = new int[numHexes][];
            for (int hexOuter = 0; hexOuter < inputDimensions[1]; ++hexOuter) {
                bool isOdd = (hexOuter & 1) == 1;
                bool isLeft = hexOuter == 0;
                bool isRight = hexOuter == inputDimensions[1] - 1;

                for (int hexInner = 0; hexInner < inputDimensions[0]; ++hexInner) {
                    bool isUp = hexInner == 0;
                    bool isDown = hexInner == inputDimensions[0] - 1;
                    int hexIndex = hexOuter * inputDimensions[0] + hexInner;

                    inToOutMapping[hexIndex] = new int[FILTER_SIZE];
                    // Slot 6 is the center tap, the hex itself, and is never -1.
                    inToOutMapping[hexIndex][6] = hexIndex;

                    // Slot 4 is the previous index in the column and is -1 in the first row; slot
                    // 1 is the next index and is -1 in the last row.
                    if (isUp) inToOutMapping[hexIndex][4] = -1;
                    else inToOutMapping[hexIndex][4] = (hexIndex - 1);

                    if (isDown) inToOutMapping[hexIndex][1] = -1;
                    else inToOutMapping[hexIndex][1] = (hexIndex + 1); 

                    // Odd column: slot 5 is the same row in the previous column and slot 0 is the
                    // row below it; slots 3 and 2 are the same pair in the next column.
                    if (isOdd) {
                        if (isLeft) inToOutMapping[hexIndex][0] = inToOutMapping[hexIndex][5] = -1;
                        else {
                            inToOutMapping[hexIndex][5] = (hexIndex - inputDimensions[0]);
                            if (isDown) inToOutMapping[hexIndex][0] = -1;
                            else inToOutMapping[hexIndex][0] = inToOutMapping[hexIndex][5] + 1;
                        }

                        if (isRight) inToOutMapping[hexIndex][2] = inToOutMapping[hexIndex][3] = -1;
                        else {
                            inToOutMapping[hexIndex][3] = (hexIndex + inputDimensions[0]);
                            if (isDown) inToOutMapping[hexIndex][2] = -1;
                            else inToOutMapping[hexIndex][2] = (inToOutMapping[hexIndex][3] + 1);
                        }

                    }
                    else {
                        // Even column: slot 0 is the same row in the previous column and slot 5 is
                        // the row above it; slots 2 and 3 are the same pair in the next column. As
                        // a result, slots 0 and 3, 1 and 4, and 2 and 5 point in opposite
                        // directions.
                        if (isLeft) inToOutMapping[hexIndex][0] = inToOutMapping[hexIndex][5] = -1;
                        else {
                            inToOutMapping[hexIndex][0] = (hexIndex - inputDimensions[0]);
                            if (isUp) inToOutMapping[hexIndex][5] = -1;
                            else inToOutMapping[hexIndex][5] = (inToOutMapping[hexIndex][0] - 1);
                        }

                        if (isRight) inToOutMapping[hexIndex][2] = inToOutMapping[hexIndex][3] = -1;
                        else {
                            inToOutMapping[hexIndex][2] = (hexIndex + inputDimensions[0]);
                            if (isUp) inToOutMapping[hexIndex][3] = -1;
                            else inToOutMapping[hexIndex][3] = (inToOutMapping[hexIndex][2] - 1);
                        }
                    }
                }
            }

            // outToInMapping[x][k] equals inToOutMapping[x][(k + 3) % 6], and slot 6 is kept. So
            // if outToInMapping[a][k] = b, then inToOutMapping[b][k] = a. For hex 13 in the
            // example above, this gives {17, 12, 7, 8, 14, 18, 13}.
            outToInMapping = new int[numHexes][];
            for (int outX = 0; outX < numHexes; ++outX) {
                outToInMapping[outX] = new int[FILTER_SIZE];
                outToInMapping[outX][6] = inToOutMapping[outX][6];

                for (int indexFrom = 0; indexFrom < 3; ++indexFrom) {
                    outToInMapping[outX][indexFrom] = inToOutMapping[outX][indexFrom + 3];
                }
                for (int indexTo = 3; indexTo < 6; ++indexTo) {
                    outToInMapping[outX][indexTo] = inToOutMapping[outX][indexTo - 3];
                }
            }
        }

        /// <summary>
        /// inputs is flattened hex-major: hex h, channel c sits at h * numChannels + c. With 4
        /// channels, hex 2 channel 1 is index 9. The array needs at least numHexes * numChannels
        /// entries.
        /// </summary>
        public void setInputs(float[] inputs) {
            for (int hex = 0; hex < numHexes; ++hex) {
                for (int currChan = 0; currChan < numChannels; ++currChan) {
                    inputGridByChannel[hex][currChan] = inputs[hex * numChannels + currChan];
                }
            }
        }

        /// <summary>
        /// Backpropagates outputError through the second convolution into middleError, then through
        /// the first convolution into inputError. Along the way, it calls updateError on a kernel
        /// weight once for each hex, valid tap and channel pair that uses it. The second sweep
        /// reads every hex's finished middleError, so it must start only after the first sweep is
        /// done.
        /// </summary>
        public void calculateInputErrorAndAdjustWeights(string message = "") {
            // Per-channel error totals over all hexes, used for the bias updates at the end,
            // because each bias feeds every hex with an input of 1.
            float[] sumOfOutputChanErrors= new float[numChannels];
            float[] sumOfMiddleChanErrors = new float[numChannels];
            if (makeParallel) {
                Parallel.For(0, numHexes, (int outHex) =>
                {
                    for (int outChan = 0; outChan < numChannels; ++outChan) {
                        // Locks are needed because different hexes share neighbor rows, the same
                        // weight objects and these totals. The order of additions then varies
                        // between runs, so float results can differ slightly from the sequential
                        // branch.
                        lock (sumOfOutputChanErrors) sumOfOutputChanErrors[outChan] += outputError[outHex][outChan];

                        for (int filter = 0; filter < FILTER_SIZE; filter++) {
                            int midHex = outToInMapping[outHex][filter];
                            if (midHex > -1)
                                for (int midChan = 0; midChan < numChannels; ++midChan) {
                                    // ReLU gate: error reaches a middle value only if that value
                                    // exceeded NNWeight.EPSILON in the forward pass.
                                    if (middleGridByChannel[midHex][midChan] > NNWeight.EPSILON) {
                                        lock (middleError[midHex]) middleError[midHex][midChan] += outputError[outHex][outChan] * weightsToOutput[filter][midChan][outChan].value;
                                    }
                                    // Passes this hex's output error and the middle activation
                                    // that fed it; the same weight is updated again for every
                                    // other hex and tap that uses it.
                                    lock (weightsToOutput[filter][midChan][outChan]) weightsToOutput[filter][midChan][outChan].updateError(lRate, outputError[outHex][outChan], middleGridByChannel[midHex][midChan], "");
                                }
                        }
                    }
                }
                );
            }
            else {
                // Sequential branch; only this branch forwards message to updateError, while the
                // parallel one passes an empty string.
                for (int outHex = 0; outHex < numHexes; ++outHex) {
                    for (int outChan = 0; outChan < numChannels; ++outChan) {
                        sumOfOutputChanErrors[outChan] += outputError[outHex][outChan];
                        for (int filter = 0; filter < FILTER_SIZE; filter++) {
                            int midHex = outToInMapping[outHex][filter];
                            if (midHex > -1)
                                for (int midChan = 0; midChan < numChannels; ++midChan) {
                                    if (middleGridByChannel[midHex][midChan] > NNWeight.EPSILON) {
                                        middleError[midHex][midChan] += outputError[outHex][outChan] * weightsToOutput[filter][midChan][outChan].value;
                                    }
                                    weightsToOutput[filter][midChan][outChan].updateError(lRate, outputError[outHex][outChan],
                                                                                            middleGridByChannel[midHex][midChan], message);
                                }
                        }
                    }
                }
            }

            // Same pattern one level down: middleError feeds inputError and the first kernel,
            // gated by the input activation.
            if (makeParallel) {
                Parallel.For(0, numHexes, (int midHex) =>
                {
                    for (int midChan = 0; midChan < numChannels; ++midChan) {
                        lock (sumOfMiddleChanErrors) sumOfMiddleChanErrors[midChan] += middleError[midHex][midChan];
                        for (int filter = 0; filter < FILTER_SIZE; filter++) {
                            int inHex = outToInMapping[midHex][filter];
                            if (inHex > -1)
                                for (int inChan = 0; inChan < numChannels; ++inChan) {
                                    if (inputGridByChannel[inHex][inChan] > NNWeight.EPSILON) {
                                        lock (inputError[inHex]) inputError[inHex][inChan] += middleError[midHex][midChan] * weightsToMiddle[filter][inChan][midChan].value;
                                    }
                                    lock (weightsToMiddle[filter][inChan][midChan]) weightsToMiddle[filter][inChan][midChan].updateError(lRate, middleError[midHex][midChan], inputGridByChannel[inHex][inChan], "");
                                }
                        }
                    }
                });
            }
            else {
                for (int midHex = 0; midHex < numHexes; ++midHex) {
                    for (int midChan = 0; midChan < numChannels; ++midChan) {
                        sumOfMiddleChanErrors[midChan] += middleError[midHex][midChan];
                        for (int filter = 0; filter < FILTER_SIZE; filter++) {
                            int inHex = outToInMapping[midHex][filter];
                            if (inHex > -1)
                                for (int inChan = 0; inChan < numChannels; ++inChan) {
                                    if (inputGridByChannel[inHex][inChan] > NNWeight.EPSILON) {
                                        inputError[inHex][inChan] += middleError[midHex][midChan] * weightsToMiddle[filter][inChan][midChan].value;
                                    }
                                    weightsToMiddle[filter][inChan][midChan].updateError(lRate, middleError[midHex][midChan], inputGridByChannel[inHex][inChan], message);
                                }
                        }
                    }
                }
            }
            // Gated by the input activation like the convolution paths, so inputs at or below
            // EPSILON receive no error from any path.
            for (int currHex = 0; currHex < numHexes; ++currHex) {
                for (int currChan = 0; currChan < numChannels; ++currChan) {
                    if (inputGridByChannel[currHex][currChan] > NNWeight.EPSILON) {
                        inputError[currHex][currChan] += outputError[currHex][currChan];      // Residual connection, go straight back to input.
                    }
                }
            }
            // Biases are updated last, with the summed per-channel errors and an activation of
            // 1.0. The middle totals include only errors that passed the ReLU gate, while the
            // output totals are not gated.
            for (int frChan = 0; frChan < numChannels; ++frChan) {
                biasWeightsToMiddle[frChan].updateError(lRate, sumOfMiddleChanErrors[frChan], 1.0f, message);
                biasWeightsToOutput[frChan].updateError(lRate, sumOfOutputChanErrors[frChan], 1.0f, message);
            }
        }

        /// <summary>
        /// Prints one output channel for every hex in index order, tab-separated; the final
        /// WriteLine ends a partial last line.
        /// </summary>
        public void printOutputChannel(int outChan) {
            for (int i = 0; i < numHexes; ++i) {
                Console.Write("{0}\t", outputGridByChannel[i][outChan]);
                if (i % 13 == 12) Console.WriteLine("");                    // New line every 13
            }
            Console.WriteLine("");
        }
        /// <summary>
        /// Same layout as printOutputChannel, reading the input grid instead.
        /// </summary>
        public void printInputChannel(int outChan) {
            for (int i = 0; i < numHexes; ++i) {
                Console.Write("{0}\t", inputGridByChannel[i][outChan]);
                if (i % 13 == 12) Console.WriteLine("");                    // New line every 13
            }
            Console.WriteLine("");
        }
        /// <summary>
        /// Draws output activations as colored spaces, with channels in groups of eight side by
        /// side. Each group takes nine text lines, and line r covers hexes 13 * r to 13 * r + 12.
        /// This reads hexes 0 to 116, so numHexes must be at least 117, and channels beyond the
        /// last full group of eight are not drawn.
        /// </summary>
        public void printActivationColorMap() {
            for (int charLayer = 0; charLayer < numChannels/8; ++charLayer) {
                for (int rowMult13 = 0; rowMult13 < 9; ++rowMult13) {
                    for (int charInLayer = 0; charInLayer < 8; ++charInLayer) {
                        int ch = charLayer * 8 + charInLayer;
                        for (int i = 0; i < 13; ++i) {
                            int idx = 13 * rowMult13 + i;
                            // Upper bounds are inclusive, so exactly 0.5 is dark blue and 1.2 is
                            // green.
                            if (outputGridByChannel[idx][ch] <= 0.0)
                                Console.BackgroundColor = ConsoleColor.DarkGray;
                            else if (outputGridByChannel[idx][ch] <= 0.5)
                                Console.BackgroundColor = ConsoleColor.DarkBlue;
                            else if (outputGridByChannel[idx][ch] <= 1.0)
                                Console.BackgroundColor = ConsoleColor.Blue;
                            else if (outputGridByChannel[idx][ch] <= 1.5)
                                Console.BackgroundColor = ConsoleColor.Green;
                            else if (outputGridByChannel[idx][ch] <= 2.0)
                                Console.BackgroundColor = ConsoleColor.Yellow;
                            else Console.BackgroundColor = ConsoleColor.Red;
                            Console.Write(" ");
                        }
                    }
                    // The background is reset before the newline so that later output is not
                    // colored.
                    Console.BackgroundColor = ConsoleColor.Black;
                    Console.WriteLine("");
                }
            }
            Console.WriteLine("");
        }
    }
}
