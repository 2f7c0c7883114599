using System;

namespace PritaFen.Tests
{
    // Points the library at the stand-ins that run-tests.sh starts: the SQL Server stand-in (Dossier DB1, DB2) and PowerSchool through ODBC
    static class StandIns
    {
        static readonly string Host = "127.0.0.1";
        /// <summary>
        /// An unset variable falls back to the default, e.g. no TDS_PORT gives port 51433.
        /// </summary>
        static string Port(string name, string dflt) { return Environment.GetEnvironmentVariable(name) ?? dflt; }

        /// <summary>
        /// With Pooling=false every open makes its own connection.
        /// </summary>
        public static readonly string DB1 = "Data Source=" + Host + "," + Port("TDS_PORT", "51433") + ";Initial Catalog=dossier_db1;User ID=sa;Password=dossier;Encrypt=false;Pooling=false";
        public static readonly string DB2 = "Data Source=" + Host + "," + Port("TDS_PORT", "51433") + ";Initial Catalog=dossier_db2;User ID=sa;Password=dossier;Encrypt=false;Pooling=false";
        /// <summary>
        /// Needs the PostgreSQL Unicode ODBC driver installed.
        /// </summary>
        public static readonly string PowerSchool = "Driver={PostgreSQL Unicode};Server=" + Host + ";Port=" + Port("PG_PORT", "55432") + ";Database=powerschool;Uid=postgres;";

        /// <summary>
        /// Runs once, on first use of the class. Every test class calls Use in its constructor, so
        /// GlobalConstants holds both strings before any test body.
        /// </summary>
        static StandIns()
        {
            GlobalConstants.DosDB1ConString = DB1;
            GlobalConstants.DosDB2ConString = DB2;
        }

        // call at the start of each test class's constructor
        public static void Use() { }
    }
}
