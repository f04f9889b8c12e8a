using System;

using garvoVo.BaseLogic;
using garvoVo.BaseLogic.Tools;
using garvoVo.BaseLogic.Concurrent;
using garvoVo.BaseLogic.Common.Game;

namespace garvoVo.Logic.TXM.EmbeddedMaps
{
    [Serializable()]
    public enum MapType { Even, Uneven };
}
