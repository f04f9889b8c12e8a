// Stand-in for the garvoVo platform library (garvoVo.BaseLogic.BaseController and garvoVoMessaging):
// the base classes a game module derives from. The platform's server itself is not rebuilt.
using System;
using System.Collections.Generic;
using garvoVo.BaseLogic.AI;
using garvoVo.BaseLogic.BaseModel;
using garvoVo.BaseLogic.garvoVoMessaging;
using garvoVo.BaseLogic.MatchMaking;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.Base.garvoVoMessaging;

namespace garvoVo.BaseLogic.BaseController
{
    public interface IMessageManagerBase { }

    /// <summary>What the platform calls on a game module.</summary>
    public abstract class GameLogicControllerBase<TGame, TPlayer, TStats>
    {
        public abstract TGame CreateNewGame(CustomGameDescription gd);
        public abstract IAdditionalGameData GetAdditionalGameData(TGame game);
        public abstract void StartGame(TGame game, IMessageManagerBase messageManager);
        public abstract Dictionary<Guid, int> GetCurrentGamePosition(TGame game);
        public abstract void SetCasualAIPlayers<TMessageManager>(TGame game, List<Guid> Ais, TMessageManager mm);
        public abstract IBaseAi CreateServerAI(TGame game);
        public abstract void RunServerAI<TMessageManager>(TGame game, TMessageManager mm, IBaseAi ai);
        public abstract ServerMessageManagerBase CreateServerMessageManager(IBaseGameBase game, List<Guid> receivers);
        public abstract KeyValuePair<IBaseGameBase, IAdditionalGameData> CreateRankedGame(List<MatchMakingQueueRequest> requests, IAdditionalGameData additionalGameDataFromBaseNetworkSettings);
        public abstract IAdditionalGameData ValidateAndPopulateAdditionalDataForCustomGame(Guid descCreator, IAdditionalGameData gameData, List<string> durableiaps);
        public abstract IAdditionalGameData FinalizeAdditionalDataForCustomGame(IBaseGameBase g, IAdditionalGameData gameData);
        public abstract void SurrenderExecuteOnServer(IBaseGameBase game, Guid surrenderid, ServerMessageManagerBase mm);
        public abstract void InteractWithGameBecauseOfDueTimeExecuteOnServer(IBaseGameBase game, Guid callingPlayer, ServerMessageManagerBase mm);
        public abstract void IAITakeOver(IBaseGameBase game, Guid userId, IMessageManagerBase mm);
        public abstract TypeSwitch CreateServerEndTurnTypeSwitch<TMessageManager>(TGame game, Guid garvoVoAccountId, TMessageManager msgman);
        public abstract void ServerEndTurn<TMessageManager>(TGame game, Guid playerId, TMessageManager messageManager);
    }

    /// <summary>Turn clocks kept in a game's MetaGameInfos.</summary>
    public static class TurnTimeHelper
    {
        /// <summary>Stops the clock of a player whose turn ended.</summary>
        public static void SetPlayerTimeQuota(IBaseGameBase game, Guid playerId)
        {
            game.MetaGameInfos.SetNextTurnDueTimeNew(playerId, DateTime.MaxValue);
        }

        /// <summary>Starts the clock of the player whose turn it is now.</summary>
        public static void SetPlayerDueTime(IBaseGameBase game, Guid playerId)
        {
            game.MetaGameInfos.SetNextTurnDueTimeNew(playerId, DateTime.UtcNow + game.MetaGameInfos.TimeForTurn);
        }
    }
}

namespace garvoVo.BaseLogic.garvoVoMessaging
{
    public interface IReloadMessageManager { }

    /// <summary>
    /// Sends a game's messages to its receivers. The platform's server forwards them to the clients;
    /// here each receiver's messages are kept in order in <see cref="SentMessages"/>.
    /// </summary>
    public abstract class ServerMessageManagerBase : BaseController.IMessageManagerBase
    {
        private IBaseAi ai;

        public IBaseGameBase Game { get; set; }
        public Guid[] ReceiverIds { get; set; }
        public Dictionary<Guid, List<object>> SentMessages { get; } = new Dictionary<Guid, List<object>>();

        public IBaseAi AI
        {
            get
            {
                if (ai == null)
                    InitializeAI();
                return ai;
            }
            set { ai = value; }
        }

        protected virtual void InitializeAI() { }

        protected void ProcessReceivers(object message, bool priority)
        {
            foreach (var receiver in ReceiverIds)
            {
                if (!SentMessages.TryGetValue(receiver, out var sent))
                    SentMessages[receiver] = sent = new List<object>();
                sent.Add(message);
            }
        }

        public void RequestEndTurn(Guid playerId)
        {
            ProcessReceivers(new NotifyEndTurnMessage(playerId), false);
        }
    }
}
