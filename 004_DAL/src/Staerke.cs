/*
 * Plain data holder with StaerkeNr, its StaerkeAngabe text and a SuchtmittelNr, with no logic.
 */
namespace DAL
{
    public class Staerke
    {
        public int StaerkeNr { get; set; }
        public string StaerkeAngabe { get; set; }
        public int SuchtmittelNr { get; set; }
    }
}
