using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.EmbeddedMaps;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Controllers
{
    public static class MapController
    {
        public static bool AdjacentToWater(Game game, MapField field) { throw new NotImplementedException(); }
        public static bool AnyFieldOfColorInRange(Game game, Player player, FieldColor color) { throw new NotImplementedException(); }
        public static bool AnyOpenFieldsInRange(Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static bool AnyOpenFieldsWithNeighborsInRange(Game game, Player player) { throw new NotImplementedException(); }
        public static bool AnyOpenFieldsWithoutNeighborsInRange(Game game, Player player) { throw new NotImplementedException(); }
        public static bool CheckForCity(TXMMap map, Game game, Player player, int fieldId, bool b = false) { throw new NotImplementedException(); }
        public static TXMMap CreateMap(MapDescriptor mapDescriptor) { throw new NotImplementedException(); }
        public static FieldColor GetBestTerraformColor(Game game, MapField field, FieldColor homeColor, int freeShovels) { throw new NotImplementedException(); }
        public static int GetBiggestDistance(TXMMap map, Player player) { throw new NotImplementedException(); }
        public static List<Guid> GetForeignNeighbors(Game game, int fieldId, bool b) { throw new NotImplementedException(); }
        public static int GetGetManaGain(TXMMap map, int fieldId, Player player, bool b) { throw new NotImplementedException(); }
        public static int GetGetManaGainNew(TXMMap map, int fieldId, Player player, bool b) { throw new NotImplementedException(); }
        public static int GetLargestCombinedFields(TXMMap map, Player player) { throw new NotImplementedException(); }
        public static List<int> GetMermaidRiverConnectionFields(Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static List<int> GetOpenFieldsInRiverwalkerRange(Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static int GetOutposts(TXMMap map, Player player) { throw new NotImplementedException(); }
        public static int GetSanctuaryCastleDistance(TXMMap map, Player player) { throw new NotImplementedException(); }
        public static int GetSettlements(TXMMap map, Player player) { throw new NotImplementedException(); }
        public static int GetTerraformSteps(FieldColor from, FieldColor to, Game game) { throw new NotImplementedException(); }
        public static bool HasNeighboringFieldOfColor(Game game, Player player, FieldColor color) { throw new NotImplementedException(); }
        public static bool HasNeighboringFieldOfFreeColor(Game game, Player player, ref bool hasfieldsfree) { throw new NotImplementedException(); }
        public static void SetOpenFieldsInRange(Game game, Player player, bool b) { throw new NotImplementedException(); }
        public static int UpgradableNeighbors(Game game, Player player) { throw new NotImplementedException(); }
    }
}
