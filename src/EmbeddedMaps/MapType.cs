using System;

using garvoVo.BaseLogic;
using garvoVo.BaseLogic.Tools;
using garvoVo.BaseLogic.Concurrent;

namespace garvoVo.Logic.TXM.EmbeddedMaps
{
    [Serializable()]
    public enum MapType { Even, Uneven };
}
