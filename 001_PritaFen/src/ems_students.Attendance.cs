using System;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data;


namespace PritaFen
{
    internal partial class ems_students
    {
       
        /// <summary>
        /// Returns the first result set of ems_get_current_year_edu_prgs_sum_by_month_new.
        /// Tables[0] throws if the procedure returns no result set, and any later result sets are
        /// dropped.
        /// </summary>
        internal static DataTable ems_get_current_year_edu_prgs_sum_by_month_new(int top_org_id, short flag, int school_year, string school_list)
        {
            
            // The using block disposes the connection even when Fill throws. Fill opens a closed
            // connection by itself and closes it again afterwards.
            using(SqlConnection con=new SqlConnection(GlobalConstants.DosDB1ConString))
            {
               // In the "Exec proc @a,@b" text form, values bind to the procedure's parameters by
               // position. Keep the placeholder order the same as the procedure's parameter list.
               SqlDataAdapter ada=new SqlDataAdapter("Exec ems_get_current_year_edu_prgs_sum_by_month_new @top_org_id,@flag,@school_year,@school_list",con);
               ada.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
               ada.SelectCommand.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
               ada.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
               // SqlClient cuts a string input down to the declared Size, so a school list longer
               // than 200 characters reaches the procedure shortened.
               ada.SelectCommand.Parameters.Add("@school_list", SqlDbType.VarChar,200).Value =school_list;

               DataSet ds = new DataSet();
               ada.Fill(ds);
               con.Close();
               return ds.Tables[0];

            }
        }

        /// <summary>
        /// schoolid is text sent as an Int parameter. It must hold an integer; empty or non-numeric
        /// text fails inside Fill, not when the parameter is added.
        /// </summary>
        internal static DataTable ems_get_current_year_monthly_enrollment(short flag, int school_year, int top_org_id, string auth_cd, string schoolid)
        {
             using(SqlConnection con=new SqlConnection(GlobalConstants.DosDB1ConString))
            {
               SqlDataAdapter ada=new SqlDataAdapter("Exec ems_get_current_year_monthly_enrollment @flag,@school_year,@top_org_id,@auth_cd,@schoolid",con);
               ada.SelectCommand.Parameters.Add("@flag", SqlDbType.SmallInt).Value = flag;
               ada.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
               ada.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value =top_org_id;
               ada.SelectCommand.Parameters.Add("@auth_cd", SqlDbType.VarChar,10).Value =auth_cd;
               ada.SelectCommand.Parameters.Add("@schoolid", SqlDbType.Int).Value =schoolid;

               DataSet ds = new DataSet();
               ada.Fill(ds);
               con.Close();
               return ds.Tables[0];

            }
        }

        /// <summary>
        /// auth_cd is cut to 10 characters when sent.
        /// </summary>
        internal static DataTable ems_get_school_year_list(String auth_cd)
        {
            using(SqlConnection con=new SqlConnection(GlobalConstants.DosDB1ConString))
            {
               SqlDataAdapter ada=new SqlDataAdapter("Exec ems_get_school_year_list @auth_cd",con);
               ada.SelectCommand.Parameters.Add("@auth_cd", SqlDbType.VarChar,10).Value=auth_cd;

               DataSet ds = new DataSet();
               ada.Fill(ds);
               con.Close();
               return ds.Tables[0];

            }
        }
        /// <summary>
        /// Runs ems_synch_interventoin_from_ps_new with no parameters, under the default 30-second
        /// command timeout.
        /// </summary>
        internal static void Synch_interventoin_from_ps()
        {
            using(SqlConnection con=new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_synch_interventoin_from_ps_new", con);
               
                con.Open();
                cmd.ExecuteNonQuery();

            }
        }
        /// <summary>
        /// Same as Synch_interventoin_from_ps, but runs ems_synch_interventoin_from_ps.
        /// </summary>
        internal static void Synch_interventoin_from_ps_old()
        {
            using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_synch_interventoin_from_ps", con);

                con.Open();
                cmd.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// Keyed by student_reg_id. Attendance text longer than 20 characters is cut to 20 when
        /// sent.
        /// </summary>
        internal static void Save_attendance_to_dossier(int student_reg_id, string Attendance)
        {
            using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_attendance_to_dossier @student_reg_id,@Attendance", con);
                cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value =student_reg_id;
                cmd.Parameters.Add("@Attendance", SqlDbType.VarChar,20).Value =Attendance;

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keyed by student_id instead of a registration id. The target procedure is
        /// ems_save_attendance_to_dossier_stu_id_new.
        /// </summary>
        internal static void Save_attendance_to_dossier_By_stu_id(int student_id, string Attendance)
        {
            using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_attendance_to_dossier_stu_id_new @student_id,@Attendance", con);
                cmd.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                cmd.Parameters.Add("@Attendance", SqlDbType.VarChar, 20).Value = Attendance;

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same parameters as Save_attendance_to_dossier_By_stu_id, but runs
        /// ems_save_attendance_to_dossier_stu_id.
        /// </summary>
        internal static void Save_attendance_to_dossier_By_stu_id_old(int student_id, string Attendance)
        {
            using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_attendance_to_dossier_stu_id @student_id,@Attendance", con);
                cmd.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                cmd.Parameters.Add("@Attendance", SqlDbType.VarChar, 20).Value = Attendance;

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        internal static DataTable Get_grades_by_school_id(int school_id)
        {
            using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ada = new SqlDataAdapter("Exec ems_get_grades_by_school_id @school_id", con);
                // The int is sent as SmallInt. A school_id outside -32768..32767 fails when Fill
                // runs.
                ada.SelectCommand.Parameters.Add("@school_id", SqlDbType.SmallInt).Value = school_id;

                DataSet ds = new DataSet();
                ada.Fill(ds);
                con.Close();
                return ds.Tables[0];
            }
        }

        internal static void ems_update_latest_syncdate(DateTime MeetingDate,DateTime DailyDate)
        {
             using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
             { 
                SqlCommand cmd = new SqlCommand("exec ems_update_latest_syncdate @meeting_date,@daily_date", con);
                cmd.Parameters.Add("@meeting_date", SqlDbType.DateTime).Value = MeetingDate;
                cmd.Parameters.Add("@daily_date", SqlDbType.DateTime).Value = DailyDate;

                con.Open();
                cmd.ExecuteNonQuery();
             }
        }
        /// <summary>
        /// Runs on the caller's connection, which must already be open; this method neither opens
        /// nor closes it. School_Abbreviation is cut to 6 characters and Home_Room to 10.
        /// </summary>
        internal static void ems_save_student_attendance_tmp(int Schoolid, string School_Abbreviation, int Grade_Id, string Home_Room,  int ps_Studentid, DateTime Calendardate, float Attendancevalue, SqlConnection tmpCon)
        {
           
                SqlCommand cmd = new SqlCommand("exec ems_save_student_attendance_tmp @Schoolid,@School_Abbreviation,@Grade_Id,@Home_Room,@ps_Studentid,@Calendardate,@Attendancevalue", tmpCon);
                cmd.Parameters.Add("@Schoolid",SqlDbType.Int).Value= Schoolid;
                cmd.Parameters.Add("@School_Abbreviation", SqlDbType.VarChar,6).Value= School_Abbreviation;
                cmd.Parameters.Add("@Grade_Id", SqlDbType.Int).Value= Grade_Id;
                cmd.Parameters.Add("@Home_Room",SqlDbType.VarChar,10).Value= Home_Room;
                cmd.Parameters.Add("@ps_Studentid", SqlDbType.Int).Value= ps_Studentid;
                cmd.Parameters.Add("@Calendardate", SqlDbType.DateTime).Value= Calendardate;
                // A negative Attendancevalue means "no value" and is stored as NULL. The sync
                // loops pass -1 when the source column is empty, so 0 still means a real zero.
                if( Attendancevalue<0)
                cmd.Parameters.Add("@Attendancevalue", SqlDbType.Float).Value=DBNull.Value;
                else
                 cmd.Parameters.Add("@Attendancevalue", SqlDbType.Float).Value= Attendancevalue;

                // Any database error propagates to the caller. Both sync loops catch it per row.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            

        }

        /// <summary>
        /// Opens its own connection and passes the date range straight through, time of day
        /// included.
        /// </summary>
        internal static void ems_move_att_tmp_to_product(DateTime begindate, DateTime enddate)
        {
            using(SqlConnection con=new SqlConnection(GlobalConstants.DosDB1ConString))
            {
               SqlCommand cmd = new SqlCommand("exec ems_move_att_tmp_to_product @begindate,@enddate", con);
               cmd.Parameters.Add("@begindate", SqlDbType.DateTime).Value = begindate;
               cmd.Parameters.Add("@enddate", SqlDbType.DateTime).Value = enddate;

               con.Open();
               cmd.ExecuteNonQuery();

               con.Close();
               con.Dispose();
               cmd.Dispose();

            }
        }
        internal static void ems_save_student_attendance(int Schoolid, string School_Abbreviation, int Grade_Id, string Home_Room,  int ps_Studentid, DateTime Calendardate, float Attendancevalue,bool isnew, SqlConnection tmpCon)
        {

            
            SqlCommand cmd = new SqlCommand("exec ems_save_student_attendance @Schoolid,@School_Abbreviation,@Grade_Id,@Home_Room,@ps_Studentid,@Calendardate,@Attendancevalue,@isnew", tmpCon);
            cmd.Parameters.Add("@Schoolid", SqlDbType.Int).Value = Schoolid;
            cmd.Parameters.Add("@School_Abbreviation", SqlDbType.VarChar, 6).Value = School_Abbreviation;
            cmd.Parameters.Add("@Grade_Id", SqlDbType.Int).Value = Grade_Id;
            cmd.Parameters.Add("@Home_Room", SqlDbType.VarChar, 10).Value = Home_Room;
            cmd.Parameters.Add("@ps_Studentid", SqlDbType.Int).Value = ps_Studentid;
            cmd.Parameters.Add("@Calendardate", SqlDbType.DateTime).Value = Calendardate;
            if (Attendancevalue < 0)
                cmd.Parameters.Add("@Attendancevalue", SqlDbType.Float).Value = DBNull.Value;
            else
                cmd.Parameters.Add("@Attendancevalue", SqlDbType.Float).Value = Attendancevalue;

            cmd.Parameters.Add("@isnew", SqlDbType.Bit).Value = isnew;
            cmd.ExecuteNonQuery();
            cmd.Dispose();


        }
        /// <summary>
        /// Uses the caller's open connection. Set_Att_DeleteMark_for_Active_Student calls it once
        /// per student, all on one connection.
        /// </summary>
        internal static void ems_set_att_del_mark(int ps_studentid, DateTime begindate, SqlConnection tmpCon)
        {

                SqlCommand cmd = new SqlCommand("exec ems_set_att_del_mark @ps_studentid,@begindate", tmpCon);
                cmd.Parameters.Add("@ps_studentid", SqlDbType.Int).Value = ps_studentid;
                cmd.Parameters.Add("@begindate", SqlDbType.DateTime).Value = begindate;
                cmd.ExecuteNonQuery();
                cmd.Dispose();


        }

        /// <summary>
        /// Opens its own connection and sends only the begin date.
        /// </summary>
        internal static void ems_del_att_with_del_mark( DateTime begindate)
        {
           using (SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString))
           {
               SqlCommand cmd = new SqlCommand("exec ems_del_att_with_del_mark @begindate", con);
               cmd.Parameters.Add("@begindate", SqlDbType.DateTime).Value = begindate;
               con.Open();
               cmd.ExecuteNonQuery();
               cmd.Dispose();
               con.Close();
           }

        }

        /// <summary>
        /// With CommandType.StoredProcedure, parameters bind by name, not position, so each name
        /// must match the procedure's own. Every numeric argument arrives as text and must parse as
        /// an integer when the command runs.
        /// </summary>
        internal static void ems_save_daily_enrolment(string top_org_id, string school_id, string grade_id, DateTime calendar_date, string num, SqlConnection tmpCon)
        {
            SqlCommand cmd = new SqlCommand("ems_save_daily_enrolment" , tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
            cmd.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
            cmd.Parameters.Add("@calendar_date", SqlDbType.DateTime).Value = calendar_date;
            cmd.Parameters.Add("@num", SqlDbType.Int).Value = num;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            
             
        }

        internal static void ems_save_daily_stu_assigned_section(string top_org_id, string school_id, string grade_id, DateTime calendar_date, string num_assigned_section, SqlConnection tmpCon)
        {
            SqlCommand cmd = new SqlCommand("ems_save_daily_stu_assigned_sec", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
            cmd.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
            cmd.Parameters.Add("@calendar_date", SqlDbType.DateTime).Value = calendar_date;
            cmd.Parameters.Add("@num_assigned_sec", SqlDbType.Int).Value = num_assigned_section;
            cmd.ExecuteNonQuery();
            cmd.Dispose();


        }
        /// <summary>
        /// Connects with the string passed in, not with GlobalConstants.DosDB1ConString.
        /// </summary>
        internal static void ems_update_stu_sec_assigned_sum(string DosDB1Str, string top_org_id, string school_year)
        {
            using (SqlConnection con = new SqlConnection(DosDB1Str))
            {
                SqlCommand cmd = new SqlCommand("exec ems_update_stu_sec_assigned_sum @top_org_id,@school_year", con);
                cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                cmd.Parameters.Add("@school_year", SqlDbType.Int).Value =school_year;

                con.Open();
                cmd.ExecuteNonQuery();

                cmd.Dispose();
                con.Close();

            }
        }
        /// <summary>
        /// Counts distinct students enrolled per school, grade and calendar day in the source, then
        /// writes one row per group through ems_save_daily_enrolment. top_org_id is passed through
        /// unchanged for every row.
        /// </summary>
        internal static void SynchronizeEnrolment(string PSOdbcConStr, string DosSqlConStr,string top_org_id,string school_year)
        {


             // The query uses this text to pick, for each school, the year term whose firstday is
             // on or before the first of December of school_year and whose lastday is after it.
             string today = "01-Dec-"+ school_year;

            String strPSQry;
            // A student counts for a day when entrydate <= day < exitdate, so the exit day itself
            // is not counted. Only days inside the chosen year term are included.
            strPSQry = "select  ps_enrollment_reg.schoolid,  grade_level,   calendar_day.date_value,  count(distinct ps_enrollment_reg.studentid) cnt             from  terms,  calendar_day,    ps_enrollment_reg      where terms.yearid=(select yearid from terms where isyearrec=1 and schoolid=  ps_enrollment_reg.schoolid    and ? >=firstday and ?<lastday)    and terms.isyearrec=1 and     calendar_day.schoolid=terms.schoolid and ps_enrollment_reg.schoolid=terms.schoolid      and ps_enrollment_reg.entrydate<=calendar_day.date_value and     ps_enrollment_reg.exitdate>calendar_day.date_value and      calendar_day.date_value>=terms.firstday and calendar_day.date_value<=terms.lastday      group by ps_enrollment_reg.schoolid,  grade_level, calendar_day.date_value  order by ps_enrollment_reg.schoolid,  grade_level, calendar_day.date_value";
           using(OdbcConnection con=new OdbcConnection(PSOdbcConStr))
           {
               OdbcCommand cmd = new OdbcCommand(strPSQry, con);
                // ODBC binds "?" markers by position and ignores the parameter names. Both markers
                // take the same date, and any new marker needs a parameter added in the same
                // order.
                cmd.Parameters.Add("@today1", OdbcType.VarChar, 20).Value = today;
                cmd.Parameters.Add("@today2", OdbcType.VarChar, 20).Value = today;
                // CommandTimeout is in seconds: 200000 s is about 55.5 hours.
                cmd.CommandTimeout = 200000;

                con.Open();
                OdbcDataAdapter ada = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ada.Fill(ds);
                // When the source returns no rows, nothing is written and no destination
                // connection is opened.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // One destination connection serves every save in the loop. There is no
                    // per-row catch, so the first failing save stops the run and later rows are
                    // not written.
                    SqlConnection tmpCon = new SqlConnection(DosSqlConStr);
                    tmpCon.Open();
                    string schoolid, grade_id;
                    DateTime date_value;
                    DateTime calendar_date;
                    int year, month, day;
                    string num="";
                   // foreach loop
                  {  
                   foreach (DataRow dr in ds.Tables[0].Rows)
                    {

                      
                         // DataRow lookup by name ignores case, so "Schoolid" finds the query's
                         // schoolid column.
                         schoolid = dr["Schoolid"].ToString();
                        date_value= (DateTime)dr["date_value"];
                        grade_id= dr["grade_level"].ToString();
                        num = dr["cnt"].ToString();
                      year=  date_value.Year;
                      month=  date_value.Month;
                      day = date_value.Day;
                      // Rebuilding from year, month and day drops any time of day, so each count
                      // is keyed by date alone.
                      calendar_date=  new DateTime(year, month, day);
                       ems_save_daily_enrolment(top_org_id, schoolid, grade_id, calendar_date, num, tmpCon);

                    }
                  }
                    tmpCon.Close();
                }
           }

        }
        /// <summary>
        /// Same as SynchronizeEnrolment, but also requires a cc row whose dateleft is after the
        /// day, and it writes through ems_save_daily_stu_assigned_section.
        /// </summary>
        internal static void SynchronizeEnrolmentWithSectionAssigned(string PSOdbcConStr, string DosSqlConStr, string top_org_id, string school_year)
        {


            string today = "01-Dec-" + school_year;

            // This verbatim string keeps its line breaks, and the "--" SQL comments end at them.
            // Joining the text onto one line would comment out the rest of the query. With the
            // outer isyearrec filter disabled, several terms of the year can match one day, and
            // count(distinct) keeps that from inflating the count.
            string strPSQry = @"select  ps_enrollment_reg.schoolid,  grade_level,   
              calendar_day.date_value,   
              count(distinct ps_enrollment_reg.studentid ) cnt           
             from  terms,  calendar_day,    ps_enrollment_reg  
             where terms.yearid=(select yearid from terms where isyearrec=1 and schoolid=  ps_enrollment_reg.schoolid   
             and ? >=firstday and ?<lastday)    
             -- and terms.isyearrec=1    
             and calendar_day.schoolid=terms.schoolid and ps_enrollment_reg.schoolid=terms.schoolid      
             and ps_enrollment_reg.entrydate<=calendar_day.date_value 
             and ps_enrollment_reg.exitdate>calendar_day.date_value
             and calendar_day.date_value>=terms.firstday and calendar_day.date_value<=terms.lastday 
             --and                calendar_day.insession=1
               and  ps_enrollment_reg.studentid  in (select distinct cc.studentid  from cc 
            where   cc.dateleft> calendar_day.date_value )  
            group by ps_enrollment_reg.schoolid,  grade_level, calendar_day.date_value  
            order by ps_enrollment_reg.schoolid,  grade_level, calendar_day.date_value ";


            using (OdbcConnection con = new OdbcConnection(PSOdbcConStr))
            {
                OdbcCommand cmd = new OdbcCommand(strPSQry, con);
                cmd.Parameters.Add("@today1", OdbcType.VarChar, 20).Value = today;
                cmd.Parameters.Add("@today2", OdbcType.VarChar, 20).Value = today;
                // Same 200000-second timeout as SynchronizeEnrolment.
                cmd.CommandTimeout = 200000;

                con.Open();
                OdbcDataAdapter ada = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ada.Fill(ds);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    SqlConnection tmpCon = new SqlConnection(DosSqlConStr);
                    tmpCon.Open();
                    string schoolid, grade_id;
                    DateTime date_value;
                    DateTime calendar_date;
                    int year, month, day;
                    // The "0" start value is always overwritten from the row before it is used.
                    string num = "0";
                    // foreach loop
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {


                            schoolid = dr["Schoolid"].ToString();
                            date_value = (DateTime)dr["date_value"];
                            grade_id = dr["grade_level"].ToString();
                            num = dr["cnt"].ToString();
                            year = date_value.Year;
                            month = date_value.Month;
                            day = date_value.Day;
                            calendar_date = new DateTime(year, month, day);
                            ems_save_daily_stu_assigned_section(top_org_id, schoolid, grade_id, calendar_date, num, tmpCon);

                        }
                    }
                    tmpCon.Close();
                }
            }

        }

        /// <summary>
        /// Reads meeting attendance from the source for beginDate through enddate and writes each
        /// row to the tmp or the live store. Returns the number of rows read, which counts rows
        /// whose save failed and was skipped.
        /// </summary>
        internal static int  SynchronizeAttendance_meeting(DateTime beginDate, bool toTmp,string PSDbOdbcConString)
        {
            // Dates go to the source as dd-MMM-yyyy text. The month abbreviation follows the
            // current culture, and the time of day is dropped.
            string beginDatestr = string.Format("{0:dd-MMM-yyyy}", beginDate);
            // A run between 00:00 and 06:59 ends the range at yesterday; from 07:00 it ends at
            // today.
            string enddate;

            //Sometime the task sync at a late night which would cause that the enddate is greater than the system date.
            //To get rid of this this
           
                if (System.DateTime.Now.Hour < 7)
                    enddate = string.Format("{0:dd-MMM-yyyy}", System.DateTime.Today.AddDays(-1));
                else
                    enddate = string.Format("{0:dd-MMM-yyyy}", System.DateTime.Today);

            string strPSQry;
            // Reads only rows with MEMBERSHIPVALUE > 0, for students with ENROLL_STATUS 0 in the
            // two listed SCHOOLIDs. The first "?" is the begin date and the second is the end
            // date.
            strPSQry = "SELECT STUDENTS.SCHOOLID,STUDENTS.HOME_ROOM, PSSIS_ADAADM_MEETING_PTOD.CURRENT_GRADE_LEVEL, PSSIS_ADAADM_MEETING_PTOD.ATTENDANCEVALUE,  PSSIS_ADAADM_MEETING_PTOD.MEMBERSHIPVALUE,  PSSIS_ADAADM_MEETING_PTOD.CALENDARDATE, PSSIS_ADAADM_MEETING_PTOD.CURRENT_SCHOOL_ABBREVIATION, PSSIS_ADAADM_MEETING_PTOD.STUDENTID   FROM PS.PSSIS_ADAADM_MEETING_PTOD PSSIS_ADAADM_MEETING_PTOD, PS_MGMT.STUDENTS STUDENTS   WHERE   PSSIS_ADAADM_MEETING_PTOD.STUDENTID = STUDENTS.ID AND   (PSSIS_ADAADM_MEETING_PTOD.MEMBERSHIPVALUE>0) AND      (PSSIS_ADAADM_MEETING_PTOD.CALENDARDATE>= ? And PSSIS_ADAADM_MEETING_PTOD.CALENDARDATE<=? ) AND       (STUDENTS.ENROLL_STATUS=0)  AND  (STUDENTS.SCHOOLID=4290 or STUDENTS.SCHOOLID=1)  order by STUDENTS.SCHOOLID,PSSIS_ADAADM_MEETING_PTOD.CURRENT_GRADE_LEVEL,STUDENTS.ID,  STUDENTS.HOME_ROOM, PSSIS_ADAADM_MEETING_PTOD.CALENDARDATE";

            using (OdbcConnection con = new OdbcConnection(PSDbOdbcConString))
            {
               OdbcCommand cmd = new OdbcCommand(strPSQry, con);
               // The markers bind by position, so the begin date must be added before the end
               // date.
               cmd.Parameters.Add("@begindate", OdbcType.VarChar, 20).Value = beginDatestr;
               cmd.Parameters.Add("@enddate", OdbcType.VarChar, 20).Value = enddate;
              
                con.Open();
                OdbcDataAdapter ada = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ada.Fill(ds);

                // Stays false for the whole run.
                bool isnew=false;
                if (ds.Tables[0].Rows.Count > 0)
                {
                    SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString);
                    tmpCon.Open();
                    int Schoolid, Student_id, Grade_Id;
                    string School_Abbreviation, Home_Room;
                    DateTime Calendardate;
                    float Attendancevalue;

                    // foreach loop
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {


                            // These parses sit outside the try. An empty or non-numeric id, or a
                            // non-date CALENDARDATE, ends the whole run instead of skipping the
                            // row.
                            Schoolid = int.Parse(dr["Schoolid"].ToString());
                            School_Abbreviation = dr["CURRENT_SCHOOL_ABBREVIATION"].ToString();
                            Grade_Id = int.Parse(dr["CURRENT_GRADE_LEVEL"].ToString());
                            Home_Room = dr["Home_Room"].ToString();
                            Student_id = int.Parse(dr["STUDENTID"].ToString());
                            Calendardate = (DateTime)dr["CALENDARDATE"];

                            int year, month, day;
                            year = Calendardate.Year;
                            month = Calendardate.Month;
                            day = Calendardate.Day;
                            DateTime dtCalendardayDate = new DateTime(year, month, day);
                            // An empty source value, which includes DBNull, becomes -1, and the
                            // save turns it into NULL.
                            if (dr["Attendancevalue"].ToString() != "")
                                Attendancevalue = Single.Parse(dr["Attendancevalue"].ToString());
                            else
                                Attendancevalue = -1;
                            
                            
                            // Any save error is swallowed, connection failures included, and the
                            // loop moves on to the next row.
                            try
                            {
                               
                                // toTmp true writes through ems_save_student_attendance_tmp; false
                                // writes through ems_save_student_attendance.
                                if (toTmp)
                                    ems_save_student_attendance_tmp(Schoolid, School_Abbreviation, Grade_Id, Home_Room, Student_id, dtCalendardayDate, Attendancevalue, tmpCon);
                                else
                                {
                                    ems_save_student_attendance(Schoolid, School_Abbreviation, Grade_Id, Home_Room, Student_id, dtCalendardayDate, Attendancevalue, isnew, tmpCon);
                                }
                            }
                            catch (Exception)
                            {
                                //do nothing if some records in ps don't have some necessary  info; 
                            }


                        }
                       
                    }
                    tmpCon.Close();
                    tmpCon.Dispose();

                }

                con.Close();
                con.Dispose();
                    
                // The DataSet is held in memory, so the count is still readable after the source
                // connection is closed.
                int rturn =ds.Tables[0].Rows.Count;
               
                ds.Dispose();
                ada.Dispose();
                cmd.Dispose();
                return rturn;
            }
        }
      


        /// <summary>
        /// Sets a delete mark from beginDate for every student whose ENROLL_STATUS is 0 in the
        /// source. Unlike the attendance queries, this query has no school filter.
        /// </summary>
        internal static void  Set_Att_DeleteMark_for_Active_Student(DateTime beginDate,string PSDbOdbcConString)
        {


            string strPSQry;
            strPSQry = "select id from students where enroll_status=0";

            using (OdbcConnection con = new OdbcConnection(PSDbOdbcConString))
            {
               OdbcCommand cmd = new OdbcCommand(strPSQry, con);
              
                con.Open();
                OdbcDataAdapter ada = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ada.Fill(ds);
                // When the source returns no students, no marks are set and no destination
                // connection is opened.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    int Student_id;
                   

                    SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString);
                    tmpCon.Open();
                 
                    // foreach loop
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {

                            // There is no catch here, so a bad id or a failing mark stops the run,
                            // and later students get no mark.
                            Student_id = int.Parse(dr["id"].ToString());
                            ems_set_att_del_mark(Student_id, beginDate, tmpCon);
                        }
                       
                    }
                    tmpCon.Close();
                    tmpCon.Dispose();

                }

                con.Close();
                con.Dispose();
                    
                int rturn =ds.Tables[0].Rows.Count;
               
                ds.Dispose();
                ada.Dispose();
                cmd.Dispose();
            }
   

     
        }
        /// <summary>
        /// Same flow and return value as SynchronizeAttendance_meeting, but it reads
        /// PSSIS_ADAADM_DAILY_CTOD for a different pair of SCHOOLIDs.
        /// </summary>
        internal static int SynchronizeAttendance_daily(DateTime beginDate, bool toTmp,string PSDbOdbcConString)
        {
           

            string beginDatestr = string.Format("{0:dd-MMM-yyyy}", beginDate);
           
                // A run between 00:00 and 06:59 ends the range at yesterday; from 07:00 it ends at
                // today.
                string enddate;

            //Sometime the task sync at a late night which would cause that the enddate is greater than the system date.
            //To get rid of this this
            if (System.DateTime.Now.Hour < 7)
                enddate = string.Format("{0:dd-MMM-yyyy}", System.DateTime.Today.AddDays(-1));
            else
                enddate = string.Format("{0:dd-MMM-yyyy}", System.DateTime.Today);

            string strPSQry;
            // The first "?" is the begin date and the second is the end date, bound by position.
            strPSQry = "SELECT STUDENTS.SCHOOLID,STUDENTS.HOME_ROOM, PSSIS_ADAADM_DAILY_CTOD.CURRENT_GRADE_LEVEL, PSSIS_ADAADM_DAILY_CTOD.ATTENDANCEVALUE,  PSSIS_ADAADM_DAILY_CTOD.MEMBERSHIPVALUE,  PSSIS_ADAADM_DAILY_CTOD.CALENDARDATE, PSSIS_ADAADM_DAILY_CTOD.CURRENT_SCHOOL_ABBREVIATION, PSSIS_ADAADM_DAILY_CTOD.STUDENTID   FROM PS.PSSIS_ADAADM_DAILY_CTOD PSSIS_ADAADM_DAILY_CTOD, PS_MGMT.STUDENTS STUDENTS   WHERE   PSSIS_ADAADM_DAILY_CTOD.STUDENTID = STUDENTS.ID AND   (PSSIS_ADAADM_DAILY_CTOD.MEMBERSHIPVALUE>0) AND      (PSSIS_ADAADM_DAILY_CTOD.CALENDARDATE>= ? And PSSIS_ADAADM_DAILY_CTOD.CALENDARDATE<=? ) AND       (STUDENTS.ENROLL_STATUS=0)  AND  (STUDENTS.SCHOOLID=4291 or STUDENTS.SCHOOLID=1222)  order by STUDENTS.SCHOOLID,PSSIS_ADAADM_DAILY_CTOD.CURRENT_GRADE_LEVEL,STUDENTS.ID,  STUDENTS.HOME_ROOM, PSSIS_ADAADM_DAILY_CTOD.CALENDARDATE";

            using (OdbcConnection con = new OdbcConnection(PSDbOdbcConString))
            {
               OdbcCommand cmd = new OdbcCommand(strPSQry, con);
               cmd.Parameters.Add("@begindate", OdbcType.VarChar, 20).Value = beginDatestr;
               cmd.Parameters.Add("@enddate", OdbcType.VarChar, 20).Value = enddate;

                con.Open();
                OdbcDataAdapter ada = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ada.Fill(ds);
                bool isnew=false;

                if (ds.Tables[0].Rows.Count > 0)
                {

                    SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString);
                    tmpCon.Open();
                    int Schoolid, Student_id, Grade_Id;
                    string School_Abbreviation, Home_Room;
                    DateTime Calendardate;
                    float Attendancevalue;

                    
                    // foreach loop
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {


                            // These parses sit outside the try. A bad id or date ends the whole
                            // run instead of skipping the row.
                            Schoolid = int.Parse(dr["Schoolid"].ToString());
                            School_Abbreviation = dr["CURRENT_SCHOOL_ABBREVIATION"].ToString();
                            Grade_Id = int.Parse(dr["CURRENT_GRADE_LEVEL"].ToString());
                            Home_Room = dr["Home_Room"].ToString();
                            Student_id = int.Parse(dr["STUDENTID"].ToString());
                            Calendardate = (DateTime)dr["CALENDARDATE"];

                            int year, month, day;
                            year = Calendardate.Year;
                            month = Calendardate.Month;
                            day = Calendardate.Day;
                            DateTime dtCalendardayDate = new DateTime(year, month, day);
                            // An empty or DBNull value becomes -1, which is stored as NULL.
                            if (dr["Attendancevalue"].ToString() != "")
                                Attendancevalue = Single.Parse(dr["Attendancevalue"].ToString());
                            else
                                Attendancevalue = -1;
                            
                            
                            // Save errors are swallowed per row, but the row still counts in the
                            // returned total.
                            try
                            {
                               
                                if (toTmp)
                                    ems_save_student_attendance_tmp(Schoolid, School_Abbreviation, Grade_Id, Home_Room, Student_id, dtCalendardayDate, Attendancevalue, tmpCon);
                                else
                                {
                                    ems_save_student_attendance(Schoolid, School_Abbreviation, Grade_Id, Home_Room, Student_id, dtCalendardayDate, Attendancevalue, isnew, tmpCon);
                                }
                            }
                            catch (Exception)
                            {
                                //do nothing if some records in ps don't have some necessary  info; 
                            }


                        }

                    }
                    tmpCon.Close();
                    tmpCon.Dispose();

                }

                con.Close();
                con.Dispose();
                int rturn = ds.Tables[0].Rows.Count;
               
                ds.Dispose();
                ada.Dispose();
                cmd.Dispose();
                return rturn;
            }
        }

       

    }

}
