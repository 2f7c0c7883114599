/*
 * Rebuilds per-grade monthly enrollment counts for every school from an ODBC student database and
 * saves them through stored procedures on the SQL Server database reached by
 * GlobalConstants.DosDB1ConString. It also wraps the procedures, and one direct delete, that save,
 * clear, roll over and read special-education program summaries and registration summaries.
 * Synchronize_monthly_enrollment turns today's date into month-end dates for the school year,
 * counts enrolled students per grade on each of those days, and passes ten monthly totals per
 * grade to ems_update_school_enrollment_sum. The two program-summary save methods share
 * translate_grade and one rule that sorts grades into a kg bucket. Each SQL Server method opens
 * its own connection in a using block, so no connection is shared between calls.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace PritaFen
{
    partial class ems_students
    {
        /// <summary>
        /// Recomputes enrollment totals for the school year that starts in September of
        /// school_year. For each school it builds a per-grade table with ten slots, Sep through
        /// Jun, and fills the slots for months up to and including the current one. Later slots
        /// stay 0 when the table is saved. Nothing is returned; results go only to the database.
        /// </summary>
        internal static void Synchronize_monthly_enrollment(int school_year, string PSDbOdbcConString)
        {
            // First we need to determine what month the system date is and if the month is Sep-June, then 
            // we need to map how many months we need to reconstruct enrollment dat for.
            string[] monthend_date_arr = { "30-Sep-", "31-Oct-", "30-Nov-", "31-Dec-", "31-Jan-", "28-Feb-", "31-Mar-", "30-Apr-", "31-May-", "30-Jun-" };
            int[] dosMonthArr = { 9, 10, 11, 12, 1, 2, 3, 4, 5, 6 };
            // Defaults to 9 (June). In July and August the month is not in dosMonthArr, so all ten
            // months are rebuilt and June is the last one.
            int enrollmentTotalArrPos = 9;
            int systemMonth = DateTime.Today.Month;
            // Uses the same dd-MMM-yyyy form as the month-end strings, because today's slot may
            // hold this value and every slot is later split on '-' into day, month and year.
            string stringtoday = String.Format("{0:dd-MMM-yyyy}", DateTime.Today);
            // Finds today's slot. For example, in November systemMonth is 11, so the loop stops at
            // i = 2.
            for (int i = 0; i < dosMonthArr.Length; i++)
            {
                if (dosMonthArr[i] == systemMonth)
                {
                    enrollmentTotalArrPos = i;
                    break;
                }
            }

            // Completes every month-end date before today's slot. Slots 0-3 (Sep-Dec) fall in
            // school_year, and slots 4-9 fall in school_year + 1. In the November example only
            // slots 0 and 1 are completed here.
            for (int i = 0; i < monthend_date_arr.Length && i < enrollmentTotalArrPos; i++)
            {
                if (i < 4)
                    monthend_date_arr[i] = monthend_date_arr[i] + school_year.ToString();
                else
                {
                    // February's day count is recomputed for its calendar year rather than taken
                    // from the template, so a leap year gives 29 instead of 28.
                    if (i == 5)
                    {
                        int febDays = DateTime.DaysInMonth(school_year + 1, 2);
                        monthend_date_arr[i] = febDays.ToString() + "-Feb-" + (school_year + 1).ToString();
                    }
                    else
                        monthend_date_arr[i] = monthend_date_arr[i] + (school_year + 1).ToString();
                }

            }

            // Today's slot is normally counted on today's date, with two exceptions. In the first
            // nine days of January the date becomes the 10th of January of the current year. In
            // July or August the search above matched nothing, so slot 9 becomes June's month end
            // in school_year + 1.
            if (DateTime.Today.Month == 1 && DateTime.Today.Day < 10)
            {
                monthend_date_arr[enrollmentTotalArrPos] = "10-Jan-" + DateTime.Today.Year.ToString();
            }
            else if (dosMonthArr[enrollmentTotalArrPos] != systemMonth)//July and August: June's month end
                monthend_date_arr[enrollmentTotalArrPos] = monthend_date_arr[enrollmentTotalArrPos] + (school_year + 1).ToString();
            else
                monthend_date_arr[enrollmentTotalArrPos] = stringtoday;


            // Counts distinct students per grade_level who are enrolled on one in-session calendar
            // day. A student counts when entrydate is on or before that day and exitdate is after
            // it. The count is limited to the school's year term whose firstday..lastday range
            // contains @curdate. Both date_value bounds use the same value, so exactly one day is
            // checked. Placeholders are filled by string replacement, which is why '@curdate' and
            // '@monenddate' already sit inside quotes.
            string getEnrollmentSql =
                  " select    grade_level,"
                + "            count(distinct ps_enrollment_reg.studentid) cnt"
            + "                from  terms, "
            + " calendar_day,   "
            + " ps_enrollment_reg"
            + "          where terms.schoolid = @schoolid"
            + "   and terms.yearid=(select yearid from terms where isyearrec=1 and schoolid=@schoolid "
            + " and '@curdate' >=firstday and '@curdate'<lastday)"
            + "    and terms.isyearrec=1 and "
            + "    calendar_day.schoolid=terms.schoolid"
            + " and ps_enrollment_reg.schoolid=terms.schoolid"
            + "      and ps_enrollment_reg.entrydate<=calendar_day.date_value"
            + " and     ps_enrollment_reg.exitdate>calendar_day.date_value"
            + " and      calendar_day.date_value>=terms.firstday"
            + " and calendar_day.date_value<=terms.lastday"
            + " and       calendar_day.insession=1"
            + " and \tcalendar_day.date_value>='@monenddate'"
            + "    and   calendar_day.date_value<='@monenddate'"
            + "   group by grade_level";


            // One ODBC connection is reused for every query below, so it must be closed before
            // each new Open.
            OdbcConnection odbcCon = new OdbcConnection(PSDbOdbcConString);

            // Every school number except 999999 is processed.
            string selectSchoolIdSql = "select school_number from PS.SCHOOLS where school_number<>999999";

            OdbcCommand odbcCom = new OdbcCommand(selectSchoolIdSql, odbcCon);

            OdbcDataAdapter odbcAdpter = new OdbcDataAdapter(odbcCom);
            DataSet odbcDs = new DataSet();
            // The connection is still closed here, so Fill opens and closes it on its own.
            odbcAdpter.Fill(odbcDs);
            // School ids are kept as strings because they are spliced into SQL text. They are
            // parsed back to int only for the save call.
            string[] school_id_arr = new string[odbcDs.Tables[0].Rows.Count];
            int j = 0;
            foreach (DataRow dr in odbcDs.Tables[0].Rows)
            {
                school_id_arr[j++] = dr[0].ToString();
            }

            bool isFirstTime = true;
            MonthlyEnrollmentTotal[] monthlyTotalArr = null;

            // Lists the distinct grades with any in-session enrollment from the term's first day
            // through today, in grade order. These grades become the rows of the monthly table,
            // and a count returned for any grade not in this list is not stored.
            string getGradeLevelsSql =
                "select   distinct "
                + "grade_level "
                + "  from   terms, "
                + "  calendar_day, "
                + "  ps_enrollment_reg      "
                 + " where terms.schoolid =@schoolid"
                 + "    and terms.isyearrec=1"
                 + "   and terms.yearid=(select yearid from terms where isyearrec=1 and schoolid=@schoolid "
                 + " and '@curDateStr' >=firstday and '@curDateStr'<lastday)"
                 + "    and   calendar_day.schoolid=terms.schoolid"
                 + " and ps_enrollment_reg.schoolid=terms.schoolid"
                      + "        and ps_enrollment_reg.entrydate<=calendar_day.date_value"
                + " and   ps_enrollment_reg.exitdate>calendar_day.date_value"
                + "      and   calendar_day.date_value>=terms.firstday"
                + " and calendar_day.date_value<=terms.lastday"
                   + "     and   calendar_day.insession=1"
                   + " and  calendar_day.date_value>=terms.firstday"
                + "     and   calendar_day.date_value<='@curDateStr'"
                + "        order by  ps_enrollment_reg.grade_level ";


            for (int i = 0; i < school_id_arr.Length; i++)
            {
                // Reset for every school, so the grade table is rebuilt from that school's own
                // grade list each time.
                isFirstTime = true;
                string sql = getGradeLevelsSql.Replace("@schoolid", school_id_arr[i]);
                sql = sql.Replace("@curDateStr", stringtoday);
                OdbcCommand gradeCom = new OdbcCommand(sql, odbcCon);
                // Opened before Fill, so Fill leaves it open until the explicit Close below.
                odbcCon.Open();
                OdbcDataAdapter gradeAdapter = new OdbcDataAdapter(gradeCom);
                DataSet gradeDs = new DataSet();
                gradeAdapter.Fill(gradeDs);
                if (isFirstTime)
                {
                    // One entry per grade row. Each entry gets ten zeroed month slots, so months
                    // not yet reached and months with no count are saved as 0.
                    monthlyTotalArr = new MonthlyEnrollmentTotal[gradeDs.Tables[0].Rows.Count];
                    for (int m = 0; monthlyTotalArr != null && m < monthlyTotalArr.Length; m++)
                    {
                        monthlyTotalArr[m].total = new int[10];
                        monthlyTotalArr[m].grade = int.Parse(gradeDs.Tables[0].Rows[m][0].ToString());
                        for (int n = 0; n < 10; n++)
                            monthlyTotalArr[m].total[n] = 0;
                    }
                    isFirstTime = false;
                }
                odbcCon.Close();
                gradeAdapter.Dispose();
                odbcCon.Close();
                gradeCom.Dispose();

                // Runs for every slot from September through today's slot inclusive. Slot k fills
                // total[k] of each grade.
                for (int k = 0; k <= enrollmentTotalArrPos; k++)
                {
                    // Splits a value such as "30-Sep-" plus the year into day, month and year, so
                    // the day can be walked backwards.
                    string[] monthyDateTemp = monthend_date_arr[k].Split('-');
                    int intday = int.Parse(monthyDateTemp[0]);
                    string lastMonthlyday;

                    // Walks back from the month-end day until some day returns rows, since a day
                    // that is not in session yields no counts. For example, if the 30th and 29th
                    // return nothing, the 28th is tried next. After day 1 is tried, the loop stops
                    // and the slot keeps its zeros.
                    do
                    {
                        lastMonthlyday = intday.ToString() + "-" + monthyDateTemp[1] + "-" + monthyDateTemp[2];


                        // @curdate keeps the query on the current year term, while @monenddate
                        // moves back one day per pass.
                        sql = getEnrollmentSql.Replace("@schoolid", school_id_arr[i]);
                        sql = sql.Replace("@curdate", stringtoday);
                        sql = sql.Replace("@monenddate", lastMonthlyday);

                        gradeCom = new OdbcCommand(sql, odbcCon);
                        odbcCon.Open();
                        gradeAdapter = new OdbcDataAdapter(gradeCom);
                        gradeDs = new DataSet();

                        gradeAdapter.Fill(gradeDs);
                        intday--;
                        // An empty result closes the connection before the next pass, because Open
                        // on a connection that is already open fails. A non-empty result leaves it
                        // open until the counts are copied below.
                        if (gradeDs.Tables[0].Rows.Count == 0)
                        {
                            gradeAdapter.Dispose();
                            odbcCon.Close();
                            gradeCom.Dispose();
                        }
                    }
                    while (gradeDs.Tables[0].Rows.Count == 0 && intday > 0);

                    // Copies each returned count into slot k of the matching grade. Column 0 is
                    // the grade and column 1 is the distinct-student count.
                    for (int m = 0; m < gradeDs.Tables[0].Rows.Count; m++)
                    {
                        int gradeidtemp = int.Parse(gradeDs.Tables[0].Rows[m][0].ToString());
                        for (int n = 0; n < monthlyTotalArr.Length; n++)
                        {
                            if (gradeidtemp == monthlyTotalArr[n].grade)
                                monthlyTotalArr[n].total[k] = int.Parse(gradeDs.Tables[0].Rows[m][1].ToString());
                        }

                    }
                    // Closes the connection after every slot, so the next slot's Open works.
                    gradeAdapter.Dispose();
                    gradeDs.Dispose();
                    odbcCon.Close();
                    gradeCom.Dispose();
                }

                // Saves one row per grade with flag 0, passing slots 0-9 as the Sep through Jun
                // totals.
                for (int m = 0; monthlyTotalArr != null && m < monthlyTotalArr.Length; m++)
                {
                    ems_update_school_enrollment_sum(int.Parse(school_id_arr[i]), monthlyTotalArr[m].grade, 0, monthlyTotalArr[m].total[0],
                    monthlyTotalArr[m].total[1], monthlyTotalArr[m].total[2], monthlyTotalArr[m].total[3],
                    monthlyTotalArr[m].total[4], monthlyTotalArr[m].total[5], monthlyTotalArr[m].total[6],
                    monthlyTotalArr[m].total[7], monthlyTotalArr[m].total[8], monthlyTotalArr[m].total[9], school_year);
                }
                // Cleared so the next school starts without the previous school's grades.
                monthlyTotalArr = null;
            }

        }

        /// <summary>
        /// Sends ten monthly totals for one top_org_id, school and grade to the
        /// ems_update_school_enrollment_sum_new procedure. The exec text lists the values by
        /// position, so the procedure's parameter order must match this list.
        /// </summary>
        internal static void ems_update_school_enrollment_sum_new(string top_org_id, int school_id, int grade_id, short flag, int Sep_total, int Oct_total, int Nov_total, int Dec_total, int Jan_total, int Feb_total, int Mar_total, int Apr_total, int May_total, int Jun_total, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                Com = new SqlCommand("exec ems_update_school_enrollment_sum_new @top_org_id,@school_id,@grade_id,@flag,@Sep_total,@Oct_total,@Nov_total,@Dec_total,@Jan_total,@Feb_total,@Mar_total,@Apr_total,@May_total,@Jun_total,@school_year", Con);

                // top_org_id arrives as a string and is bound as Int, so it must hold an integer
                // for the value to convert.
                Com.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                Com.Parameters.Add("@Sep_total", SqlDbType.Int).Value = Sep_total;
                Com.Parameters.Add("@Oct_total", SqlDbType.Int).Value = Oct_total;
                Com.Parameters.Add("@Nov_total", SqlDbType.Int).Value = Nov_total;
                Com.Parameters.Add("@Dec_total", SqlDbType.Int).Value = Dec_total;
                Com.Parameters.Add("@Jan_total", SqlDbType.Int).Value = Jan_total;
                Com.Parameters.Add("@Feb_total", SqlDbType.Int).Value = Feb_total;
                Com.Parameters.Add("@Mar_total", SqlDbType.Int).Value = Mar_total;
                Com.Parameters.Add("@Apr_total", SqlDbType.Int).Value = Apr_total;
                Com.Parameters.Add("@May_total", SqlDbType.Int).Value = May_total;
                Com.Parameters.Add("@Jun_total", SqlDbType.Int).Value = Jun_total;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

                // The connection opens only after all parameters are bound. The using block
                // disposes it even if the procedure throws.
                Con.Open();
                Com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same as the method above without top_org_id. Synchronize_monthly_enrollment calls this
        /// one with flag 0.
        /// </summary>
        internal static void ems_update_school_enrollment_sum(int school_id, int grade_id, short flag, int Sep_total, int Oct_total, int Nov_total, int Dec_total, int Jan_total, int Feb_total, int Mar_total, int Apr_total, int May_total, int Jun_total, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                Com = new SqlCommand("exec ems_update_school_enrollment_sum @school_id,@grade_id,@flag,@Sep_total,@Oct_total,@Nov_total,@Dec_total,@Jan_total,@Feb_total,@Mar_total,@Apr_total,@May_total,@Jun_total,@school_year", Con);

                Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                Com.Parameters.Add("@Sep_total", SqlDbType.Int).Value = Sep_total;
                Com.Parameters.Add("@Oct_total", SqlDbType.Int).Value = Oct_total;
                Com.Parameters.Add("@Nov_total", SqlDbType.Int).Value = Nov_total;
                Com.Parameters.Add("@Dec_total", SqlDbType.Int).Value = Dec_total;
                Com.Parameters.Add("@Jan_total", SqlDbType.Int).Value = Jan_total;
                Com.Parameters.Add("@Feb_total", SqlDbType.Int).Value = Feb_total;
                Com.Parameters.Add("@Mar_total", SqlDbType.Int).Value = Mar_total;
                Com.Parameters.Add("@Apr_total", SqlDbType.Int).Value = Apr_total;
                Com.Parameters.Add("@May_total", SqlDbType.Int).Value = May_total;
                Com.Parameters.Add("@Jun_total", SqlDbType.Int).Value = Jun_total;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

                Con.Open();
                Com.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Maps -1 to "K4" and 0 to "K5". Any other value becomes "Grade n", so 7 gives "Grade 7"
        /// and 12 gives "Grade 12". The save methods send the result as the varchar(20) grade_name.
        /// </summary>
        internal static string translate_grade(int grade_id)
        {
            string retval = "";
            switch (grade_id)
            {
                case -1: retval = "K4"; break;
                case 0: retval = "K5"; break;
                default: retval = "Grade " + grade_id.ToString(); break;
            }
            return retval;
        }

        /// <summary>
        /// Deletes straight from tbl_student_edu_prgs rather than through a procedure. Only
        /// top_org_id and school_year filter the rows, so every school and grade for that
        /// organisation and year is removed.
        /// </summary>
        internal static void Del_spe_edu_prgs_sum_new(int top_org_id, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                Com = new SqlCommand("delete from tbl_student_edu_prgs where top_org_id=@top_org_id and school_year=@school_year", Con);
                Com.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                Con.Open();
                Com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the ems_spe_edu_prgs_sum_0_to_null procedure for one organisation and year. All of
        /// its effect lies in that procedure.
        /// </summary>
        internal static void ems_spe_edu_prgs_sum_0_to_null(int top_org_id, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                Com = new SqlCommand("exec ems_spe_edu_prgs_sum_0_to_null @top_org_id,@school_year", Con);
                Com.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                Con.Open();
                Com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the ems_cr_stu_edu_prgs_next_year procedure with the same two Int inputs as the
        /// methods above.
        /// </summary>
        internal static void ems_cr_stu_edu_prgs_next_year(int top_org_id, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                Com = new SqlCommand("exec ems_cr_stu_edu_prgs_next_year @top_org_id,@school_year", Con);
                Com.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                Con.Open();
                Com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Saves one flag-0 summary row for a grade with twelve program counts taken from
        /// prg_num[0] through prg_num[11]. prg_num needs at least twelve elements, or the indexer
        /// throws before anything is sent.
        /// </summary>
        internal static void Save_spe_edu_prgs_sum_new(int top_org_id, int school_id, int grade_id, int Regular, int[] prg_num, int Total, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                short flag = 0;
                string grade_name = translate_grade(grade_id);
                // grade_id below 1 (K4 is -1, K5 is 0) gives kg 1, grades 1-6 give 2, and grade 7
                // and up give 0. For example, grade 3 gives 2.
                short kg = 0;
                if (grade_id < 1) kg = 1;
                else if (grade_id < 7) kg = 2;
                else kg = 0;
                // Values are passed by position in the exec list, so @prg1..@prg12 must stay in
                // the procedure's parameter order.
                Com = new SqlCommand("exec ems_save_spe_edu_prgs_sum_new @top_org_id,@school_id,@grade_id,@flag,@grade_name, @Regular,@prg1,@prg2,@prg3,@prg4,@prg5,@prg6, @prg7,@prg8,@prg9,@prg10,@prg11,@prg12,@Total,@kg,@school_year", Con);
                Com.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                Com.Parameters.Add("@grade_name", SqlDbType.VarChar, 20).Value = grade_name;
                Com.Parameters.Add("@Regular", SqlDbType.Int).Value = Regular;
                Com.Parameters.Add("@prg1", SqlDbType.Int).Value = prg_num[0];
                Com.Parameters.Add("@prg2", SqlDbType.Int).Value = prg_num[1];
                Com.Parameters.Add("@prg3", SqlDbType.Int).Value = prg_num[2];
                Com.Parameters.Add("@prg4", SqlDbType.Int).Value = prg_num[3];
                Com.Parameters.Add("@prg5", SqlDbType.Int).Value = prg_num[4];
                Com.Parameters.Add("@prg6", SqlDbType.Int).Value = prg_num[5];
                Com.Parameters.Add("@prg7", SqlDbType.Int).Value = prg_num[6];
                Com.Parameters.Add("@prg8", SqlDbType.Int).Value = prg_num[7];
                Com.Parameters.Add("@prg9", SqlDbType.Int).Value = prg_num[8];
                Com.Parameters.Add("@prg10", SqlDbType.Int).Value = prg_num[9];
                Com.Parameters.Add("@prg11", SqlDbType.Int).Value = prg_num[10];
                Com.Parameters.Add("@prg12", SqlDbType.Int).Value = prg_num[11];
                Com.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                Com.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

                Con.Open();
                Com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// First saves the flag-0 row for the school and grade with nine named program counts. For
        /// grades below 12 it then saves flag-1 rows that carry the same counts one grade up, in
        /// some cases under another school_id. All writes use the one connection opened below and
        /// run one after another, so a failure partway leaves the earlier rows saved.
        /// </summary>
        internal static void Save_spe_edu_prgs_sum(int school_id, int grade_id, int Regular, int Modified, int SOHKI, int KEY_prg, int Adapted, int Eagles, int HomeBased, int EHP_FastTrack, int EHP_Year1, int Total, int school_year)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand Com;
                short flag = 0;
                string grade_name = translate_grade(grade_id);
                short kg = 0;
                // Same kg bucket rule as Save_spe_edu_prgs_sum_new. For example, grade 0 gives 1
                // and grade 9 gives 0.
                if (grade_id < 1) kg = 1;
                else if (grade_id < 7) kg = 2;
                else kg = 0;
                Com = new SqlCommand("exec ems_save_spe_edu_prgs_sum @school_id,@grade_id,@flag,@grade_name, @Regular,@Modified,@SOHKI,@KEY_prg,@Adapted, @Eagles,@HomeBased,@EHP_FastTrack,@EHP_Year1,@Total,@kg,@school_year", Con);

                Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                Com.Parameters.Add("@grade_name", SqlDbType.VarChar,20).Value = grade_name;
                Com.Parameters.Add("@Regular", SqlDbType.Int).Value = Regular;
                Com.Parameters.Add("@Modified", SqlDbType.Int).Value = Modified;
                Com.Parameters.Add("@SOHKI", SqlDbType.Int).Value = SOHKI;
                Com.Parameters.Add("@KEY_prg", SqlDbType.Int).Value = KEY_prg;
                Com.Parameters.Add("@Adapted", SqlDbType.Int).Value = Adapted;
                Com.Parameters.Add("@Eagles", SqlDbType.Int).Value = Eagles;
                Com.Parameters.Add("@HomeBased", SqlDbType.Int).Value = HomeBased;
                Com.Parameters.Add("@EHP_FastTrack", SqlDbType.Int).Value = EHP_FastTrack;
                Com.Parameters.Add("@EHP_Year1", SqlDbType.Int).Value = EHP_Year1;
                Com.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                Com.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
                Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

                Con.Open();
                Com.ExecuteNonQuery();

                // Grades 12 and above get only the flag-0 row.
                if (grade_id < 12)
                {
                    /*
                     * Because Korea Republic is sharing same building with Main, we need to save numbers with separated school_id, since
                     * Those schools are sharing the building on the DOS report, we have to combine those two to one school.
                     */
                    //-------------- Save Korea Republic one grade higer -------------------
                    flag = 1;
                    // School 1222 takes the else branch and keeps its own school_id. Any other
                    // school may have its shifted row moved to school 1 or school 4290.
                    if (school_id != 1222)
                    {
                        // A grade -1 row is also written unshifted at grade -1 with flag 1, still
                        // with kg 1 and the "K4" name, before the shifted grade 0 row below.
                        if (grade_id == -1)
                        {
                            // A fresh command is built for each write, and every parameter is
                            // bound again on it.
                            Com = new SqlCommand("exec ems_save_spe_edu_prgs_sum @school_id,@grade_id,@flag,@grade_name, @Regular,@Modified,@SOHKI,@KEY_prg,@Adapted, @Eagles,@HomeBased,@EHP_FastTrack,@EHP_Year1,@Total,@kg,@school_year", Con);
                            Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                            Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                            Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                            Com.Parameters.Add("@grade_name", SqlDbType.VarChar, 20).Value = grade_name;
                            Com.Parameters.Add("@Regular", SqlDbType.Int).Value = Regular;
                            Com.Parameters.Add("@Modified", SqlDbType.Int).Value = Modified;
                            Com.Parameters.Add("@SOHKI", SqlDbType.Int).Value = SOHKI;
                            Com.Parameters.Add("@KEY_prg", SqlDbType.Int).Value = KEY_prg;
                            Com.Parameters.Add("@Adapted", SqlDbType.Int).Value = Adapted;
                            Com.Parameters.Add("@Eagles", SqlDbType.Int).Value = Eagles;
                            Com.Parameters.Add("@HomeBased", SqlDbType.Int).Value = HomeBased;
                            Com.Parameters.Add("@EHP_FastTrack", SqlDbType.Int).Value = EHP_FastTrack;
                            Com.Parameters.Add("@EHP_Year1", SqlDbType.Int).Value = EHP_Year1;
                            Com.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                            Com.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
                            Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                            Com.ExecuteNonQuery();
                        }
                        // Only grades 6 and 9 change school_id. A grade 6 count is saved as grade
                        // 7 of school 1, and a grade 9 count as grade 10 of school 4290. Other
                        // grades stay on their own school.
                        if (grade_id == 6)//Mains 
                        {
                            school_id = 1;
                        }
                        else if (grade_id == 9)//Luxembourgs
                            school_id = 4290;
                        // kg and grade_name are recomputed for the new grade. Grade 6 becomes 7
                        // with kg 0 and "Grade 7"; grade 0 becomes 1 with kg 2 and "Grade 1".
                        grade_id++;
                        if (grade_id < 1) kg = 1;
                        else if (grade_id < 7) kg = 2;
                        else kg = 0;
                        grade_name = translate_grade(grade_id);
                        Com = new SqlCommand("exec ems_save_spe_edu_prgs_sum @school_id,@grade_id,@flag,@grade_name, @Regular,@Modified,@SOHKI,@KEY_prg,@Adapted, @Eagles,@HomeBased,@EHP_FastTrack,@EHP_Year1,@Total,@kg,@school_year", Con);
                        Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                        Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                        Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                        Com.Parameters.Add("@grade_name", SqlDbType.VarChar, 20).Value = grade_name;
                        Com.Parameters.Add("@Regular", SqlDbType.Int).Value = Regular;
                        Com.Parameters.Add("@Modified", SqlDbType.Int).Value = Modified;
                        Com.Parameters.Add("@SOHKI", SqlDbType.Int).Value = SOHKI;
                        Com.Parameters.Add("@KEY_prg", SqlDbType.Int).Value = KEY_prg;
                        Com.Parameters.Add("@Adapted", SqlDbType.Int).Value = Adapted;
                        Com.Parameters.Add("@Eagles", SqlDbType.Int).Value = Eagles;
                        Com.Parameters.Add("@HomeBased", SqlDbType.Int).Value = HomeBased;
                        Com.Parameters.Add("@EHP_FastTrack", SqlDbType.Int).Value = EHP_FastTrack;
                        Com.Parameters.Add("@EHP_Year1", SqlDbType.Int).Value = EHP_Year1;
                        Com.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                        Com.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
                        Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                        Com.ExecuteNonQuery();
                    }
                    else
                    {
                        // For school 1222, a grade 7 count is also written unshifted at grade 7
                        // with flag 1, using the unchanged kg 0 and "Grade 7".
                        if (grade_id == 7)//Korea
                        {
                            Com = new SqlCommand("exec ems_save_spe_edu_prgs_sum @school_id,@grade_id,@flag,@grade_name, @Regular,@Modified,@SOHKI,@KEY_prg,@Adapted, @Eagles,@HomeBased,@EHP_FastTrack,@EHP_Year1,@Total,@kg,@school_year", Con);
                            Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                            Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                            Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                            Com.Parameters.Add("@grade_name", SqlDbType.VarChar, 20).Value = grade_name;
                            Com.Parameters.Add("@Regular", SqlDbType.Int).Value = Regular;
                            Com.Parameters.Add("@Modified", SqlDbType.Int).Value = Modified;
                            Com.Parameters.Add("@SOHKI", SqlDbType.Int).Value = SOHKI;
                            Com.Parameters.Add("@KEY_prg", SqlDbType.Int).Value = KEY_prg;
                            Com.Parameters.Add("@Adapted", SqlDbType.Int).Value = Adapted;
                            Com.Parameters.Add("@Eagles", SqlDbType.Int).Value = Eagles;
                            Com.Parameters.Add("@HomeBased", SqlDbType.Int).Value = HomeBased;
                            Com.Parameters.Add("@EHP_FastTrack", SqlDbType.Int).Value = EHP_FastTrack;
                            Com.Parameters.Add("@EHP_Year1", SqlDbType.Int).Value = EHP_Year1;
                            Com.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                            Com.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
                            Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                            Com.ExecuteNonQuery();
                        }
                        // Every grade below 12 then gets a shifted row on school 1222 itself. For
                        // example, grade 11 becomes "Grade 12" with kg 0.
                        grade_id++;
                        if (grade_id < 1) kg = 1;
                        else if (grade_id < 7) kg = 2;
                        else kg = 0;
                        grade_name = translate_grade(grade_id);
                        Com = new SqlCommand("exec ems_save_spe_edu_prgs_sum @school_id,@grade_id,@flag,@grade_name, @Regular,@Modified,@SOHKI,@KEY_prg,@Adapted, @Eagles,@HomeBased,@EHP_FastTrack,@EHP_Year1,@Total,@kg,@school_year", Con);
                        Com.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                        Com.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                        Com.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                        Com.Parameters.Add("@grade_name", SqlDbType.VarChar, 20).Value = grade_name;
                        Com.Parameters.Add("@Regular", SqlDbType.Int).Value = Regular;
                        Com.Parameters.Add("@Modified", SqlDbType.Int).Value = Modified;
                        Com.Parameters.Add("@SOHKI", SqlDbType.Int).Value = SOHKI;
                        Com.Parameters.Add("@KEY_prg", SqlDbType.Int).Value = KEY_prg;
                        Com.Parameters.Add("@Adapted", SqlDbType.Int).Value = Adapted;
                        Com.Parameters.Add("@Eagles", SqlDbType.Int).Value = Eagles;
                        Com.Parameters.Add("@HomeBased", SqlDbType.Int).Value = HomeBased;
                        Com.Parameters.Add("@EHP_FastTrack", SqlDbType.Int).Value = EHP_FastTrack;
                        Com.Parameters.Add("@EHP_Year1", SqlDbType.Int).Value = EHP_Year1;
                        Com.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                        Com.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
                        Com.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                        Com.ExecuteNonQuery();

                    }
                }
            }
        }


        /// <summary>
        /// Reads the program summary for one top_org_id, flag and year, limited by the school id
        /// list sent as varchar(200). Fill opens the closed connection itself. The using block
        /// disposes the connection after the DataSet is handed back, and the DataSet stays usable
        /// without it.
        /// </summary>
        internal static DataSet ems_get_current_year_edu_prgs_sum_new(int top_org_id, short flag, int school_year, string dos_school_ids)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("Exec ems_get_current_year_edu_prgs_sum_new @top_org_id,@flag,@school_year,@school_ids", Con);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
                adapter.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adapter.SelectCommand.Parameters.Add("@school_ids", SqlDbType.VarChar, 200).Value = dos_school_ids;

                DataSet Ds = new DataSet();
                adapter.Fill(Ds);
                Con.Close();
                return (Ds);
            }
        }

        /// <summary>
        /// Follows the same pattern with all three inputs as strings. top_org_id and school_year
        /// are bound as Int, so they must hold integers. Only the first result table is returned,
        /// so if the procedure returns no result set, Tables[0] throws.
        /// </summary>
        internal static DataTable ems_get_student_reg_sum_with_home_room(String top_org_id, String school_year, String school_list)
        {
            using (SqlConnection Con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("Exec ems_get_student_reg_sum_with_home_room @top_org_id,@school_year,@school_list", Con);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adapter.SelectCommand.Parameters.Add("@school_list", SqlDbType.VarChar, 200).Value = school_list;

                DataSet Ds = new DataSet();
                adapter.Fill(Ds);
                Con.Close();
                return (Ds.Tables[0]);
            }
        }
    }
}
