/*
 * Exercises NeuralNet, NNHexConvLayer and AlphaNet, each built with a seeded CoreClrRandom so the
 * starting weights repeat from run to run. Outputs are read only after inputs are set and the net
 * is refreshed or run, and training takes an input together with a target. Two tests save weights
 * to a uniquely named temporary csv and load them into a net built with false and another seed.
 * They then compare outputs exactly and delete the file in a finally block.
 */
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.AI.Neural_Network;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class NeuralNetTests
    {
        private static string TempFile()
        {
            // A new GUID on each call keeps test runs from sharing a weights file.
            return Path.Combine(Path.GetTempPath(), "txm-net-" + Guid.NewGuid().ToString("N") + ".csv");
        }

        [Fact]
        public void NeuralNetLearnsAndLoadsTheWeightsItSaved()
        {
            int[] layers = { 5, 6, 2 };
            float[] learning = { 0.05f, 0.05f };
            var squashing = new[] { NNNeuron.SQUASHING.LINEAR, NNNeuron.SQUASHING.EXT_TANH, NNNeuron.SQUASHING.LINEAR };
            var net = new NeuralNet(true, 1, layers, learning, squashing, "", new CoreClrRandom(5), false);
            float[] input = { 0.5f, -1f, 0.25f, 1f };
            float[] target = { 0.3f, -0.2f };
            Func<NeuralNet, float[]> run = n =>
            {
                n.setInputs(input);
                n.refreshAll();
                return n.outputs.Select(o => o.output).ToArray();
            };
            // Sums the squared error over both outputs from a fresh forward pass on each call.
            Func<float> error = () => run(net).Zip(target, (o, t) => (t - o) * (t - o)).Sum();

            float before = error();
            for (int step = 0; step < 20; step++)
            {
                // The target is cloned on every step, so any change train makes to its argument
                // cannot leak into later steps or into error().
                net.train(input, (float[])target.Clone());
            }
            // Twenty steps must bring the error below a quarter of its starting value.
            Assert.True(error() < before / 4, "training does not lower the error");

            string path = TempFile();
            try
            {
                net.saveWeights(path);
                // false with a path loads the saved weights. Seed 99 differs from 5, so equal
                // outputs show the weights came from the file.
                var loaded = new NeuralNet(false, 1, layers, learning, squashing, path, new CoreClrRandom(99), false);
                Assert.Equal(run(net), run(loaded));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FlatTanhNeuronPassesBackTheSlopeAtItsOutput()
        {
            var squashing = new[] { NNNeuron.SQUASHING.LINEAR, NNNeuron.SQUASHING.FLAT_TANH, NNNeuron.SQUASHING.LINEAR };
            var net = new NeuralNet(true, 1, new[] { 2, 2, 1 }, new[] { 0.01f, 0.01f }, squashing, "", new CoreClrRandom(5), false);
            // Sets hidden neuron 1's incoming weights and its 0.5 weight to the output, so that
            // its input sum comes to 1 as the comment below traces.
            net.weights[0][0][1].value = 0f;
            net.weights[0][1][1].value = 1f;
            net.weights[1][1][0].value = 0.5f;

            float[] outputError = net.train(new[] { 1f }, new[] { 1f });

            // a sum of 1 gives 1 / (1 + 1) = 0.5, where the slope 1 / (1 + 1)^2 is (1 - 0.5)^2
            Assert.Equal(0.5f, net.hidden[0][1].output);
            // The error passed back equals the output error times the 0.5 weight times the slope
            // 0.25, compared to six decimals.
            Assert.Equal(outputError[0] * 0.5f * 0.25f, net.hidden[0][1].error, 6);
        }

        [Fact]
        public void ParallelNetWithOneOutputRunsAsTheSerialOne()
        {
            var squashing = new[] { NNNeuron.SQUASHING.LINEAR, NNNeuron.SQUASHING.LIN_RECT, NNNeuron.SQUASHING.LINEAR };
            // Two nets differ only in the parallel flag and share seed 5, so their starting
            // weights match.
            var nets = new[] { false, true }.Select(parallel =>
                new NeuralNet(true, 1, new[] { 3, 4, 1 }, new[] { 0.01f, 0.01f }, squashing, "", new CoreClrRandom(5), parallel)).ToArray();
            foreach (var net in nets)
            {
                net.setInputs(new[] { 0.5f, 1f });
                net.refreshAll();
            }
            // Exact equality is required, not merely closeness.
            Assert.Equal(nets[0].outputs[0].output, nets[1].outputs[0].output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HexConvLayerAddsTheWeightsOfItsOtherInputs(bool parallel)
        {
            var layer = new NNHexConvLayer(true, new[] { 13, 9, 1 }, 1, 2, false, 0.01f, new CoreClrRandom(4), parallel);
            layer.otherWeights[0][0].value = 0.5f;
            layer.otherWeights[0][1].value = 0.25f;
            // The input holds 117 grid cells followed by the layer's two other inputs.
            var inputs = new float[117 + 2];
            // Every grid cell stays 0 and only the first other input is 1. Each cell's output
            // should then be its bias plus that input's weight 0.5, while the 0.25 weight is
            // multiplied by 0.
            inputs[117] = 1f;

            layer.setInputs(inputs);
            layer.refreshLayer();

            Assert.All(layer.outputGridByChannel, hex => Assert.Equal(layer.biasWeights[0].value + 0.5f, hex[0]));
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void AlphaNetLearnsAndLoadsTheWeightsItSaved(string culture)
        {
            // The empty culture name is the invariant culture. de-DE writes numbers with a decimal
            // comma, so saving and loading are also run under a differing number format.
            var net = new AlphaNet(true, 1, 2, 1, new[] { 4 }, 0.01f, "", new CoreClrRandom(3), false, true);
            var input = new float[TXMAlphaAI.NUM_4P_INPUTS];
            // Every seventh input is set to 1, giving a fixed sparse input.
            for (int i = 0; i < input.Length; i += 7)
            {
                input[i] = 1f;
            }
            var moves = new List<int> { 300, 5, 120 };
            var scores = new List<float> { 0f, 10f, -5f, 3f };

            // runNet comes before every train call, so train works from that pass's outputs.
            net.runNet(input);
            float[] first = net.train(moves, scores, false);
            float[] last = first;
            for (int step = 0; step < 10; step++)
            {
                net.runNet(input);
                last = net.train(moves, scores, false);
            }
            // train returns the chosen move's probability at index 0 and the score error at index
            // 1, so each should move in its own direction as training goes on.
            Assert.True(last[1] < first[1], "training does not lower the score error");
            Assert.True(last[0] > first[0], "training does not raise the chosen move's probability");

            string path = TempFile();
            CultureInfo current = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo(culture);
                net.saveWeights(path);
                // The weights are loaded under the same culture they were saved in. Both nets then
                // run on the same input and must match exactly on move and score outputs.
                var loaded = new AlphaNet(false, 1, 2, 1, new[] { 4 }, 0.01f, path, new CoreClrRandom(99), false, true);
                net.runNet(input);
                loaded.runNet(input);
                Assert.Equal(net.moveOutputs, loaded.moveOutputs);
                Assert.Equal(net.scoreNet.outputs.Select(o => o.output), loaded.scoreNet.outputs.Select(o => o.output));
            }
            finally
            {
                // Restoring the culture in finally keeps de-DE from leaking into later tests on
                // this thread.
                CultureInfo.CurrentCulture = current;
                File.Delete(path);
            }
        }
    }
}
