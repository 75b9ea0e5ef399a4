/*
 * Subclasses the shared parameter, master and line data types; only the line type adds fields: a
 * string, an int and a short.
 */
namespace DAL.WaWi
{
    public class AIT2Data : AnyParamData
    {
        public AIT2Data() { }
    }

    public class AIT2StammData : AnyStammData
    {
        public AIT2StammData() { }
    }

    public class AIT2LineData : AnyLineData
    {
        public string RPTyp {get;set;}
        public int VorgTyp { get; set; }
        public short Abr_Stapel_Status { get; set; }

        public AIT2LineData() { }
    }
}
