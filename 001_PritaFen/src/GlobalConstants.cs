using System.Configuration;

namespace PritaFen
{
    public class GlobalConstants
    {
        public static readonly string DosDB1ConString = ConfigurationSettings.AppSettings["DOS_DB_CONSTRING_DB1"];

    }

}
