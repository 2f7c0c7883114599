/*
 * Moves student and attendance data between caller-supplied DataTables and the database through
 * stored procedures, and fetches the lookup tables that class-list and registration edits need.
 * The attendance helpers either take a connection string or reuse an open connection their caller
 * passes in, while the other helpers open a connection from GlobalConstants.DosDB1ConString inside
 * a using block for each call. The batch loops open one connection and call a per-row save helper
 * for each row. Those per-row helpers open the connection only if it is closed and leave closing
 * to the caller. Most write methods catch exceptions and return the message text, with an empty
 * string meaning success; the read methods and the assign/remove methods let exceptions reach the
 * caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace PritaFen
{
    partial class ems_students
    {

        //保存学生每天考勤
        internal static void ems_att_save_daily_info(SqlConnection tmpCon, string top_org_id, string STUDENTID,string SCHOOLID,DateTime CALENDARDATE,string STUDENTMEMBERSHIP,
                                                string CALENDARMEMBERSHIP,string GRADE_LEVEL,string ATTENDANCEPERIODS,string ATT_MODE)
        {
            // Runs on the caller's connection, so a batch caller can open it once and reuse it for
            // every student-day instead of reconnecting per row.
            SqlCommand cmd = new SqlCommand("ems_att_save_daily_info", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;//proc名
            // The ids arrive as strings but are declared Int, so SqlClient converts them when the
            // command executes; a non-numeric string such as "" fails at ExecuteNonQuery, not
            // here.
            cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@STUDENTID", SqlDbType.Int).Value = STUDENTID;
            cmd.Parameters.Add("@SCHOOLID", SqlDbType.Int).Value = SCHOOLID;
            // SmallDateTime only holds dates from 1900-01-01 to 2079-06-06 and is rounded to the
            // minute, so a DateTime outside that range makes the call fail.
            cmd.Parameters.Add("@CALENDARDATE", SqlDbType.SmallDateTime).Value = CALENDARDATE;
            cmd.Parameters.Add("@STUDENTMEMBERSHIP", SqlDbType.Int).Value = STUDENTMEMBERSHIP;
            cmd.Parameters.Add("@CALENDARMEMBERSHIP", SqlDbType.Int).Value = CALENDARMEMBERSHIP;
            cmd.Parameters.Add("@GRADE_LEVEL", SqlDbType.Int).Value = GRADE_LEVEL;
            cmd.Parameters.Add("@ATTENDANCEPERIODS", SqlDbType.Int).Value = ATTENDANCEPERIODS;
            cmd.Parameters.Add("@ATT_MODE", SqlDbType.Char,20).Value = ATT_MODE;
            // The connection is opened only when it is Closed and is never closed here; the caller
            // owns it and must close it after its last call.
            if (tmpCon.State == ConnectionState.Closed) tmpCon.Open();
            cmd.ExecuteNonQuery();
        }

        //保存出勤情况到dossier
        private static string SaveAttendanceDetailsToDossier(string EmsConStr, DataTable dt, string top_org_id, DateTime startDate, DateTime endDate)
        { 
            // Writes each attendance row of dt through ems_att_save_details and returns the error
            // messages it collected, so one bad row does not stop the rest.
            string ID, STUDENTID, SCHOOLID ;
	        DateTime ATT_DATE, tmpDate;
            string ATTENDANCE_CODEID, ATT_CODE, ATT_MODE_CODE, INSESSION, COUNT_FOR_ADA, PRESENCE_STATUS_CD, CALCULATE_ADM_YN,COURSE_CREDIT_POINTS;
            SqlConnection myCon = new SqlConnection(EmsConStr);
            // One connection is opened for the whole loop; because it is already Open,
            // ems_att_save_details skips its own open step on every row.
            myCon.Open();
            string strErrors = "";

            // An empty table skips the loop, and the method returns "" after closing the
            // connection.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The try is per row, so a missing column, a bad cast or a failed procedure
                    // call on one row only adds that row's message and the loop moves on.
                    try
                    {
                        ID = dr["ID"].ToString();
                        STUDENTID = dr["STUDENTID"].ToString();
                        SCHOOLID = dr["SCHOOLID"].ToString();
                        // The cast needs a real DateTime in the cell; a DBNull value throws
                        // InvalidCastException, which lands in this row's catch.
                        ATT_DATE = (DateTime)(dr["ATT_DATE"]);
                        // Keeps only year, month and day, so 2021-03-05 14:37 is sent as
                        // 2021-03-05 00:00 and every entry for one day carries the same date
                        // value.
                        tmpDate = new DateTime(ATT_DATE.Year, ATT_DATE.Month, ATT_DATE.Day);
                        ATTENDANCE_CODEID = dr["ATTENDANCE_CODEID"].ToString();
                        ATT_CODE = dr["ATT_CODE"].ToString();
                        ATT_MODE_CODE = dr["ATT_MODE_CODE"].ToString();
                        INSESSION = dr["INSESSION"].ToString();
                        COUNT_FOR_ADA = dr["COUNT_FOR_ADA"].ToString();
                        PRESENCE_STATUS_CD = dr["PRESENCE_STATUS_CD"].ToString();
                        CALCULATE_ADM_YN = dr["CALCULATE_ADM_YN"].ToString();
                        COURSE_CREDIT_POINTS = dr["COURSE_CREDIT_POINTS"].ToString();

                        // Every column value read above is passed through as a string;
                        // ems_att_save_details does the conversion to the declared SQL types.
                        ems_att_save_details(myCon, top_org_id, ID, STUDENTID, SCHOOLID, tmpDate, ATTENDANCE_CODEID, ATT_CODE, ATT_MODE_CODE, INSESSION,
                            COUNT_FOR_ADA, PRESENCE_STATUS_CD, CALCULATE_ADM_YN, COURSE_CREDIT_POINTS);
                    }
                    catch(Exception ex)
                    { strErrors += ex.Message; }


                }
                
            }
            // Closed and disposed only after the loop, because all per-row calls share this
            // connection.
            myCon.Close();
            myCon.Dispose();
            // The messages are joined end to end with no separator, so an empty string means every
            // row saved or there were no rows.
            return strErrors;
        }

        //same school year, same sync date period and same top org

        internal static string ems_att_deleted_before_sync(string EmsConStr, string top_org_id, DateTime startDate, DateTime endDate)
        {
            // Runs sync_attendance_delete_previous for one top org over one date window and
            // returns "" on success or the exception message on failure.
            string strErrors = "";
            try
            {
                using (SqlConnection myCon = new SqlConnection(EmsConStr))
                {
                    myCon.Open();

                    // The connection comes from the EmsConStr argument, not GlobalConstants, so
                    // the caller decides which database is cleared.
                    SqlCommand myCommand = new SqlCommand("sync_attendance_delete_previous", myCon);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    // Both window ends are SmallDateTime, so dates outside 1900-01-01 to
                    // 2079-06-06 make the call fail and land in the catch.
                    myCommand.Parameters.Add("@startdate", SqlDbType.SmallDateTime).Value = startDate;
                    myCommand.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;
                    myCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    myCommand.ExecuteNonQuery();

                    myCon.Close();
                    myCon.Dispose();
                }
            }
            catch(Exception ex)
            {
                // Failures to open the connection or run the procedure are both caught here; the
                // caller only sees the message text.
                strErrors += ex.Message;
            }
          
            return strErrors;
        }
        //保存学生每天考勤明细
        private static void ems_att_save_details(SqlConnection tmpCon, string top_org_id, string ID, string STUDENTID, string SCHOOLID, DateTime ATT_DATE,
            string ATTENDANCE_CODEID, string ATT_CODE, string ATT_MODE_CODE, string INSESSION, string COUNT_FOR_ADA, string PRESENCE_STATUS_CD,
            string CALCULATE_ADM_YN, string COURSE_CREDIT_POINTS)
        {
            // Saves one attendance row on the connection passed in by
            // SaveAttendanceDetailsToDossier and throws on failure, which that loop records per
            // row.
            SqlCommand cmd = new SqlCommand("ems_att_save_details", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;  //proc名
            cmd.Parameters.Add("@org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@ID", SqlDbType.Int).Value = ID;
            cmd.Parameters.Add("@STUDENTID", SqlDbType.Int).Value = STUDENTID;
            cmd.Parameters.Add("@SCHOOLID", SqlDbType.Int).Value = SCHOOLID;
            // ATT_DATE has already had its time part removed by the caller, so only the day
            // reaches the procedure.
            cmd.Parameters.Add("@ATT_DATE", SqlDbType.SmallDateTime).Value = ATT_DATE;
            cmd.Parameters.Add("@ATTENDANCE_CODEID", SqlDbType.Int).Value = ATTENDANCE_CODEID;
            // The code columns are sent as VarChar with sizes 50 and 25, while PRESENCE_STATUS_CD
            // below goes as fixed-length Char of 10.
            cmd.Parameters.Add("@ATT_CODE", SqlDbType.VarChar, 50).Value = ATT_CODE;
            cmd.Parameters.Add("@ATT_MODE_CODE", SqlDbType.VarChar, 25).Value = ATT_MODE_CODE;
            cmd.Parameters.Add("@INSESSION", SqlDbType.Int).Value = INSESSION;
            cmd.Parameters.Add("@COUNT_FOR_ADA", SqlDbType.Int).Value = COUNT_FOR_ADA;
            cmd.Parameters.Add("@PRESENCE_STATUS_CD", SqlDbType.Char, 10).Value = PRESENCE_STATUS_CD;
            // The value in CALCULATE_ADM_YN is sent as the Int parameter @CODE_MEMBERSHIP, so the
            // cell must hold a number for the conversion to succeed.
            cmd.Parameters.Add("@CODE_MEMBERSHIP", SqlDbType.Int).Value = CALCULATE_ADM_YN;
            // The credit points string is converted to Float when the command runs, so a value
            // like "0.5" is sent as 0.5 and an empty cell fails the row.
            cmd.Parameters.Add("@COURSE_CREDIT_POINTS", SqlDbType.Float).Value = COURSE_CREDIT_POINTS;
            // Same rule as in ems_att_save_daily_info: the connection is opened only when it is
            // Closed and is left open for the next row.
            if (tmpCon.State == ConnectionState.Closed) tmpCon.Open();
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Runs the procedure as an exec text command and returns its first result set; exceptions
        /// reach the caller and the using block closes the connection.
        /// </summary>
        internal static DataTable ems_get_rpt_scr_no_for_sch_grade(string top_org_id, string ps_school_id,string ps_grade_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                // The exec text passes the parameters by position, so their order here must match
                // the procedure's parameter order; the names only bind the values added below.
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_rpt_scr_no_for_sch_grade @top_org_id,@ps_school_id,@grade_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                // The method argument ps_grade_id is bound to the name @grade_id used in the exec
                // text.
                adapter.SelectCommand.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                adapter.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = ps_grade_id;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                // Only the first table is returned; if the procedure returns no result set, the
                // DataSet has no tables and Tables[0] throws.
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// Same read pattern as above, keyed only by the student registration id converted to Int.
        /// </summary>
        internal static DataTable ems_get_rpt_scr_no_by_reg_id(string stu_reg_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_rpt_scr_no_by_reg_id @stu_reg_id", conn);
                adapter.SelectCommand.Parameters.Add("@stu_reg_id", SqlDbType.Int).Value = stu_reg_id;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// Returns the first result set of ems_get_school_years_by_org for one top org, using the
        /// same exec-and-fill pattern.
        /// </summary>
        internal static DataTable ems_get_school_years_by_org(string top_org_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_school_years_by_org @top_org_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }
        /// <summary>
        /// Returns the first result set of ems_get_ps_schools_by_org for one top org.
        /// </summary>
        internal static DataTable ems_get_ps_schools_by_org(string top_org_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_ps_schools_by_org @top_org_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// Returns the grades for one org and school; the two values are passed in the order top
        /// org, then school.
        /// </summary>
        internal static DataTable ems_get_grade_by_ps_sch(string top_org_id, string ps_school_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_grade_by_ps_sch @top_org_id,@ps_school_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// Narrows the lookup by school year as well as school and grade; all four values must
        /// convert to Int.
        /// </summary>
        internal static DataTable ems_get_ps_tch_by_sch_gr(string top_org_id, string school_year, string ps_school_id, string grade_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_ps_tch_by_sch_gr @top_org_id,@school_year,@ps_school_id,@grade_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adapter.SelectCommand.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                adapter.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
              
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// Adds the teacher id to the school-year, school and grade filter; the result is the input
        /// to ems_get_students_for_teacher's home_room argument.
        /// </summary>
        internal static DataTable ems_get_home_room_by_sch_gr_tch(string top_org_id, string school_year, string ps_school_id, string grade_id, string ps_teacher_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_home_room_by_sch_gr_tch @top_org_id,@school_year,@ps_school_id,@grade_id,@ps_teacher_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adapter.SelectCommand.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                adapter.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                adapter.SelectCommand.Parameters.Add("@ps_teacher_id", SqlDbType.Int).Value = ps_teacher_id;

                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }


        /// <summary>
        /// Returns the students for one combination of school year, school, grade, teacher and home
        /// room.
        /// </summary>
        internal static DataTable ems_get_students_for_teacher(string top_org_id,string school_year,string ps_school_id,string grade_id,string ps_teacher_id,string home_room)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec ems_get_students_for_teacher @top_org_id,@school_year,@ps_school_id,@grade_id,@ps_teacher_id,@home_room", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adapter.SelectCommand.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                adapter.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                adapter.SelectCommand.Parameters.Add("@ps_teacher_id", SqlDbType.Int).Value = ps_teacher_id;
                // home_room is the only text filter and is sent as VarChar of 20.
                adapter.SelectCommand.Parameters.Add("@home_room", SqlDbType.VarChar,20).Value = home_room;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// Runs ems_assign_student_to_teacher with both ps_teacherid and des_ps_teacher_id; no
        /// catch, so failures throw to the caller and the using block closes the connection.
        /// </summary>
        internal static void ems_assign_student_to_teacher(string top_org_id, string ps_student_id, string ps_course_number, string ps_teacherid, string school_year,string des_ps_teacher_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand objCommand = new SqlCommand("ems_assign_student_to_teacher", conn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                objCommand.Parameters.Add("@ps_student_id", SqlDbType.Int).Value = ps_student_id;
                // The course number is text, sent as VarChar of 11, while the other ids go as Int.
                objCommand.Parameters.Add("@ps_course_number", SqlDbType.VarChar,11).Value = ps_course_number;
                objCommand.Parameters.Add("@ps_teacherid", SqlDbType.Int).Value = ps_teacherid;
                objCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                objCommand.Parameters.Add("@des_ps_teacher_id", SqlDbType.Int).Value = des_ps_teacher_id;

                conn.Open();
                // Nothing is returned, so a caller only learns of a failure through the exception.
                objCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Takes the same key values as the assign call except des_ps_teacher_id and also throws on
        /// failure instead of returning a message.
        /// </summary>
        internal static void ems_remove_student_from_teacher(string top_org_id, string ps_student_id, string ps_course_number, string ps_teacherid, string school_year)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand objCommand = new SqlCommand("ems_remove_student_from_teacher", conn);
                objCommand.CommandType = CommandType.StoredProcedure;
                objCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                objCommand.Parameters.Add("@ps_student_id", SqlDbType.Int).Value = ps_student_id;
                objCommand.Parameters.Add("@ps_course_number", SqlDbType.VarChar, 11).Value = ps_course_number;
                objCommand.Parameters.Add("@ps_teacherid", SqlDbType.Int).Value = ps_teacherid;
                objCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
             
                conn.Open();
                objCommand.ExecuteNonQuery();
            }
        }

        

        //sync students' brief info from power school to dos

        internal static string ems_sync_student_basic_demo_from_PS(string top_org_id, string school_year,DataTable ps_dt)
        {
            // Each row that fails adds a line to this builder, and the method returns the joined
            // text, so an empty string means every row saved.
            System.Text.StringBuilder sbErrors = new System.Text.StringBuilder("");

            string fname, lname, mname, home_room, student_number;
            int stu_id, school_id, grade_level;
            string DOB;
            bool gender;
            // Every synced student gets the fixed treaty status "A"; the incoming rows supply no
            // value for it.
            string treaty_status = "A";//power school's treaty_status has only yes and no values.
            // One connection serves the enrollment reset and every row's profile and registration
            // saves.
            SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString);
            myCon.Open();

            //before the fresh sync, we need set all students' status to not enroll to clear up the graduated and transferred outside students 
            disable_ems_student_enroll_status(myCon, school_year, top_org_id);
              
            // disable_ems_student_enroll_status runs before this loop on the shared connection, so
            // a student missing from ps_dt keeps the reset status after the sync.
            foreach (DataRow dr in ps_dt.Rows)
            {
                fname = dr["first_name"].ToString();
                lname = dr["last_name"].ToString();
                mname = dr["middle_name"].ToString();
                
              
                // An empty or DBNull cell gives DOB = ""; otherwise the date is formatted as text,
                // e.g. 4 July 2010 becomes "2010-07-04".
                if (dr["DOB"].ToString() != "") DOB = string.Format("{0:yyyy-MM-dd}", (DateTime)dr["DOB"]); else DOB = "";
                // Only the text "1" gives true; "0", an empty cell or any other value gives false.
                if (dr["gender"].ToString() == "1") gender = true; else gender = false;

                //dafault home room
                home_room = dr["home_room"].ToString();
                student_number = dr["student_number"].ToString();

                // The parsing and both saves share one try per row, so any failure skips this
                // student's remaining steps and the loop goes on with the next row.
                try
                {
                    // The three ids are parsed before any save, so a non-numeric school, student
                    // or grade value means neither the profile nor the registration is written for
                    // that row.
                    school_id = int.Parse(dr["Schoolid"].ToString());//power school's school id
                    stu_id = int.Parse(dr["ID"].ToString());//power school's student id
                    grade_level = int.Parse(dr["grade_level"].ToString());
                    // stu_id is replaced by the id that the profile save returns, and the
                    // registration save below is keyed by that returned id rather than the
                    // incoming one.
                    stu_id = Save_ems_student_profile_info_new(myCon, fname, lname, mname, stu_id, DOB, gender, student_number, top_org_id);
                    // school_year is parsed inside the per-row try, so a non-numeric year makes
                    // every row fail with the same message.
                    Save_ems_student_reg_info(myCon, stu_id,int.Parse(school_year),school_id, grade_level ,home_room, treaty_status, top_org_id);
                }
                catch (Exception ex)
                {
                    // Each message starts with an HTML line break and CRLF so the joined text
                    // shows one failure per line in a page or in plain text, followed by the row's
                    // id, name and DOB.
                    sbErrors.Append("<br> \r\nSync ems student basic profile and reg info failed: " + ex.Message + "stu ID: " + dr["ID"].ToString() + " name: " + lname + ", " + fname + " " + mname + " DOB: " + DOB);
                }


            }

            // Closed only after the loop, since every row reused this connection.
            myCon.Close();
            myCon.Dispose();

            return sbErrors.ToString();
                     

        }

        /// <summary>
        /// Runs sync_attendance_phase_2 for one top org and date window and returns "" on success
        /// or the exception message.
        /// </summary>
        internal static string SyncAttendancePhase2(DateTime startDate, DateTime endDate, string top_org_id)
        {
            string strErrors = "";
            using (SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand("sync_attendance_phase_2", myCon);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@startdate", SqlDbType.SmallDateTime).Value = startDate;
                    myCommand.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;
                    myCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    myCon.Open();
                    // A timeout of 0 removes the time limit, so a long run of the procedure is not
                    // cut off after the default 30 seconds.
                    myCommand.CommandTimeout = 0;
                    myCommand.ExecuteNonQuery();
                  

                }
                catch (Exception ex)
                {
                    // The whole work is one procedure call, so at most one message is returned.
                    strErrors = ex.Message;
                }
            }
            return strErrors;
        }


        //similar to SyncAttendancePhase2
        internal static string ems_sync_individual_stu_att(DateTime startDate, DateTime endDate, string top_org_id,string school_year)
        {
            // Runs ems_sync_individual_stu_att for one top org, school year and date window, with
            // no time limit, and returns "" or the exception message.
            string strErrors = "";
            using (SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand("ems_sync_individual_stu_att", myCon);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    myCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                    // startDate is bound to the procedure's @begindate name.
                    myCommand.Parameters.Add("@begindate", SqlDbType.SmallDateTime).Value = startDate;
                    myCommand.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;

                    myCon.Open();
                    myCommand.CommandTimeout = 0;
                    myCommand.ExecuteNonQuery();


                }
                catch (Exception ex)
                {
                    strErrors = ex.Message;
                }
            }
            return strErrors;
        }

        //ipp approve transfer
        internal static string ipp_approve_transfer(string student_id, string school_request_id, string request_by_id, string current_school_id,string login_id)
        {
            // Runs proc_approve_transfer with the student, the requesting school, the requester
            // and the current school, and returns "" or the exception message.
            string strErrors = "";
            using (SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand("proc_approve_transfer", myCon);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                    myCommand.Parameters.Add("@school_request_id", SqlDbType.Int).Value = school_request_id;
                    // The requester and login ids are sent as BigInt, while the student and school
                    // ids go as Int.
                    myCommand.Parameters.Add("@request_by_id", SqlDbType.BigInt).Value = request_by_id;
                    myCommand.Parameters.Add("@current_school_id", SqlDbType.Int).Value = current_school_id;
                    myCommand.Parameters.Add("@login_id", SqlDbType.BigInt).Value = login_id;

                    myCon.Open();
                    myCommand.ExecuteNonQuery();


                }
                catch (Exception ex)
                {
                    strErrors = ex.Message;
                }
            }
            return strErrors;
        }

        internal static string ipp_update_student_info(string reg_id, string gr,string reg_date, string psfname, string psmname, string pslname,string band_num1,
            string band_num2, string psprovid, string psstudnum,string psDOB, bool psgender, string treaty_status,string previous_schools,string login_id,
            bool enroll_status,string band_num3, string home_room)
        {
            // Sends one full set of student registration fields to proc_update_student_info and
            // returns "" or the exception message.
            string strErrors = "";
            using (SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand("proc_update_student_info", myCon);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@reg_id", SqlDbType.Int).Value = reg_id;
                    myCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = gr;
                    // reg_date and psDOB arrive as text and are converted to SmallDateTime when
                    // the command runs, so an unparseable string ends up in the catch.
                    myCommand.Parameters.Add("@reg_date", SqlDbType.SmallDateTime).Value = reg_date;
                    myCommand.Parameters.Add("@f_name", SqlDbType.VarChar,100).Value = psfname;
                    myCommand.Parameters.Add("@m_initial", SqlDbType.VarChar, 100).Value = psmname;
                    myCommand.Parameters.Add("@l_name", SqlDbType.VarChar, 100).Value = pslname;
                    myCommand.Parameters.Add("@band_num1", SqlDbType.VarChar, 3).Value = band_num1;
                    myCommand.Parameters.Add("@band_num2", SqlDbType.VarChar, 10).Value = band_num2;
                    myCommand.Parameters.Add("@prov_id", SqlDbType.VarChar, 20).Value = psprovid;
                    // The psstudnum argument is bound to @school_id as VarChar of 20.
                    myCommand.Parameters.Add("@school_id", SqlDbType.VarChar, 20).Value = psstudnum;
                    myCommand.Parameters.Add("@dob", SqlDbType.SmallDateTime).Value = psDOB;
                    myCommand.Parameters.Add("@gender", SqlDbType.Bit).Value = psgender;
                    // treaty_status is text here but is declared Int, so it must hold a number
                    // when the command runs.
                    myCommand.Parameters.Add("@treaty_status", SqlDbType.Int).Value = treaty_status;
                    // The NText size is twice the string length, e.g. "ABC" gives 6; a null
                    // previous_schools throws when Length is read, and the catch returns that
                    // message.
                    myCommand.Parameters.Add("@previous_schools", SqlDbType.NText,previous_schools.Length * 2).Value = previous_schools;
                    myCommand.Parameters.Add("@login_id", SqlDbType.BigInt).Value = login_id;
                    // enroll_status is sent as @active, so passing false marks the registration
                    // inactive in the same update.
                    myCommand.Parameters.Add("@active", SqlDbType.Bit).Value = enroll_status;
                    myCommand.Parameters.Add("@band_num3", SqlDbType.VarChar, 5).Value = band_num3;
                    myCommand.Parameters.Add("@home_room", SqlDbType.VarChar, 20).Value = home_room;


                    myCon.Open();
                    myCommand.ExecuteNonQuery();


                }
                catch (Exception ex)
                {
                    strErrors = ex.Message;
                }
            }
            return strErrors;
        }

        internal static string ipp_update_student_contact(string student_id, string address1, string city, string province, string postal_code, 
            string phone_area1, string phone_f1, string phone_l1,
            string g1_f_name, string g1_l_name, string g1_phone_area1, string g1_phone_f1, string g1_phone_l1, string login_id)
        {
            // Sends one address, one student phone and one guardian's name and phone to
            // proc_update_student_contact and returns "" or the exception message.
            string strErrors = "";
            using (SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand("proc_update_student_contact", myCon);
                    
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                    myCommand.Parameters.Add("@address1", SqlDbType.VarChar, 50).Value = address1;
                    myCommand.Parameters.Add("@city", SqlDbType.VarChar, 50).Value = city;
                    myCommand.Parameters.Add("@province", SqlDbType.VarChar, 50).Value = province;
                    // The postal code is declared VarChar of 6, so a longer value such as "A1B
                    // 2C3" is cut to "A1B 2C" when sent.
                    myCommand.Parameters.Add("@postal_code", SqlDbType.VarChar, 6).Value = postal_code;
                    // Each phone number is split into three parts of 3, 3 and 4 characters, for
                    // the student and again for the guardian.
                    myCommand.Parameters.Add("@phone_area1", SqlDbType.VarChar, 3).Value = phone_area1;
                    myCommand.Parameters.Add("@phone_f1", SqlDbType.VarChar, 3).Value = phone_f1;
                    myCommand.Parameters.Add("@phone_l1", SqlDbType.VarChar, 4).Value = phone_l1;
                    myCommand.Parameters.Add("@g1_f_name", SqlDbType.VarChar, 50).Value = g1_f_name;
                    myCommand.Parameters.Add("@g1_l_name", SqlDbType.VarChar, 50).Value = g1_l_name;
                    myCommand.Parameters.Add("@g1_phone_area1", SqlDbType.VarChar, 3).Value = g1_phone_area1;
                    myCommand.Parameters.Add("@g1_phone_f1", SqlDbType.VarChar, 3).Value = g1_phone_f1;
                    myCommand.Parameters.Add("@g1_phone_l1", SqlDbType.VarChar, 4).Value = g1_phone_l1;
                    myCommand.Parameters.Add("@login_id", SqlDbType.BigInt).Value = login_id;
              
              

                    myCon.Open();
                    myCommand.ExecuteNonQuery();


                }
                catch (Exception ex)
                {
                    strErrors = ex.Message;
                }
            }
            return strErrors;
        }
        
        internal static string ems_set_ror_code(string student_id, string ror, string bor)
        {
            // Sends the student id with the two codes ror and bor, each as VarChar of 10, and
            // returns "" or the exception message.
            string strErrors = "";
            using (SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                try
                {
                    SqlCommand myCommand = new SqlCommand("ems_set_ror_code", myCon);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                    myCommand.Parameters.Add("@ror", SqlDbType.VarChar, 10).Value = ror;
                    myCommand.Parameters.Add("@bor", SqlDbType.VarChar, 10).Value = bor;

                    myCon.Open();
                    myCommand.ExecuteNonQuery();


                }
                catch (Exception ex)
                {
                    strErrors = ex.Message;
                }
            }
            return strErrors;
        }

        /// <summary>
        /// Returns the first result set of proc_get_dossier_powerschool for one top org and
        /// external student id; exceptions reach the caller.
        /// </summary>
        internal static DataTable ipp_get_dossier_powerschool(string top_org_id, string powerschool_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adapter = new SqlDataAdapter("exec proc_get_dossier_powerschool @top_org_id,@powerschool_id", conn);
                adapter.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                adapter.SelectCommand.Parameters.Add("@powerschool_id", SqlDbType.Int).Value = powerschool_id;
                conn.Open();
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);
                conn.Close();
                return dataset.Tables[0];
            }
        }

        internal static string SyncSchoolBriefInfoFromPS(string district_id,string school_year,DataTable dt_school)
        { 
            // Saves each school row through Save_ps_brief_to_dos and returns "" or the first
            // exception message.
            string strErrors = "";
            // The try surrounds the whole loop, so the first row that fails stops the sync;
            // earlier rows stay saved and only that one message is returned.
            try
            {
                SqlConnection myCon = new SqlConnection(GlobalConstants.DosDB1ConString);

                foreach (DataRow dr in dt_school.Rows)
                {
                    // Staff count is staffnumber plus teachernumber, e.g. 12 + 30 gives 42, and
                    // teachernumber is passed again on its own; SORTORDER must fit Int16, so a
                    // value above 32767 or an empty cell ends the loop.
                    Save_ps_brief_to_dos(myCon, district_id, int.Parse(dr["SCHOOL_NUMBER"].ToString()), dr["NAME"].ToString(), dr["ADDRESS"].ToString(),
                        dr["LOW_GRADE"].ToString(), dr["HIGH_GRADE"].ToString(), Int16.Parse(dr["SORTORDER"].ToString()), dr["SCHOOLPHONE"].ToString(), dr["SCHOOLFAX"].ToString(), dr["PRINCIPAL"].ToString(),
                        int.Parse(dr["numberofstudents"].ToString()), int.Parse(dr["male_numberofstudents"].ToString()), int.Parse(dr["female_numberofstudents"].ToString()),
                        int.Parse(dr["Samson_number"].ToString()), int.Parse(dr["Erminskin_number"].ToString()), int.Parse(dr["LouisBull_number"].ToString()),
                        int.Parse(dr["Montana_number"].ToString()), int.Parse(dr["other_numberofstudents"].ToString()),
                        int.Parse(dr["staffnumber"].ToString()) + int.Parse(dr["teachernumber"].ToString()), int.Parse(dr["teachernumber"].ToString()),
                        0, 0, 0, 0, 0,school_year);

                    

                }




            }
            catch (Exception ex)
            {
                strErrors =  ex.Message;
            }


            return strErrors;
        }

    }

}
