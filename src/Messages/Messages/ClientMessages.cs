/*
 * Declares serializable client messages, each carrying one value (a boolean, field color, faction,
 * integer id, pair of integers or resource) plus a PlayerId. Every class repeats one pattern: the
 * parameterless constructor stamps MessageType with the class's full type name, and the value
 * constructor chains to it with :this() before storing its arguments, so both paths yield a tagged
 * message. MessageType, GameId and MessageID override base members and are sealed, and no
 * constructor sets GameId or MessageID.
 */
using garvoVo.Logic.TXM.Model;

#region using

using System;
using garvoVo.Logic.Base.garvoVoMessaging;

using garvoVo.Logic.TXM.Model.Map;

#endregion

namespace garvoVo.Logic.TXM.Messages.Messages
{
    /// <summary>
    /// [Serializable] marks instances for runtime serialization; every message and signal class
    /// here carries it.
    /// </summary>
    [Serializable]
    public class RequestCompleteChooseBooleanMessage : garvoVoMessageBase
    {
        public RequestCompleteChooseBooleanMessage()
        {
            // Type.ToString gives the namespace-qualified name, so moving or renaming the class
            // changes this stored value.
            MessageType = typeof(RequestCompleteChooseBooleanMessage).ToString();

        }


        /// <summary>
        /// :this() runs first, so MessageType is set before Boolean and PlayerId are stored.
        /// </summary>
        public RequestCompleteChooseBooleanMessage(bool boolean, Guid playerId):this()
        {
            Boolean = boolean;
            PlayerId = playerId;
            
        }


        public bool Boolean { get; set; }
        public Guid PlayerId { get; set; }

        /// <summary>
        /// Sealed so that a class deriving from this message cannot override these members again.
        /// </summary>
        public sealed override string MessageType { get; set; }
        /// <summary>
        /// GameId and MessageID are left at their defaults by both constructors, so a sender must
        /// assign them.
        /// </summary>
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseColorMessage : garvoVoMessageBase
    {
        public RequestCompleteChooseColorMessage()
        {
            MessageType = typeof(RequestCompleteChooseColorMessage).ToString();

        }


        public RequestCompleteChooseColorMessage(FieldColor fieldColor, Guid playerId) : this()
        {
            FieldColor = fieldColor;
            PlayerId = playerId;

        }


        public FieldColor FieldColor { get; set; }
        public Guid PlayerId { get; set; }

        public sealed override string MessageType { get; set; }
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }

    [Serializable]
    public class RequestRequestRiverwalkerExchangeActionMessage : garvoVoMessageBase
    {
        public RequestRequestRiverwalkerExchangeActionMessage()
        {
            // The payload is the same FieldColor and PlayerId as in the color message, so only the
            // class, and thus MessageType, distinguishes the two.
            MessageType = typeof(RequestRequestRiverwalkerExchangeActionMessage).ToString();

        }


        public RequestRequestRiverwalkerExchangeActionMessage(FieldColor fieldColor, Guid playerId) : this()
        {
            FieldColor = fieldColor;
            PlayerId = playerId;

        }


        public FieldColor FieldColor { get; set; }
        public Guid PlayerId { get; set; }

        public sealed override string MessageType { get; set; }
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseFactionMessage : garvoVoMessageBase
    {
        public RequestCompleteChooseFactionMessage()
        {
            MessageType = typeof(RequestCompleteChooseFactionMessage).ToString();

        }


        public RequestCompleteChooseFactionMessage(FactionType factionType, Guid playerId) : this()
        {
            FactionType = factionType;
            PlayerId = playerId;

        }


        public FactionType FactionType { get; set; }
        public Guid PlayerId { get; set; }

        public sealed override string MessageType { get; set; }
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseIntegerMessage : garvoVoMessageBase
    {
        public RequestCompleteChooseIntegerMessage()
        {
            MessageType = typeof(RequestCompleteChooseIntegerMessage).ToString();

        }


        /// <summary>
        /// The single integer is kept in Id, whereas the two-integer message stores ChosenInteger1
        /// and ChosenInteger2.
        /// </summary>
        public RequestCompleteChooseIntegerMessage(int id, Guid playerId) : this()
        {
            Id = id;
            PlayerId = playerId;

        }


        public int Id { get; set; }
        public Guid PlayerId { get; set; }

        public sealed override string MessageType { get; set; }
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseInteger2Message : garvoVoMessageBase
    {
        public RequestCompleteChooseInteger2Message()
        {
            MessageType = typeof(RequestCompleteChooseInteger2Message).ToString();

        }


        /// <summary>
        /// Arguments are stored in order: first integer, second integer, then the player.
        /// </summary>
        public RequestCompleteChooseInteger2Message(int chosenInteger1, int chosenInteger2, Guid playerId) : this()
        {
            ChosenInteger1 = chosenInteger1;
            ChosenInteger2 = chosenInteger2;
            PlayerId = playerId;

        }


        public int ChosenInteger1 { get; set; }
        public int ChosenInteger2 { get; set; }
        public Guid PlayerId { get; set; }

        public sealed override string MessageType { get; set; }
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseRessourceMessage : garvoVoMessageBase
    {
        public RequestCompleteChooseRessourceMessage()
        {
            MessageType = typeof(RequestCompleteChooseRessourceMessage).ToString();

        }


        public RequestCompleteChooseRessourceMessage(RessourceType chosenRessource, Guid playerId) : this()
        {
            ChosenRessource = chosenRessource;
            PlayerId = playerId;

        }


        public RessourceType ChosenRessource { get; set; }
        public Guid PlayerId { get; set; }

        public sealed override string MessageType { get; set; }
        public sealed override Guid GameId { get; set; }
        public sealed override Guid MessageID { get; set; }
    }
}
