using System;
using System.Collections.Generic;
using System.Linq;
using garvoVo.Logic.TXM.EmbeddedMaps;
using garvoVo.Logic.TXM.Model.Actions;
using garvoVo.Logic.TXM.Model.Map;

namespace garvoVo.Logic.TXM.Model.Controllers
{
    /// <summary>
    /// Builds the board from a map description and answers the questions of the rules about it:
    /// reach, terraforming, towns, power from neighbours and the area scorings.
    /// </summary>
    public static class MapController
    {
        /// <summary>
        /// The land colours in the order of the terraform wheel.
        /// </summary>
        internal static readonly List<FieldColor> LandColors = new List<FieldColor>
        {
            FieldColor.Fields, FieldColor.Swamp, FieldColor.Lake, FieldColor.Forest, FieldColor.Mountain, FieldColor.Wasteland, FieldColor.Desert
        };

        #region Create

        /// <summary>
        /// One map line per hex row, one colour name per field. The short rows are shifted by half a field:
        /// the odd rows on an Uneven map, the even rows on an Even map.
        /// </summary>
        public static TXMMap CreateMap(MapDescriptor mapDescriptor)
        {
            var map = new TXMMap
            {
                FieldsAsList = new List<MapField>(),
                Fields = new Dictionary<int, MapField>(),
                FieldIdsByColor = new Dictionary<FieldColor, List<int>>(),
                MapType = mapDescriptor.MapType,
                StartScores = new Dictionary<FactionType, int>(mapDescriptor.StartScores)
            };
            foreach (FieldColor color in Enum.GetValues(typeof(FieldColor)))
            {
                map.FieldIdsByColor[color] = new List<int>();
            }
            var rows = mapDescriptor.Fields.Where(line => line.Trim().Length > 0).ToList();
            var grid = new Dictionary<KeyValuePair<int, int>, MapField>();
            for (int y = 0; y < rows.Count; y++)
            {
                string[] colors = rows[y].Split(',');
                for (int x = 0; x < colors.Length; x++)
                {
                    var field = new MapField
                    {
                        Id = map.FieldsAsList.Count,
                        XCoordinate = x,
                        YCoordinate = y,
                        Color = (FieldColor)Enum.Parse(typeof(FieldColor), colors[x].Trim()),
                        Owner = Guid.Empty,
                        Building = BuildingType.None,
                        CityIndex = -1,
                        NeighborIds = new List<int>(),
                        BridgesIds = new List<int>(),
                        Locked = new Dictionary<int, bool>()
                    };
                    map.FieldsAsList.Add(field);
                    map.Fields[field.Id] = field;
                    map.FieldIdsByColor[field.Color].Add(field.Id);
                    grid[new KeyValuePair<int, int>(HalfX(map.MapType, x, y), y)] = field;
                }
            }
            int[][] neighborSteps = { new[] { -2, 0 }, new[] { 2, 0 }, new[] { -1, -1 }, new[] { 1, -1 }, new[] { -1, 1 }, new[] { 1, 1 } };
            foreach (var cell in grid)
            {
                foreach (var step in neighborSteps)
                {
                    if (grid.TryGetValue(new KeyValuePair<int, int>(cell.Key.Key + step[0], cell.Key.Value + step[1]), out MapField neighbor))
                    {
                        cell.Value.NeighborIds.Add(neighbor.Id);
                    }
                }
            }
            // a bridge spans the river between two land fields whose two common neighbours are river fields
            foreach (MapField field in map.FieldsAsList.Where(f => f.Color != FieldColor.River))
            {
                var candidates = field.NeighborIds.Where(id => map.FieldsAsList[id].Color == FieldColor.River)
                    .SelectMany(id => map.FieldsAsList[id].NeighborIds).Distinct();
                foreach (int partnerId in candidates)
                {
                    MapField partner = map.FieldsAsList[partnerId];
                    if (partner == field || partner.Color == FieldColor.River || field.NeighborIds.Contains(partnerId))
                        continue;
                    var common = field.NeighborIds.Intersect(partner.NeighborIds).ToList();
                    if (common.Count == 2 && common.All(id => map.FieldsAsList[id].Color == FieldColor.River))
                    {
                        field.BridgesIds.Add(partnerId);
                        field.Locked[partnerId] = true;
                    }
                }
            }
            return map;
        }

        private static int HalfX(MapType mapType, int x, int y)
        {
            bool shifted = mapType == MapType.Uneven ? y % 2 == 1 : y % 2 == 0;
            return 2 * x + (shifted ? 1 : 0);
        }

        #endregion

        #region Reach

        /// <summary>
        /// Stores the free fields the player reaches in OpenFieldsInRange (directly, by ship, over a bridge) and,
        /// for a player with a teleport range, the ones only the teleport reaches in FieldsInTeleportRange.
        /// </summary>
        public static void SetOpenFieldsInRange(Game game, Player player, bool justTerraform)
        {
            player.OpenFieldsInRange = GetOpenFields(game, player, justTerraform, ReachableFields(game.Map, player));
            player.FieldsInTeleportRange = GetOpenFields(game, player, justTerraform, TeleportFields(game.Map, player))
                .Where(id => !player.OpenFieldsInRange.Contains(id)).ToList();
        }

        public static bool AnyOpenFieldsInRange(Game game, Player player, bool justTerraform)
        {
            return GetOpenFields(game, player, justTerraform, ReachableFields(game.Map, player)).Count > 0;
        }

        public static bool AnyFieldOfColorInRange(Game game, Player player, FieldColor color)
        {
            return GetOpenFields(game, player, false, ReachableFields(game.Map, player)).Any(id => game.Map.FieldsAsList[id].Color == color);
        }

        public static bool AnyOpenFieldsWithNeighborsInRange(Game game, Player player)
        {
            return GetOpenFields(game, player, false, ReachableFields(game.Map, player)).Any(id => GetForeignNeighbors(game, id, true).Any(owner => owner != player.Id));
        }

        public static bool AnyOpenFieldsWithoutNeighborsInRange(Game game, Player player)
        {
            return GetOpenFields(game, player, false, ReachableFields(game.Map, player)).Any(id => GetForeignNeighbors(game, id, true).All(owner => owner == player.Id));
        }

        /// <summary>
        /// Free land fields next to a river that the player reaches and may build on.
        /// </summary>
        public static List<int> GetOpenFieldsInRiverwalkerRange(Game game, Player player, bool justchecking)
        {
            return GetOpenFields(game, player, false, ReachableFields(game.Map, player))
                .Where(id => AdjacentToWater(game, game.Map.FieldsAsList[id]) && CanBuildOn(game, player, game.Map.FieldsAsList[id].Color)).ToList();
        }

        /// <summary>
        /// River fields over which the Mermaids would found a town.
        /// </summary>
        public static List<int> GetMermaidRiverConnectionFields(Game game, Player player, bool justchecking)
        {
            return game.Map.FieldsAsList.Where(f => f.Color == FieldColor.River && f.NeighborIds.Any(id => game.Map.FieldsAsList[id].Owner == player.Id)
                && CheckForCity(game.Map, game, player, f.Id, true)).Select(f => f.Id).ToList();
        }

        public static bool HasNeighboringFieldOfColor(Game game, Player player, FieldColor color)
        {
            return AnyFieldOfColorInRange(game, player, color);
        }

        /// <summary>
        /// True if the player reaches a free field; hasfieldsfree tells if one of them has a colour that is no player's home.
        /// </summary>
        public static bool HasNeighboringFieldOfFreeColor(Game game, Player player, ref bool hasfieldsfree)
        {
            var fields = GetOpenFields(game, player, true, ReachableFields(game.Map, player));
            hasfieldsfree = fields.Any(id => !game.ReservedColors.Contains(game.Map.FieldsAsList[id].Color));
            return fields.Count > 0;
        }

        public static bool AdjacentToWater(Game game, MapField field)
        {
            return field.NeighborIds.Any(id => game.Map.FieldsAsList[id].Color == FieldColor.River);
        }

        private static List<int> GetOpenFields(Game game, Player player, bool justTerraform, IEnumerable<int> fieldIds)
        {
            FieldColor home = HomeColor(game, player.Homefield);
            return fieldIds.Where(id =>
            {
                MapField field = game.Map.FieldsAsList[id];
                if (field.Owner != Guid.Empty || field.Color == FieldColor.River)
                    return false;
                if ((field.Color == FieldColor.Ice || field.Color == FieldColor.Volcano) && field.Color != player.Homefield)
                    return false;
                return !justTerraform || field.Color != home;
            }).ToList();
        }

        /// <summary>
        /// Fields next to the player's buildings, over a built bridge, or across at most CurrentBoat river fields.
        /// </summary>
        private static HashSet<int> ReachableFields(TXMMap map, Player player)
        {
            var reach = new HashSet<int>();
            foreach (int owned in OwnFields(map, player))
            {
                reach.UnionWith(DirectNeighbors(map, map.FieldsAsList[owned]));
                reach.UnionWith(ShippingNeighbors(map, owned, player.CurrentBoat));
            }
            return reach;
        }

        private static HashSet<int> TeleportFields(TXMMap map, Player player)
        {
            var reach = new HashSet<int>();
            if (player.TeleportRange <= 0)
                return reach;
            foreach (int owned in OwnFields(map, player))
            {
                reach.UnionWith(Distances(map, owned, player.TeleportRange).Keys);
            }
            return reach;
        }

        private static IEnumerable<int> DirectNeighbors(TXMMap map, MapField field)
        {
            return field.NeighborIds.Concat(field.BridgesIds.Where(id => !field.Locked[id]));
        }

        private static IEnumerable<int> ShippingNeighbors(TXMMap map, int fieldId, int shipLevel)
        {
            var found = new HashSet<int>();
            var visited = new HashSet<int>();
            var river = map.FieldsAsList[fieldId].NeighborIds.Where(id => map.FieldsAsList[id].Color == FieldColor.River).ToList();
            for (int step = 0; step < shipLevel && river.Count > 0; step++)
            {
                var next = new List<int>();
                foreach (int riverId in river.Where(visited.Add))
                {
                    foreach (int id in map.FieldsAsList[riverId].NeighborIds)
                    {
                        if (map.FieldsAsList[id].Color == FieldColor.River)
                            next.Add(id);
                        else if (id != fieldId)
                            found.Add(id);
                    }
                }
                river = next;
            }
            return found;
        }

        /// <summary>
        /// Hex distances from a field to every field within maxDistance, over any field.
        /// </summary>
        private static Dictionary<int, int> Distances(TXMMap map, int fromId, int maxDistance)
        {
            var distances = new Dictionary<int, int> { { fromId, 0 } };
            var queue = new Queue<int>();
            queue.Enqueue(fromId);
            while (queue.Count > 0)
            {
                int id = queue.Dequeue();
                if (distances[id] >= maxDistance)
                    continue;
                foreach (int neighbor in map.FieldsAsList[id].NeighborIds.Where(n => !distances.ContainsKey(n)))
                {
                    distances[neighbor] = distances[id] + 1;
                    queue.Enqueue(neighbor);
                }
            }
            return distances;
        }

        private static List<int> OwnFields(TXMMap map, Player player)
        {
            return map.FieldsAsList.Where(f => f.Owner == player.Id && f.Building != BuildingType.None).Select(f => f.Id).ToList();
        }

        /// <summary>
        /// PlayerController.CheckPlayerFieldColor's rule: the home colour, or a land colour the player has the right to build on.
        /// </summary>
        internal static bool CanBuildOn(Game game, Player player, FieldColor color)
        {
            return color == (player.Homefield == FieldColor.Colorless ? game.ColorToColorless : player.Homefield)
                || (LandColors.Contains(color) && player.SpecialAbilities.Contains((SpecialAbility)color));
        }

        #endregion

        #region Terraform

        private static FieldColor HomeColor(Game game, FieldColor color)
        {
            switch (color)
            {
                case FieldColor.Colorless: return game.ColorToColorless;
                case FieldColor.Ice: return game.ColorToIce;
                case FieldColor.Volcano: return game.ColorToVolcano;
                default: return color;
            }
        }

        /// <summary>
        /// Spades to turn one colour into another on the terraform wheel. Ice and Volcano stand on the wheel at the
        /// colour their faction picked; turning that colour itself into them takes one spade.
        /// </summary>
        public static int GetTerraformSteps(FieldColor from, FieldColor to, Game game)
        {
            if (from == to)
                return 0;
            int distance = Math.Abs(LandColors.IndexOf(HomeColor(game, from)) - LandColors.IndexOf(HomeColor(game, to)));
            distance = Math.Min(distance, LandColors.Count - distance);
            return distance == 0 ? 1 : distance;
        }

        /// <summary>
        /// The colour nearest to homeColor that the field can be turned into with freeShovels spades.
        /// </summary>
        public static FieldColor GetBestTerraformColor(Game game, MapField field, FieldColor homeColor, int freeShovels)
        {
            return LandColors.Where(color => GetTerraformSteps(field.Color, color, game) <= freeShovels)
                .OrderBy(color => GetTerraformSteps(color, homeColor, game)).First();
        }

        #endregion

        #region Towns and power

        private static int PowerValue(BuildingType building)
        {
            switch (building)
            {
                case BuildingType.House: return 1;
                case BuildingType.Tradehouse:
                case BuildingType.Temple: return 2;
                case BuildingType.Castle:
                case BuildingType.Sanctuary: return 3;
                default: return 0;
            }
        }

        /// <summary>
        /// Looks at the group of the player's buildings connected to fieldId (directly or over a bridge; a river field
        /// joins the groups on its banks). A group that reaches the player's CityPowerCost with four buildings (three with
        /// a sanctuary) and lies in no town yet founds one: its fields get a new CityIndex and the player chooses a town bonus.
        /// </summary>
        public static bool CheckForCity(TXMMap map, Game game, Player player, int fieldId, bool justchecking = false)
        {
            MapField start = map.FieldsAsList[fieldId];
            var starts = start.Color == FieldColor.River
                ? start.NeighborIds.Where(id => map.FieldsAsList[id].Owner == player.Id && map.FieldsAsList[id].Building != BuildingType.None)
                : new[] { fieldId };
            var group = new HashSet<int>();
            foreach (int id in starts)
            {
                group.UnionWith(ConnectedGroup(map, player, id, f => DirectNeighbors(map, f)));
            }
            var fields = group.Select(id => map.FieldsAsList[id]).ToList();
            int cityIndex = fields.Select(f => f.CityIndex).DefaultIfEmpty(-1).Max();
            if (cityIndex > 0)
            {
                if (!justchecking)
                    fields.ForEach(f => f.CityIndex = cityIndex);
                return false;
            }
            bool hasSanctuary = fields.Any(f => f.Building == BuildingType.Sanctuary);
            if (fields.Sum(f => PowerValue(f.Building)) < player.CityPowerCost || fields.Count < (hasSanctuary ? 3 : 4))
                return false;
            if (!justchecking)
            {
                int newIndex = map.FieldsAsList.Max(f => f.CityIndex) + 1;
                fields.ForEach(f => f.CityIndex = Math.Max(1, newIndex));
                game.RoundDescription.EnqueuedActions.Insert(0, new ChoseCityBonusAction());
            }
            return true;
        }

        /// <summary>
        /// The owners of the other buildings next to a field.
        /// </summary>
        public static List<Guid> GetForeignNeighbors(Game game, int fieldId, bool justchecking)
        {
            MapField field = game.Map.FieldsAsList[fieldId];
            return field.NeighborIds.Select(id => game.Map.FieldsAsList[id])
                .Where(f => f.Owner != Guid.Empty && f.Owner != field.Owner && f.Building != BuildingType.None)
                .Select(f => f.Owner).Distinct().ToList();
        }

        /// <summary>
        /// The power the player's buildings next to a field are worth (what the player may take when a building rises there).
        /// </summary>
        public static int GetManaGainNew(TXMMap map, int fieldId, Player player, bool justchecking)
        {
            return map.FieldsAsList[fieldId].NeighborIds.Select(id => map.FieldsAsList[id])
                .Where(f => f.Owner == player.Id).Sum(f => PowerValue(f.Building));
        }

        /// <summary>
        /// The power gain for games before version 11; it is computed as in the newer games.
        /// </summary>
        public static int GetManaGain(TXMMap map, int fieldId, Player player, bool justchecking)
        {
            return GetManaGainNew(map, fieldId, player, justchecking);
        }

        /// <summary>
        /// How many of the player's houses stand next to another player's building.
        /// </summary>
        public static int UpgradableNeighbors(Game game, Player player)
        {
            return OwnFields(game.Map, player).Count(id => game.Map.FieldsAsList[id].Building == BuildingType.House && GetForeignNeighbors(game, id, true).Count > 0);
        }

        #endregion

        #region Scoring

        /// <summary>
        /// Fields of the player's buildings connected to fieldId by the given links.
        /// </summary>
        private static HashSet<int> ConnectedGroup(TXMMap map, Player player, int fieldId, Func<MapField, IEnumerable<int>> links)
        {
            var group = new HashSet<int> { fieldId };
            var queue = new Queue<int>(group);
            while (queue.Count > 0)
            {
                foreach (int id in links(map.FieldsAsList[queue.Dequeue()]))
                {
                    MapField field = map.FieldsAsList[id];
                    if (field.Owner == player.Id && field.Building != BuildingType.None && group.Add(id))
                        queue.Enqueue(id);
                }
            }
            return group;
        }

        /// <summary>
        /// The player's buildings linked directly, over bridges, by ship or by teleport range.
        /// </summary>
        private static IEnumerable<int> IndirectNeighbors(TXMMap map, Player player, MapField field)
        {
            return DirectNeighbors(map, field).Concat(ShippingNeighbors(map, field.Id, player.CurrentBoat))
                .Concat(Distances(map, field.Id, player.TeleportRange).Keys);
        }

        private static HashSet<int> LargestNetwork(TXMMap map, Player player)
        {
            return OwnFields(map, player).Select(id => ConnectedGroup(map, player, id, f => IndirectNeighbors(map, player, f)))
                .OrderByDescending(group => group.Count).FirstOrDefault() ?? new HashSet<int>();
        }

        /// <summary>
        /// The number of buildings in the player's largest connected network (the final area scoring).
        /// </summary>
        public static int GetLargestCombinedFields(TXMMap map, Player player)
        {
            return LargestNetwork(map, player).Count;
        }

        /// <summary>
        /// The longest distance between two buildings of one connected network.
        /// </summary>
        public static int GetBiggestDistance(TXMMap map, Player player)
        {
            var network = LargestNetwork(map, player);
            return network.Select(id => Distances(map, id, int.MaxValue).Where(d => network.Contains(d.Key)).Max(d => d.Value))
                .DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The distance between the player's sanctuary and castle if one network connects them, else 0.
        /// </summary>
        public static int GetSanctuaryCastleDistance(TXMMap map, Player player)
        {
            MapField sanctuary = map.FieldsAsList.FirstOrDefault(f => f.Owner == player.Id && f.Building == BuildingType.Sanctuary);
            MapField castle = map.FieldsAsList.FirstOrDefault(f => f.Owner == player.Id && f.Building == BuildingType.Castle);
            if (sanctuary == null || castle == null
                || !ConnectedGroup(map, player, sanctuary.Id, f => IndirectNeighbors(map, player, f)).Contains(castle.Id))
                return 0;
            return Distances(map, sanctuary.Id, int.MaxValue)[castle.Id];
        }

        /// <summary>
        /// The buildings of the largest network that stand at the edge of the map.
        /// </summary>
        public static int GetOutposts(TXMMap map, Player player)
        {
            return LargestNetwork(map, player).Count(id => map.FieldsAsList[id].NeighborIds.Count < 6);
        }

        /// <summary>
        /// The number of groups of directly connected buildings in the largest network.
        /// </summary>
        public static int GetSettlements(TXMMap map, Player player)
        {
            var network = LargestNetwork(map, player);
            var settlements = 0;
            while (network.Count > 0)
            {
                network.ExceptWith(ConnectedGroup(map, player, network.First(), f => DirectNeighbors(map, f)));
                settlements++;
            }
            return settlements;
        }

        #endregion
    }
}
