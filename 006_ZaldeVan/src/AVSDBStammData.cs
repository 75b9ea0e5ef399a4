/*
 * Holds User, Password and IDF values, and defines AVSDBLineData, the OUT_Data line type, as
 * AnyDBLineData unchanged.
 */
namespace ZaldeVan
{
    public class AVSDBStammData
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string IDF { get; set; }
    }
    
    public class AVSDBLineData : AnyDBLineData
    {
        
    }
}
