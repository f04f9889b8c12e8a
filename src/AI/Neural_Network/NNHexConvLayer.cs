/*
 * A convolution layer over a hex grid stored as a flat, row-major array. Each output hex sums a
 * per-channel bias, weights for a set of global on/off inputs shared by every hex, and a 7-slot
 * filter over itself and its six neighbours across all input channels, then applies ReLU or tanh.
 * The forward pass loads values with setInputs or inputsFromOtherOutputs, then calls refreshLayer.
 * Training calls clearError, fills outputError (directly or through pullErrorFromBelow), then
 * calls calculateInputErrorAndAdjustWeights, which fills inputError for the layer feeding this
 * one. Neighbour tables are built once in the constructor, and both passes share them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using garvoVo.BaseLogic.Tools;

namespace garvoVo.Logic.TXM.AI.Neural_Network
{
    public class NNHexConvLayer
    {
        /// <summary>
        /// Column count times row count; every grid and mapping table has this many rows.
        /// </summary>
        public int numHexes;

        //WEIGHTS AND MAPS
        public int[][] inToOutMapping;
        /// <summary>
        /// For each output hex, the input hex seen through each filter slot, or -1 off the board.
        /// It pairs with inToOutMapping so that the scatter and gather paths apply the same weight
        /// to the same hex pair.
        /// </summary>
        public int[][] outToInMapping;

        //INPUTS AND OUTPUTS
        public int inputChannels;
        /// <summary>
        /// Number of output channels; each has its own bias weight and its own row of otherWeights.
        /// </summary>
        public int filterChannels;

        /// <summary>
        /// Indexed [hex][channel], as are outputGridByChannel and both error grids.
        /// </summary>
        public float[][] inputGridByChannel;
        public float[][] outputGridByChannel;

        /// <summary>
        /// Accumulated with +=, so clearError must run before each backward pass; another layer
        /// reads it through pullErrorFromBelow.
        /// </summary>
        private float[][] inputError;
        public float[][] outputError;
        /// <summary>
        /// Filled from the tail of the setInputs vector; each true entry adds its weight to every
        /// hex and channel alike.
        /// </summary>
        private bool[] otherInputs;

        /// <summary>
        /// Indexed [filter slot][input channel][output channel]; one filter is shared by all hexes.
        /// </summary>
        public NNWeight[][][] weights;
        public NNWeight[] biasWeights;
        /// <summary>
        /// Indexed [output channel][other input].
        /// </summary>
        public NNWeight[][] otherWeights;

        private float lRate;
        private bool binaryInputs;
        private bool makeParallel;

        /// <summary>
        /// True selects ReLU and false selects tanh in both passes. The field initializer runs
        /// before the constructor body, so the constructor's scale adjustment always sees true.
        /// </summary>
        public bool USE_LIN_RECT = true;


        /// <summary>
        /// Six neighbours plus the hex itself; slot 6 is always the centre.
        /// </summary>
        public readonly int FILTER_SIZE = 7;

        //CONSTRUCTION
        public NNHexConvLayer(bool initialize, int[] inDim, int filtChan, 
            int otherInSize, bool binary, float learning, CoreClrRandom rand, bool parallel)
        {
            makeParallel = parallel;
            // inDim holds [columns, rows, channels]; createinToOutMapping iterates columns from
            // inDim[0] and rows from inDim[1].
            inputChannels = inDim[2];
            filterChannels = filtChan;
            // Must be set before the mapping tables are built, because createinToOutMapping sizes
            // them from numHexes.
            numHexes = inDim[0] * inDim[1];

            //ALL WEIGHTS INITIALIZED HERE
            createinToOutMapping(inDim);

            lRate = learning;

            // He-style scale, the square root of 2 over the fan-in, where fan-in is every filter
            // input plus every other input. For example, 3 channels and 4 other inputs give sqrt(2
            // / 25) ≈ 0.283.
            float stDev = (float)Math.Sqrt(2.0 / (FILTER_SIZE * inDim[2] + otherInSize));

            //adjust stdev for ReLU layer
            if (USE_LIN_RECT && !binary)
                stDev *= 2.3f;
            // With USE_LIN_RECT true at this point, non-binary layers get the 2.3 factor and
            // binary layers get 2.5 instead; the two never combine.
            if (binary)
                stDev *= 2.5f;

            binaryInputs = binary;
            // Its length fixes how many trailing values setInputs reads after the hex grid.
            otherInputs = new bool[otherInSize];

            //initialize input grids
            inputGridByChannel = new float[numHexes][];
            inputError = new float[numHexes][];
            for (int i = 0; i < numHexes; i++)
            {
                inputGridByChannel[i] = new float[inputChannels];
                inputError[i] = new float[inputChannels];
                for (int j = 0; j < inputChannels; j++)
                    inputGridByChannel[i][j] = inputError[i][j] = 0;
            }

            //initialize output grids
            outputGridByChannel = new float[numHexes][];
            outputError = new float[numHexes][];
            for (int i = 0; i < numHexes; i++)
            {
                outputGridByChannel[i] = new float[filterChannels];
                outputError[i] = new float[filterChannels];
                for (int i2 = 0; i2 < filterChannels; i2++)
                    outputGridByChannel[i][i2] = outputError[i][i2] = 0;
            }

            //initialize weights
            weights = new NNWeight[FILTER_SIZE][][];
            biasWeights = new NNWeight[filterChannels];
            otherWeights = new NNWeight[filterChannels][];

            for (int f = 0; f < FILTER_SIZE; f++)
            {
                weights[f] = new NNWeight[inputChannels][];
                for (int byCin = 0; byCin < inputChannels; byCin++)
                {
                    weights[f][byCin] = new NNWeight[filterChannels];
                    for (int byCout = 0; byCout < filterChannels; byCout++)
                    {
                        // Every filter weight receives the scaled stDev and the shared random
                        // source.
                        weights[f][byCin][byCout] = new NNWeight(null, null, stDev, rand);

                        //only need to initialize these once per layer, not once per weight in the filter
                        if (f == 0 && byCin == 0)
                        {
                            // Runs only on the first (f, byCin) pass, so each output channel gets
                            // exactly one bias and one row of other-input weights. The bias is
                            // given 0 where all other weights are given stDev.
                            biasWeights[byCout] = new NNWeight(null, null, 0, rand);

                            otherWeights[byCout] = new NNWeight[otherInSize];
                            for (int o = 0; o < otherInSize; o++)
                            {
                                otherWeights[byCout][o] = new NNWeight(null, null, stDev, rand);
                            }
                        }
                    }
                }
            }
        }

        //UTILITY
        public void refreshLayer()
        {
            // The binary path scatters rather than gathers. Outputs start at the bias, and each
            // input above 0.5 adds its filter weights to up to seven output hexes, while inputs at
            // or below 0.5 are skipped. Any input above 0.5 counts as exactly 1, so 0.7
            // contributes the same as 1.0.
            if (binaryInputs)
            {
                for (int outHex = 0; outHex < numHexes; outHex++)
                {
                    for (int outChan = 0; outChan < filterChannels; outChan++)
                    {
                        outputGridByChannel[outHex][outChan] = biasWeights[outChan].value;
                    }
                }

                for (int inHex = 0; inHex < numHexes; inHex++)
                {
                    for (int inChan = 0; inChan < inputChannels; inChan++)
                    {
                        if (inputGridByChannel[inHex][inChan] > 0.5)
                        {
                            for (int hexToOut = 0; hexToOut < FILTER_SIZE; hexToOut++)
                            {
                                // Slot hexToOut points from the input hex to an output hex. The
                                // weight for the same slot is used, which matches the gather path
                                // because outToInMapping swaps opposite slots.
                                int outHex = inToOutMapping[inHex][hexToOut];
                                if (outHex > -1)
                                {
                                    for (int outChan = 0; outChan < filterChannels; outChan++)
                                    {
                                        outputGridByChannel[outHex][outChan] +=
                                            weights[hexToOut][inChan][outChan].value;
                                    }
                                }
                            }
                        }
                    }
                }

                // Global inputs are added uniformly to every hex and channel, as if present at
                // each position.
                for (int o = 0; o < otherInputs.Length; o++)
                {
                    if (otherInputs[o])
                    {
                        for (int outHex = 0; outHex < numHexes; outHex++)
                        {
                            for (int outChan = 0; outChan < filterChannels; outChan++)
                            {
                                outputGridByChannel[outHex][outChan] += otherWeights[outChan][o].value;
                            }
                        }
                    }
                }

                // The activation runs only after every contribution has been summed.
                for (int outHex = 0; outHex < numHexes; outHex++)
                {
                    for (int outChan = 0; outChan < filterChannels; outChan++)
                    {
                        if (this.USE_LIN_RECT)
                        {
                            if (outputGridByChannel[outHex][outChan] < 0)
                                outputGridByChannel[outHex][outChan] = 0;
                        }
                        else
                        {
                            outputGridByChannel[outHex][outChan] = (float)Math.Tanh(outputGridByChannel[outHex][outChan]);
                        }
                    }
                }
            }
            else
            {
                // Both non-binary paths compute the same gather: bias plus active other weights
                // plus the filter over outToInMapping neighbours, followed by the activation.
                if (makeParallel)
                {
                    // Each outHex iteration writes only its own output row, so iterations share no
                    // writes. Exceptions are caught per hex and queued, so the remaining hexes
                    // still run, and afterwards all of them are rethrown in one Exception whose
                    // message concatenates them.
                    ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
                    Parallel.For(0, numHexes, (int outHex) =>
                    {
                        try
                        {
                            for (int outChan = 0; outChan < filterChannels; outChan++)
                            {
                                // temp holds the weighted sum for this hex and output channel
                                float temp = biasWeights[outChan].value;
                                for (int o = 0; o < otherInputs.Length; o++)
                                {
                                    if (otherInputs[o])
                                        temp += otherWeights[outChan][o].value;
                                }

                                for (int hexToIn = 0; hexToIn < FILTER_SIZE; hexToIn++)
                                {
                                    int inHex = outToInMapping[outHex][hexToIn];
                                    // A -1 slot means the neighbour is off the board, which acts
                                    // as zero padding.
                                    if (inHex > -1)
                                    {
                                        for (int inChan = 0; inChan < inputChannels; inChan++)
                                        {
                                            // For each input...
                                            float inval = inputGridByChannel[inHex][inChan];
                                            // ...multiply by it's weight and add to temp
                                            temp += inval * weights[hexToIn][inChan][outChan].value;
                                        }
                                    }
                                }

                                // perform non-linearity
                                if (this.USE_LIN_RECT)
                                {
                                    // ReLU clamps negative sums to 0 and keeps positive sums
                                    // unchanged.
                                    if (temp < 0)
                                        outputGridByChannel[outHex][outChan] = 0;
                                    else
                                        outputGridByChannel[outHex][outChan] = temp;
                                }
                                else
                                {
                                    outputGridByChannel[outHex][outChan] = (float)Math.Tanh(temp);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            exceptions.Enqueue(e);
                        }
                    });
                    if(!exceptions.IsEmpty)
                    {
                        string exceptionString = "";
                        Exception eP = null;
                        // Drains the queue so that every collected exception appears in the thrown
                        // message.
                        while(!exceptions.IsEmpty)
                        {
                            if(exceptions.TryDequeue(out eP))
                            exceptionString += eP + "\n\n\n";
                        }
                        throw new Exception("Exception in NNHexConvLayer::refreshLayer:\n" + 
                            exceptionString);
                    }
                }
                else
                {
                    // Sequential version of the parallel loop above, with identical arithmetic.
                    for (int outHex = 0; outHex < numHexes; outHex++)
                    {
                        for (int outChan = 0; outChan < filterChannels; outChan++)
                        {
                            // temp holds the weighted sum for this hex and output channel
                            float temp = biasWeights[outChan].value;
                            for (int o = 0; o < otherInputs.Length; o++)
                            {
                                if (otherInputs[o])
                                    temp += otherWeights[outChan][o].value;
                            }

                            for (int hexToIn = 0; hexToIn < FILTER_SIZE; hexToIn++)
                            {
                                int inHex = outToInMapping[outHex][hexToIn];
                                if (inHex > -1)
                                {
                                    for (int inChan = 0; inChan < inputChannels; inChan++)
                                    {
                                        // For each input...
                                        float inval = inputGridByChannel[inHex][inChan];
                                        // ...multiply by it's weight and add to temp
                                        temp += inval * weights[hexToIn][inChan][outChan].value;
                                    }
                                }
                            }

                            // perform non-linearity
                            if (this.USE_LIN_RECT)
                            {
                                if (temp < 0)
                                    outputGridByChannel[outHex][outChan] = 0;
                                else
                                    outputGridByChannel[outHex][outChan] = temp;
                            }
                            else
                            {
                                outputGridByChannel[outHex][outChan] = (float)Math.Tanh(temp);
                            }
                        }
                    }
                }
                
            }
        }

        //CORE OPERATIONS
        public void inputsFromOtherOutputs(NNHexConvLayer other)
        {
            // Copies the other layer's outputs as this layer's inputs. The other layer needs the
            // same hex count and at least inputChannels output channels. otherInputs is left as
            // the last setInputs set it.
            for (int i = 0; i < numHexes; i++)
            {
                for (int inChan = 0; inChan < inputChannels; inChan++)
                {
                    inputGridByChannel[i][inChan] = other.outputGridByChannel[i][inChan];
                }
            }
        }

        public void clearError()
        {
            // Clears both error grids; the backward pass only adds to them.
            for (int i = 0; i < numHexes; i++)
            {
                for (int j = 0; j < inputChannels; j++)
                {
                    inputError[i][j] = 0;
                }
            }
            for (int i = 0; i < numHexes; i++)
            {
                for (int j = 0; j < filterChannels; j++)
                {
                    outputError[i][j] = 0;
                }
            }
        }

        public void pullErrorFromBelow(NNHexConvLayer other)
        {
            // Copies the other layer's inputError into this layer's outputError. The other layer
            // needs at least filterChannels input channels.
            for (int i = 0; i < numHexes; i++)
            {
                for (int j = 0; j < this.filterChannels; j++)
                {
                    outputError[i][j] = other.inputError[i][j];
                }
            }
        }

        /// <summary>
        /// Same copy, taken from an NNResidualBlock's inputError.
        /// </summary>
        public void pullErrorFromBelow(NNResidualBlock other)
        {
            for (int i = 0; i < numHexes; i++)
            {
                for (int j = 0; j < filterChannels; j++)
                {
                    outputError[i][j] = other.inputError[i][j];
                }
            }
        }

        // DirIndices:
        // 0: Up-Left
        // 1: Up
        // 2: Up-Right
        // 3: Down-Left
        // 4: Down
        // 5: Down-Right
        // 6: Centre
        private void createinToOutMapping(int[] inputDimensions)
        {
            // Slots by code: 4 is the left neighbour (hex - 1) and 1 is the right (hex + 1). On
            // odd rows, 5 and 3 are the hexes directly above and below, and 0 and 2 are one column
            // to their right. On even rows, 0 and 2 are directly above and below, and 5 and 3 are
            // one column to their left. Slots k and k + 3 always point in opposite directions.
            inToOutMapping = new int[numHexes][];
            for (int r = 0; r < inputDimensions[1]; r++)
            {
                // Odd rows are shifted half a hex right relative to even rows, which decides
                // whether the diagonal neighbours lie at column c + 1 or c - 1.
                bool oddRow = (r & 1) == 1;
                bool topRow = r == 0;
                bool bottomRow = r == inputDimensions[1] - 1;
                for (int c = 0; c < inputDimensions[0]; c++)
                {
                    bool leftCol = c == 0;
                    bool rightCol = c == inputDimensions[0] - 1;

                    int hexIndex = r * inputDimensions[0] + c;
                    inToOutMapping[hexIndex] = new int[FILTER_SIZE];
                    inToOutMapping[hexIndex][6] = hexIndex;

                    if (leftCol)
                        inToOutMapping[hexIndex][4] = -1;
                    else
                        inToOutMapping[hexIndex][4] = hexIndex - 1;

                    if (rightCol)
                        inToOutMapping[hexIndex][1] = -1;
                    else
                        inToOutMapping[hexIndex][1] = hexIndex + 1;

                    if (oddRow)
                    {
                        if (topRow)
                        {
                            inToOutMapping[hexIndex][0] = inToOutMapping[hexIndex][5] = -1;
                        }
                        else
                        {
                            // Example with 13 columns: hex 13 (row 1, column 0) gets slot 5 = 0,
                            // slot 0 = 1, slot 3 = 26, slot 2 = 27, slot 1 = 14 and slot 4 = -1.
                            inToOutMapping[hexIndex][5] = hexIndex - inputDimensions[0];
                            // In the right column of an odd row, the column + 1 diagonal would
                            // wrap onto the next row, so it is marked -1.
                            if (rightCol)
                                inToOutMapping[hexIndex][0] = -1;
                            else
                                inToOutMapping[hexIndex][0] = inToOutMapping[hexIndex][5] + 1;
                        }

                        if (bottomRow)
                        {
                            inToOutMapping[hexIndex][2] = inToOutMapping[hexIndex][3] = -1;
                        }
                        else
                        {
                            inToOutMapping[hexIndex][3] = hexIndex + inputDimensions[0];
                            if (rightCol)
                                inToOutMapping[hexIndex][2] = -1;
                            else
                                inToOutMapping[hexIndex][2] = inToOutMapping[hexIndex][3] + 1;
                        }
                    }
                    else
                    {
                        if (topRow)
                        {
                            inToOutMapping[hexIndex][0] = inToOutMapping[hexIndex][5] = -1;
                        }
                        else
                        {
                            inToOutMapping[hexIndex][0] = hexIndex - inputDimensions[0];
                            // In the left column of an even row, the column - 1 diagonal would
                            // wrap onto the previous row, so it is marked -1.
                            if (leftCol)
                                inToOutMapping[hexIndex][5] = -1;
                            else
                                inToOutMapping[hexIndex][5] = inToOutMapping[hexIndex][0] - 1;
                        }

                        if (bottomRow)
                        {
                            inToOutMapping[hexIndex][2] = inToOutMapping[hexIndex][3] = -1;
                        }
                        else
                        {
                            inToOutMapping[hexIndex][2] = hexIndex + inputDimensions[0];
                            if (leftCol)
                                inToOutMapping[hexIndex][3] = -1;
                            else
                                inToOutMapping[hexIndex][3] = inToOutMapping[hexIndex][2] - 1;
                        }
                    }
                }
            }


            // Now need to reverse the ITO mapping to get the OTI mapping
            outToInMapping = new int[numHexes][];
            // outToInMapping[r][k] takes inToOutMapping[r][(k + 3) mod 6], the neighbour in the
            // opposite direction. That neighbour's own slot k points back at r, so gather and
            // scatter pair the same hexes with weight slot k.
            for (int r = 0; r < numHexes; r++)
            {
                outToInMapping[r] = new int[FILTER_SIZE];
                outToInMapping[r][6] = inToOutMapping[r][6];
                for (int i = 0; i < 3; i++)
                {
                    outToInMapping[r][i] = inToOutMapping[r][i + 3];
                }
                for (int i = 3; i < 6; i++)
                {
                    outToInMapping[r][i] = inToOutMapping[r][i - 3];
                }
            }
        }

        /// <summary>
        /// The expected layout is hex-major with channels contiguous, followed by one value per
        /// other input. For example, with 10 hexes and 3 channels, hex 2 channel 1 is element 7 and
        /// the other inputs start at 30.
        /// </summary>
        public void setInputs(float[] inputs)
        {
            for (int i = 0; i < numHexes; i++)
            {
                for (int j = 0; j < inputChannels; j++)
                    inputGridByChannel[i][j] = inputs[i * inputChannels + j];
            }
            int nextStart = numHexes * inputChannels;

            for (int i = 0; i < otherInputs.Length; i++)
            {
                // Other inputs are stored as booleans, with values above 0.5 counting as on.
                otherInputs[i] = inputs[nextStart + i] > 0.5;
            }
        }

        /// <summary>
        /// Propagates outputError back through the shared filter into inputError and updates every
        /// weight through NNWeight.updateError. The derivative factor comes from this layer's
        /// inputs, which are the activations of whatever produced them. No derivative of this
        /// layer's own activation is applied here.
        /// </summary>
        public void calculateInputErrorAndAdjustWeights(String message = "")
        {
            // Per-channel sum of output error over all hexes. It drives both the bias update and
            // the other-input updates, since those weights act on every hex.
            float[] biasWeightErrorTemp = new float[filterChannels];
            for (int i = 0; i < numHexes; i++)
            {
                for (int outChan = 0; outChan < filterChannels; outChan++)
                {
                    biasWeightErrorTemp[outChan] += outputError[i][outChan];

                    for (int hexToIn = 0; hexToIn < FILTER_SIZE; hexToIn++)
                    {
                        int inHex = outToInMapping[i][hexToIn];
                        if (inHex > -1)
                        {
                            for (int inChan = 0; inChan < inputChannels; inChan++)
                            {
                                // The ReLU gate passes error only to inputs above 0; the tanh
                                // branch scales by 1 - x², floored at 0.05.
                                if (USE_LIN_RECT)
                                {
                                    // Only need to update error for non-dying ReLUs
                                    if (inputGridByChannel[inHex][inChan] > 0)
                                        inputError[inHex][inChan] +=
                                            outputError[i][outChan] *
                                            weights[hexToIn][inChan][outChan].value;
                                }
                                else
                                {
                                    float tanhTrick = inputGridByChannel[inHex][inChan];
                                    inputError[inHex][inChan] +=
                                        outputError[i][outChan] * weights[hexToIn][inChan][outChan].value
                                        * (float)Math.Max(0.05, (1 - tanhTrick * tanhTrick));
                                }
                                // A filter weight is updated once for each output hex where its
                                // slot lands on the board, so with 100 hexes a centre-slot weight
                                // gets 100 updates per call.
                                weights[hexToIn][inChan][outChan].updateError(lRate,
                                    outputError[i][outChan], inputGridByChannel[inHex][inChan], message);
                            }
                        }
                    }
                }
            }
            for (int ff = 0; ff < filterChannels; ff++)
            {
                // The bias input is a constant 1, so its update uses the summed error directly.
                biasWeights[ff].updateError(lRate, biasWeightErrorTemp[ff], 1, "");
                for (int o = 0; o < otherInputs.Length; o++)
                {
                    if (otherInputs[o])
                    {
                        // An active other input also acts as 1 at every hex, so it shares the
                        // bias's summed error; inactive inputs are left unchanged.
                        otherWeights[ff][o].updateError(lRate, biasWeightErrorTemp[ff], 1, message);
                    }
                }
            }
        }

        //RUNTIME DEBUGGING
        public void printOutputChannel(int outChan)
        {
            // Prints 13 values per console line.
            for (int i = 0; i < numHexes; i++)
            {
                System.Console.Write("{0}\t", outputGridByChannel[i][outChan]);
                if (i % 13 == 12)
                    System.Console.WriteLine("");
            }
            System.Console.WriteLine();
        }

        public void printInputChannel(int outChan)
        {
            for (int i = 0; i < numHexes; i++)
            {
                System.Console.Write("{0}\t", inputGridByChannel[i][outChan]);
                if (i % 13 == 12)
                    System.Console.WriteLine("");
            }
            System.Console.WriteLine();
        }
        public void printActivationColorMap()
        {
            // Shows channels in blocks of 8 side by side, each as a 9 × 13 patch, so it reads
            // hexes 0 to 116. Channels past the last full block of 8 are not shown.
            for (int chanBlock = 0; chanBlock < filterChannels / 8; chanBlock++)
            {
                for (int row = 0; row < 9; row++)
                {
                    for (int chanRevIndex = 0; chanRevIndex < 8; chanRevIndex++)
                    {
                        int chan = chanBlock * 8 + chanRevIndex;
                        for (int colRevIndex = 0; colRevIndex < 13; colRevIndex++)
                        {
                            int hexIndex = 13 * row + colRevIndex;
                            //activations above 2 are displayed as red, using the 16 named console colors
                            if (outputGridByChannel[hexIndex][chan] <= 0)
                            {
                                System.Console.BackgroundColor = ConsoleColor.DarkGray;
                            }
                            else if (outputGridByChannel[hexIndex][chan] <= 0.5)
                            {
                                System.Console.BackgroundColor = ConsoleColor.DarkBlue;
                            }
                            else if (outputGridByChannel[hexIndex][chan] <= 1)
                            {
                                System.Console.BackgroundColor = ConsoleColor.Blue;
                            }
                            else if (outputGridByChannel[hexIndex][chan] <= 1.5)
                            {
                                System.Console.BackgroundColor = ConsoleColor.Green;
                            }
                            else if (outputGridByChannel[hexIndex][chan] <= 2)
                            {
                                System.Console.BackgroundColor = ConsoleColor.Yellow;
                            }
                            else
                            {
                                System.Console.BackgroundColor = ConsoleColor.Red;
                            }

                            System.Console.Write(" ");
                        }
                    }
                    // Resets the background before each newline so the colour does not spill into
                    // the rest of the console line.
                    System.Console.BackgroundColor = ConsoleColor.Black;
                    System.Console.WriteLine();
                }
            }
            Console.WriteLine();
        }
        
        //LOCAL
        private void addOtherInputWeights(int otherIn)
        {
            // Adds one active other input's weight to every hex and channel, the same step the
            // binary path of refreshLayer performs inline.
            if (otherInputs[otherIn])
            {
                for (int outHex = 0; outHex < numHexes; outHex++)
                {
                    for (int outChan = 0; outChan < filterChannels; outChan++)
                    {
                        outputGridByChannel[outHex][outChan] += otherWeights[outChan][otherIn].value;
                    }
                }
            }
        }
    }
}
