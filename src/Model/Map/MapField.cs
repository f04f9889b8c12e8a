/*
 * Holds one map field's serializable state: id, neighbor and bridge ids, lock flags, color, owner,
 * building, city index and coordinates. The copy constructor builds an independent clone, while
 * ValueCopy writes this field's values into an existing instance and reuses any collections it
 * already has.
 */
using System;
using System.Collections.Generic;

namespace garvoVo.Logic.TXM.Model.Map
{
    [Serializable]
    public class MapField
    {
        public int Id;

        public List<int> NeighborIds { get; set; }

        public List<int> BridgesIds { get; set; }

        public Dictionary<int, bool> Locked { get; set; }

        public FieldColor Color { get; set; }

        public Guid Owner { get; set; }

        public BuildingType Building { get; set; }

        // for cities
        public int CityIndex { get; set; }

        public int XCoordinate { get; set; }

        public int YCoordinate { get; set; }

        public MapField() { }

        /// <summary>
        /// Each collection is rebuilt from the source, so edits to either field's lists or lock map
        /// never reach the other; a null source collection throws ArgumentNullException.
        /// </summary>
        public MapField (MapField fieldValue)
        {
            Id = fieldValue.Id;
            NeighborIds = new List<int>(fieldValue.NeighborIds);
            BridgesIds = new List<int>(fieldValue.BridgesIds); 
            Locked = new Dictionary<int, bool>(fieldValue.Locked);
            Color = fieldValue.Color;
            Owner = new Guid(fieldValue.Owner.ToString());
            Building = fieldValue.Building;
            CityIndex = fieldValue.CityIndex;
            XCoordinate = fieldValue.XCoordinate;
            YCoordinate = fieldValue.YCoordinate;
        }

        /// <summary>
        /// NeighborIds and BridgesIds are filled only when the target's are null, so existing
        /// target lists are kept. Locked is merged: target {1:false,2:true} with source {1:true}
        /// becomes {1:true,2:true}.
        /// </summary>
        public void ValueCopy(MapField field)
        {
            field.Id = this.Id;
            if (field.NeighborIds == null)
            {
                field.NeighborIds = new List<int>(this.NeighborIds);
            }
            
            if (field.BridgesIds == null)
            {
                field.BridgesIds = new List<int>(this.BridgesIds);
            }

            if (field.Locked == null)
            {
                field.Locked = new Dictionary<int, bool>(this.Locked);
            }
            else
            {
                foreach (var item in this.Locked)
                {
                    field.Locked[item.Key] = item.Value;
                }
            }
            
            field.Color = this.Color;
            field.Owner = this.Owner;
            field.Building = this.Building;
            field.CityIndex = this.CityIndex;
            field.XCoordinate = this.XCoordinate;
            field.YCoordinate = this.YCoordinate;
        }
        
    }
}
