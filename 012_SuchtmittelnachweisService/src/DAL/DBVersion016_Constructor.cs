/*
 * Gives one part of DBVersion016 an empty parameterless constructor.
 */
using DAL;

namespace SuchtmittelnachweisService.DAL
{
    public partial class DBVersion016 : DBVersionBase, IDBVersionInit
    {
        /// <summary>
        /// Only the implicit base constructor runs.
        /// </summary>
        public DBVersion016()
        {

        }
    }
}
