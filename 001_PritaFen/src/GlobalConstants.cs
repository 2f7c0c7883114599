/*
 * Lazily reads the "DosDB1" and "DosDB2" connection strings from application configuration on
 * first get and caches each in a static field; the setters replace the cached values.
 */
using System.Configuration;

namespace PritaFen
{
    public class GlobalConstants
    {
       
        private static string _DosDb1ConnectionString=null;

        public static string DosDB1ConString //Holds a ConnectionString Value
        {
            get
            {
                // Null means not loaded yet; a missing config entry makes the indexer return null,
                // so reading ConnectionString throws.
                if(_DosDb1ConnectionString==null)
                {

                    _DosDb1ConnectionString = ConfigurationManager.ConnectionStrings["DosDB1"].ConnectionString;
                }
                return _DosDb1ConnectionString;
            }
            set
            {
                // Assigning null makes the next get reload from configuration.
                _DosDb1ConnectionString=value;
            }
        }
        private static string _DosDb2ConnectionString = null;

        public static string DosDB2ConString //Holds a ConnectionString Value
        {
            get
            {
                if (_DosDb2ConnectionString == null)
                {

                    _DosDb2ConnectionString = ConfigurationManager.ConnectionStrings["DosDB2"].ConnectionString;
                }
                return _DosDb2ConnectionString;
            }
            set
            {
                // Assigning null here likewise forces a reload.
                _DosDb2ConnectionString = value;
            }
        }

    }


}
