namespace ScanWIA
{
    /// <summary>
    /// Wia scan result.
    /// </summary>
    public class WiaScanResult
    {
        /// <summary>
        /// Imaga data.
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// Stays false unless the producer of the result sets it.
        /// </summary>
        public bool HasFeeder { get; set; }

        public int PostProcessing_iDark { get; set; }
    }
}
