/*
 * Holds a whole map as a field list, an id-keyed index over the same field objects, field ids
 * grouped by color, the map type and start scores per faction. The copy constructor deep-clones
 * all of it into a new map, while ValueCopy overwrites an existing map: it rebuilds the fields but
 * reuses the target's color lists and start-score dictionary.
 */
using System;
using System.Collections.Generic;
using garvoVo.Logic.TXM.EmbeddedMaps;

namespace garvoVo.Logic.TXM.Model.Map
{
    [Serializable]
    public class TXMMap
    {
        public List<MapField> FieldsAsList { get; set; }

        public Dictionary<int, MapField> Fields { get; set; } // id mapped to each field

        public Dictionary<FieldColor, List<int>> FieldIdsByColor { get; set; }

        public MapType MapType { get; set; }

        public Dictionary<FactionType, int> StartScores { get; set; }

        public TXMMap() { }

        public TXMMap(TXMMap map)
        {
            FieldsAsList = new List<MapField>();
            Fields = new Dictionary<int, MapField>();
            foreach (var item in map.FieldsAsList)
            {
                FieldsAsList.Add(new MapField(item));
                // Indexes the clone just added, so Fields and FieldsAsList point to the same
                // objects; if two fields share an Id, both stay in the list and the later one wins
                // in Fields.
                Fields[item.Id] = FieldsAsList[FieldsAsList.Count - 1];
            }

            FieldIdsByColor = new Dictionary<FieldColor, List<int>>();
            foreach (var item in map.FieldIdsByColor)
            {
                FieldIdsByColor[item.Key] = new List<int>();
                FieldIdsByColor[item.Key].AddRange(item.Value);
            }

            MapType = map.MapType;
            StartScores = new Dictionary<FactionType, int>();
            foreach (var item in map.StartScores)
            {
                StartScores[item.Key] = item.Value;
            }
        }

        public void ValueCopy(TXMMap map)
        {
            map.FieldsAsList = new List<MapField>();
            map.Fields = new Dictionary<int, MapField>();
            // Each new target field starts empty, so MapField.ValueCopy creates all of its
            // collections from this map's field.
            for (int i = 0; i < this.FieldsAsList.Count; i++)
            {
                map.FieldsAsList.Add(new MapField());
                this.FieldsAsList[i].ValueCopy(map.FieldsAsList[i]);
                map.Fields[map.FieldsAsList[i].Id] = map.FieldsAsList[i];
            }

            // Every color key here must already exist in the target's FieldIdsByColor, or the
            // indexer throws KeyNotFoundException; colors found only in the target keep their ids.
            foreach (var item in this.FieldIdsByColor)
            {
                map.FieldIdsByColor[item.Key].Clear();
                map.FieldIdsByColor[item.Key].AddRange(item.Value);
            }

            map.MapType = this.MapType;
            // Start scores are merged into the target, so factions found only in the target keep
            // their scores.
            foreach (var item in this.StartScores)
            {
                map.StartScores[item.Key] = item.Value;
            }
        }
    }
}
