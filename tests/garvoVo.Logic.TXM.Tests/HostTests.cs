/*
 * Runs the console host's Main in-process with both console streams captured, then checks the exit
 * code and the printed text. One case plays a full game and one names a map that cannot be found.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class HostTests
    {
        /// <summary>
        /// Swaps Console.Out and Console.Error for string writers. The finally block puts the old
        /// writers back even when Main throws, so later tests print to the real console again.
        /// </summary>
        private static (int exitCode, string output, string error) RunHost(params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var (oldOut, oldError) = (Console.Out, Console.Error);
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                return (Program.Main(args), output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }

        [Fact]
        public void TheExampleHostPlaysAGameToItsEndAndPrintsTheRanking()
        {
            // The header asserted below echoes the map, the player count, the seed and the Fire &
            // Ice switch taken from these arguments.
            var (exitCode, output, _) = RunHost("2", "Map1", "1", "off", "Random", "1");

            Assert.Equal(0, exitCode);
            Assert.Contains("Map1, 2 players, seed 1, Fire & Ice off", output);
            // Each player gets one ranking line containing " total ", so two seats give exactly
            // two such lines.
            Assert.Equal(2, output.Split('\n').Count(line => line.Contains(" total ")));
        }

        [Fact]
        public void AnUnknownMapEndsTheHostWithTheModulesErrorAndNoStackTrace()
        {
            var (exitCode, output, error) = RunHost("2", "Atlantis");

            Assert.Equal(1, exitCode);
            // The whole error stream must equal this single line, which leaves no room for a
            // printed stack trace.
            Assert.Equal("Error: Map Atlantis not found as embedded ressource." + Environment.NewLine, error);
            Assert.DoesNotContain("total", output);
        }
    }
}
