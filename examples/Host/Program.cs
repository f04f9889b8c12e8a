// Does the platform's part: creates a game through GameLogicController, starts it, runs its AI seats to the end
// and prints the result. Arguments: [seats 2-5] [map] [seed] [fire&ice on|off] [Random|Linear] [AI iterations]
using garvoVo.BaseLogic.BaseModel;
using garvoVo.Logic.TXM.AI;
using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Model;
using System;
using System.Collections.Generic;
using System.Linq;

public static class Program
{
    /// <summary>
    /// Returns 0 after a finished run and 1 on any exception, including a bad number or faction
    /// mode in the arguments, with only the message written to standard error.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            int seats = args.Length > 0 ? int.Parse(args[0]) : 2;
            // The fourth argument turns Fire & Ice on only when it is exactly "on". Enum.Parse
            // here is case-sensitive, so "linear" throws and the program exits with 1.
            var data = new TXMAdditionalGameData
            {
                MapName = args.Length > 1 ? args[1] : "Map1",
                RandomSeed = args.Length > 2 ? int.Parse(args[2]) : 1,
                FireAndIceExpansion = args.Length > 3 && args[3] == "on",
                SelectionMode = args.Length > 4 ? Enum.Parse<FactionSelectionMode>(args[4]) : FactionSelectionMode.Random
            };
            int iterations = args.Length > 5 ? int.Parse(args[5]) : 100;
            Run(seats, data, iterations);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("Error: " + e.Message);
            return 1;
        }
    }

    /// <summary>The newest NetworkGameInfos.Version that the module checks.</summary>
    public const int NewestVersion = 55;

    /// <summary>Creates a game as the platform does: validate the options, create the game, finalize the options.</summary>
    public static Game CreateGame(GameLogicController gl, List<PlayerIdNamePic> seats, TXMAdditionalGameData data)
    {
        data.CustomGameTimeoutMode = CustomGameTimeoutMode.JustAI;
        // The validated data may be a different object, so data is reassigned and every later step
        // uses what validation returned.
        data = (TXMAdditionalGameData)gl.ValidateAndPopulateAdditionalDataForCustomGame(Guid.NewGuid(), data, new List<string>());
        var game = gl.CreateNewGame(new CustomGameDescription
        {
            GameId = Guid.NewGuid(),
            GameType = GameType.Custom,
            TurnTimeInMinutes = 5,
            CustomGameTimeoutMode = CustomGameTimeoutMode.JustAI,
            AdditionalGameData = data,
            SortedPlayerNamePairs = seats
        });
        // This runs after CreateNewGame because finalizing needs the created game.
        gl.FinalizeAdditionalDataForCustomGame(game, data);
        game.NetworkGameInfos = new NetworkGameInfos { Version = NewestVersion, AdditionalGameData = data };
        return game;
    }

    public static List<PlayerIdNamePic> Seats(int seats, bool ai)
    {
        // Each call gives fresh random ids and the names P1 to Pn; for example, seats 3 gives P1,
        // P2 and P3, and seats 0 gives an empty list.
        return Enumerable.Range(1, seats).Select(i => new PlayerIdNamePic { Id = Guid.NewGuid(), Name = "P" + i, ImageUrl = "pic", isAI = ai }).ToList();
    }

    private static void Run(int seats, TXMAdditionalGameData data, int iterations)
    {
        var gl = new GameLogicController();
        var game = CreateGame(gl, Seats(seats, true), data);
        // The cast is needed to set the AI property; if it fails, the exception reaches Main and
        // the exit code is 1.
        var mm = (ServerMessageManager)gl.CreateServerMessageManager(game, game.PlayerGuidsSorted);
        var ai = new TXMUctAI(false, game, iterations, false, 0, FactionType.None);
        mm.AI = ai;
        gl.StartGame(game, mm);
        // The loop stops only when GameEnded is set. When the round waits for an end of turn, the
        // current player's turn is ended; otherwise the shared AI instance plays.
        while (!game.MetaGameInfos.GameEnded)
        {
            if (game.RoundDescription.WaitingForEndTurn)
                gl.ServerEndTurn(game, game.GetCurrentPlayer(), mm);
            else
                gl.RunServerAI(game, mm, ai);
        }

        Console.WriteLine($"{data.MapName}, {seats} players, seed {data.RandomSeed}, Fire & Ice {(data.FireAndIceExpansion ? "on" : "off")}");
        // Entries are printed from the highest rank value down.
        foreach (var rank in game.MetaGameInfos.PlayerIdRankDictionary.OrderByDescending(r => r.Value))
        {
            var player = game.Players[rank.Key];
            var detail = player.ScoreDetail;
            // The cult column is the sum of the scores over all cult tracks.
            Console.WriteLine($"{player.Name,-6} {player.Faction,-15} cult {detail.CultScores.Values.Sum(),3}  area {detail.AreaScore,3}  F&I {detail.FIAreaScore,3}  resources {detail.RessourceScore,3}  total {detail.TotalScore,4}");
        }
    }
}
