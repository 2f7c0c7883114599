/*
 * Sends one school's summary record to the database through a single stored procedure call, and
 * declares small structs that group per-grade totals and program counts. Save_ps_brief_to_dos
 * binds twenty-six arguments by name to the procedure's positional argument list on a connection
 * the caller supplies. It opens that connection only if it is not already open and leaves it open
 * afterwards, so the caller can reuse it and must close it. The structs carry no behaviour of
 * their own.
 */
using System.Data.SqlClient;
using System.Data;

namespace PritaFen
{
    internal partial class ems_students
    {

        #region Save basic info to Dossier

        // save ps basic info
        internal static void Save_ps_brief_to_dos(SqlConnection tmpCon, string top_org_id, int SCHOOL_NUMBER,
            string name, string Address, string low_grade, string high_grade, short SORTORDER,
            string schoolPhone, string schoolFax, string principal, int numberofstudents,
            int male_numberofstudents, int female_numberofstudents, int Samson_number, int Erminskin_number,
            int LouisBull_number, int Montana_number, int other_numberofstudents, int totalstaff, int teachernumber,
            int re_Montana, int re_LouisBull, int re_Erminskin, int re_Samson, int re_other,string school_year)
        {
            // The procedure receives its arguments by position in this text, so the placeholder
            // order here must match the procedure's parameter order; the Parameters.Add calls
            // below only bind values to the names and could appear in any order.
            SqlCommand tmpCmd = new SqlCommand("exec ems_save_ps_brief_to_dos @top_org_id,@SCHOOL_NUMBER,@NAME,@Address,@LOW_GRADE,@HIGH_GRADE,@SORTORDER,@SCHOOLPHONE,@SCHOOLFAX,@PRINCIPAL,@numberofstudents,@male_numberofstudents,@female_numberofstudents,@Samson_number,@Erminskin_number,@LouisBull_number,@Montana_number,@other_numberofstudents,@totalstaff,@teachernumber,@re_Montana,@re_LouisBull,@re_Erminskin,@re_Samson,@re_other,@school_year", tmpCon);
            // top_org_id and school_year arrive as strings but are bound as Int, so they are
            // converted when the command executes; a value such as "12" is accepted, while a
            // non-numeric string makes ExecuteNonQuery throw.
            tmpCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            tmpCmd.Parameters.Add("@SCHOOL_NUMBER", SqlDbType.Int).Value = SCHOOL_NUMBER;
            // Text parameters are bound with fixed sizes, for example 80 for the name and 6 for
            // each grade bound; a longer string is cut to that size when sent rather than
            // rejected.
            tmpCmd.Parameters.Add("@NAME", SqlDbType.VarChar, 80).Value = name;
            tmpCmd.Parameters.Add("@Address", SqlDbType.VarChar, 80).Value = Address;
            tmpCmd.Parameters.Add("@LOW_GRADE", SqlDbType.VarChar, 6).Value = low_grade;
            tmpCmd.Parameters.Add("@HIGH_GRADE", SqlDbType.VarChar, 6).Value = high_grade;
            tmpCmd.Parameters.Add("@SORTORDER", SqlDbType.SmallInt).Value = SORTORDER;
            tmpCmd.Parameters.Add("@SCHOOLPHONE", SqlDbType.VarChar, 20).Value = schoolPhone;
            tmpCmd.Parameters.Add("@SCHOOLFAX", SqlDbType.VarChar, 20).Value = schoolFax;
            tmpCmd.Parameters.Add("@PRINCIPAL", SqlDbType.VarChar, 40).Value = principal;
            tmpCmd.Parameters.Add("@numberofstudents", SqlDbType.Int).Value = numberofstudents;
            tmpCmd.Parameters.Add("@male_numberofstudents", SqlDbType.Int).Value = male_numberofstudents;
            tmpCmd.Parameters.Add("@female_numberofstudents", SqlDbType.Int).Value = female_numberofstudents;
            tmpCmd.Parameters.Add("@Samson_number", SqlDbType.Int).Value = Samson_number;
            tmpCmd.Parameters.Add("@Erminskin_number", SqlDbType.Int).Value = Erminskin_number;
            tmpCmd.Parameters.Add("@LouisBull_number", SqlDbType.Int).Value = LouisBull_number;
            tmpCmd.Parameters.Add("@Montana_number", SqlDbType.Int).Value = Montana_number;
            tmpCmd.Parameters.Add("@other_numberofstudents", SqlDbType.Int).Value = other_numberofstudents;
            tmpCmd.Parameters.Add("@totalstaff", SqlDbType.Int).Value = totalstaff;
            tmpCmd.Parameters.Add("@teachernumber", SqlDbType.Int).Value = teachernumber;
            tmpCmd.Parameters.Add("@re_Montana", SqlDbType.Int).Value = re_Montana;
            tmpCmd.Parameters.Add("@re_LouisBull", SqlDbType.Int).Value = re_LouisBull;
            tmpCmd.Parameters.Add("@re_Erminskin", SqlDbType.Int).Value = re_Erminskin;
            tmpCmd.Parameters.Add("@re_Samson", SqlDbType.Int).Value = re_Samson;
            tmpCmd.Parameters.Add("@re_other", SqlDbType.Int).Value = re_other;
            tmpCmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            // Opening only when needed lets several saves share one open connection; nothing here
            // closes it, so the caller owns its lifetime.
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            tmpCmd.ExecuteNonQuery();
        }

        #endregion 

        #region program structures

        /// <summary>
        /// Pairs a grade with an array of totals; the array's length is set wherever an instance is
        /// filled, not here.
        /// </summary>
        private struct MonthlyEnrollmentTotal
        {
            public int grade;
            public int[] total;
        }

        /// <summary>
        /// Pairs a program id with a program name.
        /// </summary>
        public struct SpeEduPrgTypes
        {
            public int prg_id;
            public string prg_name;
        }

        /// <summary>
        /// Counts for one school and grade: an overall total plus one fixed field per named
        /// program, so adding a program means adding a field.
        /// </summary>
        private struct SpeEduPrgs
        {
            public int schoolid;
            public int grade_id;
            public int total;
            public int Adapted;
            public int Eagles;
            public int KEY;
            public int Modified;
            public int SOHKI;
            public int EHP_FastTrack;
            public int EHP_Year1;
            public int HomeBased;
        }

        /// <summary>
        /// Same school and grade key as SpeEduPrgs, but the per-program counts sit in the prg
        /// array, so the set of programs is not fixed by field names.
        /// </summary>
        private struct SpeEduPrgs_new
        {
            public int schoolid;
            public int grade_id;
            public int total;
            public int[] prg;
        }

        #endregion
    }
}
