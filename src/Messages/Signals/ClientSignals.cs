/*
 * Declares serializable request signals, each deriving from garvoVoBaseSignal closed over its own
 * type. Every class has a parameterless constructor and one that stores its arguments, and in each
 * of those argument lists gameId comes either first or last, setting the GameId inherited from the
 * base. Payload signals carry a chosen value (boolean, color, faction, integer, two integers,
 * resource), an action index, a building type or power preferences, while the end turn, pass,
 * place and spend priest, terraform, ship and shovel signals carry only GameId. Unlike the client
 * messages, no signal here holds a PlayerId or sets a MessageType.
 */
using System;
using garvoVo.BaseLogic.garvoVoMessaging.Signals;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Messages.Signals
{
    [Serializable]
    public class RequestCompleteChooseBooleanSignal : garvoVoBaseSignal<RequestCompleteChooseBooleanSignal>
    {
        public RequestCompleteChooseBooleanSignal()
        {
        }

        /// <summary>
        /// The payload comes first and gameId last, the order shared by all the choose signals; the
        /// action-index signals reverse it.
        /// </summary>
        public RequestCompleteChooseBooleanSignal(bool boolean, Guid gameId)
        {
            Boolean = boolean;
            GameId = gameId;
        }

        public bool Boolean { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseColorSignal : garvoVoBaseSignal<RequestCompleteChooseColorSignal>
    {
        public RequestCompleteChooseColorSignal()
        {
        }

        public RequestCompleteChooseColorSignal(FieldColor fieldColor, Guid gameId)
        {
            FieldColor = fieldColor;
            GameId = gameId;
        }

        public FieldColor FieldColor { get; set; }
    }

    /// <summary>
    /// Same FieldColor-plus-GameId shape as the color signal, so only the type tells them apart.
    /// </summary>
    [Serializable]
    public class RequestRiverwalkerExchangeActionSignal : garvoVoBaseSignal<RequestRiverwalkerExchangeActionSignal>
    {
        public RequestRiverwalkerExchangeActionSignal()
        {
        }

        public RequestRiverwalkerExchangeActionSignal(FieldColor fieldColor, Guid gameId)
        {
            FieldColor = fieldColor;
            GameId = gameId;
        }

        public FieldColor FieldColor { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseFactionSignal : garvoVoBaseSignal<RequestCompleteChooseFactionSignal>
    {
        public RequestCompleteChooseFactionSignal()
        {
        }

        public RequestCompleteChooseFactionSignal(FactionType factionType, Guid gameId)
        {
            FactionType = factionType;
            GameId = gameId;
        }

        public FactionType FactionType { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseIntegerSignal : garvoVoBaseSignal<RequestCompleteChooseIntegerSignal>
    {
        public RequestCompleteChooseIntegerSignal()
        {
        }

        /// <summary>
        /// The lone chosen integer goes in Id; the two-integer signal keeps its values in
        /// ChosenInteger1 and ChosenInteger2.
        /// </summary>
        public RequestCompleteChooseIntegerSignal(int id, Guid gameId)
        {
            Id = id;
            GameId = gameId;
        }

        public int Id { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseInteger2Signal : garvoVoBaseSignal<RequestCompleteChooseInteger2Signal>
    {
        public RequestCompleteChooseInteger2Signal()
        {
        }

        /// <summary>
        /// Integers are stored in argument order before gameId, matching ChosenInteger1 and
        /// ChosenInteger2.
        /// </summary>
        public RequestCompleteChooseInteger2Signal(int chosenInteger1,int chosenInteger2, Guid gameId)
        {
            ChosenInteger1 = chosenInteger1;
            ChosenInteger2 = chosenInteger2;
            GameId = gameId;
        }

        public int ChosenInteger1 { get; set; }

        public int ChosenInteger2 { get; set; }
    }

    [Serializable]
    public class RequestCompleteChooseRessourceSignal : garvoVoBaseSignal<RequestCompleteChooseRessourceSignal>
    {
        public RequestCompleteChooseRessourceSignal()
        {
        }

        /// <summary>
        /// The resource choice follows the same payload-first order and is stored as given.
        /// </summary>
        public RequestCompleteChooseRessourceSignal(RessourceType chosenRessource, Guid gameId)
        {
            ChosenRessource = chosenRessource;
            GameId = gameId;
        }

        public RessourceType ChosenRessource { get; set; }
    }

    /// <summary>
    /// Only the inherited GameId is set; the pass, place priest, spend priest, terraform, ship and
    /// shovel signals follow the same bare shape.
    /// </summary>
    [Serializable]
    public class RequestEndTurnSignal : garvoVoBaseSignal<RequestEndTurnSignal>
    {
        public RequestEndTurnSignal()
        {
        }

        public RequestEndTurnSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }

    [Serializable]
    public class RequestExchangeActionSignal : garvoVoBaseSignal<RequestExchangeActionSignal>
    {
        public RequestExchangeActionSignal()
        {
        }

        /// <summary>
        /// gameId comes before actionIndex here, the reverse of the choose signals, so positional
        /// calls need checking per class; the index is stored as given.
        /// </summary>
        public RequestExchangeActionSignal(Guid gameId,int actionIndex)
        {
            GameId = gameId;
            ActionIndex = actionIndex;
        }

        public int ActionIndex { get; set; }

    }

    [Serializable]
    public class RequestFactionActionSignal : garvoVoBaseSignal<RequestFactionActionSignal>
    {
        public RequestFactionActionSignal()
        {
        }

        /// <summary>
        /// Same (gameId, actionIndex) order as the exchange signal.
        /// </summary>
        public RequestFactionActionSignal(Guid gameId,int actionIndex)
        {
            GameId = gameId;
            ActionIndex = actionIndex;
        }

        public int ActionIndex { get; set; }
    }

    [Serializable]
    public class RequestPassSignal : garvoVoBaseSignal<RequestPassSignal>
    {
        public RequestPassSignal()
        {
        }

        public RequestPassSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }

    [Serializable]
    public class RequestPlacePriestSignal : garvoVoBaseSignal<RequestPlacePriestSignal>
    {
        public RequestPlacePriestSignal()
        {
        }

        public RequestPlacePriestSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }

    [Serializable]
    public class RequestPowerActionSignal : garvoVoBaseSignal<RequestPowerActionSignal>
    {
        public RequestPowerActionSignal()
        {
        }

        /// <summary>
        /// ActionIndex shares its name and argument position with the other index signals.
        /// </summary>
        public RequestPowerActionSignal(Guid gameId, int actionIndex)
        {
            GameId = gameId;
            ActionIndex = actionIndex;
        }

        public int ActionIndex { get; set; }
    }

    [Serializable]
    public class RequestBlockPowerActionSignal : garvoVoBaseSignal<RequestBlockPowerActionSignal>
    {
        public RequestBlockPowerActionSignal()
        {
        }

        /// <summary>
        /// Identical fields to the power action signal; only the type separates the two requests.
        /// </summary>
        public RequestBlockPowerActionSignal(Guid gameId, int actionIndex)
        {
            GameId = gameId;
            ActionIndex = actionIndex;
        }

        public int ActionIndex { get; set; }
    }

    [Serializable]
    public class RequestSetPowerPreferencesSignal : garvoVoBaseSignal<RequestSetPowerPreferencesSignal>
    {
        public RequestSetPowerPreferencesSignal()
        {
        }

        /// <summary>
        /// Parameters arrive as air, fire, earth, water but are assigned as air, earth, fire,
        /// water; each still lands in its matching property, so positional callers must follow the
        /// parameter order, not the property order. Maxpower keeps whatever int is passed.
        /// </summary>
        public RequestSetPowerPreferencesSignal(Guid gameId, int maxpower, bool acolytes, bool cultists,bool manualpower,bool blockair, bool blockfire, bool blockearth, bool blockwater)
        {
            GameId = gameId;
            Maxpower = maxpower;
            Acolytes = acolytes;
            Cultists = cultists;
            ManualPower = manualpower;
            BlockAir = blockair;
            BlockEarth = blockearth;
            BlockFire = blockfire;
            BlockWater = blockwater;
        }

        /// <summary>
        /// The four Block flags are independent booleans, so any combination, including all true or
        /// all false, can be stored.
        /// </summary>
        public int Maxpower { get; set; }
        public bool Acolytes { get; set; }
        public bool Cultists { get; set; }
        public bool ManualPower { get; set; }
        public bool BlockAir { get; set; }
        public bool BlockFire { get; set; }
        public bool BlockEarth { get; set; }
        public bool BlockWater { get; set; }

    }

    [Serializable]
    public class RequestSpecialActionSignal : garvoVoBaseSignal<RequestSpecialActionSignal>
    {
        public RequestSpecialActionSignal()
        {
        }

        public RequestSpecialActionSignal(Guid gameId,int actionIndex)
        {
            GameId = gameId;
            ActionIndex = actionIndex;
        }

        public int ActionIndex { get; set; }

    }

    [Serializable]
    public class RequestSpendPriestSignal : garvoVoBaseSignal<RequestSpendPriestSignal>
    {
        public RequestSpendPriestSignal()
        {
        }

        public RequestSpendPriestSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }

    [Serializable]
    public class RequestTerraformSignal : garvoVoBaseSignal<RequestTerraformSignal>
    {
        public RequestTerraformSignal()
        {
        }

        public RequestTerraformSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }

    [Serializable]
    public class RequestUpgradeBuildingSignal : garvoVoBaseSignal<RequestUpgradeBuildingSignal>
    {
        public RequestUpgradeBuildingSignal()
        {
        }

        /// <summary>
        /// The only signal carrying a BuildingType, which follows gameId in the argument list.
        /// </summary>
        public RequestUpgradeBuildingSignal(Guid gameId,BuildingType buildingType)
        {
            GameId = gameId;
            BuildingType = buildingType;
        }

        public BuildingType BuildingType { get; set; }
    }

    [Serializable]
    public class RequestUpgradeShipSignal : garvoVoBaseSignal<RequestUpgradeShipSignal>
    {
        public RequestUpgradeShipSignal()
        {
        }

        public RequestUpgradeShipSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }

    [Serializable]
    public class RequestUpgradeShovelSignal : garvoVoBaseSignal<RequestUpgradeShovelSignal>
    {
        public RequestUpgradeShovelSignal()
        {
        }

        public RequestUpgradeShovelSignal(Guid gameId)
        {
            GameId = gameId;
        }
    }
}
