/*
 * Copies student education-program and enrollment figures from an ODBC source database into the
 * SQL Server database named by GlobalConstants.DosDB1ConString. Reads are ad-hoc SQL run through
 * OdbcConnection and filled into DataSets. Writes go through stored procedures, usually one call
 * per row; most helpers open their own connection, while the home-room summary path shares one
 * SqlConnection across rows. SynchronizeSpecialEduPrgsSummary first rebuilds program types and
 * home-room sums, then reads the type list back to map program ids to column slots before saving
 * per-grade counts. Synchronize_monthly_enrollment_new builds month-end dates for the school year
 * and stores, per school and grade, enrolled counts for each month up to the current one.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data;

namespace PritaFen
{
    partial class ems_students
    {
        //get monthly student entry sum
        internal static DataSet ems_get_student_entry_sum_monthly_new2(string school_list, int school_year, string top_org_id)
        {
            // No explicit Open is needed because DataAdapter.Fill opens a closed connection and
            // closes it again; the using block disposes it in any case.
            using (SqlConnection sqlcon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                // top_org_id arrives as a string and is converted to the Int parameter when the
                // command runs, so it must hold an integer; school_list is sent as one
                // VarChar(200) value.
                SqlDataAdapter myC = new SqlDataAdapter("Exec ems_get_student_entry_sum_monthly_new2 @school_list,@school_year,@top_org_id", sqlcon);

                myC.SelectCommand.Parameters.Add("@school_list", SqlDbType.VarChar, 200).Value = school_list;
                myC.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                myC.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;

                // Each result set the procedure returns becomes its own table in the DataSet, in
                // the order they are returned.
                DataSet ds = new DataSet();
                myC.Fill(ds);
                sqlcon.Close();

                return ds;
            }
        }


        /// <summary>
        /// Rebuilds the program-type rows for one org and year: it reads every gen row with cat
        /// 'specprog' from the ODBC source, deletes the existing rows for that org and year, then
        /// calls ems_synchronize_spec_prog_types once per source row.
        /// </summary>
        internal static void SynchronizeEducationProgramTypes(string PSODBCConStr, int top_org_id, int school_year)
        {
            string prSQL_p = "select ID,name from gen where cat='specprog'   ";


            using (OdbcConnection myConnection = new OdbcConnection(PSODBCConStr))
            {
                OdbcCommand myCommand_prSQL = new OdbcCommand(prSQL_p, myConnection);

                myConnection.Open();

                OdbcDataAdapter da_programid = new OdbcDataAdapter(myCommand_prSQL);
                DataSet myDataSet_programid = new DataSet();
                // The whole source list is loaded into memory before the SQL Server side is
                // touched, so the ODBC read is finished before the delete runs.
                da_programid.Fill(myDataSet_programid);


                string programid, programName;

                SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString);
                sqlConn.Open();

                // Both values are ints, so their ToString text is plain digits when it is built
                // into the delete statement.
                SqlCommand myCommandPS5 = new SqlCommand("delete FROM  [tbl_student_edu_prgs_types] where top_org_id =" + top_org_id.ToString() + " and school_year =" + school_year.ToString(), sqlConn);
                myCommandPS5.ExecuteNonQuery();
                myCommandPS5.Dispose();

                // If the source has no 'specprog' rows, the loop does nothing and the org and year
                // are left with no type rows after the delete.
                foreach (DataRow myRow in myDataSet_programid.Tables[0].Rows)
                {
                    programid = myRow["ID"].ToString();
                    programName = myRow["name"].ToString();
                    //try to synchronize
                    myCommandPS5 = new SqlCommand("exec ems_synchronize_spec_prog_types @top_org_id,@school_year,@prg_id, @prg_name", sqlConn);
                    myCommandPS5.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    myCommandPS5.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                    // programid is the string form of the source ID and is converted to Int at
                    // execution, so a non-numeric ID makes ExecuteNonQuery throw; prg_name is sent
                    // with a 30-character parameter size.
                    myCommandPS5.Parameters.Add("@prg_id", SqlDbType.Int).Value = programid;
                    myCommandPS5.Parameters.Add("@prg_name", SqlDbType.VarChar, 30).Value = programName;
                    // Each call is a fresh SqlCommand on the same already-open connection; the
                    // variable is reassigned after the previous command is disposed.
                    myCommandPS5.ExecuteNonQuery();
                    myCommandPS5.Dispose();

                }

                sqlConn.Close();
                sqlConn.Dispose();

                myDataSet_programid.Dispose();
                da_programid.Dispose();
                myCommand_prSQL.Dispose();

                myConnection.Close();
                myConnection.Dispose();


            }
        }



        /// <summary>
        /// Writes one education-program value per open special-program enrollment row in the
        /// source, falling back to "Regular" for blank or exited programs and recording a comment
        /// when an exit date is known.
        /// </summary>
        internal static void SynchronizeEducationProgram(string top_org_id, string school_year, string PSDbOdbcConString)
        {
            // MMM uses the current culture's abbreviated month name, so today is rendered as text
            // such as 05-Mar-2024 under an English culture before being placed in the SQL.
            string today = String.Format("{0:dd-MMM-yyyy}", System.DateTime.Today);

            // Only enrollments joined to a 'specprog' gen row are returned, and only those whose
            // exit_date is exactly 01-Jan-1900 or later than today, so students with no such
            // enrollment produce no row.
            string prSQL = String.Format("SELECT     aa.programid, studentid ,name as program, aa.exit_date FROM         SPEnrollments aa  , (select ID,name from gen where cat='specprog' ) ss  where aa.programid=ss.ID and (exit_date='01-Jan-1900' or exit_date>'"+today+"')");;



            using (OdbcConnection myConnection = new OdbcConnection(PSDbOdbcConString))
            {
                OdbcCommand myCommand2 = new OdbcCommand(prSQL, myConnection);

                myConnection.Open();

                OdbcDataAdapter da_programid = new OdbcDataAdapter(myCommand2);
                DataSet myDataSet_programid = new DataSet();
                da_programid.Fill(myDataSet_programid);


                string powerschool_student_id, program;

                // curYear is the calendar year in which the current school year began: 15 Mar 2024
                // gives 2023 (month below 8), 20 Aug 2024 gives 2024. With 2023, beginDate is 1
                // Sep 2023 and endDate is 30 Jul 2024.
                int curYear = System.DateTime.Today.Year;
                if (System.DateTime.Today.Month < 8)
                    curYear--;

                DateTime beginDate = new DateTime(curYear, 9, 1);
                DateTime endDate = new DateTime(curYear + 1, 7, 30);

                // add missing student reg profile records
                SynchronizeStudentRegProfiles_new(curYear);

                
                // Reg profiles have just been synchronized using curYear from today's date, not
                // the school_year argument, before any program row is written.
                foreach (DataRow myRow in myDataSet_programid.Tables[0].Rows)
                {
                    powerschool_student_id = myRow["studentid"].ToString();
                    program = myRow["program"].ToString();
                    // A blank program name is stored as "Regular" and no comment call is made for
                    // it.
                    if (program.Trim().Length == 0)
                    {
                        program = "Regular";
                        SynchronizeEduProgram(top_org_id, school_year, Int32.Parse(powerschool_student_id), program);
                    }
                    else
                    {
                        string program_comment = "";

                        // The exit_date casts assume a non-null date; a DBNull value throws
                        // InvalidCastException. Year 1900 marks an enrollment with no exit, and an
                        // exit today or later keeps the program name as it is.
                        if (System.DateTime.Today <= (DateTime)myRow["exit_date"] || ((DateTime)myRow["exit_date"]).Year == 1900)
                        {
                            SynchronizeEduProgram(top_org_id, school_year, Int32.Parse(powerschool_student_id), program);
                        }
                        else
                            if (((DateTime)myRow["exit_date"]).Year < curYear && ((DateTime)myRow["exit_date"]).Year > 2000)
                            {
                                program = "Regular";
                                SynchronizeEduProgram(top_org_id, school_year, Int32.Parse(powerschool_student_id), program);
                            }
                            else
                            {
                                // Any other past exit, such as 1 Oct 2023 when curYear is 2023,
                                // stores "Regular" and builds a comment like "ELL exited on
                                // Oct-01-2023".
                                program = "Regular";
                                SynchronizeEduProgram(top_org_id, school_year, Int32.Parse(powerschool_student_id), program);
                                program_comment = myRow["program"].ToString() + " exited on " + String.Format("{0:MMM-dd-yyyy}", (DateTime)myRow["exit_date"]);
                            }

                        // The comment is sent for every non-blank program, so the first two
                        // branches send an empty string.
                        SynchronizeEduProgram_comment(top_org_id, school_year, Int32.Parse(powerschool_student_id), program_comment);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Opens a connection per call, after all parameters are set; the string top_org_id and
        /// school_year are converted to Int at execution and must hold integers.
        /// </summary>
        internal static void SynchronizeEduProgram(string top_org_id, string school_year, int powerschool_stu_id, string program)
        {
            using (SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand myCommandPS5 = new SqlCommand("exec ems_synchronize_program_new @top_org_id,@school_year,@powerschool_stu_id, @program", sqlConn);
                myCommandPS5.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                myCommandPS5.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                myCommandPS5.Parameters.Add("@powerschool_stu_id", SqlDbType.Int).Value = powerschool_stu_id;
                myCommandPS5.Parameters.Add("@program", SqlDbType.VarChar, 50).Value = program;

                sqlConn.Open();

                myCommandPS5.ExecuteNonQuery();
             }
        }


        /// <summary>
        /// Same pattern as SynchronizeEduProgram, but sends a comment with a 100-character
        /// parameter size to ems_update_program_comment_new.
        /// </summary>
        internal static void SynchronizeEduProgram_comment(string top_org_id, string school_year, int powerschool_stu_id, string program_comment)
        {
            using (SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand myCommandPS5 = new SqlCommand("exec ems_update_program_comment_new @top_org_id,@school_year,@powerschool_stu_id, @program_comment", sqlConn);
                myCommandPS5.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                myCommandPS5.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                myCommandPS5.Parameters.Add("@powerschool_stu_id", SqlDbType.Int).Value = powerschool_stu_id;
                myCommandPS5.Parameters.Add("@program_comment", SqlDbType.VarChar, 100).Value = program_comment;

                sqlConn.Open();

                myCommandPS5.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Runs ems_synchronize_student_reg_profile for one school year on its own short-lived
        /// connection.
        /// </summary>
        internal static void SynchronizeStudentRegProfiles(int school_year)
        {
            using (SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand myCommandPS5 = new SqlCommand("exec ems_synchronize_student_reg_profile @school_year", sqlConn);
                myCommandPS5.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                sqlConn.Open();

                myCommandPS5.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Identical to SynchronizeStudentRegProfiles except for the procedure name; this is the
        /// variant SynchronizeEducationProgram calls.
        /// </summary>
        internal static void SynchronizeStudentRegProfiles_new(int school_year)
        {
            using (SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand myCommandPS5 = new SqlCommand("exec ems_synchronize_student_reg_profile_new @school_year", sqlConn);
                myCommandPS5.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                sqlConn.Open();

                myCommandPS5.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a procedure that takes no parameters, on its own connection.
        /// </summary>
        internal static void SynchronizeStudentProfiles()
        {
            using (SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand myCommandPS5 = new SqlCommand("exec ems_update_student_profile_num", sqlConn);
                sqlConn.Open();
                myCommandPS5.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sends one student's STAR level for a test score to ems_save_STAR_Level_from_ps_new;
        /// Starlevel has a 20-character parameter size and the string ids must hold integers.
        /// </summary>
        internal static void Save_STAR_Level_from_ps(string  top_org_id, string school_year, int ps_student_id, int testscoreId, string Starlevel)
        {

            using (SqlConnection sqlConn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand myCommandPS5 = new SqlCommand("exec ems_save_STAR_Level_from_ps_new @top_org_id,@school_year,@ps_student_id,@testscoreId,@Starlevel", sqlConn);
                myCommandPS5.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                myCommandPS5.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                myCommandPS5.Parameters.Add("@ps_student_id", SqlDbType.Int).Value = ps_student_id;
                myCommandPS5.Parameters.Add("@testscoreId", SqlDbType.Int).Value = testscoreId;
                myCommandPS5.Parameters.Add("@Starlevel", SqlDbType.VarChar, 20).Value = Starlevel;
                sqlConn.Open();
                myCommandPS5.ExecuteNonQuery();
            }
        }



        /// <summary>
        /// Rebuilds home-room counts for one org and year in two passes over the ODBC source. The
        /// first pass counts students with enroll_status 0 per school, grade and home room and
        /// saves them through ems_save_student_reg_home_room_sum after the delete. The second pass
        /// counts students enrolled on today's calendar day and saves them through the sec_sum
        /// procedure. Both passes share one SqlConnection that the save helpers open on first use.
        /// </summary>
        internal static void SynchronizeRegistrationHomeRoomSum(string PSOdbcConStr, int top_org_id, int school_year)
        {
            // The embedded "--" pieces are SQL line comments that end at each \r\n, so the line
            // breaks inside the string must stay or the rest of the query would be commented out.
            // Students are counted only if their enrollment spans today, today lies inside the
            // school's year term, and they have a cc row with dateleft after today.
            string prSQL_active_cur_reg = "select  ps_enrollment_reg.schoolid,  ps_enrollment_reg.grade_level,   upper(rtrim(home_room)) as home_room,\r\n " +
             "        -- calendar_day.date_value,   \r\n" +
              "       count(distinct ps_enrollment_reg.studentid ) as num           \r\n" +
              "       from  terms,  calendar_day,    ps_enrollment_reg  ,students\r\n" +
              "       where terms.yearid=(select yearid from terms where isyearrec=1 and terms.schoolid=  ps_enrollment_reg.schoolid   \r\n" +
              "        and \'@today\' >=firstday and \'@today\'<lastday)    \r\n" +
              "        -- and terms.isyearrec=1    \r\n " +
             "          and calendar_day.schoolid=terms.schoolid and ps_enrollment_reg.schoolid=terms.schoolid      \r\n " +
             "          and ps_enrollment_reg.entrydate<=calendar_day.date_value \r\n" +
             "            and ps_enrollment_reg.exitdate>calendar_day.date_value\r\n" +
             "            and calendar_day.date_value>=terms.firstday and calendar_day.date_value<=terms.lastday \r\n" +
              "            and calendar_day.date_value=\'@today\'\r\n" +
              "            and students.ID=ps_enrollment_reg.studentid\r\n" +
               "              and  ps_enrollment_reg.studentid  in (select distinct cc.studentid  from cc \r\n" +
            "where   cc.dateleft> calendar_day.date_value )  \r\n" +
             "          group by ps_enrollment_reg.schoolid,  ps_enrollment_reg.grade_level, upper(rtrim(home_room))\r\n" +
            "order by ps_enrollment_reg.schoolid,  ps_enrollment_reg.grade_level, upper(rtrim(home_room))";

            string today = String.Format("{0:dd-MMM-yyyy}", System.DateTime.Today);

            // '@today' is plain text substitution, not a parameter, and string.Replace swaps every
            // occurrence, so all three uses get the same date.
            prSQL_active_cur_reg = prSQL_active_cur_reg.Replace("@today", today);



            // Home rooms are upper-cased and right-trimmed so that spellings differing only in
            // case or trailing spaces are grouped together.
            string prSQL_active = "select schoolid,grade_level,upper(rtrim(home_room)) as home_room, count(id) as num   from students  where enroll_status=0 and schoolid< 99999  group by schoolid,grade_level,upper(rtrim(home_room))  order by schoolid,grade_level,upper(rtrim(home_room))";


            // Created closed and outside the using block; ems_save_student_reg_home_room_sum opens
            // it on the first row, and it is closed and disposed only after both passes.
            SqlConnection dos_sql = new SqlConnection(GlobalConstants.DosDB1ConString);

            using (OdbcConnection myConnection = new OdbcConnection(PSOdbcConStr))
            {
                OdbcCommand myCommand = new OdbcCommand(prSQL_active, myConnection);

                myConnection.Open();

                OdbcDataAdapter da = new OdbcDataAdapter(myCommand);
                DataSet myDataSet = new DataSet();
                da.Fill(myDataSet);


                int schoolid, grade_id, num;
                short kg;
                string home_room = "";

                //remove all records from student_reg_home_room_sum
                ExecNonQuery("DELETE FROM  tbl_student_reg_home_room_sum    WHERE  school_year=" + school_year.ToString() + " and top_org_id=" + top_org_id.ToString());


                // The delete above runs before the first save, so this pass starts from no rows
                // for the org and year.
                foreach (DataRow myRow in myDataSet.Tables[0].Rows)
                {
                    // Each value goes through ToString and Int32.Parse, so a null count or id
                    // becomes an empty string and throws FormatException.
                    schoolid = Int32.Parse(myRow["schoolid"].ToString());
                    grade_id = Int32.Parse(myRow["grade_level"].ToString());
                    num = Int32.Parse(myRow["num"].ToString());

                    home_room = myRow["home_room"].ToString();
                    // Empty or all-space home rooms, including nulls that arrive as an empty
                    // string, are stored under "Unassigned".
                    if (home_room.Trim().Length == 0)
                        home_room = "Unassigned";
                    
                    //grade below 1: kg=1, grades 1-6: kg=2, otherwise kg=0
                    if (grade_id < 1)
                        kg = 1;
                    else if (grade_id > 0 && grade_id < 7)
                        kg = 2;
                    else kg = 0;
                    // Worked cases for kg: grade -1 or 0 gives 1, grade 3 gives 2, grade 7 gives
                    // 0.
                    ems_save_student_reg_home_room_sum(dos_sql, top_org_id, school_year, schoolid, grade_id, home_room,num,kg);

                }

                // The ODBC connection stays open for the second query; the state check below
                // reopens it only if it has been closed.
                myCommand.Dispose();


                //update from active and registered in this year
                myCommand = new OdbcCommand(prSQL_active_cur_reg, myConnection);
                if (myConnection.State != ConnectionState.Open)
                    myConnection.Open();

                da.Dispose();
                myDataSet.Dispose();
                da = new OdbcDataAdapter(myCommand);
                myDataSet = new DataSet();
                da.Fill(myDataSet);


                // Rows from the day-based query are saved through the sec_sum procedure,
                // separately from the first pass's totals, with the same home-room and kg rules.
                foreach (DataRow myRow in myDataSet.Tables[0].Rows)
                {
                    schoolid = Int32.Parse(myRow["schoolid"].ToString());
                    grade_id = Int32.Parse(myRow["grade_level"].ToString());
                    num = Int32.Parse(myRow["num"].ToString());
                    home_room = myRow["home_room"].ToString();
                    if (home_room.Trim().Length == 0)
                        home_room = "Unassigned";
                    
                    //grade below 1: kg=1, grades 1-6: kg=2, otherwise kg=0
                    if (grade_id < 1)
                        kg = 1;
                    else if (grade_id > 0 && grade_id < 7)
                        kg = 2;
                    else kg = 0;

                    ems_save_student_reg_home_room_sec_sum(dos_sql, top_org_id, school_year, schoolid, grade_id, home_room, num, kg);
                }

            }

            dos_sql.Close();
            dos_sql.Dispose();
        }


        
        /// <summary>
        /// Standalone overload that opens and disposes its own connection per call, unlike the
        /// overload below that reuses the caller's connection.
        /// </summary>
        internal static void ems_save_student_reg_home_room_sum(int top_org_id, int school_year, int school_id, int grade_id, string home_room, int Total, short kg)
        {
            using (SqlConnection sqlcon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand scom = new SqlCommand("exec ems_save_student_reg_home_room_sum @top_org_id,@school_year,@school_id,@grade_id,@home_room,@Total,@kg", sqlcon);

                scom.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                scom.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                scom.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                scom.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                scom.Parameters.Add("@home_room", SqlDbType.VarChar,20).Value = home_room;
                scom.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
                scom.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;

                sqlcon.Open();
                scom.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Reuses the caller's connection, opening it only if it is not already open and leaving it
        /// open, so the caller must close it after the last row.
        /// </summary>
        internal static void ems_save_student_reg_home_room_sum(SqlConnection tmpCon, int top_org_id, int school_year, int school_id, int grade_id, string home_room, int Total, short kg)
        {
            SqlCommand scom = new SqlCommand("exec ems_save_student_reg_home_room_sum @top_org_id,@school_year,@school_id,@grade_id,@home_room,@Total,@kg", tmpCon);

            scom.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            scom.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            scom.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
            scom.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
            scom.Parameters.Add("@home_room", SqlDbType.VarChar, 20).Value = home_room;
            scom.Parameters.Add("@Total", SqlDbType.Int).Value = Total;
            scom.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
                scom.ExecuteNonQuery();
        }

        /// <summary>
        /// Same connection handling as the shared ems_save_student_reg_home_room_sum overload, but
        /// sends the count as sec_total to a different procedure.
        /// </summary>
        internal static void ems_save_student_reg_home_room_sec_sum(SqlConnection tmpCon, int top_org_id, int school_year, int school_id, int grade_id, string home_room, int sec_total, short kg)
        {
            SqlCommand scom = new SqlCommand("exec ems_save_student_reg_home_room_sec_sum @top_org_id,@school_year,@school_id,@grade_id,@home_room,@sec_total,@kg", tmpCon);

            scom.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            scom.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            scom.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
            scom.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
            scom.Parameters.Add("@home_room", SqlDbType.VarChar, 20).Value = home_room;
            scom.Parameters.Add("@sec_total", SqlDbType.Int).Value = sec_total;
            scom.Parameters.Add("@kg", SqlDbType.SmallInt).Value = kg;

            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            scom.ExecuteNonQuery();
        }

        /// <summary>
        /// Linear search over the first len entries that returns the index of the first entry with
        /// a matching prg_id, or -1. With ids [12, 7, 30] and len 3, prg_id 7 gives 1 and prg_id 99
        /// gives -1.
        /// </summary>
        internal static int getSpePrgOrder(SpeEduPrgTypes[] aSpeEduPrgTypes, int len, int prg_id)
        {
            int prg_idorder = -1;

            for (int i = 0; i < len; i++)
            {
                if (aSpeEduPrgTypes[i].prg_id == prg_id)
                {
                    prg_idorder = i;
                    break;
                }
            }
            return prg_idorder;
        }

        /// <summary>
        /// Order matters: program types and home-room sums are rebuilt first, so the type list read
        /// back below reflects the current source.
        /// </summary>
        internal static void SynchronizeSpecialEduPrgsSummary(string PSODBCConStr, int top_org_id, int school_year)
        {
            SynchronizeEducationProgramTypes(PSODBCConStr, top_org_id, school_year);
            SynchronizeRegistrationHomeRoomSum(PSODBCConStr, top_org_id, school_year);

            int iNumberOfSpecProgs = 0;

            // Slots past iNumberOfSpecProgs stay unset, and every later loop stops at
            // iNumberOfSpecProgs.
            SpeEduPrgTypes[] aSpeEduPrgTypes = new SpeEduPrgTypes[MAXSPECPROGNUM];

            using (SqlConnection tmpCon = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                // get list of programs
                SqlDataAdapter myC = new SqlDataAdapter("select prg_id, prg_name from tbl_student_edu_prgs_types where top_org_id=" + top_org_id.ToString() +
                    " and school_year=" + school_year.ToString() + " order by prg_order", tmpCon);

                DataSet ds = new DataSet();
                myC.Fill(ds);

                // The count is capped at MAXSPECPROGNUM; programs beyond that point in prg_order
                // get no slot, so getSpePrgOrder returns -1 for them and their students are not
                // subtracted from Regular.
                iNumberOfSpecProgs = ds.Tables[0].Rows.Count > MAXSPECPROGNUM ? MAXSPECPROGNUM: ds.Tables[0].Rows.Count ; 

                for (int i1 = 0; i1 < iNumberOfSpecProgs; i1++)
                {
                    aSpeEduPrgTypes[i1].prg_id = Int32.Parse(ds.Tables[0].Rows[i1]["prg_id"].ToString());
                    aSpeEduPrgTypes[i1].prg_name = ds.Tables[0].Rows[i1]["prg_name"].ToString();
                }
            }

            // get total student count in grade level per school
            string prSQL = "select schoolid,grade_level,count(id) as num   \r\n                  from students " +
                  " where enroll_status=0 and schoolid< 99999  \r\n                  group by schoolid,grade_level  \r\n                 order by schoolid,grade_level"; ;   // 99999 summer school

            int j1 = 0;
            using (OdbcConnection myConnection = new OdbcConnection(PSODBCConStr))
            {
                OdbcCommand myCommand = new OdbcCommand(prSQL, myConnection);
                // CommandTimeout is in seconds.
                myCommand.CommandTimeout = 200000;
                myConnection.Open();

                OdbcDataAdapter da = new OdbcDataAdapter(myCommand);
                DataSet myDataSet = new DataSet();
                da.Fill(myDataSet);


                // One entry per school and grade row of the totals query, each with a zeroed count
                // array of MAXSPECPROGNUM slots.
                SpeEduPrgs_new[] aSchools = new SpeEduPrgs_new[myDataSet.Tables[0].Rows.Count];

                for (int i1 = 0; i1 < aSchools.Length; i1++)
                {
                    aSchools[i1].schoolid = 0;
                    aSchools[i1].grade_id = 0;
                    aSchools[i1].total = 0;


                    aSchools[i1].prg = new int[MAXSPECPROGNUM];

                    for (j1 = 0; j1 < MAXSPECPROGNUM; j1++)
                        aSchools[i1].prg[j1] = 0;
                }

                string schoolid, grade_id;
                string num;

                j1 = 0;
                // Entries are filled in query order, so index j1 follows the ordering by schoolid
                // and grade_level.
                foreach (DataRow myRow in myDataSet.Tables[0].Rows)
                {
                    schoolid = myRow["schoolid"].ToString();
                    grade_id = myRow["grade_level"].ToString();
                    num = myRow["num"].ToString();

                    aSchools[j1].schoolid = Int32.Parse(schoolid);
                    aSchools[j1].grade_id = Int32.Parse(grade_id);
                    aSchools[j1].total = Int32.Parse(num);

                    j1++;
                }


                //get students with any spec program active record
                string prSQL2 = "SELECT    students.schoolid, grade_level, name as program, programid, count(*) as num  \r\n " +
              "        FROM         SPEnrollments aa  , \r\n " +
              " (select ID,name from gen where cat='specprog' ) ss  \r\n" +
              "         ,\r\n " +
              "  students  \r\n " +
              "        where aa.programid=ss.ID  \r\n" +
              "        and  students.ID=aa.studentid      \r\n" +
              "        and enroll_status=0 and students.schoolid< 99999 and   (aa.exit_date  >= SYSDATE or extract(year from aa.exit_date) =1900)  \r\n" +
              "        group by students.schoolid,  grade_level,name,programid\r\n" +
              "        order by students.schoolid,  grade_level,name";                                          // 99999 if summer school


                // count(*) counts enrollment rows, so a student in two programs is counted once
                // under each program.
                OdbcCommand myCommand2 = new OdbcCommand(prSQL2, myConnection);
                myCommand2.CommandTimeout = 200000;

                OdbcDataAdapter da2 = new OdbcDataAdapter(myCommand2);
                DataSet myDataSet2 = new DataSet();
                da2.Fill(myDataSet2);

                int prg_id,  order;

                foreach (DataRow myRow in myDataSet2.Tables[0].Rows)
                {
                    schoolid = myRow["schoolid"].ToString();
                    grade_id = myRow["grade_level"].ToString();
                    prg_id = Int32.Parse(myRow["programid"].ToString());
                    num = myRow["num"].ToString();

                    // Linear scan for the matching school and grade; a program row with no
                    // matching totals row is dropped, and a match assigns the count rather than
                    // adding to it.
                    for (j1 = 0; j1 < aSchools.Length; j1++)
                        {
                            if (aSchools[j1].schoolid == Int32.Parse(schoolid) && aSchools[j1].grade_id == Int32.Parse(grade_id))
                            {
                                int newval = Int32.Parse(num);
                                order = getSpePrgOrder(aSpeEduPrgTypes, iNumberOfSpecProgs, prg_id);
                                if (order >= 0)
                                    aSchools[j1].prg[order] = newval;
                            }
                        }
                }

                int Regular;

                for (j1 = 0; j1 < aSchools.Length; j1++)
                {
                    // Regular is the grade total minus each mapped program count; for example, a
                    // total of 120 with programs of 10 and 5 gives 105.
                    Regular = aSchools[j1].total;
                    for (int i1 = 0; i1 < iNumberOfSpecProgs; i1++)
                        Regular -= aSchools[j1].prg[i1];


                    // The whole prg array is passed, including slots past iNumberOfSpecProgs,
                    // which are still 0.
                    Save_spe_edu_prgs_sum_new(top_org_id, aSchools[j1].schoolid, aSchools[j1].grade_id, Regular, aSchools[j1].prg,
                        aSchools[j1].total, school_year);
                }

                // Runs once for the org and year after every school and grade row has been saved,
                // followed by the next-year call.
                ems_spe_edu_prgs_sum_0_to_null(top_org_id, school_year);

                ems_cr_stu_edu_prgs_next_year(top_org_id, school_year);

            }
        }

        /// <summary>
        /// Stores enrolled counts per grade and month for every school, from September through the
        /// current month. ds holds one end-of-month date per school month and dsmon the matching
        /// month number at the same index.
        /// </summary>
        internal static void Synchronize_monthly_enrollment_new(string top_org_id, int school_year,
            DateTime lastDate,
            string PSDbOdbcConString)
        {
            // populate current schoolyear months
            string[] ds = new string[] { "30-Sep-", "31-Oct-", "30-Nov-", "31-Dec-", "31-Jan-", "28-Feb-", "31-Mar-", "30-Apr-", "31-May-", "30-Jun-" };
            int[] dsmon = new int[] { 9, 10, 11, 12, 1, 2, 3, 4, 5, 6 };
            // 9 is the June slot; it stays in effect when the current month is July or August,
            // which are not in dsmon.
            int MonthToUpdate = 9;

            int curmonth = DateTime.Today.Month;

            // If lastDate has passed, lastDate replaces today for the current slot and for both
            // query date checks.
            string curdateStr = String.Format("{0:dd-MMM-yyyy}", DateTime.Today);
            if (DateTime.Today >= lastDate)
                curdateStr = String.Format("{0:dd-MMM-yyyy}", lastDate);

            // month order
            for (int j = 0; j < dsmon.Length; j++)
                if (dsmon[j] == curmonth)
                {
                    // For example, March is at index 6, so slots 0 through 6 are queried.
                    MonthToUpdate = j;
                    break;
                }


            // Only slots before MonthToUpdate get a year: September to December use school_year,
            // later months use school_year + 1, and February is rebuilt from DaysInMonth. With
            // school_year 2023 the February slot becomes "29-Feb-2024".
            for (int j = 0; j < ds.Length && j < MonthToUpdate; j++)
            {
                if (j < 4)
                    ds[j] = ds[j] + school_year.ToString();
                else
                {
                    if(j==5) // feb
                    {
                            int daysinfeb = System.DateTime.DaysInMonth((school_year+1),2);
                            ds[j] = daysinfeb.ToString()+"-Feb-" + (school_year+1).ToString();
                    } else
                       ds[j] = ds[j] + (school_year + 1).ToString();
                }
            }
            // update the current month also
            if (DateTime.Today.Month == 1 && DateTime.Today.Day < 10) // set as January 10
            {
                // From 1 to 9 January the current slot is 10 January; for example, on 5 Jan 2024
                // with school_year 2023 it becomes "10-Jan-2024".
                ds[MonthToUpdate] = "10-Jan-" + (school_year + 1).ToString();
            }
            else
                ds[MonthToUpdate] = curdateStr;


            // The three placeholders are filled by text replacement. The date range is a single
            // day because the same @monenddate value is used as both the lower and upper bound,
            // and only in-session days count, so a month end that falls on a non-school day
            // returns no rows.
            string PSSQL_tot = " select    grade_level,            count(distinct ps_enrollment_reg.studentid) cnt                " +
                "from  terms,  calendar_day,    ps_enrollment_reg          where terms.schoolid = @schoolid " +
                "  and terms.yearid=(select yearid from terms where isyearrec=1 and schoolid=@schoolid  " +
                "and '@curdate' >=firstday and '@curdate'<lastday)    and terms.isyearrec=1 and     " +
                "calendar_day.schoolid=terms.schoolid and ps_enrollment_reg.schoolid=terms.schoolid      " +
                "and ps_enrollment_reg.entrydate<=calendar_day.date_value and     ps_enrollment_reg.exitdate>calendar_day.date_value and      " +
                "calendar_day.date_value>=terms.firstday and calendar_day.date_value<=terms.lastday and       calendar_day.insession=1 and " +
                "\tcalendar_day.date_value>=\'@monenddate\'    and   calendar_day.date_value<=\'@monenddate\'   group by grade_level";



            // Not inside a using block; each query below opens it and closes it again.
            OdbcConnection myConnection = new OdbcConnection(PSDbOdbcConString);

            string PSSQL_sc = "select school_number from PS.SCHOOLS where school_number<>999999";


            OdbcCommand myCommandSC = new OdbcCommand(PSSQL_sc, myConnection);
            OdbcDataAdapter daSC = new OdbcDataAdapter(myCommandSC);
            DataSet myDataSetSC = new DataSet();
            // Fill opens and closes the still-closed connection itself.
            daSC.Fill(myDataSetSC);

            string[] schools = new string[myDataSetSC.Tables[0].Rows.Count];
            int ii = 0;
            foreach (DataRow myRowSC in myDataSetSC.Tables[0].Rows)
            {
                // School numbers are kept as strings because they are substituted straight into
                // later SQL text.
                schools[ii++] = myRowSC[0].ToString();
            }



            bool isFirstTime = true;
            MonthlyEnrollmentTotal[] Ens_Grade_Totals = null;

            //for one year only
            string PSSQL_gradeLevel = " select   distinct grade_level   from   terms,   calendar_day,   ps_enrollment_reg       where terms.schoolid =@schoolid    and terms.isyearrec=1   and terms.yearid=(select yearid from terms where isyearrec=1 and schoolid=@schoolid  and '@curDateStr' >=firstday and '@curDateStr'<lastday)    and   calendar_day.schoolid=terms.schoolid and ps_enrollment_reg.schoolid=terms.schoolid        and ps_enrollment_reg.entrydate<=calendar_day.date_value and   ps_enrollment_reg.exitdate>calendar_day.date_value      and   calendar_day.date_value>=terms.firstday and calendar_day.date_value<=terms.lastday     and   calendar_day.insession=1 and  calendar_day.date_value>=terms.firstday     and   calendar_day.date_value<='@curDateStr'        order by  ps_enrollment_reg.grade_level ";

            for (int i = 0; i < schools.Length; i++)
            {
                // The flag is reset for each school, so every school gets its own grade list from
                // the query below.
                isFirstTime = true;

                // Lists the distinct grades with enrollment on any in-session day from the term
                // start up to curdateStr.
                string pSSQL_gradeLevel_tmp = PSSQL_gradeLevel.Replace("@schoolid", schools[i]);
                pSSQL_gradeLevel_tmp = pSSQL_gradeLevel_tmp.Replace("@curDateStr", curdateStr);

                OdbcCommand myCommandPS_Gr_Uniq = new OdbcCommand(pSSQL_gradeLevel_tmp, myConnection);
                myConnection.Open();
                OdbcDataAdapter da_Gr_Uniq = new OdbcDataAdapter(myCommandPS_Gr_Uniq);
                DataSet myDataSet4_GradeUniq = new DataSet();
                da_Gr_Uniq.Fill(myDataSet4_GradeUniq);

                if (isFirstTime)
                {
                    Ens_Grade_Totals = new MonthlyEnrollmentTotal[myDataSet4_GradeUniq.Tables[0].Rows.Count];
                    for (int i1 = 0; Ens_Grade_Totals != null && i1 < Ens_Grade_Totals.Length; i1++)
                    {
                        // Ten totals, one per ds slot from September to June, all starting at 0.
                        Ens_Grade_Totals[i1].total = new int[10];
                        Ens_Grade_Totals[i1].grade = Int32.Parse(myDataSet4_GradeUniq.Tables[0].Rows[i1][0].ToString());
                        for (int j = 0; j < 10; j++)
                            Ens_Grade_Totals[i1].total[j] = 0;
                    }
                    isFirstTime = false;
                }
                // The connection must be closed here because each month query calls Open again,
                // and Open on an already-open connection throws InvalidOperationException.
                myConnection.Close();
                da_Gr_Uniq.Dispose();
                myConnection.Close();
                myCommandPS_Gr_Uniq.Dispose();


                // Runs through MonthToUpdate inclusive; slots after it are never read. In July,
                // for example, slot 9 holds today's date, such as "15-Jul-2024".
                for (int j = 0; j <= MonthToUpdate; j++)
                {
                    string []s=ds[j].Split('-');
                    // Splitting "30-Sep-2023" on '-' gives day 30, month Sep and year 2023; the
                    // day is parsed so it can be stepped back.
                    int monthDay=int.Parse(s[0]); //month day
                    bool cntRecords=true;
                    OdbcCommand myCommand4;
                    OdbcDataAdapter da4;
                    DataSet myDataSet4;
                    // Walks back one day at a time until the query returns rows or the day reaches
                    // 0. For example, if 30 Sep is not in session, 29 Sep is tried next. If day 1
                    // still returns nothing, the loop ends with an empty set and the month's
                    // totals stay 0.
                    do
                    {
                        string monendDat1 = monthDay.ToString() + "-" + s[1] + "-" + s[2];
                        string monendDat2 = monthDay.ToString() + "-" + s[1] + "-" + s[2];

                        string PSSQL_tot_tmp = PSSQL_tot.Replace("@schoolid", schools[i]);
                        PSSQL_tot_tmp = PSSQL_tot_tmp.Replace("@curdate", curdateStr);
                        PSSQL_tot_tmp = PSSQL_tot_tmp.Replace("@monenddate", monendDat2);


                        myCommand4 = new OdbcCommand(PSSQL_tot_tmp, myConnection);
                        myConnection.Open();
                        da4 = new OdbcDataAdapter(myCommand4);
                        myDataSet4 = new DataSet();
                        da4.Fill(myDataSet4);
                        monthDay=monthDay - 1;
                        // An empty result closes the connection so the next pass can Open it
                        // again; a non-empty result leaves it open until the close after the
                        // totals.
                        if (myDataSet4.Tables[0].Rows.Count == 0)
                        {
                            da4.Dispose();
                            myConnection.Close();
                            myCommand4.Dispose();
                        }
                        cntRecords = (myDataSet4.Tables[0].Rows.Count == 0 && monthDay > 0);

                    } while (cntRecords);

                    int grade0;
                    // Counts are matched to the grade list built for this school; a grade not in
                    // that list is dropped.
                    for (int k = 0; k < myDataSet4.Tables[0].Rows.Count; k++)
                    {
                        grade0 = Int32.Parse(myDataSet4.Tables[0].Rows[k][0].ToString());

                        for (int i1 = 0; i1 < Ens_Grade_Totals.Length; i1++)
                        {
                            if (grade0 == Ens_Grade_Totals[i1].grade)
                                Ens_Grade_Totals[i1].total[j] = Int32.Parse(myDataSet4.Tables[0].Rows[k][1].ToString());
                        }
                    }


                    da4.Dispose();
                    myDataSet4.Dispose();

                    myConnection.Close();
                    myCommand4.Dispose();
                }

                for (int i1 = 0; Ens_Grade_Totals!=null && i1 < Ens_Grade_Totals.Length; i1++)
                {
                    // One call per grade, with the ten monthly counts in September-to-June order;
                    // months after MonthToUpdate are passed as 0.
                    ems_update_school_enrollment_sum_new(top_org_id, Int32.Parse(schools[i]),
                        Ens_Grade_Totals[i1].grade, 0, Ens_Grade_Totals[i1].total[0], Ens_Grade_Totals[i1].total[1],
                        Ens_Grade_Totals[i1].total[2], Ens_Grade_Totals[i1].total[3],
                        Ens_Grade_Totals[i1].total[4], Ens_Grade_Totals[i1].total[5],
                        Ens_Grade_Totals[i1].total[6], Ens_Grade_Totals[i1].total[7],
                        Ens_Grade_Totals[i1].total[8], Ens_Grade_Totals[i1].total[9], school_year);

                }
                // Cleared so the next school's grade list is built fresh.
                Ens_Grade_Totals = null;

            }

        }
    }
}
