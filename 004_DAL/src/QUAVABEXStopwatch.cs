using System.Collections.Generic;
using System.Diagnostics;

namespace DAL
{
    /// <summary>
    /// Times a method and its parts; part timings are collected in a list that is emptied when a
    /// method starts and when the whole method exceeds the limit.
    /// </summary>
    public class QUAVABEXStopwatch
    {
        private Stopwatch swMethod = new Stopwatch();
        private Stopwatch swPart = new Stopwatch();
        private List<string> sOut = new List<string>();
        private const int LIMIT_MS = 120;

        public void StartMethod()
        {
            swMethod.Restart();
            sOut.Clear();
        }

        /// <summary>
        /// The limit defaults to 120 ms. Here the list is cleared only when the elapsed time is above
        /// it; the next StartMethod empties it in any case.
        /// </summary>
        public void EndMethod(string sMethodName, int iMinMS = LIMIT_MS)
        {
            swMethod.Stop();
            if (swMethod.ElapsedMilliseconds > iMinMS)
            {
                sOut.Clear();
            }
        }

        public void StartPart()
        {
            swPart.Restart();
        }

        public void EndPart(string sPartName, int iMinMS = 0)
        {
            swPart.Stop();
            // Each part adds one indented line, "name -- milliseconds".
            sOut.Add("                       " + sPartName + " -- " + swPart.ElapsedMilliseconds.ToString());
        }

    }
}
