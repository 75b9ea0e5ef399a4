/*
 * An internal class with an empty public constructor and no other members.
 */
using DAL;

namespace BLL
{
    class OCRToolsEngine
    {
        public OCRToolsEngine()
        {
        }
    }
}
