namespace BLL
{
    /// <summary>
    /// Unterstützte WaWi-Systeme
    /// </summary>
    public enum WaWiConnectionType
    {
        /// <summary>
        /// Unknown is 0, so an uninitialized value reads as Unknown, not a system.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// es wurde ein WaWi-System aber kein zu unterstützender Datentyp gefunden
        /// </summary>
        NothingFound = 5,

        /// <summary>
        /// DALTATRO2 ist das eigene Datenbankformat
        /// </summary>
        DALTATRO2Connection = 10,

        /// <summary>
        /// WaWi DRAMEVAN
        /// </summary>
        DRAMEVANConnection = 20,

        /// <summary>
        /// WaWi DALTATRO
        /// </summary>
        DALTATROConnection = 30,

        /// <summary>
        /// WaWi APOWin
        /// </summary>
        ApoConnection = 40,

        /// <summary>
        /// Explicit numbers keep each value fixed even if members are reordered or inserted.
        /// </summary>
        ApoConnectionMitB = 45
    }
}
