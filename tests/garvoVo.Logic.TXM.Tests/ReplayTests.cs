using garvoVo.Logic.TXM.Controller;
using garvoVo.Logic.TXM.Messages.Manager;
using garvoVo.Logic.TXM.Messages.Messages;
using garvoVo.Logic.TXM.Model;
using System.Linq;
using Xunit;

namespace garvoVo.Logic.TXM.Tests
{
    public class ReplayTests
    {
        private const int Seed = 15;

        private static Game StartReplay(GameLogicController gl, RecordedGame recorded, out ReloadMessageManager reload)
        {
            var replay = recorded.NewGameLikeIt(gl);
            reload = new ReloadMessageManager();
            reload.SetGame(replay);
            gl.StartGame(replay, reload);
            return replay;
        }

        [Fact]
        public void ReplayingTheRecordedMessagesReachesTheSameGame()
        {
            var gl = new GameLogicController();
            var recorded = RecordedGame.Play(gl, Seed);
            var original = recorded.Game;
            Assert.Contains(recorded.Messages, m => m is RequestCompleteChooseFactionMessage);
            Assert.Contains(recorded.Messages, m => m is RequestBlockPowerActionMessage);

            var replay = StartReplay(gl, recorded, out var reload);
            foreach (var message in recorded.Messages)
            {
                reload.HandleMessage(message);
            }

            Assert.Equal(original.Map.FieldsAsList.Select(f => (f.Owner, f.Building, f.Color)), replay.Map.FieldsAsList.Select(f => (f.Owner, f.Building, f.Color)));
            Assert.All(original.Players.Values, p =>
            {
                Assert.Equal((p.Faction, p.Score), (replay.Players[p.Id].Faction, replay.Players[p.Id].Score));
                Assert.Equal(p.Ressources, replay.Players[p.Id].Ressources);
            });
            Assert.Equal((GamePhases.End, 5, true), (original.GamePhase, original.RoundIndex, original.MetaGameInfos.GameEnded));
            Assert.Equal((original.GamePhase, original.RoundIndex, true), (replay.GamePhase, replay.RoundIndex, replay.MetaGameInfos.GameEnded));
        }
    }
}
