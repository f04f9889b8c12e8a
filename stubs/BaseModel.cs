// Stand-in for the garvoVo platform library (garvoVo.BaseLogic.BaseModel and MatchMaking): the game
// descriptions and meta data the platform hands to a game module; only the members TXM uses.
using System;
using System.Collections.Generic;

namespace garvoVo.BaseLogic.BaseModel
{
    public enum GameType { Local, Network, Lobby, Replay, Multiplayer, ServerMultiplayer, Custom, Ranked, AIDebug }

    public enum CustomGameTimeoutMode { None, JustAI, JustEnds }

    public enum RankedGameTimeMode { Turnbased }

    public interface IBaseGameBase
    {
        MetaGameInfos MetaGameInfos { get; }
    }

    public interface IBaseGame<TGame, TPlayer, TStats> : IBaseGameBase { }

    public interface IBasePlayerBase { }

    public interface IBasePlayer<TPlayer, TStats> { }

    public interface IGameStatistics { }

    public interface IScoreDetail { }

    public interface IAdditionalGameData
    {
        CustomGameTimeoutMode CustomGameTimeoutMode { get; set; }
        int TurnTimeInMinutes { get; }
    }

    [Serializable]
    public class TurnStep { }

    [Serializable]
    public class MetaGameInfos
    {
        public GameType GameType { get; set; }
        public TimeSpan TimeForTurn { get; set; }
        public DateTime GameStartDate { get; set; }
        public RankedGameTimeMode RankedGameTimeMode { get; set; }
        public bool GameEnded { get; set; }
        public Dictionary<Guid, int> PlayerIdRankDictionary { get; set; }
        public Dictionary<Guid, DateTime> PlayerDueTimes { get; set; }

        public MetaGameInfos() { }

        public MetaGameInfos(MetaGameInfos other)
        {
            other.ValueCopy(this);
        }

        /// <summary>Copies this into <paramref name="target"/>.</summary>
        public void ValueCopy(MetaGameInfos target)
        {
            target.GameType = GameType;
            target.TimeForTurn = TimeForTurn;
            target.GameStartDate = GameStartDate;
            target.RankedGameTimeMode = RankedGameTimeMode;
            target.GameEnded = GameEnded;
            target.PlayerIdRankDictionary = PlayerIdRankDictionary == null ? null : new Dictionary<Guid, int>(PlayerIdRankDictionary);
            target.PlayerDueTimes = PlayerDueTimes == null ? null : new Dictionary<Guid, DateTime>(PlayerDueTimes);
        }

        public void SetNextTurnDueTimeNew(Guid playerId, DateTime dueTime)
        {
            if (PlayerDueTimes == null)
                PlayerDueTimes = new Dictionary<Guid, DateTime>();
            PlayerDueTimes[playerId] = dueTime;
        }
    }

    [Serializable]
    public class NetworkGameInfos
    {
        public int Version { get; set; }
        public IAdditionalGameData AdditionalGameData { get; set; }

        public NetworkGameInfos() { }

        public NetworkGameInfos(NetworkGameInfos other)
        {
            Version = other.Version;
            AdditionalGameData = other.AdditionalGameData;
        }
    }

    [Serializable]
    public class PlayerIdNamePic
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }
        public bool isAI { get; set; }
    }

    [Serializable]
    public class CustomGameDescription
    {
        public Guid GameId { get; set; }
        public GameType GameType { get; set; }
        public List<PlayerIdNamePic> SortedPlayerNamePairs { get; set; }
        public IAdditionalGameData AdditionalGameData { get; set; }
        public int TurnTimeInMinutes { get; set; }
        public RankedGameTimeMode RankedGameTimeMode { get; set; }
        public CustomGameTimeoutMode CustomGameTimeoutMode { get; set; }
    }
}

namespace garvoVo.BaseLogic.MatchMaking
{
    [Serializable]
    public class UserInfo
    {
        public Guid garvoVoId { get; set; }
        public string ProfilePicUrl { get; set; }
        public string DisplayName { get; set; }
    }

    [Serializable]
    public class MatchMakingQueueRequest
    {
        public UserInfo UserInfo { get; set; }
    }
}
