using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.BaseLogic.BaseModel;
using garvoVo.BaseLogic.Tools;
using garvoVo.Logic.Base.garvoVoMessaging;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model
{
	/// <summary>
	/// Holds the full state of one match. A copy can be made in two ways: the copy constructor
	/// builds a new game, while ValueCopy overwrites an existing one in place. Both set Copy.
	/// </summary>
	public class Game : IBaseGame<Game, Player, Statistics>
	{
		public bool alwaysAskForManaAcceptance = false;
		public Guid TIdPre { get; set; }
		public Guid TIdPost { get; set; }

        /// <summary>
        /// Breaking change: just set this for new games, not reloaded ones
        /// </summary>
        public bool DictionaryToListRefactoringBugFixed { get; set; }
        /// <summary>
        /// Pirate bugfix
        /// </summary>
        public bool FirstPlacementBugFixed { get; set; }
        /// <summary>
        /// just set this for new games, not reloaded ones
        /// </summary>
        public bool AITakeOverBugFixed28062017 { get; set; }
        /// <summary>
        /// Just set this for new games, not reloaded ones
        /// </summary>
        public bool ReloadByReplayOneTimeFix4 { get; set; }

        /// <summary>
        /// Indicates that the GameCopy ctor was used. This prevents some logging that needs to happen
        /// if the game was loaded regularly.
        /// </summary>
        public bool Copy {get;set;}

        /// <summary>
        /// This describes if it's a Tutorial, a Singleplayer game or a network game
        /// This is set by the GameModule itself
        /// </summary>
        public MetaGameInfos MetaGameInfos { get; set; }

        /// <summary>
        /// stores af the game the network shizzle. Is null for non-network games
        /// </summary>
        public NetworkGameInfos NetworkGameInfos { get; set; }
        /// <summary>
        /// This gets a new Guid when the game begins.
        /// Its used to replay messages.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///To track of the Steps of a Full Turn
        /// </summary>
        public List<TurnStep> TurnSteps { get; set; }

        /// <summary>
        /// to track all messages/steps of the whole match
        /// </summary>
        public List<garvoVoMessageBase> GameSteps { get; set; }

        /// <summary>
        /// Who is the active Player?
        /// </summary>
        public Guid CurrentPlayer { get; set; }

        /// <summary>
        /// Gets the CurrentPlayer or, if AwaitingInputFromPlayers contains Guids, the first of them.
        /// </summary>
        /// <returns></returns>
        public Guid GetCurrentPlayer()
        {
            // A null or empty awaited list falls back to CurrentPlayer. When several players are
            // awaited, only the first one is returned.
            return (AwaitingInputFromPlayers == null || AwaitingInputFromPlayers.Count < 1) 
                ? CurrentPlayer 
                : AwaitingInputFromPlayers[0];
        }

        /// <summary>
        /// Sets CurrentPlayer and the AwaitingInputFromPlayers accordingly.
        /// </summary>
        /// <param name="value"></param>
        public void SetCurrentPlayer(Guid value)
        {
            this.CurrentPlayer = value;
            if (this.AwaitingInputFromPlayers == null)
            {
                this.AwaitingInputFromPlayers = new List<Guid>();
            }
            // Any other awaited players are dropped, so after this call exactly one player is
            // awaited.
            this.AwaitingInputFromPlayers.Clear();
            AwaitingInputFromPlayers.Add(value);
        }

        /// <summary>
        /// List of players the server is waiting for input from. 
        /// Once this is set, input from any person in the list will be accepted.
        /// This is used instead of CurrentPlayer by everything.
        /// </summary>
        public List<Guid> AwaitingInputFromPlayers { get; set; }

        public Guid PlayerOneID { get; set; }
        public Guid PlayerTwoID { get; set; }
        

        public void StripGameForSending()
        {

        }

        /// <summary>
        /// Returns a new list, so callers can add or remove entries without touching TurnSteps. The
        /// TurnStep objects themselves are shared. AddRange throws if TurnSteps is null, which it
        /// is until something assigns it.
        /// </summary>
        public List<TurnStep> GetAllTurnSteps()
        {
            var allsteps = new List<TurnStep>();
            allsteps.AddRange(TurnSteps);
            return allsteps;
        }


        /// <summary>
        /// Builds a new dictionary on every call. Keys and player objects are the same ones held in
        /// Players.
        /// </summary>
        public Dictionary<Guid, IBasePlayerBase> BasePlayersDict()
        {
            return Players.ToDictionary(pair => pair.Key, pair => pair.Value as IBasePlayerBase);
        }

        public Game PreviousState { get; set; }
        public Dictionary<Guid, Player> Players { get; set; }
        /// <summary>
        /// This list holds the players in their current order as guids. it must not carry more than 6 entries
        /// </summary>
		public List<Guid> PlayerGuidsSorted { get; set; }
        public List<Round> Rounds { get; set; }
        /// <summary>
        /// Stores the index for the current round
        /// </summary>
        public int RoundIndex { get; set; }
        public Dictionary<int, CityBonus> AllCityBoni { get; set; }
        public Dictionary<int, Miracle> AllMiracles { get; set; }
        public List<RoundScroll> RoundScrolls { get; set; }

        /// <summary>
        /// Placement of Priests on this round scroll (0=top at temple/well, 3=bottom near mountain)
        /// </summary>
        public List<PriestSlot> FirePriestSlots { get; set; }
        public List<PriestSlot> WaterPriestSlots { get; set; }
        public List<PriestSlot> EarthPriestSlots { get; set; }
        public List<PriestSlot> AirPriestSlots { get; set; }
        /// <summary>
        /// Holds the PlacePriest order
        /// </summary>
        public List<Guid> PlayerOrder { get; set; }
        /// <summary>
        /// //change of idea: instead of piling up stuff in this temporary order (which gives pass moves ambigious numbers),
        /// first order is stored her, and pass actions are executed directly, adding their networkid to the player
        /// </summary>
        public List<Guid> PassOrder { get; set; }
        public int NextObjectIndex { get; set; }
        public bool FireAndIce { get; set; }
        public FactionSelectionMode FactionSelectionMode { get; set; }
        /// <summary>
        /// Used for the replay totransmit player color choice conflicts
        /// </summary>
        public List<FieldColor> ReservedColors { get; set; }
        public FieldColor ColorToIce { get; set; }
        public FieldColor ColorToVolcano { get; set; }
	    public FieldColor ColorToColorless { get; set; }
        public FieldColor FirstColorToColorless { get; set; }
        public TXMMap Map { get; set; }

       
        public GamePhases GamePhase { get; set; }
        public ActiveRoundDescription RoundDescription { get; set; }
        /// <summary>
        /// This counts the number of current Player, always rights of who just placed a priest some or took the last player's Actions
        /// </summary>
        public int CurrentPlayerIndex { get; set; }
        /// <summary>
        /// Power Round Actions - at least 1, but may hold more for additional ones
        /// </summary>
		public List<TXMActionBase> PowerActions { get; set; }
        public List<TXMActionBase> ExchangeActions { get; set; }
        /// <summary>
        /// Placing action. Amount defines how many priests to place. ExtraStuff[0] gives ressource type to pay for all
        /// </summary>
        public TXMActionBase PlacePriestAction { get; set; }
        public TXMActionBase SpendPriestAction { get; set; }
        public bool KeepPassOrder { get; set; }
        public bool UseMapScores { get; set; }
        public int DoubleActionCounter { get; set; }

        //the different stats:
        public List<List<Guid>> AirRankings { get; set; }
        public List<List<Guid>> EarthRankings { get; set; }
        public List<List<Guid>> FireRankings { get; set; }
        public List<List<Guid>> WaterRankings { get; set; }
        public List<List<Guid>> AreaRankings { get; set; }
        public List<List<Guid>> AdditionalRankings { get; set; }
        public CoreClrRandom RandGenerator { get; set; }


        public AdditionalScoringType AdditionalScoringType { get; set; }
        public int RandomSeed { get; set; }
        public bool HasShapeshifters = false;
        public int CurrentRoundIndex { get; set; }
        
        
        /// <summary>
        /// Only AwaitingInputFromPlayers is created here. Every other collection stays null until
        /// Initialize runs.
        /// </summary>
        public Game()
        {
            AwaitingInputFromPlayers = new List<Guid>();
        }

        /// <summary>
        /// Replaces every collection with an empty one, so calling this on a running game discards
        /// its state. Each ranking list gets three empty inner lists, so indexes 0 to 2 are usable
        /// immediately.
        /// </summary>
        public void Initialize()
        {
            AirRankings = new List<List<Guid>>();
            EarthRankings = new List<List<Guid>>();
            FireRankings = new List<List<Guid>>();
            WaterRankings = new List<List<Guid>>();
            AreaRankings = new List<List<Guid>>();
            AdditionalRankings = new List<List<Guid>>();

            Players = new Dictionary<Guid, Player>();
            PlayerGuidsSorted = new List<Guid>();
            Rounds = new List<Round>();
            AllCityBoni = new Dictionary<int, CityBonus>();
            AllMiracles = new Dictionary<int, Miracle>();
            RoundScrolls = new List<RoundScroll>();
            FirePriestSlots = new List<PriestSlot>();
            WaterPriestSlots = new List<PriestSlot>();
            EarthPriestSlots = new List<PriestSlot>();
            AirPriestSlots = new List<PriestSlot>();
            PlayerOrder = new List<Guid>();
            PassOrder = new List<Guid>();
            ReservedColors = new List<FieldColor>();
            PowerActions = new List<TXMActionBase>();
            ExchangeActions = new List<TXMActionBase>();
            AwaitingInputFromPlayers = new List<Guid>();
            for(var i = 0; i < 3; i++)
            {
                AirRankings.Add(new List<Guid>());
                EarthRankings.Add(new List<Guid>());
                FireRankings.Add(new List<Guid>());
                WaterRankings.Add(new List<Guid>());
                AreaRankings.Add(new List<Guid>());
                AdditionalRankings.Add(new List<Guid>());
            }
          
        }

        /// <summary>
        /// copy everything from current game to the gameCopy.
        /// This is more complicated as we cannot simply assing all values
        /// Also, the copies of certain objects needs to refer to the value copies
        /// of objects of the game copy instead of the original game.
        /// </summary>
        /// <param name="game"></param>
        public void ValueCopy(Game game)
        {
            // Target objects are reused where a key or index matches, so references already held
            // into the target keep seeing current values. Entries that exist only in the target,
            // whether extra dictionary keys or surplus list slots, are left untouched, not
            // removed.
            game.Copy = true;
            //value only
            if (game.MetaGameInfos == null) game.MetaGameInfos = new MetaGameInfos(this.MetaGameInfos);
            else this.MetaGameInfos.ValueCopy(game.MetaGameInfos);

            //complex

            foreach (var pair in this.Players)
            {
                // An existing player object is updated in place instead of being replaced.
                if (game.Players.ContainsKey(pair.Key))
                {
                    pair.Value.ValueCopy(game.Players[pair.Key]);
                }
                else
                {
                    game.Players[pair.Key] = new Player(pair.Value);
                }
            }
            foreach (var pair in this.AllCityBoni)
            {
                if (game.AllCityBoni.ContainsKey(pair.Key)) 
                    pair.Value.ValueCopy(game.AllCityBoni[pair.Key]);
                else game.AllCityBoni[pair.Key] = new CityBonus(pair.Value);
            }
            foreach (var pair in this.AllMiracles)
            {
                if (game.AllMiracles.ContainsKey(pair.Key)) 
                    pair.Value.ValueCopy(game.AllMiracles[pair.Key]);
                else game.AllMiracles[pair.Key] = new Miracle(pair.Value);
            }
            
            game.ColorToIce = ColorToIce;
            game.ColorToVolcano = ColorToVolcano;
            game.ColorToColorless = ColorToColorless;
            game.FirstColorToColorless = FirstColorToColorless;
            // SetCurrentPlayer resets the awaited list to a single entry, and the lines below then
            // replace it with the full list. Swapping the order would leave only one player
            // awaited.
            game.SetCurrentPlayer(GetCurrentPlayer());
            if (AwaitingInputFromPlayers != null)
            {
                game.AwaitingInputFromPlayers = new List<Guid>(AwaitingInputFromPlayers);
            }
            else
            {
                game.AwaitingInputFromPlayers = new List<Guid>();
            }
            game.CurrentPlayerIndex = CurrentPlayerIndex;
            game.DoubleActionCounter = DoubleActionCounter;
            //problem: ruled extensions might not result in the same size list
            for (var i = 0; i < AirPriestSlots.Count; i++)
			{
                // The target list grows one slot at a time when it is exactly i long. If it
                // already has more slots than this game, the extras keep their old values.
                if(game.AirPriestSlots.Count == i) game.AirPriestSlots.Add(new PriestSlot(AirPriestSlots[i]));
                else AirPriestSlots[i].ValueCopy(game.AirPriestSlots[i]);
			}
            for (var i = 0; i < EarthPriestSlots.Count; i++)
            {
                if (game.EarthPriestSlots.Count == i) game.EarthPriestSlots.Add(new PriestSlot(EarthPriestSlots[i]));
                else EarthPriestSlots[i].ValueCopy(game.EarthPriestSlots[i]);
            }
            for (var i = 0; i < WaterPriestSlots.Count; i++)
            {
                if (game.WaterPriestSlots.Count == i) game.WaterPriestSlots.Add(new PriestSlot(WaterPriestSlots[i]));
                else WaterPriestSlots[i].ValueCopy(game.WaterPriestSlots[i]);
            }
            for (var i = 0; i < FirePriestSlots.Count; i++)
            {
                if (game.FirePriestSlots.Count == i) game.FirePriestSlots.Add(new PriestSlot(FirePriestSlots[i]));
                else FirePriestSlots[i].ValueCopy(game.FirePriestSlots[i]);
            }


            //just refs - test needed to see if assignment works, otherwise ruled extensions will break
            game.AdditionalScoringType = this.AdditionalScoringType;
            // ExchangeActions is shared by reference, so changes made through either game show in
            // both.
            game.ExchangeActions = ExchangeActions;
            game.FactionSelectionMode = this.FactionSelectionMode;
            game.FireAndIce = FireAndIce;
            game.GamePhase = GamePhase;
            game.Id = Id;
            game.KeepPassOrder = KeepPassOrder;
            //this must be here, as we overwrite all other stuff
            if (game.Map == null) game.Map = new TXMMap(Map);
            else Map.ValueCopy(game.Map);
            game.NetworkGameInfos = NetworkGameInfos;
            game.NextObjectIndex = NextObjectIndex;
            game.PassOrder = new List<Guid>(PassOrder);
            game.PlacePriestAction = PlacePriestAction;
            game.PlayerOneID = PlayerOneID;
            game.PlayerTwoID = PlayerTwoID;
            // The random generator is shared by reference, so a draw in either game advances the
            // same sequence.
            game.RandGenerator = RandGenerator;
            game.RandomSeed = RandomSeed;
            
            // the following for loops rely on this and game both having the same size for all the lists. This might break
            // when certain ruled extensions are used.
            if (game.PowerActions == null) game.PowerActions = new List<TXMActionBase>();
            else game.PowerActions.Clear();
            // PowerActions is cleared and rebuilt from copies, so unlike the slot lists its length
            // always matches this game's.
            foreach (var action in this.PowerActions)
            {
                game.PowerActions.Add(TXMActionBase.CopyAction(action));
            }
            // Both branches assign a fresh list, so the target's previous list object is not
            // reused. PlayerOrder below differs: it is refilled in place.
            if (game.PlayerGuidsSorted == null) game.PlayerGuidsSorted = new List<Guid>(PlayerGuidsSorted);
            else
            {
                game.PlayerGuidsSorted = new List<Guid>();
                game.PlayerGuidsSorted.AddRange(PlayerGuidsSorted);
            }
            if (game.ReservedColors == null) game.ReservedColors = new List<FieldColor>(ReservedColors);
            else
            {   
                game.ReservedColors = new List<FieldColor>();
                game.ReservedColors.AddRange(ReservedColors);
            }
            game.RoundIndex = RoundIndex; 
            if (game.RoundScrolls == null) game.RoundScrolls = new List<RoundScroll>();  
            for (var i = 0; i < RoundScrolls.Count; i++)
			{
                if (game.RoundScrolls.Count == i) game.RoundScrolls.Add(new RoundScroll(RoundScrolls[i]));
                else RoundScrolls[i].ValueCopy(game.RoundScrolls[i]);
			}
            // PlayerOrder keeps its existing list object when one exists, so outside references to
            // it see the new order.
            if (game.PlayerOrder == null) game.PlayerOrder = new List<Guid>(PlayerOrder);
            else
            {
                game.PlayerOrder.Clear();
                game.PlayerOrder.AddRange(PlayerOrder);
            }
            if (game.Rounds == null) game.Rounds = new List<Round>();
            for (var i = 0; i < Rounds.Count; i++)
			{
                if (game.Rounds.Count == i) game.Rounds.Add(new Round(Rounds[i]));
                else Rounds[i].ValueCopy(game.Rounds[i]);
			}
            // Both priest actions are copied with CopyAction. This replaces the shared reference
            // that PlacePriestAction was given earlier in this method.
            game.SpendPriestAction = TXMActionBase.CopyAction(SpendPriestAction);
            game.PlacePriestAction = TXMActionBase.CopyAction(PlacePriestAction);
            if (game.RoundDescription == null) game.RoundDescription = new ActiveRoundDescription(RoundDescription);
            else RoundDescription.ValueCopy(game.RoundDescription);
            game.HasShapeshifters = HasShapeshifters;

        }

        /// <summary>
        /// Builds a detached game with its own players, map, slots, scrolls and rounds. Rankings,
        /// ExchangeActions and RandGenerator are still shared by reference with the source.
        /// </summary>
        public Game(Game game)
        {
            Copy = true;
            //value only
            MetaGameInfos = new MetaGameInfos(game.MetaGameInfos);

            //save additional data only for network and lobby games
            if (game.MetaGameInfos.GameType == GameType.Network || game.MetaGameInfos.GameType == GameType.Lobby || game.MetaGameInfos.GameType == GameType.Replay)
            {
                NetworkGameInfos = new NetworkGameInfos(game.NetworkGameInfos);
            } 
            //complex
            Players = new Dictionary<Guid, Player>();
            foreach (var pair in game.Players)
            {
                Players[pair.Key] = new Player(pair.Value);
            }
            AllCityBoni = new Dictionary<int, CityBonus>();
            foreach (var pair in game.AllCityBoni)
            {
                AllCityBoni[pair.Key] = new CityBonus(pair.Value);
            }
            AllMiracles = new Dictionary<int, Miracle>();
            foreach (var pair in game.AllMiracles)
            {
                AllMiracles[pair.Key] = new Miracle(pair.Value);
            }
            // AreaRankings is shared with the source rather than copied, just like the other
            // rankings below.
            AreaRankings = game.AreaRankings;
            
            ColorToIce = game.ColorToIce;
            ColorToVolcano = game.ColorToVolcano;
            ColorToColorless = game.ColorToColorless;
            FirstColorToColorless = game.FirstColorToColorless;
            // As in ValueCopy, the single-entry reset comes first and is then overwritten with the
            // full awaited list.
            SetCurrentPlayer(game.GetCurrentPlayer());
            if (game.AwaitingInputFromPlayers != null)
            {
                AwaitingInputFromPlayers = new List<Guid>(game.AwaitingInputFromPlayers);
            }
            else
            {
                AwaitingInputFromPlayers = new List<Guid>();
            }
            CurrentPlayerIndex = game.CurrentPlayerIndex;
            DoubleActionCounter = game.DoubleActionCounter;

            EarthPriestSlots = new List<PriestSlot>();
            AirPriestSlots = new List<PriestSlot>();
            foreach (var slot in game.AirPriestSlots)
            {
                AirPriestSlots.Add(new PriestSlot(slot));
            }
            foreach (var slot in game.EarthPriestSlots)
            {
                EarthPriestSlots.Add(new PriestSlot(slot));   
            }
            WaterPriestSlots = new List<PriestSlot>();
            foreach (var slot in game.WaterPriestSlots)
            {
                WaterPriestSlots.Add(new PriestSlot(slot));
            }
            FirePriestSlots = new List<PriestSlot>();
            foreach (var slot in game.FirePriestSlots)
            {
                FirePriestSlots.Add(new PriestSlot(slot));
            }
            
            //some stats are just references (because we do not change anything here and they are arrays anyways)
            AirRankings = game.AirRankings;
            EarthRankings = game.EarthRankings;
            FireRankings = game.FireRankings;
            WaterRankings = game.WaterRankings;
            AdditionalRankings = game.AdditionalRankings;

            AdditionalScoringType = game.AdditionalScoringType;
            ExchangeActions = game.ExchangeActions;
            FactionSelectionMode = game.FactionSelectionMode;
            FireAndIce = game.FireAndIce;
            GamePhase = game.GamePhase;
            // The copy gets a new Id, whereas ValueCopy carries the source Id over.
            Id = Guid.NewGuid(); //init new
            KeepPassOrder = game.KeepPassOrder;
            Map = new TXMMap(game.Map);
            // Games that were not copied above share the source's object, which is null for
            // non-network games.
            if (NetworkGameInfos == null) NetworkGameInfos = game.NetworkGameInfos;
            NextObjectIndex = game.NextObjectIndex;
            PassOrder = new List<Guid>(game.PassOrder);
            PlacePriestAction = game.PlacePriestAction;
            PlayerOneID = game.PlayerOneID;
            PlayerTwoID = game.PlayerTwoID;
            // The shared generator means draws made through the copy also advance the source
            // game's sequence.
            RandGenerator = game.RandGenerator;
            RandomSeed = game.RandomSeed;
            
            PowerActions = new List<TXMActionBase>();
            HasShapeshifters = game.HasShapeshifters;
            foreach (var action in game.PowerActions)
            {
                PowerActions.Add(TXMActionBase.CopyAction(action));
            }

            PlayerGuidsSorted = new List<Guid>(game.PlayerGuidsSorted);
            ReservedColors = new List<FieldColor>(game.ReservedColors);
            RoundDescription = new ActiveRoundDescription(game.RoundDescription);
            RoundIndex = game.RoundIndex;
            RoundScrolls = new List<RoundScroll>();
            foreach (var scroll in game.RoundScrolls)
            {
                RoundScrolls.Add(new RoundScroll(scroll));
            }
            PlayerOrder = new List<Guid>(game.PlayerOrder);
            
            Rounds = new List<Round>();
            foreach (var round in game.Rounds)
            {
                Rounds.Add(new Round(round));
            }
            SpendPriestAction = TXMActionBase.CopyAction(game.SpendPriestAction);
            // This replaces the reference assigned a few lines above with the copy's own instance.
            PlacePriestAction = TXMActionBase.CopyAction(game.PlacePriestAction);

        }
	}
}
