using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.AI
{
    public static class BaseAiLogic
    {
        public static List<int> AllChooseBuildingToUpgradeActions(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static List<FactionType> AllChooseFactionActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<int> AllChooseMiracleActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<FieldColor> AllChooseNewHomeColorActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<FieldColor> AllChooseNewPlacementSpecialAbilityActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<FieldColor> AllChooseTerraformColorActions(Game game, Player player, int fieldid, int freeshovels, bool endOfRound, bool b) { throw new NotImplementedException(); }
        public static List<int> AllChooseTerraformFieldActions(Game game, Player player, bool endOfRound, bool b) { throw new NotImplementedException(); }
        public static List<FieldColor> AllChooseVulcanColorActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<int> AllChoseCityBonusActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<RessourceType> AllEarnChosenCultActions(Game game, Player player, int amount) { throw new NotImplementedException(); }
        public static List<int> AllExchangeScrollActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<int> AllMermaidCityConnectionActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<bool> AllOptionalActions(string locaString, int locaValue, Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static List<RessourceType> AllPayChosenCultActions(Game game, Player player, int amount) { throw new NotImplementedException(); }
        public static List<KeyValuePair<int,int>> AllPlaceBridgeActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<int> AllPlaceHouseFreelyActions(Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static List<RessourceType> AllPlacePriestForCultActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<TXMActionBase> AllPlayerTurnActions(Game game, Player player, bool b1, bool b2, bool variantSetup, int[] minimumCosts) { throw new NotImplementedException(); }
        public static List<int> AllRiverwalkerPlaceHouseActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<RessourceType> AllSpendPriestForCultActions(Game game, Player player) { throw new NotImplementedException(); }
        public static List<int> AllTeleportActions(Game game, Player player) { throw new NotImplementedException(); }
        public static bool NoMinimumCosts(int[] minimumCosts) { throw new NotImplementedException(); }
        public static void RequestAppropriatePlayerTurnAction(Game game, Player player, ITXMMessageManager mm, TXMActionBase action, ItxmAI ai) { throw new NotImplementedException(); }
        public static FactionType chooseFactionLikeHuman(Game game, Player player, List<FactionType> all, FactionType manualFactionType) { throw new NotImplementedException(); }
        public static bool easyAccept(Game game, Player player, int twoTwenteCoins, bool nonWhiteMagician) { throw new NotImplementedException(); }
        public static int relativeCultRanking(Game game, Player player, RessourceType cult) { throw new NotImplementedException(); }
        public static bool usuallyBad(Game game, int totalStrongholdCost, bool b) { throw new NotImplementedException(); }
    }
}
