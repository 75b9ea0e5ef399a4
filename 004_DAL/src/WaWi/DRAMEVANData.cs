/*
 * Empty subclasses of the shared parameter, master and line data types, adding no members.
 */
namespace DAL.WaWi
{
    public class DRAMEVANData : AnyParamData
    {
        public DRAMEVANData() { }
    }

    public class DRAMEVANStammData : AnyStammData
    {
        public DRAMEVANStammData() { }
    }

    public class DRAMEVANLineData : AnyLineData
    {
        public DRAMEVANLineData() { }
    }
}
