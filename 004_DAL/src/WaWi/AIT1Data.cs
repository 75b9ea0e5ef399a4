/*
 * Three empty subclasses of the shared parameter, master and line data types.
 */
namespace DAL.WaWi
{
    public class AIT1Data : AnyParamData
    {
        public AIT1Data() { }
    }

    public class AIT1StammData : AnyStammData
    {
        public AIT1StammData() { }
    }

    public class AIT1LineData : AnyLineData
    {
        public AIT1LineData() { }
    }
}
