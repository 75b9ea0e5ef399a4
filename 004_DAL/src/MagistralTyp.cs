namespace DAL
{
    /// <summary>
    /// Values of AnyLineData.MagistralTyp, kept as int constants because the WaWi queries set
    /// the same field from plain numbers (0 for a normal position, 1 for a magistral one).
    /// </summary>
    public static class MagistralTyp
    {
        /// <summary>
        /// A normal (non-magistral) position, counted in packs and converted like a finished
        /// product; the number the other WaWi queries set for such positions.
        /// </summary>
        public const int Fertigarzneimittel = 0;
        /// <summary>
        /// A normal position whose kind the WaWi does not report; it is treated as a finished
        /// product.
        /// </summary>
        public const int Undefiniert = Fertigarzneimittel;
        public const int Magistrale = 1;
    }
}
