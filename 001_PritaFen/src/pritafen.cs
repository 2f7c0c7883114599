/*
 * Moves student, registration, attendance and funding data into the database through stored
 * procedures and parameterized commands, and reads sync configuration and writes sync log entries.
 * Configuration, the service link and log entries use the DosDB2 connection string; student,
 * attendance and funding writes use DosDB1. Student sync first marks every registration for the
 * school year and organisation inactive, then re-saves each incoming student as active, so the
 * order of those two steps decides who ends up active. The row-by-row and procedure-level sync
 * methods catch exceptions and return their messages as a string, which stays empty when nothing
 * failed.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace PritaFen
{
    internal partial class pritafen
    {
        #region sync log

        /// <summary>
        /// Writes one log entry on its own connection, which the using block disposes. The Text
        /// parameter's size is taken from log.Length, so a null log throws before any database
        /// call.
        /// </summary>
        internal static void dos_sync_add_log(string IP, string log)
        {
            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB2ConString))
            {
                SqlCommand tmpCmd = new SqlCommand("exec dos_sync_add_log @IP,@sync_log", tmpCon);
                tmpCmd.Parameters.Add("@IP", SqlDbType.VarChar, 20).Value = IP;
                tmpCmd.Parameters.Add("@sync_log", SqlDbType.Text, log.Length).Value = log;
                tmpCon.Open();
                tmpCmd.ExecuteNonQuery();


            }
        }

        #endregion

        #region ps_school_source

        /// <summary>
        /// Returns Ps_service_link from the first row matching top_org_id via ToString, so a DBNull
        /// value yields an empty string; if no row matches, Rows[0] throws.
        /// </summary>
        internal static string GetPSRemoteServiceLink(string top_org_id)
        {
            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB2ConString))
            {
                SqlDataAdapter tmpDa = new SqlDataAdapter("select Ps_service_link from dos_sync_config where top_org_id = @top_org_id", tmpCon);
                tmpDa.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                DataSet tmpDs = new DataSet();
                tmpDa.Fill(tmpDs);
                tmpCon.Close();
                return tmpDs.Tables[0].Rows[0][0].ToString();
            }

        }


        #endregion

        #region student registration related

        /// <summary>
        /// Returns only the first result table of the config procedure; Fill opens and closes the
        /// connection itself and the using block disposes it.
        /// </summary>
        internal static DataTable GetPSSyncConfigDetails(string top_org_id)
        {
            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB2ConString))
            {
                SqlDataAdapter tmpDa = new SqlDataAdapter("exec dos_PS_sync_config_get @top_org_id", tmpCon);
                tmpDa.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                DataSet tmpDs = new DataSet();
                tmpDa.Fill(tmpDs);
                tmpCon.Close();
                return tmpDs.Tables[0];
            }
        }
        #endregion


        #region student basic info

        /// <summary>
        /// Returns the per-student failures joined into one string, empty on full success. The
        /// connection stays open across the whole loop and is passed to every helper, each of which
        /// opens it only if it is not open.
        /// </summary>
        internal static string SyncStudentMajorInfo(DataTable dt, string top_org_id, string school_year)
        {
            string f_name;
            string l_name;
            string m_name;
            int schoolid;
            int ps_stu_id;
            string prov_num;
            int grade_level;
            bool gender;
            string dob;
            int ems_student_id;
            string homeroom;
            // Every saved registration gets status "A"; combined with the reset to "I" just before
            // the loop, a student missing from dt stays inactive for that year.
            string enroll_status = "A";

            SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString);
            tmpCon.Open();
            // disable ems student's enroll status first
            disable_ems_student_enroll_status(tmpCon,school_year,top_org_id);

            StringBuilder syncErr = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                // basic 
                f_name =dr["first_name"].ToString();
                l_name=dr["last_name"].ToString();
                m_name = dr["middle_name"].ToString();
                // DOB is reduced to a yyyy-MM-dd string, e.g. 2010-03-07 09:15 becomes
                // "2010-03-07", which Save_ems_student_profile_info_new parses back; a null DOB
                // reads as "" and is sent as a null date. These reads sit before the try, so an
                // exception here leaves the method instead of being added to syncErr.
                if (dr["DOB"].ToString() != "") dob = string.Format("{0:yyyy-MM-dd}", ((DateTime)dr["DOB"]));
                else dob = "";
                // Only the text "1" counts as true; any other value, including an empty one, is
                // stored as false.
                if (dr["gender"].ToString() == "1") gender = true; else gender = false;
                 
                homeroom = dr["home_room"].ToString();
                prov_num =dr["student_number"].ToString();

                // Parsing and both saves are inside the try, so a failing student is recorded and
                // the loop moves on to the next row.
                try
                {
                    schoolid = int.Parse(dr["Schoolid"].ToString());
                    ps_stu_id = int.Parse(dr["ID"].ToString());
                    grade_level = int.Parse(dr["grade_level"].ToString());
                    // The profile save returns the id that keys the registration row saved next,
                    // so these two calls must stay in this order.
                    ems_student_id = Save_ems_student_profile_info_new(tmpCon,f_name, l_name, m_name,
                                                                   ps_stu_id, dob, gender, prov_num,top_org_id);
                                                          
                    Save_ems_student_reg_info(tmpCon, ems_student_id, int.Parse(school_year), schoolid, grade_level, homeroom, enroll_status,top_org_id);

                }
                catch (Exception e)
                {
                    // Each failure begins with an HTML line break and a CRLF, so the joined text
                    // reads as separate lines both in a browser and in a plain log.
                    syncErr.Append("<br> \r\nSync ems student basic profile and reg info failed: "
                    + e.Message
                                        + "stu ID: " + dr["ID"].ToString()
                                        + " name: " + l_name + ", " + f_name + " " + m_name + " DOB: " + dob);

                }

            }
            tmpCon.Close();
            tmpCon.Dispose();
            return syncErr.ToString();
        }

        /// <summary>
        /// Saves name, birth date, gender and identifiers through a stored procedure and returns
        /// the student id it yields.
        /// </summary>
        internal static int Save_ems_student_profile_info_new(SqlConnection tmpCon, string F_name, string L_name, string M_name,int ps_student_id, 
            string DOB, bool gender,  string prov_stu_number, string top_org_id)
        {
            SqlCommand cmd = new SqlCommand("ems_save_student_profile_basic_info_new", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@f_name", SqlDbType.VarChar, 50).Value = F_name;
            cmd.Parameters.Add("@l_name", SqlDbType.VarChar, 50).Value = L_name;
            cmd.Parameters.Add("@m_initial", SqlDbType.VarChar, 50).Value = M_name;
            // A blank or whitespace-only DOB is sent as a SQL null date.
            if (DOB.Trim().Length == 0)  cmd.Parameters.Add("@DOB", SqlDbType.DateTime).Value = System.Data.SqlTypes.SqlDateTime.Null;
            else
            {
                // Rebuilds the date from its yyyy-MM-dd parts: "2010-03-07" splits into "2010",
                // "03", "07", giving new DateTime(2010, 3, 7). The Substring calls keep only the
                // leading digits, so a year or day part shorter than expected throws.
                string[] tmpStr = DOB.Split('-');
                DateTime tmpDate = new DateTime(int.Parse(tmpStr[0].Substring(0, 4)), int.Parse(tmpStr[1]), int.Parse((tmpStr[2].Substring(0, 2))));
                cmd.Parameters.Add("@DOB", SqlDbType.DateTime).Value = tmpDate;
            }
            cmd.Parameters.Add("@gender", SqlDbType.Bit).Value = gender;
            cmd.Parameters.Add("@Prov_ID", SqlDbType.VarChar, 20).Value = prov_stu_number;
            cmd.Parameters.Add("@ps_student_id", SqlDbType.Int).Value = ps_student_id;
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            // The procedure's first result value must be an integer id; a null result throws
            // NullReferenceException and a non-numeric one FormatException, both of which
            // SyncStudentMajorInfo records for that student.
            return (int.Parse(cmd.ExecuteScalar().ToString()));

        }

        /// <summary>
        /// Writes one registration row for the student and year through a positional exec, leaving
        /// the shared connection open.
        /// </summary>
        internal static void Save_ems_student_reg_info(SqlConnection tmpCon, int student_id, int school_year, int school_id, int grade_id, string home_room, string enroll_status,string top_org_id)
        {

            SqlCommand tmpCmd = new SqlCommand("exec ems_save_student_reg_info @student_id, @school_year,@school_id,@grade_id,@home_room,@enroll_status,@top_org_id", tmpCon);
            tmpCmd.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
            tmpCmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            tmpCmd.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
            tmpCmd.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
            tmpCmd.Parameters.Add("@home_room", SqlDbType.VarChar,20).Value = home_room;
            tmpCmd.Parameters.Add("@enroll_status", SqlDbType.Char, 1).Value = enroll_status;
            tmpCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            tmpCmd.ExecuteNonQuery();
        }



        /// <summary>
        /// Sets enroll_status to 'I' for every registration of the given year and organisation in
        /// one statement; SyncStudentMajorInfo runs it before re-saving incoming students as
        /// active.
        /// </summary>
        internal static void disable_ems_student_enroll_status(SqlConnection tmpCon, string school_year, string top_org_id)
        {
            SqlCommand tmpCmd = new SqlCommand("update ems_student_registration set enroll_status='I' where school_year=@school_year and top_org_id=@top_org_id",tmpCon);
            tmpCmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            tmpCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            tmpCmd.ExecuteNonQuery();


        }


        #endregion


        #region student attendance

        #region Access Large Result Sets in .NET - Paging Demystified
        /// <summary>
        /// Runs any query text against any connection string with no parameters, so callers must
        /// build the whole statement; each result set becomes a table in the returned DataSet.
        /// </summary>
        internal static DataSet ExecSQL(string SqlStr, string dbConnectionStr)
        {
            
            using (SqlConnection tmpCon = new SqlConnection(dbConnectionStr))
            {
                SqlDataAdapter tmpDa = new SqlDataAdapter(SqlStr, tmpCon);
                DataSet tmpDs = new DataSet();
                tmpDa.Fill(tmpDs);
                tmpCon.Close();
                return tmpDs;
            }
        }
        #endregion


        /// <summary>
        /// Removes previously saved attendance for the date range and organisation through a stored
        /// procedure; any failure, including a failed open, is returned as the message text rather
        /// than thrown.
        /// </summary>
        internal static string ems_att_deleted_before_sync(string top_org_id, DateTime startDate, DateTime endDate)
        {
            string syncErr = "";
            try
            {
                using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString))
                {
                    tmpCon.Open();
                    SqlCommand tmpCmd = new SqlCommand("sync_attendance_delete_previous", tmpCon);
                    tmpCmd.CommandType = CommandType.StoredProcedure;
                    tmpCmd.Parameters.Add("@startdate", SqlDbType.SmallDateTime).Value = startDate;
                    tmpCmd.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;
                    tmpCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    tmpCmd.ExecuteNonQuery();

                    tmpCon.Close();
                    tmpCon.Dispose();
                }
            }
            catch (Exception e)
            {
                syncErr += e.Message;
            }
            return syncErr;
        }

        /// <summary>
        /// Saves each attendance row on one shared connection and concatenates failure messages
        /// with no separator, so two errors run together in the result. An empty table saves
        /// nothing and returns an empty string.
        /// </summary>
        internal static string SaveAttendanceDetailsToDossier(DataTable dt, string top_org_id, DateTime startDate, DateTime endDate)
        {
            string ID, STUDENTID, SCHOOLID, ATTENDANCE_CODEID, ATT_CODE, ATT_MODE_CODE, INSESSION, COUNT_FOR_ADA, PRESENCE_STATUS_CD, CALCULATE_ADM_YN, COURSE_CREDIT_POINTS;
            DateTime temp_date, ATT_DATE;

            SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString);

            // save attendance now
            tmpCon.Open();
            string syncErr = "";
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow tempRow in dt.Rows)
                {
                    try
                    {
                        ID = tempRow["ID"].ToString();
                        STUDENTID = tempRow["STUDENTID"].ToString();
                        SCHOOLID = tempRow["SCHOOLID"].ToString();
                        temp_date = (DateTime)tempRow["ATT_DATE"];
                        // Drops the time of day so the date is sent at midnight, e.g. 2015-09-08
                        // 14:30 becomes 2015-09-08 00:00.
                        ATT_DATE = new DateTime(temp_date.Year, temp_date.Month, temp_date.Day);
                        ATTENDANCE_CODEID = tempRow["ATTENDANCE_CODEID"].ToString();
                        ATT_CODE = tempRow["ATT_CODE"].ToString();
                        ATT_MODE_CODE = tempRow["ATT_MODE_CODE"].ToString();
                        INSESSION = tempRow["INSESSION"].ToString();
                        COUNT_FOR_ADA = tempRow["COUNT_FOR_ADA"].ToString();
                        PRESENCE_STATUS_CD = tempRow["PRESENCE_STATUS_CD"].ToString();
                        CALCULATE_ADM_YN = tempRow["CALCULATE_ADM_YN"].ToString();
                        COURSE_CREDIT_POINTS = tempRow["COURSE_CREDIT_POINTS"].ToString();

                        // Values stay strings until the procedure parameters convert them to Int
                        // or Float on execution, so a non-numeric value fails that row only.
                        ems_att_save_details(tmpCon,
                             top_org_id, ID, STUDENTID, SCHOOLID, ATT_DATE, ATTENDANCE_CODEID, ATT_CODE, ATT_MODE_CODE, INSESSION, COUNT_FOR_ADA, PRESENCE_STATUS_CD, CALCULATE_ADM_YN, COURSE_CREDIT_POINTS);
                    }
                    catch (Exception e)
                    {
                        syncErr += e.Message;
                    }
                }
            }
            tmpCon.Close();
            tmpCon.Dispose();
            return syncErr;
        }

        private static void ems_att_save_details(SqlConnection tmpCon, string top_org_id, string ID, string STUDENTID, string SCHOOLID, DateTime ATT_DATE, string ATTENDANCE_CODEID, string ATT_CODE, string ATT_MODE_CODE, string INSESSION, string COUNT_FOR_ADA,string PRESENCE_STATUS_CD, string CALCULATE_ADM_YN, string COURSE_CREDIT_POINTS)
        {

            SqlCommand cmd = new SqlCommand("ems_att_save_details", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@ID", SqlDbType.Int).Value = ID;
            cmd.Parameters.Add("@STUDENTID", SqlDbType.Int).Value = STUDENTID;
            cmd.Parameters.Add("@SCHOOLID", SqlDbType.Int).Value = SCHOOLID;
            cmd.Parameters.Add("@ATT_DATE", SqlDbType.SmallDateTime).Value = ATT_DATE;
            
            cmd.Parameters.Add("@ATTENDANCE_CODEID", SqlDbType.Int).Value = ATTENDANCE_CODEID;
            cmd.Parameters.Add("@ATT_CODE", SqlDbType.VarChar, 50).Value = ATT_CODE;
            cmd.Parameters.Add("@ATT_MODE_CODE", SqlDbType.VarChar,25).Value = ATT_MODE_CODE;
            cmd.Parameters.Add("@INSESSION", SqlDbType.Int).Value = INSESSION;
            cmd.Parameters.Add("@COUNT_FOR_ADA", SqlDbType.Int).Value = COUNT_FOR_ADA;
            cmd.Parameters.Add("@PRESENCE_STATUS_CD", SqlDbType.Char,10).Value = PRESENCE_STATUS_CD;
            // The value read from CALCULATE_ADM_YN is bound to the procedure parameter
            // @CODE_MEMBERSHIP as an Int, so it must be numeric text for the row to save.
            cmd.Parameters.Add("@CODE_MEMBERSHIP", SqlDbType.Int).Value = CALCULATE_ADM_YN;
            cmd.Parameters.Add("@COURSE_CREDIT_POINTS", SqlDbType.Float).Value = COURSE_CREDIT_POINTS;
            if (tmpCon.State == ConnectionState.Closed) tmpCon.Open();
            cmd.ExecuteNonQuery();
        }

        //daily attendance
        public static string SaveAttendanceDailyInfoToDossier(DataTable dt, string top_org_id)
        {
            // stuID and ms_date live outside the loop so the catch can report them; ms_date starts
            // as today and keeps the previous row's date until reassigned, so a row that fails
            // before its own date is read is reported with the prior row's date.
            string stuID="";
            string ksb_schoolid="";
            DateTime tmpDate;
            DateTime ms_date = DateTime.Today;
            string stu_membership, calc_memb, grade_level, att_period, dflt_att_code;

            SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString);
            tmpCon.Open();
            string syncErr = "";
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow tempRow in dt.Rows)
                {
                    try
                    {
                        stuID = tempRow["STUDENTID"].ToString();
                        ksb_schoolid = tempRow["SCHOOLID"].ToString();
                        tmpDate = (DateTime)tempRow["CALENDARDATE"];
                        // Keeps only the calendar date, as the detail save does.
                        ms_date = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day);
                        stu_membership = tempRow["STUDENTMEMBERSHIP"].ToString();
                        calc_memb = tempRow["CALENDARMEMBERSHIP"].ToString();
                        grade_level = tempRow["GRADE_LEVEL"].ToString();
                        att_period = tempRow["ATTENDANCEPERIODS"].ToString();
                        dflt_att_code = tempRow["DFLT_ATT_MODE_CODE"].ToString();

                        // Each row is written by ems_students.ems_att_save_daily_info on the
                        // shared open connection.
                        ems_students.ems_att_save_daily_info(tmpCon, top_org_id, stuID, ksb_schoolid, ms_date, stu_membership, calc_memb, grade_level, att_period, dflt_att_code);
                    }
                    catch (Exception e)
                    {
                        // Each failure is prefixed with organisation, student and short date, but
                        // entries are joined with no separator.
                        syncErr += top_org_id + " " + stuID + " " + ms_date.ToShortDateString() + ": " + e.Message;

                    }
                }
            }
            tmpCon.Close();
            tmpCon.Dispose();
            return syncErr;
        }

        /// <summary>
        /// Runs the second attendance procedure for the date range; CommandTimeout 0 removes the
        /// client-side time limit. Any exception, including one from opening, is returned as its
        /// message, and the using block still disposes the connection.
        /// </summary>
        internal static string SyncAttendancePhase2(DateTime startDate, DateTime endDate, string top_org_id)
        {
            string syncErr = "";
            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand tmpCmd = new SqlCommand("sync_attendance_phase_2", tmpCon);
                    tmpCmd.CommandType = CommandType.StoredProcedure;
                    tmpCmd.Parameters.Add("@startdate", SqlDbType.SmallDateTime).Value = startDate;
                    tmpCmd.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;
                    tmpCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    tmpCon.Open();
                    tmpCmd.CommandTimeout = 0;
                    tmpCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    syncErr = e.Message;

                }
                return syncErr;
            
        }
        }

        /// <summary>
        /// Follows the same pattern as SyncAttendancePhase2 for the per-student attendance
        /// procedure, adding the school year, whose string value is converted to Int on execution.
        /// </summary>
        internal static string ems_sync_individual_stu_att(DateTime startDate, DateTime endDate, string top_org_id, string school_year)
        {
            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                string syncErr = "";
                try
                {
                    SqlCommand tmpCmd = new SqlCommand("ems_sync_individual_stu_att", tmpCon);
                    tmpCmd.CommandType = CommandType.StoredProcedure;
                    tmpCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    tmpCmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                    tmpCmd.Parameters.Add("@begindate", SqlDbType.SmallDateTime).Value = startDate;
                    tmpCmd.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;
                    tmpCon.Open();
                    tmpCmd.CommandTimeout = 0;
                    tmpCmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    syncErr = e.Message;

                }
                return syncErr;

            }
        }
        #endregion



        #region dossier funding

        /// <summary>
        /// Saves one annual sum on its own connection. Unlike the sync methods it catches nothing,
        /// so failures reach the caller.
        /// </summary>
        internal static void ems_save_band_reserve_annual_sum(int code, string ps_school_id, string school_year, int num, string auth_cd)
        {
            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand tmpCmd = new SqlCommand("exec ems_save_band_reserve_annual_sum @code, @ps_school_id,@school_year,@num,@auth_cd", tmpCon);
                tmpCmd.Parameters.Add("@code", SqlDbType.Int).Value = code;
                tmpCmd.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                tmpCmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                tmpCmd.Parameters.Add("@num", SqlDbType.Int).Value = num;
                tmpCmd.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;
                tmpCon.Open();
                tmpCmd.ExecuteNonQuery();
            }
        }

        #endregion 
    }
}
