namespace garvoVo.Logic.TXM
{
    /// <summary>
    /// NetworkGameInfos.Version numbers from which a rule changed.
    /// </summary>
    public static class TutelAriVersions
    {
        /// <summary>
        /// A game whose Version is at least one of these values follows the rule that changed with
        /// it.
        /// </summary>
        public const int v24 = 24;
        public const int v39 = 39;
    }
}
