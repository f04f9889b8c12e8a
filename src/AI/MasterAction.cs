/*
 * Maps every decision the AI can make, in whichever game state it comes up, to one integer in a
 * single flat action space of NUM_MASTER_ACTIONS slots. The enum lays out consecutive blocks, and
 * each Master* method returns a block start plus an offset taken from a color, cult, faction,
 * board coordinate, list index or yes/no answer. MasterAppropriateAction picks the encoder for the
 * current state and passes on the arguments that encoder needs. Bridge choices go through a
 * dictionary that initializeBridgeIndexDict must fill from the map before MasterPlaceBridge is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.Model;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;
using garvoVo.Logic.TXM.Model.Preconditions;

namespace garvoVo.Logic.TXM.AI
{
  public static class MasterAction
  {
    /// <summary>
    /// Each member's value is the start of a block, and the number added to it to form the next
    /// member is that block's size. ChooseAvailColor is 0, so ChooseLocation is 7 and
    /// NUM_MASTER_ACTIONS comes out at 307. Resizing or inserting a block shifts every later value,
    /// and with it the meaning of every column in the RAVE tables.
    /// </summary>
    public enum MasterActionNum
    {
      ChooseAvailColor = 0,
      /// <summary>
      /// Reserves 9 * 13 + 2 = 119 slots for board fields, which the location encoders address as X
      /// + 13 * Y.
      /// </summary>
      ChooseLocation = ChooseAvailColor + 7,
      ChooseScroll = ChooseLocation + 9 * 13 + 2,
      ChooseMiracle = ChooseScroll + 10,
      ChooseCity = ChooseMiracle + 12,
      /// <summary>
      /// Eighteen slots: MasterOptional's power offer produces at most 8, plus 9 when accepted, so
      /// 17 is its highest offset.
      /// </summary>
      AcceptPower = ChooseCity + 8,
      /// <summary>
      /// In the two-slot blocks that MasterOptional fills, the base means declined and base + 1
      /// means accepted.
      /// </summary>
      BuildAfterTerra = AcceptPower + 18,
      OptionalAdditionalTerra = BuildAfterTerra + 2,
      FoundMermaidTown = OptionalAdditionalTerra + 2,
      ShapeshiftSpendOrBurn = FoundMermaidTown + 2,
      FreeShovelsOptional = ShapeshiftSpendOrBurn + 2,
      SyphonTokenOptional = FreeShovelsOptional + 2,
      RiverwalkerBridgeTokenOptional = SyphonTokenOptional + 2,
      RiverwalkerSpecialPlacement = RiverwalkerBridgeTokenOptional + 2,
      /// <summary>
      /// Four cult slots, filled by both MasterPlacePriestForCult and MasterSpendPriestForCult.
      /// </summary>
      PlaceSpendPriestCult = RiverwalkerSpecialPlacement + 2,
      /// <summary>
      /// Thirty-five slots, indexed by the dense bridge numbers from initializeBridgeIndexDict.
      /// </summary>
      PlaceBridge = PlaceSpendPriestCult + 4,
      TerraColor = PlaceBridge + 35,
      AdvanceCult = TerraColor + 8,
      AcolytePayCult = AdvanceCult + 4,
      ChooseFaction = AcolytePayCult + 4,
      UpgradeBoat = ChooseFaction + 20,
      UpgradeShovel = UpgradeBoat + 1,
      PowerAction = UpgradeShovel + 1,
      /// <summary>
      /// One slot covers all four house-placement and terraform action types that MasterPlayerTurn
      /// groups together.
      /// </summary>
      DoTerraformOrBuildHouse = PowerAction + 6,
      UpgradeBuildingAction = DoTerraformOrBuildHouse + 1,
      SpadeScrollAction = UpgradeBuildingAction + 4,
      CultScrollAction = SpadeScrollAction + 1,
      ExchangeAction = CultScrollAction + 1,
      CultMiracleAction = ExchangeAction + 5,
      AlchemistAction = CultMiracleAction + 1,
      ChaosMagicianAction = AlchemistAction + 2,
      EngineerAction = ChaosMagicianAction + 1,
      GiantAction = EngineerAction + 1,
      NomadAction = GiantAction + 1,
      SwarmlingAction = NomadAction + 1,
      MermaidConnectionAction = SwarmlingAction + 1,
      WitchesAction = MermaidConnectionAction + 1,
      ShapeshiftAction = WitchesAction + 1,
      AurenAction = ShapeshiftAction + 1,
      RiverwalkUnlockAction = AurenAction + 1,
      PassAction = RiverwalkUnlockAction + 7,
      PlacePriest = PassAction + 1,
      SpendPriest = PlacePriest + 1,
      /// <summary>
      /// Total slot count; RAVE sizes its table columns with it.
      /// </summary>
      NUM_MASTER_ACTIONS = SpendPriest + 1
    }

    /// <summary>
    /// Numbers each bridge from 0 upward in field order and stores the number under both keys 1000
    /// * a + b and 1000 * b + a, so either direction resolves to one index. If fields 4 and 9 are
    /// joined, key 4009 gets the next free number while field 4 is scanned, and key 9004 copies it
    /// when field 9 is scanned. Keys stay unique only while field indexes are below 1000, and a
    /// repeated bridge entry makes Add throw.
    /// </summary>
    public static void initializeBridgeIndexDict(Game game, Dictionary<int, int> bridgeIndexDict)
    {
      // Clearing first lets the same dictionary be refilled for a new map without Add failing on
      // old keys.
      bridgeIndexDict.Clear();
      int unusedIndexCounter = 0;
      for (int loc1 = 0; loc1 < game.Map.FieldsAsList.Count; loc1++)
      {
        MapField locField = game.Map.FieldsAsList[loc1];
        if (null == locField)
        {
          continue;
        }
        foreach (int loc2 in locField.BridgesIds)
        {
          if (loc2 > loc1)
          {
            bridgeIndexDict.Add(1000 * loc1 + loc2, unusedIndexCounter++);
          }
          else
          {
            // Reached for the second direction of a bridge. The ascending loop has already scanned
            // the lower field, but if only the higher field lists the bridge, the lookup throws
            // KeyNotFoundException.
            bridgeIndexDict.Add(1000 * loc1 + loc2, bridgeIndexDict[1000 * loc2 + loc1]);
          }
        }
      }
    }

    /// <summary>
    /// Routes to the encoder for the given state, and only the arguments that encoder reads matter.
    /// For example, ChooseTerraformColor uses only color, PlaceBridge uses i, i2 and dict, and
    /// PlayerTurn uses game, player and act. A state with no case throws.
    /// </summary>
    public static int MasterAppropriateAction(TXMAlphaAI.GameState state, Game game, Player player, int i, int i2 = -1, RessourceType res = RessourceType.NUM_RESOURCE_TYPES, FieldColor color = FieldColor.None, FactionType fact = FactionType.None, bool b = false, String locaString = "", int locaValue = -1, Dictionary<int, int> dict = null, TXMActionBase act = null)
    {
      switch (state)
      {
        case TXMAlphaAI.GameState.ChooseVulcanColor:
          return MasterChooseVulcanColor(color);
        case TXMAlphaAI.GameState.PlaceHouseFreely:
          return MasterPlaceHouseFreely(game, i);
        case TXMAlphaAI.GameState.ExchangeScroll:
          return MasterExchangeScroll(game, i);
        case TXMAlphaAI.GameState.ChoseMiracle:
          return MasterChoseMiracle(i);
        case TXMAlphaAI.GameState.PlayerTurn:
          return MasterPlayerTurn(game, player, act);
        case TXMAlphaAI.GameState.ChoseBuildingToUpgrade:
          return MasterChoseBuildingToUpgrade(game, i);
        case TXMAlphaAI.GameState.Optional:
          return MasterOptional(locaString, locaValue, game, player, b);
        case TXMAlphaAI.GameState.PlacePriestForCult:
          return MasterPlacePriestForCult(res);
        case TXMAlphaAI.GameState.SpendPriestForCult:
          return MasterSpendPriestForCult(res);
        case TXMAlphaAI.GameState.PlaceBridge:
          return MasterPlaceBridge(i, i2, dict);
        case TXMAlphaAI.GameState.ChooseTerraformField:
          return MasterChooseTerraformField(game, i);
        case TXMAlphaAI.GameState.ChooseTerraformColor:
          return MasterChooseTerraformColor(color);
        case TXMAlphaAI.GameState.EarnChosenCult:
          return MasterEarnChosenCult(res);
        case TXMAlphaAI.GameState.ChooseNewPlacementSpecialAbility:
          return MasterChooseNewPlacementSpecialAbility(color);
        case TXMAlphaAI.GameState.ChooseNewHomeColor:
          return MasterChooseNewHomeColor(color);
        case TXMAlphaAI.GameState.ChoseCityBonus:
          return MasterChoseCityBonus(i);
        case TXMAlphaAI.GameState.ChooseFaction:
          return MasterChooseFaction(fact);
        case TXMAlphaAI.GameState.Teleport:
          return MasterTeleport(game, i);
        case TXMAlphaAI.GameState.MermaidCityConnection:
          return MasterMermaidCityConnection(game, i);
        case TXMAlphaAI.GameState.PayChosenCult:
          return MasterPayChosenCult(res);
        case TXMAlphaAI.GameState.RiverwalkerPlaceHouse:
          return MasterRiverwalkerPlaceHouse(game, i);
        default:
          throw new Exception("Unrecognized state");
      }
    }

    /// <summary>
    /// Because ChooseAvailColor is 0, the raw color value already lands in the color block, the
    /// same slots MasterChooseNewHomeColor uses.
    /// </summary>
    public static int MasterChooseVulcanColor(FieldColor color)
    {
      return (int)color;
    }

    /// <summary>
    /// Encodes the field at list index location by its board coordinates, not by its list index: X
    /// = 3 and Y = 2 give 7 + 3 + 26 = 36. The upgrade, terraform-field, teleport, Mermaid
    /// connection and Riverwalker placement encoders use the same formula, so those states share
    /// these slots.
    /// </summary>
    public static int MasterPlaceHouseFreely(Game game, int location)
    {
      return (int)MasterActionNum.ChooseLocation + game.Map.FieldsAsList[location].XCoordinate + 13 * game.Map.FieldsAsList[location].YCoordinate;
    }

    public static int MasterExchangeScroll(Game game, int scroll)
    {
      // The offset comes from the scroll's type, not its position in RoundScrolls, so a scroll
      // type maps to the same slot wherever it sits in the list.
      int scrollType = (int)game.RoundScrolls[scroll].Type;
      return (int)MasterActionNum.ChooseScroll + scrollType;

    }
    public static int MasterChoseMiracle(int mir)
    {
      return (int)MasterActionNum.ChooseMiracle + mir;
    }

    /// <summary>
    /// Tests run in a fixed order and the first match wins: fixed types, then the player's own
    /// extra actions, then shared power actions, then generic building types, exchanges and
    /// priests. The order matters because a spade scroll is also a Terraform action and would
    /// otherwise fall into DoTerraformOrBuildHouse. Anything left unmatched throws.
    /// </summary>
    public static int MasterPlayerTurn(Game game, Player player, TXMActionBase action)
    {
      if (ActionType.Pass == action.Type)
      {
        return (int)MasterActionNum.PassAction;
      }
      if (ActionType.UpgradeBoat == action.Type)
      {
        return (int)MasterActionNum.UpgradeBoat;
      }
      if (ActionType.UpgradeShovel == action.Type)
      {
        return (int)MasterActionNum.UpgradeShovel;
      }
      // Stays -1 when no match is found. Any match returns before the next search begins, so each
      // later search can reuse this variable starting from -1.
      int locA = -1;
      for (int i = 0; i < player.AdditionalActions.Count; i++)
      {
        if (player.AdditionalActions[i].SameData(action))
        {
          locA = i;
          break;
        }
      }
      if (locA >= 0)
      {
        if (MarkerType.ScrollAction == action.Marker)
        {
          if (action.Type == ActionType.Terraform)
          {
            return (int)MasterActionNum.SpadeScrollAction;
          }
          else if (action.Type == ActionType.EarnChosenCult)
          {
            return (int)MasterActionNum.CultScrollAction;
          }
          else
          {
            throw new Exception("unknown scroll action");
          }
        }
        else if (MarkerType.MiracleAction == action.Marker)
        {
          if (action.Type == ActionType.EarnChosenCult)
          {
            return (int)MasterActionNum.CultMiracleAction;
          }
          else
          {
            throw new Exception("unknown miracle action");
          }
        }
        else if (MarkerType.FactionAction == action.Marker)
        {
          // Each faction ability listed here gets one fixed slot except the Riverwalkers ability,
          // whose several unlock actions are told apart by their position in AdditionalActions.
          switch (player.Faction)
          {
            case FactionType.ChaosMagicians:
              return (int)MasterActionNum.ChaosMagicianAction;
            case FactionType.Engineers:
              return (int)MasterActionNum.EngineerAction;
            case FactionType.Giants:
              return (int)MasterActionNum.GiantAction;
            case FactionType.Nomads:
              return (int)MasterActionNum.NomadAction;
            case FactionType.Swarmlings:
              return (int)MasterActionNum.SwarmlingAction;
            case FactionType.Mermaids:
              return (int)MasterActionNum.MermaidConnectionAction;
            case FactionType.Witches:
              return (int)MasterActionNum.WitchesAction;
            case FactionType.Shapeshifters:
              return (int)MasterActionNum.ShapeshiftAction;
            case FactionType.Auren:
              return (int)MasterActionNum.AurenAction;
            case FactionType.Riverwalkers:
              return (int)MasterActionNum.RiverwalkUnlockAction + locA;
            default:
              throw new Exception("Unknown faction action");
          }
        }
        else
        {
          throw new Exception("Unmatched action. Marker: " + action.Marker + " Type: " + action.Type + " Faction: " + player.Faction);
        }
      }

      for (int i = 0; i < game.PowerActions.Count; i++)
      {
        if (game.PowerActions[i].SameData(action))
        {
          locA = i;
          break;
        }
      }
      if (locA >= 0)
      {
        // The offset is the action's position in game.PowerActions, inside the six-slot block.
        return (int)MasterActionNum.PowerAction + locA;
      }
      if (action.Type == ActionType.PlaceHouse || action.Type == ActionType.Terraform
        || action.Type == ActionType.TerraformToColor || action.Type == ActionType.RiverwalkerPlaceHouse)
      {
        return (int)MasterActionNum.DoTerraformOrBuildHouse;
      }
      if (action.Type == ActionType.UpgradeBuilding)
      {
        // The offset is the target building's distance from Tradehouse in BuildingType, so an
        // upgrade to Tradehouse takes the slot UpgradeBuildingAction itself; the block holds four
        // slots.
        return (int)MasterActionNum.UpgradeBuildingAction + (int)((UpgradeBuildingAction)action).ToBuilding - (int)BuildingType.Tradehouse;
      }
      for (int i = 0; i < game.ExchangeActions.Count; i++)
      {
        if (game.ExchangeActions[i].SameData(action))
        {
          locA = i;
          break;
        }
      }
      if (locA >= 0)
      {
        EnumerableActions eNum = action.enumerableNumber;
        // Membership in game.ExchangeActions only establishes that this is an exchange; the slot
        // comes from enumerableNumber. The PowerForPriest to WorkerForCoin range fills the five
        // ExchangeAction slots, and the CoinForScore to ScoreForCoin range fills the two
        // AlchemistAction slots.
        if (eNum >= EnumerableActions.PowerForPriest && eNum <= EnumerableActions.WorkerForCoin)
        {
          return (int)MasterActionNum.ExchangeAction + (int)action.enumerableNumber - (int)EnumerableActions.PowerForPriest;
        }
        if (eNum >= EnumerableActions.CoinForScore && eNum <= EnumerableActions.ScoreForCoin)
        {
          return (int)MasterActionNum.AlchemistAction + (int)action.enumerableNumber - (int)EnumerableActions.CoinForScore;
        }
        throw new Exception("Unknown exchange action");
      }
      if (ActionType.SpendPriestForCult == action.Type)
      {
        return (int)MasterActionNum.SpendPriest;
      }
      if (ActionType.PlacePriestForCult == action.Type)
      {
        return (int)MasterActionNum.PlacePriest;
      }
      throw new Exception("Unable to match action type " + action.Type);
    }
    public static int MasterChoseBuildingToUpgrade(Game game, int location)
    {
      return (int)MasterActionNum.ChooseLocation + game.Map.FieldsAsList[location].XCoordinate + 13 * game.Map.FieldsAsList[location].YCoordinate;
    }

    /// <summary>
    /// Prompts are matched by their exact string, so an unlisted string reaches the final else and
    /// throws. Every prompt except the power offer is a pair: base for b false, base + 1 for b
    /// true.
    /// </summary>
    public static int MasterOptional(string locaString, int locaValue, Game game, Player player, bool b)
    {
      if ("Optional_EarnNeighboringMana" == locaString)
      {
        // Reads the first precondition of the pending action as a MinScorePrecondition, so any
        // other type there makes the cast throw. diff1 is that precondition's Amount plus one.
        int diff1 = 1 + ((MinScorePrecondition)game.RoundDescription.ActionToComplete.Preconditions[0]).Amount;
        // locaValue is the field whose owner triggers the offer, and that owner's faction decides
        // which formula applies.
        FactionType fac = game.Players[game.Map.FieldsAsList[locaValue].Owner].Faction;
        int val;
        // Shapeshifters and Cultists who are not already receiving power get min(5, diff1) + 3,
        // and everyone else gets min(5, diff1) - 2. With Amount 2, diff1 is 3, so a Cultist gets 6
        // and any other faction gets 1.
        if (!game.RoundDescription.AlreadyGettingMana && (FactionType.Shapeshifters == fac || FactionType.Cultists == fac))
        {
          val = Math.Min(5, diff1) - 1 + 4;
        }
        else
        {
          val = Math.Min(5, diff1) - 2;
        }
        // Accepting adds 9, so the decline and accept values of one offer sit nine slots apart:
        // the example above becomes 15 for the Cultist and 10 for others.
        if (b)
        {
          val += 9;
        }
        return (int)MasterActionNum.AcceptPower + val;
      }
      else if ("OptionalPlaceHouse" == locaString)
      {
        return (int)MasterActionNum.BuildAfterTerra + (b ? 1 : 0);
      }
      else if ("Optional_DarklingCastle" == locaString)
      {
        throw new Exception("Not optional anymore");
      }
      else if ("Optional_AddPlacementSpecialAbility" == locaString)
      {
        return (int)MasterActionNum.RiverwalkerSpecialPlacement + (b ? 1 : 0);
      }
      else if ("OptionalAdditionalTerraform" == locaString)
      {
        return (int)MasterActionNum.OptionalAdditionalTerra + (b ? 1 : 0);
      }
      else if ("Optional_SpendOrBurnPower" == locaString)
      {
        return (int)MasterActionNum.ShapeshiftSpendOrBurn + (b ? 1 : 0);
      }
      else if ("Optional_FreeShovels" == locaString)
      {
        return (int)MasterActionNum.FreeShovelsOptional + (b ? 1 : 0);
      }
      else if ("Optional_EarnSyphonToken" == locaString)
      {
        return (int)MasterActionNum.SyphonTokenOptional + (b ? 1 : 0);
      }
      else if ("Riverwalker_Bridge" == locaString)
      {
        return (int)MasterActionNum.RiverwalkerBridgeTokenOptional + (b ? 1 : 0);
      }
      else
      {
        throw new Exception("Unknown string");
      }
    }

    public static int MasterPlacePriestForCult(RessourceType cult)
    {
      // The offset is the cult's distance from CultFire in RessourceType, which lands in the
      // four-slot block when the cults follow CultFire consecutively.
      int cultIndex = (int)cult - (int)RessourceType.CultFire;
      return (int)MasterActionNum.PlaceSpendPriestCult + cultIndex;
    }

    public static int MasterSpendPriestForCult(RessourceType cult)
    {
      // Gives the same slots as placing a priest for that cult.
      int cultIndex = (int)cult - (int)RessourceType.CultFire;
      return (int)MasterActionNum.PlaceSpendPriestCult + cultIndex;
    }

    /// <summary>
    /// The key depends on direction, but initializeBridgeIndexDict stored both directions, so (4,
    /// 9) and (9, 4) give the same result. A missing key is rethrown with both fields and the
    /// computed key in the message, keeping the original exception as the inner exception.
    /// </summary>
    public static int MasterPlaceBridge(int loc1, int loc2, Dictionary<int, int> bridgeIndexDict)
    {
      int index = -1;
      try
      {
        index = 1000 * loc1 + loc2;
        return (int)MasterActionNum.PlaceBridge + bridgeIndexDict[index];
      }
      catch (Exception e)
      {
        throw new Exception("MasterPlaceBridge Exception with loc1: " + loc1 + " and loc2: " + loc2 + " arrayindex: " + index + "\n" + e, e);
      }
    }

    public static int MasterChooseTerraformField(Game game, int location)
    {
      return (int)MasterActionNum.ChooseLocation + game.Map.FieldsAsList[location].XCoordinate + 13 * game.Map.FieldsAsList[location].YCoordinate;
    }

    public static int MasterChooseTerraformColor(FieldColor color)
    {
      // Ice takes offset NUM_FIELD_COLORS instead of its own enum value; every other color uses
      // its enum value directly.
      if (FieldColor.Ice == color)
      {
        return (int)MasterActionNum.TerraColor + (int)FieldColor.NUM_FIELD_COLORS;
      }
      return (int)MasterActionNum.TerraColor + (int)color;
    }
    public static int MasterEarnChosenCult(RessourceType cult)
    {
      int cultIndex = (int)cult - (int)RessourceType.CultFire;
      return (int)MasterActionNum.AdvanceCult + cultIndex;
    }

    /// <summary>
    /// Shares the seven RiverwalkUnlockAction slots with the Riverwalkers faction action, so one
    /// index can stand for either choice depending on the state.
    /// </summary>
    public static int MasterChooseNewPlacementSpecialAbility(FieldColor color)
    {
      return (int)MasterActionNum.RiverwalkUnlockAction + (int)color;
    }

    public static int MasterChooseNewHomeColor(FieldColor color)
    {
      return (int)MasterActionNum.ChooseAvailColor + (int)color;
    }
    public static int MasterChoseCityBonus(int city)
    {
      return (int)MasterActionNum.ChooseCity + city;
    }


    public static int MasterChooseFaction(FactionType faction)
    {
      // The offset is the raw FactionType value, inside a 20-slot block.
      return (int)MasterActionNum.ChooseFaction + (int)faction;
    }

    public static int MasterTeleport(Game game, int location)
    {
      return (int)MasterActionNum.ChooseLocation + game.Map.FieldsAsList[location].XCoordinate + 13 * game.Map.FieldsAsList[location].YCoordinate;
    }

    public static int MasterMermaidCityConnection(Game game, int location)
    {
      return (int)MasterActionNum.ChooseLocation + game.Map.FieldsAsList[location].XCoordinate + 13 * game.Map.FieldsAsList[location].YCoordinate;
    }

    public static int MasterPayChosenCult(RessourceType cult)
    {
      int cultIndex = (int)cult - (int)RessourceType.CultFire;
      return (int)MasterActionNum.AcolytePayCult + cultIndex;
    }


    public static int MasterRiverwalkerPlaceHouse(Game game, int location)
    {
      return (int)MasterActionNum.ChooseLocation + game.Map.FieldsAsList[location].XCoordinate + 13 * game.Map.FieldsAsList[location].YCoordinate;
    }
  }
}
