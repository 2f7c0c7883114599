/*
 * Data-access helpers that move student data between an ODBC source (PowerSchool, per the region
 * name) and a SQL Server database, almost entirely through stored procedures. The synchronisation
 * methods read students over ODBC into an in-memory DataSet, then walk the rows and call per-row
 * helpers that share one already-open SqlConnection. The other methods each open their own
 * connection, either from GlobalConstants.DosDB1ConString or from a connection string passed in,
 * and run one command for benchmarks, nominal rolls, career-course (CTS) entries or report
 * scheduling and delivery. Helpers that take a SqlConnection open it only when it is not already
 * open and never close it, so the caller owns its lifetime. The student sync relies on a fixed
 * order: first disable the year's registrations, then save each profile, then its registration.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace PritaFen
{
    internal partial class ems_students
    {
        #region for syn...

        /// <summary>
        /// Runs in two passes over the ODBC students table. The first pass handles students who
        /// exited within the school year. The second pass handles gaps before each enrolment stint
        /// and also reads ReEnrollments. For example, a student with stints Sep 5–Oct 10 and Nov
        /// 2–Jun 20 and a school start of Aug 28 gets two entry calls, with windows Aug 28–Sep 5
        /// and Oct 10–Nov 2.
        /// </summary>
        internal static void SyncRemoveInvalidAttendanceData(DateTime SchoolBeginDate, DateTime SchoolEndDate, String PSDbOdbcConString)
        {
            try
            {
                // A format string with no provider uses the current culture for the month
                // abbreviation, and these strings are spliced straight into the ODBC SQL text.
                string beginStr = string.Format("{0:dd-MMM-yyyy}", SchoolBeginDate);
                string endStr = string.Format("{0:dd-MMM-yyyy}", SchoolEndDate);
                // AddMonths clamps to the last valid day, so an end date of Jan 31 gives Feb 28
                // (or 29). The second query therefore looks one month past the school end.
                string nextMonthEndStr = string.Format("{0:dd-MMM-yyyy}", SchoolEndDate.AddMonths(1));

                // The lower bound is inclusive and the upper bound exclusive, so a student exiting
                // exactly on SchoolEndDate is not picked up by this pass.
                string selectSql = "select ID as student_id,exitdate from students   where exitdate>='" + beginStr + "' and exitdate<'" + endStr + "'";
                using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
                {
                    OdbcCommand comm = new OdbcCommand(selectSql, conn);
                    conn.Open();
                    OdbcDataAdapter adap = new OdbcDataAdapter(comm);
                    DataSet studentDataSet = new DataSet();
                    // All matching rows are loaded before the SQL Server connection opens. The
                    // ODBC connection is nonetheless held open until the loop finishes.
                    adap.Fill(studentDataSet);

                    int studId;
                    DateTime exitdate;
                    using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
                    {
                        cnn.Open();
                        foreach (DataRow dr in studentDataSet.Tables[0].Rows)
                        {
                            // The ID is parsed from its text form, so a non-integer value throws.
                            // The outer catch then rewraps that exception.
                            studId = int.Parse(dr["student_id"].ToString());
                            // Rows with a NULL exitdate cannot satisfy the WHERE comparison, so
                            // the direct cast does not meet DBNull here.
                            exitdate = (DateTime)dr["exitdate"];
                            
                            // Every call in this loop reuses the single connection opened above,
                            // so the calls are made one at a time.
                            ems_removeAtteData_exit(studId, exitdate, cnn);
                        }
                        cnn.Close();
                    }
                    conn.Close();
                }

                //now for students whose entry date is after school began
                selectSql = "select  ID as StudentId,  entrydate, exitdate   from students   where   exitdate>='" + beginStr + "'  and   exitdate<'" + nextMonthEndStr + "'  union  (select StudentId, entrydate,exitdate   from ReEnrollments   where  exitdate>='" + beginStr + "'  and   exitdate<'" + nextMonthEndStr + "')    order by StudentId, Entrydate ";

                // prevId starts at 0, so the first row normally takes the new-student branch. Even
                // a student ID of 0 would make the same call, because beginDate is already
                // SchoolBeginDate at that point.
                int prevId = 0;//keep track of the student id so that we can back track the early entry dates for that student

                using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
                {
                    OdbcCommand comm = new OdbcCommand(selectSql, conn);
                    conn.Open();
                    OdbcDataAdapter adap = new OdbcDataAdapter(comm);
                    DataSet studentDataSet = new DataSet();
                    adap.Fill(studentDataSet);

                    int studId;
                    DateTime entrydate, beginDate;
                    using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
                    {
                        beginDate = SchoolBeginDate;
                        cnn.Open();
                        foreach (DataRow dr in studentDataSet.Tables[0].Rows)
                        {
                            studId = int.Parse(dr["StudentId"].ToString());

                            // Consecutive rows of one student are guaranteed only by the query's
                            // ORDER BY StudentId, Entrydate. Without that ordering, the carried
                            // beginDate would come from another student.
                            if (studId == prevId)
                            {
                                entrydate = (DateTime)dr["entrydate"];
                                // The window runs from the previous stint's exit date to this
                                // stint's entry date, which is the gap between the two enrolments.
                                ems_removeAtteData_entry(studId, beginDate, entrydate, cnn);
                                // Carries this stint's exit forward as the start of the next gap
                                // for the same student.
                                beginDate = (DateTime)dr["exitdate"];
                            }
                            else
                            {
                                //a new student--the beginDate=school start date
                                prevId = studId;
                                // Resetting beginDate is what stops the previous student's last
                                // exit date from leaking into this student's first window. Both
                                // branches otherwise make the same call.
                                beginDate = SchoolBeginDate;
                                entrydate = (DateTime)dr["entrydate"];
                                ems_removeAtteData_entry(studId, beginDate, entrydate, cnn);
                                beginDate = (DateTime)dr["exitdate"];
                            }

                        }
                        cnn.Close();
                    }
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                // Callers receive a plain Exception holding only the original message. The
                // original exception's type is not kept and is not attached as the inner
                // exception.
                throw new Exception(e.Message);
            }
        }
        
        /// <summary>
        /// Runs on the caller's connection, which must already be open. Unlike the later helpers,
        /// this method does not check State.
        /// </summary>
        internal static void ems_removeAtteData_exit(int ps_studentid, DateTime exitdate, SqlConnection tmpCon)
        {
            SqlCommand cmd = new SqlCommand("exec ems_removeAtteData_exit @ps_studentid,@exitdate", tmpCon);

            cmd.Parameters.Add("@ps_studentid", SqlDbType.Int).Value = ps_studentid;
            cmd.Parameters.Add("@exitdate", SqlDbType.DateTime).Value = exitdate;

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Passes the date window straight to the procedure. The caller decides which gap it
        /// covers, as shown in SyncRemoveInvalidAttendanceData.
        /// </summary>
        internal static void ems_removeAtteData_entry(int ps_studentid, DateTime BeginDate, DateTime Enddate,SqlConnection tmpCon)
        {   
            SqlCommand cmd = new SqlCommand("exec ems_removeAtteData_entry @ps_studentid,@BeginDate,@Enddate", tmpCon);

            cmd.Parameters.Add("@ps_studentid", SqlDbType.Int).Value = ps_studentid;
            cmd.Parameters.Add("@BeginDate", SqlDbType.DateTime).Value = BeginDate;
            cmd.Parameters.Add("@Enddate", SqlDbType.DateTime).Value = Enddate;

            cmd.ExecuteNonQuery();
        }
        #endregion

        #region for bench mark
        /// <summary>
        /// Fill opens and closes the closed connection by itself. The explicit Close and the using
        /// block then only release it.
        /// </summary>
        internal static DataSet ems_get_nominal_roll(int school_year, string auth_cd)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("Exec ems_get_nominal_roll @school_year,@auth_cd", cnn);
                adap.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adap.SelectCommand.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;
                DataSet dataSetNomalRoll = new DataSet();
                adap.Fill(dataSetNomalRoll);
                cnn.Close();
                return dataSetNomalRoll;
            }
        }

        /// <summary>
        /// An empty b_date means today. Otherwise the text must be year-month-day separated by '-',
        /// for example "2024-03-15", which becomes 15 March 2024. A null b_date skips the empty
        /// check and throws at Split. Returns the first column of the first row the procedure
        /// yields, as text. If the procedure yields no value, ToString throws.
        /// </summary>
        internal static String AddStudentBenchmark(int student_id, string Kg_LA_Benchmark, string Kg_Math_Benchmark,string b_date)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_add_student_benchmark @student_id,@b_date,@Kg_LA_Benchmark,@Kg_Math_Benchmark", cnn);

                cmd.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                DateTime benchmarkDate;
                if (b_date == "")
                    benchmarkDate = DateTime.Today;
                else
                {
                    // Fewer than three parts throws IndexOutOfRangeException, and an impossible
                    // date such as "2024-02-30" throws ArgumentOutOfRangeException.
                    string[] sDate = b_date.Split('-');
                    benchmarkDate = new DateTime(int.Parse(sDate[0]), int.Parse(sDate[1]), int.Parse(sDate[2]));
                }
                cmd.Parameters.Add("@b_date", SqlDbType.DateTime).Value = benchmarkDate;
                cmd.Parameters.Add("@Kg_LA_Benchmark", SqlDbType.VarChar, 20).Value = Kg_LA_Benchmark;
                cmd.Parameters.Add("@Kg_Math_Benchmark", SqlDbType.VarChar, 20).Value = Kg_Math_Benchmark;

                cnn.Open();
                return cmd.ExecuteScalar().ToString();

            }
        }

        /// <summary>
        /// Uses the same date rule as AddStudentBenchmark, but targets an existing row by bmark_id
        /// and returns nothing.
        /// </summary>
        internal static void UpdateStudentBenchmark(int bmark_id, string Kg_LA_Benchmark, string Kg_Math_Benchmark, string b_date)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_update_student_benchmark @bmark_id,@b_date,@Kg_LA_Benchmark,@Kg_Math_Benchmark", cnn);

                cmd.Parameters.Add("@bmark_id", SqlDbType.Int).Value = bmark_id;
                DateTime benchmarkDate;
                if (b_date == "")
                    benchmarkDate = DateTime.Today;
                else
                {
                    // The parsing here is identical to AddStudentBenchmark, so both methods must
                    // be changed together if the accepted date format changes.
                    string[] sDate = b_date.Split('-');
                    benchmarkDate = new DateTime(int.Parse(sDate[0]), int.Parse(sDate[1]), int.Parse(sDate[2]));
                }
                cmd.Parameters.Add("@b_date", SqlDbType.DateTime).Value = benchmarkDate;
               
                cmd.Parameters.Add("@Kg_LA_Benchmark", SqlDbType.VarChar, 20).Value = Kg_LA_Benchmark;
                cmd.Parameters.Add("@Kg_Math_Benchmark", SqlDbType.VarChar, 20).Value = Kg_Math_Benchmark;

                cnn.Open();
                cmd.ExecuteNonQuery();

            }
        }
       
        /// <summary>
        /// Returns the whole DataSet, so every result set the procedure produces is available to
        /// the caller.
        /// </summary>
        internal static DataSet GetStudentBenchmarks(int student_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("Exec ems_get_student_benchmarks @student_id", cnn);
                adap.SelectCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
                DataSet stuBenDataSet = new DataSet();
                adap.Fill(stuBenDataSet);
                cnn.Close();
                return stuBenDataSet;
            }
        }
        /// <summary>
        /// Deletes a single benchmark row by its id through the procedure.
        /// </summary>
        internal static void DeleteStudentOneKBMark(int bmark_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_del_one_student_benchmark @bmark_id", cnn);
                cmd.Parameters.Add("@bmark_id", SqlDbType.Int).Value = bmark_id;
                
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// All values are passed as typed parameters. auth_cd is declared VarChar(10), which
        /// matches ems_get_nominal_roll.
        /// </summary>
        internal static void Ems_save_nominal_roll(int school_id, int grade_id, int school_year, int NominalRoll, int budget, string auth_cd)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_nominal_roll @school_id,@grade_id,@school_year,@NominalRoll,@budget,@auth_cd", cnn);
                cmd.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
                cmd.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
                cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                cmd.Parameters.Add("@NominalRoll", SqlDbType.Int).Value = NominalRoll;
                cmd.Parameters.Add("@budget", SqlDbType.Int).Value = budget;
                cmd.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Takes school and authority codes as text rather than numeric IDs, unlike
        /// Ems_save_nominal_roll.
        /// </summary>
        internal static void ems_save_nominalroll_to_enrolment_history(string auth_cd, string sch_cd, int school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_nominalroll_to_enrolment_his @auth_cd,@sch_cd,@school_year", cnn);
                cmd.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;
                cmd.Parameters.Add("@sch_cd", SqlDbType.VarChar, 10).Value = sch_cd;
                cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region for synchronizing from PowerSchool
        /// <summary>
        /// Reads every PowerSchool student whose enroll_status is 0 and writes each one's profile
        /// and current-year registration to the database named by EmsDbConnectionStr. Note that
        /// this is not DosDB1ConString. Per-row save failures are collected rather than thrown. The
        /// result is empty when every save succeeds, and otherwise holds one "&lt;br&gt;"-prefixed
        /// line per failed student. Failures while reading, opening or disabling still propagate to
        /// the caller.
        /// </summary>
        internal static string SynchronizeStudentProfileDemographicsFromPS(String PSDbOdbcConStr, string EmsDbConnectionStr, string TopOrgId, string school_year)
        {
            System.Text.StringBuilder exMessages = new System.Text.StringBuilder();

            string synstu_sql = @" select ID,first_name,last_name, middle_name,  schoolid, grade_level ,DOB,home_room ,gender ,student_number 
                    from students    
                    where enroll_status=0 ";

            using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConStr))
            {   //populate data set from PowerSchool
                OdbcCommand comm = new OdbcCommand(synstu_sql, conn);
                conn.Open();
                OdbcDataAdapter adap = new OdbcDataAdapter(comm);
                DataSet studentDataSet = new DataSet();
                adap.Fill(studentDataSet);
                
                string fname, lname,mname, dob;
                int school_id, grade_level, student_id;
                string homeroom, status;
                bool gender;
                string prov_id;
                // Every synchronised row is saved with the same status value.
                status = "A";
                using (SqlConnection cnn = new SqlConnection(EmsDbConnectionStr))
                {   cnn.Open();
                    // Uses the connection-reusing overload on cnn. It must run before the loop so
                    // the loop's saves come after the year-wide update, not before it.
                    disable_ems_student_enroll_status(cnn, school_year, TopOrgId);//disable all in this school year and this top org first
                    foreach (DataRow dr in studentDataSet.Tables[0].Rows)
                    {
                        // The query selects "schoolid", but DataRow column lookup falls back to a
                        // case-insensitive match, so "Schoolid" still resolves.
                        school_id = int.Parse(dr["Schoolid"].ToString());
                        student_id = int.Parse(dr["ID"].ToString());
                        fname = dr["first_name"].ToString();
                        lname = dr["last_name"].ToString();
                        mname = dr["middle_name"].ToString();
                        // These parses sit outside the per-row try. A non-numeric school, ID or
                        // grade value therefore aborts the whole sync instead of being logged.
                        grade_level = int.Parse(dr["grade_level"].ToString());
                        // DBNull converts to an empty string, which becomes an empty dob. The
                        // yyyy-MM-dd form is what Save_ems_student_profile_info_new splits back
                        // into a date.
                        if (dr["DOB"].ToString() != "")
                            dob = string.Format("{0:yyyy-MM-dd}", (DateTime)dr["DOB"]);
                        else
                            dob = "";
                        // Only the text "1" maps to true. Any other value, including NULL, maps to
                        // false.
                        if (dr["gender"].ToString() == "1") gender = true;
                        else gender = false;
                        
                        
                        homeroom = dr["home_room"].ToString();
                        prov_id = dr["student_number"].ToString();
                        // The two saves are kept in one try, so a failed profile save skips the
                        // registration save for that row. The loop then continues with the next
                        // student.
                        try
                        {
                            //save basic profile info, get back student id
                            int ems_student_id = Save_ems_student_profile_info_new(cnn, fname, lname, mname, student_id, dob, gender, prov_id, TopOrgId);
                            //save student profile registration info
                            Save_ems_student_reg_info(cnn, ems_student_id, int.Parse(school_year), school_id, grade_level, homeroom, status, TopOrgId);
                        }
                        catch (Exception ex)
                        {
                            
                            // Each entry carries the exception message, the PowerSchool ID, the
                            // name and the DOB, so a failed row can be traced back to its source
                            // record.
                            exMessages.Append("<br> \r\n" + "Sync ems student basic profile and reg info failed: "+ex.Message+"stu ID: "+ dr["ID"].ToString()+" name: "+lname+", "+fname+" "+ mname+" DOB: "+dob);

                        }
                    }
                    cnn.Close();
                    cnn.Dispose();
                    studentDataSet.Dispose();
                }

            }
            return exMessages.ToString();
        }
        /// <summary>
        /// Runs a parameterless procedure against the default database and ignores any result it
        /// returns.
        /// </summary>
        internal static void ems_sync_student_id_tbl_and_ems()
        {
            String cmdText = "exec ems_sync_student_id_tbl_and_ems ";

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand(cmdText, cnn);
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Dispose();
            }
        }
        #endregion

        #region for CTS maintenance
        /// <summary>
        /// ems_student_id and user_id arrive as text but are bound to Int and BigInt parameters.
        /// Their conversion happens when the command executes, so non-numeric text fails at
        /// ExecuteNonQuery.
        /// </summary>
        internal static void SaveCTS(string ems_student_id, string cts_name, int cts_credits, int cts_grade_level, string user_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_cts_entry @ems_student_id, @cts_name,@cts_credits,@cts_grade_level, @user_id", cnn);

                cmd.Parameters.Add("@ems_student_id", SqlDbType.Int).Value = ems_student_id;
                cmd.Parameters.Add("@cts_name", SqlDbType.VarChar, 50).Value = cts_name;
                cmd.Parameters.Add("@cts_credits", SqlDbType.Int).Value = cts_credits;
                cmd.Parameters.Add("@cts_grade_level", SqlDbType.Int).Value = cts_grade_level;
                cmd.Parameters.Add("@user_id", SqlDbType.BigInt).Value = user_id;

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }
        /// <summary>
        /// Uses the same string-to-integer binding as SaveCTS. Both id and user_id must hold
        /// numeric text.
        /// </summary>
        internal static void DeleteCTS(string id, string user_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_delete_cts_entry @id, @user_id", cnn);

                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.Parameters.Add("@user_id", SqlDbType.BigInt).Value = user_id;

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }
        #endregion
    
        #region old personal info maintenance methods
        /// <summary>
        /// This overload opens its own connection to the default database. The overload below
        /// reuses the caller's connection.
        /// </summary>
        internal static void disable_ems_student_enroll_status(string school_year, string top_org_id)
        {//set all student to InActive, note: only set enroll status for the current academic year, because 
         //  other year may be invalid too.. unless we set them one by one

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {   String cmdText = "update ems_student_registration set enroll_status='I' where school_year=@school_year and top_org_id=@top_org_id";
                SqlCommand cmd = new SqlCommand(cmdText, cnn);
                // school_year and top_org_id are strings bound to Int parameters and converted at
                // execution time.
                cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Dispose();
            }
        }
        /// <summary>
        /// Opens the passed connection only if needed and leaves it open, so
        /// SynchronizeStudentProfileDemographicsFromPS can keep using it for the per-row saves.
        /// </summary>
        internal static void disable_ems_student_enroll_status(SqlConnection tmpCon, string school_year, string top_org_id)
        {//set all student to InActive, note: only set enroll status for the current academic year, because 
         //  other year may be invalid too.. unless we set them one by one
            String cmdText = "update ems_student_registration set enroll_status='I' where school_year=@school_year and top_org_id=@top_org_id";
            SqlCommand cmd = new SqlCommand(cmdText, tmpCon);
            cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            if (tmpCon.State != ConnectionState.Open)
                tmpCon.Open();
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Calls the procedure by name with CommandType.StoredProcedure and returns the integer it
        /// yields. SynchronizeStudentProfileDemographicsFromPS uses that integer as the key for the
        /// registration save. A null DOB throws at Trim. Empty or all-space text sends SQL NULL.
        /// </summary>
        internal static int Save_ems_student_profile_info_new(SqlConnection tmpCon, string F_name, string L_name, string M_name, int ps_student_id, string DOB,
                                                                bool gender,  string prov_stu_number, string top_org_id)
        {
            SqlCommand pCmd = new SqlCommand("ems_save_student_profile_basic_info_new", tmpCon);
            pCmd.CommandType = CommandType.StoredProcedure;
            pCmd.Parameters.Add("@f_name", SqlDbType.VarChar, 50).Value = F_name;
            pCmd.Parameters.Add("@l_name", SqlDbType.VarChar, 50).Value = L_name;
            pCmd.Parameters.Add("@m_initial", SqlDbType.VarChar, 50).Value = M_name;
            if (DOB.Trim().Length == 0) pCmd.Parameters.Add("@DOB", SqlDbType.DateTime).Value = System.Data.SqlTypes.SqlDateTime.Null;
            else
            {
                string[] sDate = DOB.Split('-');
                // Only the first 4 characters of the year part and the first 2 of the day part are
                // used, so any text after the day is ignored. For example, "2010-05-07 00:00:00"
                // splits into "2010", "05" and "07 00:00:00", giving 7 May 2010.
                DateTime dobDate = new DateTime(Int32.Parse(sDate[0].Substring(0, 4)), 
                                            Int32.Parse(sDate[1]), 
                                                Int32.Parse(sDate[2].Substring(0, 2)));

                pCmd.Parameters.Add("@DOB", SqlDbType.DateTime).Value = dobDate;
            }
            pCmd.Parameters.Add("@gender", SqlDbType.Bit).Value = gender;
            pCmd.Parameters.Add("@Prov_ID", SqlDbType.VarChar, 20).Value = prov_stu_number;
            pCmd.Parameters.Add("@ps_student_id", SqlDbType.Int).Value = ps_student_id;
            pCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;

            if (tmpCon.State != ConnectionState.Open)
                tmpCon.Open();

            // ExecuteScalar returns the first column of the first row. A null result or
            // non-integer text throws here, and the caller's per-row catch records the failure.
            return int.Parse(pCmd.ExecuteScalar().ToString());
        }

        /// <summary>
        /// Needs the id returned by Save_ems_student_profile_info_new, so it must be called after
        /// that method for the same student.
        /// </summary>
        internal static void Save_ems_student_reg_info(SqlConnection tmpCon, int student_id, int school_year, int school_id, int grade_id, 
                                String home_room, String enroll_status, string top_org_id)
        {
            SqlCommand pCmd = new SqlCommand("exec ems_save_student_reg_info @student_id, @school_year,@school_id,@grade_id,@home_room,"+
                    "@enroll_status,@top_org_id", tmpCon);
            pCmd.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
            pCmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
            pCmd.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
            pCmd.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
            pCmd.Parameters.Add("@home_room", SqlDbType.VarChar, 20).Value = home_room;
            // enroll_status is a single-character value, as with the year-wide update, which sets
            // the value directly.
            pCmd.Parameters.Add("@enroll_status", SqlDbType.Char, 1).Value = enroll_status;
            pCmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;

            if (tmpCon.State != ConnectionState.Open)
                tmpCon.Open();
            pCmd.ExecuteNonQuery();
        }

        #endregion


        #region for the report schedule.. used for calling all available reports at a scheduled time
        /// <summary>
        /// Writes one monthly attendance figure per organisation name and school year through the
        /// procedure.
        /// </summary>
        internal static void ems_save_att_history_sum(string org_name, int school_year, int mon_no, decimal att_avg)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_att_history_sum @org_name, @school_year,@mon_no,@att_avg", cnn);

                cmd.Parameters.Add("@org_name", SqlDbType.VarChar, 50).Value = org_name;
                cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                cmd.Parameters.Add("@mon_no", SqlDbType.Int).Value = mon_no;
                cmd.Parameters.Add("@att_avg", SqlDbType.Decimal, 4).Value = att_avg;
                
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All values are passed as typed parameters. The procedure interprets the code.
        /// </summary>
        internal static void ems_save_band_reserve_annual_sum(int code, int ps_school_id, int school_year, int num, string auth_cd)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_band_reserve_annual_sum @code, @ps_school_id,@school_year,@num,@auth_cd", cnn);

                cmd.Parameters.Add("@code", SqlDbType.Int).Value = code;
                cmd.Parameters.Add("@ps_school_id", SqlDbType.Int).Value = ps_school_id;
                cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                cmd.Parameters.Add("@num", SqlDbType.Int).Value = num;
                cmd.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Returns only the first result table. If the procedure yields no result set, indexing
        /// Tables[0] throws.
        /// </summary>
        internal static DataTable ems_get_report_schedules_for_today(string todayStr, string conString)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec ems_get_report_schedules_for_today @todayStr", cnn);
                adap.SelectCommand.Parameters.Add("@todayStr", SqlDbType.Char, 10).Value = todayStr;
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Narrows the schedule lookup to a one-character weekday value together with today's
        /// string.
        /// </summary>
        internal static DataTable ems_get_report_schedules_by_weekday(string weekday, string todayStr, string conString)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec ems_get_report_schedules_by_weekday @weekday,@todayStr", cnn);
                adap.SelectCommand.Parameters.Add("@weekday", SqlDbType.Char, 1).Value = weekday;
                adap.SelectCommand.Parameters.Add("@todayStr", SqlDbType.Char, 10).Value = todayStr;
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds.Tables[0];
            }
        }
        

        /// <summary>
        /// Records whether one scheduled delivery succeeded. user_sched_no is text bound to
        /// SmallInt, so it must hold a number in that type's range.
        /// </summary>
        internal static void ems_save_report_delivery_result(string conString, int user_id, int report_id, string user_sched_no, string deliver_date, string deliver_time, bool suc)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlCommand cmd = new SqlCommand("ems_save_report_delivery_result", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
                cmd.Parameters.Add("@report_id", SqlDbType.Int).Value = report_id;
                cmd.Parameters.Add("@user_sched_no", SqlDbType.SmallInt).Value = user_sched_no;
                cmd.Parameters.Add("@deliver_date", SqlDbType.Char, 10).Value = deliver_date;
                cmd.Parameters.Add("@deliver_time", SqlDbType.Char, 8).Value = deliver_time;
                cmd.Parameters.Add("@suc", SqlDbType.Bit).Value = suc;
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// doc_id is text bound to an Int parameter and is converted when the command executes.
        /// </summary>
        internal static void ems_save_rpt_conv_req_result(string conString, string doc_id, string rpt_file_name, bool suc)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlCommand cmd = new SqlCommand("ems_save_rpt_conv_req_result", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@doc_id", SqlDbType.Int).Value = doc_id;
                cmd.Parameters.Add("@rpt_file_name", SqlDbType.VarChar, 50).Value = rpt_file_name;
                cmd.Parameters.Add("@suc", SqlDbType.Bit).Value = suc;
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Follows the same pattern as the daily and weekly lookups, but calls the month-begin
        /// procedure.
        /// </summary>
        internal static DataTable ems_get_report_schedules_for_month_begin(string todayStr, string conString)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec ems_get_report_schedules_for_month_begin @todayStr", cnn);
                adap.SelectCommand.Parameters.Add("@todayStr", SqlDbType.Char, 10).Value = todayStr;
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds.Tables[0];
            }
        }
        /// <summary>
        /// Follows the same pattern as the month-begin lookup, but calls the month-end procedure.
        /// </summary>
        internal static DataTable ems_get_report_schedules_for_month_end(string todayStr, string conString)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec ems_get_report_schedules_for_month_end @todayStr", cnn);
                adap.SelectCommand.Parameters.Add("@todayStr", SqlDbType.Char, 10).Value = todayStr;
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Takes no parameters and returns the first table the procedure yields.
        /// </summary>
        internal static DataTable dossier_get_rpt_conv_req(string conString)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec dossier_get_rpt_conv_req", cnn);
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// user_id, report_id and school_year arrive as text and are converted to Int when the
        /// command runs. Unlike the schedule lookups, this returns the whole DataSet.
        /// </summary>
        internal static DataSet dossier_request_rpt_conv(string conString, string user_id, string report_id, string school_year, string sql_script, string title,
                                        DateTime beginDate, DateTime endDate, string main_title)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec dossier_request_rpt_conv @user_id,@report_id,@school_year,@sql_script,@title,@beginDate,@endDate,@main_title", cnn);
                adap.SelectCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
                adap.SelectCommand.Parameters.Add("@report_id", SqlDbType.Int).Value = report_id;
                adap.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                adap.SelectCommand.Parameters.Add("@sql_script", SqlDbType.VarChar, 1000).Value = sql_script;
                adap.SelectCommand.Parameters.Add("@title", SqlDbType.VarChar, 200).Value = title;
                adap.SelectCommand.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;
                adap.SelectCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
                adap.SelectCommand.Parameters.Add("@main_title", SqlDbType.VarChar,200).Value = main_title;

                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds;
            }
        }


        /// <summary>
        /// Like dossier_request_rpt_conv, but identifies the request by user, report and schedule
        /// number instead of passing the script, titles and dates.
        /// </summary>
        internal static DataSet dossier_request_rpt_conv_from_sche(string conString,string user_id, string report_id,string user_sched_no, string school_year)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec dossier_request_rpt_conv_from_sche @user_id,@report_id,@user_sched_no,@school_year", cnn);
                adap.SelectCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
                adap.SelectCommand.Parameters.Add("@report_id", SqlDbType.Int).Value = report_id;
                adap.SelectCommand.Parameters.Add("@user_sched_no", SqlDbType.SmallInt).Value = user_sched_no;
                adap.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds;
            }
        }

        /// <summary>
        /// Looks up a staff member's details by user_id and returns only the first result table.
        /// </summary>
        internal static DataTable ems_get_staff_email_top_org_id(int user_id, string conString)
        {
            using (SqlConnection cnn = new SqlConnection(conString))
            {
                SqlDataAdapter adap = new SqlDataAdapter("exec ems_get_staff_email_top_org_id @user_id", cnn);
                adap.SelectCommand.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;
                cnn.Open();
                DataSet ds = new DataSet();
                adap.Fill(ds);
                cnn.Close();
                return ds.Tables[0];
            }
        }
        #endregion

    }
}
