/*
 * Declares the callbacks an AI player implements on top of IBaseAi, one per decision the game can
 * ask it to make. Nearly every member receives the current Game, the acting Player and an
 * ITXMMessageManager. Every member returns void, so an implementation can only act through the
 * objects it is handed. GameEnded is the one member that takes no arguments.
 */
using System;
using garvoVo.Logic.TXM.Model;
using garvoVo.BaseLogic.AI;

namespace garvoVo.Logic.TXM.AI
{
    public interface ItxmAI:IBaseAi
    {

        void ChooseVulcanColor(Game game, Player player, ITXMMessageManager messageManager);

        void PlaceHouseFreely(Game game, Player player, ITXMMessageManager messageManager);

        void ExchangeScroll(Game game, Player player, ITXMMessageManager messageManager);

        void ChoseMiracle(Game game, Player player, ITXMMessageManager messageManager);

        void PlayerTurn(Game game, Player player, ITXMMessageManager messageManager);

        /// <summary>
        /// Receives both the current and the target BuildingType in addition to the usual three
        /// arguments.
        /// </summary>
        void ChoseBuildingToUpgrade(BuildingType fromBuilding, BuildingType toBuilding, Game game, Player player, ITXMMessageManager messageManager);

        /// <summary>
        /// Carries a string and an int alongside the game context, unlike the other members.
        /// </summary>
        void Optional(String locaString, int locaValue, Game game, Player player, ITXMMessageManager messageManager);

        void PlacePriestForCult(Game game, Player player, ITXMMessageManager messageManager);

        void SpendPriestForCult(Game game, Player player, ITXMMessageManager messageManager);

        void PlaceBridge(Game game, Player player, ITXMMessageManager messageManager);

        /// <summary>
        /// Unlike most members, also receives an endOfRound flag.
        /// </summary>
        void ChooseTerraformField(Game game, Player player, ITXMMessageManager messageManager, bool endOfRound);

        /// <summary>
        /// Receives a field id, a free-shovel count and the same endOfRound flag used by
        /// ChooseTerraformField.
        /// </summary>
        void ChooseTerraformColor(Game game, Player player, ITXMMessageManager messageManager, int fieldid, int freeshovels, bool endOfRound);

        /// <summary>
        /// The amount is passed in by the caller.
        /// </summary>
        void EarnChosenCult(Game game, Player player, ITXMMessageManager messageManager, int amount);

        void ChooseNewPlacementSpecialAbility(Game game, Player player, ITXMMessageManager messageManager);

        void ChooseNewHomeColor(Game game, Player player, ITXMMessageManager messageManager);

        void ChoseCityBonus(Game game, Player player, ITXMMessageManager messageManager);

        void ChooseFaction(Game game, Player player, ITXMMessageManager messageManager);

        void Teleport(Game game, Player player, ITXMMessageManager messageManager);

        void GameEnded();

        void MermaidCityConnection(Game game, Player player, ITXMMessageManager messageManager);

        void PayChosenCult(Game game, Player player, ITXMMessageManager messageManager);

        void RiverwalkerPlaceHouse(Game game, Player player, ITXMMessageManager messageManager);


    }
}
