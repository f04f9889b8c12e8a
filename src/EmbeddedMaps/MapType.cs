/*
 * Serializable choice between the two map variants, Even and Uneven.
 */
using System;

using garvoVo.BaseLogic;
using garvoVo.BaseLogic.Tools;

namespace garvoVo.Logic.TXM.EmbeddedMaps
{
    [Serializable()]
    public enum MapType { Even, Uneven };
}
