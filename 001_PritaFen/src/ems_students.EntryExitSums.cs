/*
 * Moves student data between the SQL Server database named by GlobalConstants.DosDB1ConString and
 * an ODBC source whose connection string each caller passes in. Most methods run one stored
 * procedure or query and return the filled DataSet or its first table. The sync methods instead
 * read rows over ODBC and write them to SQL Server through helper calls.
 * SynchronizeStudentExitEntrySum is the longest flow: it deletes a year's summary rows, inserts
 * exit and entry counts for the first month-end cutoff, and then updates one month column for each
 * later cutoff. No fields are kept, and each method creates and disposes its own connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace PritaFen
{
    partial class ems_students
    {

        #region DataHubInterface

        /// <summary>
        /// Runs ems_get_oneyear_comments_by_reg_id for one registration and staff member and
        /// returns every result set the procedure produces. staff_id arrives as a string but is
        /// bound to an Int parameter, so ADO.NET converts it when Fill runs, and a non-numeric
        /// value fails there.
        /// </summary>
        internal static DataSet GetOneYearOfStudentComments(int student_reg_id, string staff_id)
        {

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                // Fill opens the closed connection itself and closes it again afterwards, which is
                // why no Open call comes before it.
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_oneyear_comments_by_reg_id @student_reg_id,@staff_id", cnn);

                da.SelectCommand.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                da.SelectCommand.Parameters.Add("@staff_id", System.Data.SqlDbType.Int).Value = staff_id;     
                
                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }

        /// <summary>
        /// Passes the registration id to ems_get_student_interventions and returns all of its
        /// result sets unchanged.
        /// </summary>
        internal static DataSet GetStudentInterventions(int student_reg_id)
        {

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_interventions @student_reg_id", cnn);

                da.SelectCommand.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;


                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }

        /// <summary>
        /// Runs the sync procedure for one school year. The year comes in as a string and is
        /// converted to Int only when the command executes, so it must hold digits.
        /// </summary>
        internal static void Sync_special_edu_codes(string school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_sync_special_edu_codes_new @school_year", cnn);
                cmd.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs ems_sync_special_edu_codes with no parameters; no result or row count is read back.
        /// </summary>
        internal static void Sync_special_edu_codes_old()
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_sync_special_edu_codes", cnn);

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Unlike the other readers, this one opens the connection before Fill, so Fill leaves it
        /// open and the using block's dispose closes it.
        /// </summary>
        internal static DataSet GetHighSchoolMarks(int student_id, int top_org_id)
        {

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("exec ems_get_profile_high_school_marks @student_id, @top_org_id", cnn);

                da.SelectCommand.Parameters.Add("@student_id", System.Data.SqlDbType.Int).Value = student_id;
                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;

                cnn.Open();
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
        }

        /// <summary>
        /// Returns whatever result sets ems_get_student_intervention_byid yields for one
        /// intervention id.
        /// </summary>
        internal static DataSet GetStudentInterventionsById(int Intervention_ID)
        {

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_intervention_byid @Intervention_ID", cnn);

                da.SelectCommand.Parameters.Add("@Intervention_ID", System.Data.SqlDbType.Int).Value = Intervention_ID;


                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }

        /// <summary>
        /// Parameterless read of the special education codes from SQL Server, in contrast with
        /// GetAllSpecialEducationPrograms, which reads program names over ODBC.
        /// </summary>
        internal static DataSet GetSpecialEducationCodes()
        {

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_spe_edu_codes", cnn);

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }



        /// <summary>
        /// Passes the student id to ems_get_student_reg_school_years and returns its result sets
        /// unchanged.
        /// </summary>
        internal static DataSet GetStudentRegSchoolYears(int student_id)
        {

            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_reg_school_years @student_id", cnn);

                da.SelectCommand.Parameters.Add("@student_id", System.Data.SqlDbType.Int).Value = student_id;


                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }


        /// <summary>
        /// Runs ems_fetch_PAT_to_stu_profile_new with no parameters; what it copies is decided
        /// inside the procedure.
        /// </summary>
        internal static void RefreshPATToStuProfile()
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_fetch_PAT_to_stu_profile_new", cnn);

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Copies score rows from the ODBC source to Save_STAR_Level_from_ps, one call per row. The
        /// query keeps only test score ids 51 to 54 with a positive numscore, sorted by student. An
        /// exception from any row stops the loop, and later rows are not passed on.
        /// </summary>
        internal static void SynchronizeSTARLevel(string PSConnStr, string top_org_id, string school_year)
        {
            string strSQL = @"select studentid, studenttestid, testscoreid, numscore from studenttestscore 
                  where (testscoreid =51 or testscoreid=52 or testscoreid=53 or testscoreid=54) 
                        and numscore>0 order by studentid";
            string student_id, PM_level, testscore_id;

            using (OdbcConnection conn = new OdbcConnection(PSConnStr))
            {
                OdbcCommand odbCommand = new OdbcCommand(strSQL, conn);
                conn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                // studentid and testscoreid go through int.Parse, so a DBNull (whose ToString is
                // empty) or non-integer value throws FormatException. numscore is passed on as
                // text without conversion.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    student_id = dr["studentid"].ToString();
                    PM_level = dr["numscore"].ToString();
                    testscore_id = dr["testscoreid"].ToString();

                    Save_STAR_Level_from_ps(top_org_id, school_year, int.Parse(student_id), int.Parse(testscore_id), PM_level);
                }
            }

        }


        /// <summary>
        /// Reads the id and name of every gen row whose cat is 'specprog' and returns the first
        /// table of the result.
        /// </summary>
        internal static DataTable GetAllSpecialEducationPrograms(string PSDbOdbcConString)
        {
            string strSQL = @"select ID,name from gen where cat='specprog' ";

            using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
            {
                OdbcCommand odbCommand = new OdbcCommand(strSQL, conn);
                conn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Builds the WHERE clause from whichever of schoolid, grade and prgid are non-blank after
        /// trimming; blank ones add no condition, and a null one throws at Trim. The ODBC provider
        /// binds ? placeholders by position, so each parameter must be added to whereParams in the
        /// same order its ? is appended to strWhere.
        /// </summary>
        internal static DataTable GetStudentListWithSpecialEducationPrograms(string schoolid, string prgid, string grade, string PSDbOdbcConString)
        {
            string strSQL = "", strWhere = "";
            List<OdbcParameter> whereParams = new List<OdbcParameter>();

            if (schoolid.Trim() != "")
            {
                strWhere = " st.schoolid=? ";
                whereParams.Add(new OdbcParameter("schoolid", schoolid.Trim()));
            }
            if (grade.Trim() != "")
            {
                // Each condition after the first is joined with and. With schoolid '12', blank
                // grade and prgid '3', strWhere ends as ' st.schoolid=?  and aa.programid=?' with
                // parameters 12 then 3.
                if (strWhere == "") strWhere = " st.grade_level=?";
                else strWhere = strWhere + " and st.grade_level=?";
                whereParams.Add(new OdbcParameter("grade", grade.Trim()));
            }
            if (prgid.Trim() != "")
            {
                if (strWhere == "") strWhere = " aa.programid=?";
                else strWhere = strWhere + " and aa.programid=?";
                whereParams.Add(new OdbcParameter("prgid", prgid.Trim()));
            }

            // Joins enrollments to program names, students and schools, formats both dates as
            // text, and turns an exit date whose year is 1900 into an empty string.
            strSQL = @"SELECT     aa.programid ,ss.name as program,
                    st.schoolid, sch.name as schoolname,st.grade_level ,
     aa.studentid,last_name || ', ' || first_name || ' ' || nvl(middle_name,'') as student,
      TO_CHAR(aa.enter_date   , 'MON DD, YYYY') as  enter_date, case when extract(year from aa.exit_date) =1900 then '' else  TO_CHAR(aa.exit_date   , 'MON DD, YYYY') end as exit_date   
                     FROM         SPEnrollments aa  join 
                     (select ID,name from gen where cat='specprog' ) ss 
                       on aa.programid=ss.ID 
                     join students st on aa.studentid=st.id
                   join schools sch on st.schoolid=sch.school_number ";

            // Only students with enroll_status 0 are listed. The optional filter text is appended
            // after that condition, and the order by follows in both branches.
            if (strWhere != "") strSQL = strSQL + " where st.enroll_status=0  and " + strWhere + "   "; else  strSQL += " where  st.enroll_status=0 ";
            strSQL += @"
                   order by aa.programid,schoolid,grade_level ";
            using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
            {
                OdbcCommand odbCommand = new OdbcCommand(strSQL, conn);
                odbCommand.Parameters.AddRange(whereParams.ToArray());
                conn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Unfiltered variant with no parameters. Its student join also requires the enrollment's
        /// gradelevel to equal the student's grade_level in students, a condition the filtered
        /// version does not have.
        /// </summary>
        internal static DataTable GetStudentListWithSpecialEducationPrograms(string PSDbOdbcConString)
        {
            string strSQL = "";

           
            strSQL =@"SELECT     aa.programid ,ss.name as program,
                    st.schoolid, sch.name as schoolname,st.grade_level ,
     aa.studentid,last_name || ', ' || first_name || ' ' || nvl(middle_name,'') as student,
      TO_CHAR(aa.enter_date   , 'MON DD, YYYY') as  enter_date, case when extract(year from aa.exit_date) =1900 then '' else  TO_CHAR(aa.exit_date   , 'MON DD, YYYY') end as exit_date   
                     FROM         SPEnrollments aa  join 
                     (select ID,name from gen where cat='specprog' ) ss 
                       on aa.programid=ss.ID 
                     join students st on aa.studentid=st.id  and aa.gradelevel=st.grade_level
                   join schools sch on st.schoolid=sch.school_number where st.enroll_status=0 
                   order by aa.programid,schoolid,grade_level ";        
        
            using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
            {
                OdbcCommand odbCommand = new OdbcCommand(strSQL, conn);
                conn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Uses the same optional schoolid and grade filtering as the program list. It reads
        /// virtualtablesdata rows joined to students and schools, takes delivery format and
        /// comments through ps_customfields.getcf, and takes reason and dates from user-defined
        /// columns.
        /// </summary>
        internal static DataTable GetStudentListWithEducationFormat(string schoolid, string grade, string PSDbOdbcConString)
        {
            string strSQL = "", strWhere = "";
            List<OdbcParameter> whereParams = new List<OdbcParameter>();

            if (schoolid.Trim() != "")
            {
                strWhere = " st.schoolid=? ";
                whereParams.Add(new OdbcParameter("schoolid", schoolid.Trim()));
            }
            if (grade.Trim() != "")
            {
                if (strWhere == "") strWhere = " st.grade_level=?";
                else strWhere = strWhere + " and st.grade_level=?";
                whereParams.Add(new OdbcParameter("grade", grade.Trim()));
            }

            strSQL = @"select ps_customfields.getcf('EducationDelivery',unique_id,'student_delivery_format') as DeliveryFormat,  
 ps_customfields.getcf('EducationDelivery',unique_id,'comments') as Comments,  
   TO_CHAR(user_defined_date, 'MON DD, YYYY') as StartDate,   
    TO_CHAR(user_defined_date2, 'MON DD, YYYY') as EndDate,  
 user_defined_text2 as Reason,
 st.last_name || ', ' || st.first_name || ' ' || nvl(st.middle_name,'') as student, 
 st.grade_level as Grade,  
 st.schoolid as SchoolID,  
 sc.name as SchoolName
from virtualtablesdata vt
 join  
  students st on vt.foreignkey = st.id
 join  
  schools sc on st.schoolid = sc.school_number";
            // The order by text below has no leading space, so it relies on the trailing spaces
            // that both branches leave to stay separate from the WHERE text.
            if (strWhere != "") strSQL = strSQL + " where st.enroll_status=0  and " + strWhere + "   "; else strSQL += " where  st.enroll_status=0 ";
            strSQL += "order by DeliveryFormat, st.schoolid, st.last_name";
            using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
            {
                OdbcCommand odbCommand = new OdbcCommand(strSQL, conn);
                odbCommand.Parameters.AddRange(whereParams.ToArray());
                conn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Builds the same query and filters as the four-argument
        /// GetStudentListWithSpecialEducationPrograms, including the positional parameter order
        /// schoolid, grade, prgid.
        /// </summary>
        internal static DataTable GetStudentListWithSpecialEducation(string schoolid, string prgid, string grade, string PSDbOdbcConString)
        {
            string strSQL = "", strWhere = "";
            List<OdbcParameter> whereParams = new List<OdbcParameter>();

            if (schoolid.Trim() != "")
            {
                strWhere = " st.schoolid=? ";
                whereParams.Add(new OdbcParameter("schoolid", schoolid.Trim()));
            }
            if (grade.Trim() != "")
            {
                if (strWhere == "") strWhere = " st.grade_level=?";
                else strWhere = strWhere + " and st.grade_level=?";
                whereParams.Add(new OdbcParameter("grade", grade.Trim()));
            }
            if (prgid.Trim() != "")
            {
                if (strWhere == "") strWhere = " aa.programid=?";
                else strWhere = strWhere + " and aa.programid=?";
                whereParams.Add(new OdbcParameter("prgid", prgid.Trim()));
            }

            strSQL = @"SELECT     aa.programid ,ss.name as program,
                    st.schoolid, sch.name as schoolname,st.grade_level ,
     aa.studentid,last_name || ', ' || first_name || ' ' || nvl(middle_name,'') as student,
      TO_CHAR(aa.enter_date   , 'MON DD, YYYY') as  enter_date, case when extract(year from aa.exit_date) =1900 then '' else  TO_CHAR(aa.exit_date   , 'MON DD, YYYY') end as exit_date   
                     FROM         SPEnrollments aa  join 
                     (select ID,name from gen where cat='specprog' ) ss 
                       on aa.programid=ss.ID 
                     join students st on aa.studentid=st.id
                   join schools sch on st.schoolid=sch.school_number ";

            if (strWhere != "") strSQL = strSQL + " where st.enroll_status=0  and " + strWhere + "   "; else strSQL += " where  st.enroll_status=0 ";
            strSQL += @"
                   order by aa.programid,schoolid,grade_level ";
            using (OdbcConnection conn = new OdbcConnection(PSDbOdbcConString))
            {
                OdbcCommand odbCommand = new OdbcCommand(strSQL, conn);
                odbCommand.Parameters.AddRange(whereParams.ToArray());
                conn.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                DataSet ds = new DataSet();
                da.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Rebuilds the exit and entry summary rows for one top_org_id and school year. It derives
        /// how many month-end cutoffs have passed from today's month, then deletes the year's rows.
        /// For exits and then for entries, it queries the ODBC source once per cutoff. The first
        /// cutoff's counts are inserted through ems_save_student_exit_entry_sum, and each later
        /// cutoff's counts update that month's column through update_student_exit_entry_sum_number.
        /// </summary>
        internal static void SynchronizeStudentExitEntrySum(string PSConStr, string top_org_id, int school_year)
        {
            // Index of the February entry in arrMonthDay, whose fixed 28 is replaced below by the
            // real day count.
            const int FEBCOL = 5;
            // arrMonthID lists ten months from September to June, while arrMonthDay holds
            // month-end prefixes for only nine, September to May. The same index i means the same
            // month in both arrays.
            int[] arrMonthID = new int[]{9,10,11,12,1,2,3,4,5,6};
            string[] arrMonthDay = new string[]{"30-Sep-","31-Oct-","30-Nov-","31-Dec-","31-Jan-","28-Feb-","31-Mar-","30-Apr-","31-May-"};
            // maxMonthCol is the number of cutoffs processed. The loop sets it to the current
            // month's index, so in January the index is 4 and the cutoffs September to December
            // are used. July and August are not in the list and keep 9, and June also gives 9.
            // September gives 0, so neither query loop runs and nothing is written after the
            // delete.
            int maxMonthCol = 9;
            int currentMonthID = DateTime.Today.Month;
            int i = 0;

            for (i = 0; i < arrMonthID.Length; i++)
                if (arrMonthID[i] == currentMonthID)
                {
                    maxMonthCol = i;
                    break;
                }

            // Completes each used prefix with a year: September to December take school_year, and
            // January to May take school_year + 1. Only the first maxMonthCol entries are
            // completed, and those are the only ones the query loops read.
            for (i = 0; i < arrMonthDay.Length && i < maxMonthCol; i++)
            {
                if (i < 4) arrMonthDay[i] = arrMonthDay[i] + school_year.ToString();
                else if (i == FEBCOL)
                {
                    // For February of school_year + 1 in a leap year DaysInMonth returns 29, so
                    // the cutoff becomes that February's actual last day instead of the fixed 28.
                    int feb_days=DateTime.DaysInMonth(school_year+1, 2);
                    arrMonthDay[i] = feb_days.ToString()+"-Feb-"+(school_year + 1).ToString();
                }
                else arrMonthDay[i] = arrMonthDay[i] + (school_year + 1).ToString();

            }




            // The exit query is split around the cutoff: strSQL ends inside an opening quote and
            // strSQL3 starts with the closing quote, so the completed arrMonthDay text sits
            // between them as a date literal. It counts exits with a non-null exitcode after the
            // cutoff per school, grade and code, excluding school id 999999. The left join to
            // gen's 'exitcodes' keeps codes that have no name.
            string strSQL = @"select schoolid,name as schoolname, grade_level, bb.exitcode, aa.exittype,num  from (
  select schoolid, grade_level, exitcode, count(schoolid) as num
  from ps_enrollment_reg where exitcode is not null and  exitdate >'";
            string strSQL3 = @"' and schoolid <> 999999  group by schoolid, grade_level, exitcode
) bb 
 left outer join 
 (select name as exitcode, valuet as exittype from gen 
  where   cat='exitcodes'
) aa 
 on bb.exitcode=aa.exitcode 
 join schools schools on bb.schoolid=schools.school_number 
 order by schoolid,grade_level ";



            string school_name, grade_name, exit_code, exit_codeName, type;
            int school_id, grade_id, exit_number;
            DataRow dr;

            //first clear this year old data
            ems_del_student_exit_entry_sum(top_org_id, school_year.ToString());

            //exit
            type = "X";
            // One connection object serves every pass. It is opened at the top of each pass and
            // closed at the bottom, because Open on a connection that is already open throws.
            using (OdbcConnection conn = new OdbcConnection(PSConStr))
            {

                // Passes run in cutoff order, and the first cutoff is the earliest. Its groups
                // therefore include every school, grade and code combination a later, narrower
                // cutoff can return, which is what gives the later updates rows to change.
                for (i = 0; i < maxMonthCol; i++)
                {


                    OdbcCommand odbCommand = new OdbcCommand(strSQL + arrMonthDay[i] + strSQL3, conn);

                    conn.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    foreach (object drItem in ds.Tables[0].Rows)
                    {
                        dr = (DataRow)drItem;
                        school_id = int.Parse(dr["schoolid"].ToString());
                        grade_id = int.Parse(dr["grade_level"].ToString());
                        school_name = dr["schoolname"].ToString();
                        exit_code = dr["exitcode"].ToString();
                        // A code missing from gen comes back with a null exittype, whose ToString
                        // is empty, so it is stored under the name "Other".
                        if (dr["exittype"].ToString() != "") exit_codeName = dr["exittype"].ToString();
                        else exit_codeName = "Other";
                        // int.Parse on schoolid, grade_level and num expects integer text; a null
                        // in any of them throws FormatException.
                        exit_number = int.Parse(dr["num"].ToString());
                        grade_name = translate_grade(int.Parse(dr["grade_level"].ToString()));

                        if (i == 0) //add new record, every thing is zero for all columns
                        {
                            ems_save_student_exit_entry_sum(school_id, grade_id, type, school_name, grade_name, exit_code, exit_codeName, exit_number, school_year, top_org_id);
                        }
                        else // has to update the record
                        {
                            // Later cutoffs overwrite the column for arrMonthID[i]. For i = 1 that
                            // is month 10, so the column number10 receives the count of exits
                            // after the October cutoff.
                            update_student_exit_entry_sum_number(arrMonthID[i], exit_number, top_org_id, school_id, grade_id, school_year, "X", exit_code);
                        }
                    }
                    conn.Close();
                }
            }//end exit



            // The entry query uses the same split-literal pattern but has no null check on the
            // code. It takes the code name from gen's value column under cat 'entrycodes' and
            // returns columns in a different order, so rows are read by column name below.
            strSQL = @" select schoolid,grade_level,
  aa.entrycode , entrytype, num, name as schoolname 
  from  
  (
  select schoolid,grade_level,
  entrycode , count(schoolid) as num
  from ps_enrollment_reg where entrydate >'";
            strSQL3 = @"' and schoolid <> 999999  group by schoolid,grade_level,
  entrycode ) aa 
 left outer join 
 (select name as entrycode, value as entrytype from gen 
  where   cat='entrycodes'
) bb 
 on aa.entrycode=bb.entrycode 
 join schools schools on aa.schoolid=schools.school_number 
 order by aa.schoolid,aa.grade_level ";

            //entry

            type = "E";


            // Same per-pass open and close as the exit loop, on a new connection.
            using (OdbcConnection conn = new OdbcConnection(PSConStr))
            {

                for (i = 0; i < maxMonthCol; i++)
                {

                    OdbcCommand odbCommand = new OdbcCommand(strSQL + arrMonthDay[i] + strSQL3, conn);

                    conn.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(odbCommand);
                    DataSet ds = new DataSet();
                    da.Fill(ds);

                    foreach (object drItem in ds.Tables[0].Rows)
                    {
                        dr = (DataRow)drItem;
                        school_id = int.Parse(dr["schoolid"].ToString());
                        grade_id = int.Parse(dr["grade_level"].ToString());
                        school_name = dr["schoolname"].ToString();
                        // Entry rows reuse the exit_code and exit_codeName variables. The type
                        // "E", passed here and in the update, keeps them apart from the exit rows
                        // of the same school and grade.
                        exit_code = dr["entrycode"].ToString();
                        if (dr["entrytype"].ToString() != "") exit_codeName = dr["entrytype"].ToString();
                        else exit_codeName = "Other";
                        exit_number = int.Parse(dr["num"].ToString());
                        grade_name = translate_grade(int.Parse(dr["grade_level"].ToString()));

                        // As with exits, the first cutoff inserts rows and each later cutoff
                        // updates the column for its month.
                        if (i == 0) ems_save_student_exit_entry_sum(school_id, grade_id, type, school_name, grade_name, exit_code, exit_codeName, exit_number, school_year, top_org_id);
                        else
                        {
                            update_student_exit_entry_sum_number(arrMonthID[i], exit_number, top_org_id, school_id, grade_id, school_year, "E", exit_code);
                        }
                    }
                    conn.Close();
                }//end entry
            }
        }
     
        /// <summary>
        /// Writes one month's count into a column whose name is built from month_id, so 3 gives
        /// number3. The row is matched on organisation, school, grade, year, type and code; a key
        /// with no existing row updates nothing and raises no error. top_org_id is a string bound
        /// as Int and must be numeric.
        /// </summary>
        private static void update_student_exit_entry_sum_number(int month_id, int number, string top_org_id, int school_id, int grade_id, int school_year, string type, string code)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("update tbl_student_exit_entry_sum set number" + month_id.ToString() + "=@number" +
                    " where top_org_id=@top_org_id and school_id=@school_id and grade_id=@grade_id" +
                    " and school_year=@school_year and type=@type and code=@code", cnn);
                cmd.Parameters.Add("@number", System.Data.SqlDbType.Int).Value = number;
                cmd.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                cmd.Parameters.Add("@school_id", System.Data.SqlDbType.Int).Value = school_id;
                cmd.Parameters.Add("@grade_id", System.Data.SqlDbType.Int).Value = grade_id;
                cmd.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                cmd.Parameters.Add("@type", System.Data.SqlDbType.Char, 1).Value = type;
                cmd.Parameters.Add("@code", System.Data.SqlDbType.VarChar, 10).Value = code;
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every summary row of the organisation and year for both types. The sync calls it
        /// first so each run starts with no rows for that year.
        /// </summary>
        internal static void ems_del_student_exit_entry_sum(string top_org_id, string school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("delete from tbl_student_exit_entry_sum where top_org_id=@top_org_id" +
                    " and school_year=@school_year", cnn);
                cmd.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                cmd.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }


      

    
        /// <summary>
        /// Saves one summary row through the stored procedure. SqlClient sends at most the declared
        /// size of each VarChar parameter, so school_name is limited to 100 characters, grade_name
        /// to 20, code to 10 and codeName to 50.
        /// </summary>
        internal static void ems_save_student_exit_entry_sum(int school_id, int grade_id, string type, string school_name, string grade_name, string code, string codeName,
            int number, int school_year, string top_org_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_student_exit_entry_sum @school_id,@grade_id,@type,@school_name,@grade_name,@code,@codeName,@number,@school_year,@top_org_id", cnn);
                cmd.Parameters.Add("@school_id", System.Data.SqlDbType.Int).Value = school_id;
                cmd.Parameters.Add("@grade_id", System.Data.SqlDbType.Int).Value = grade_id;
                cmd.Parameters.Add("@type", System.Data.SqlDbType.Char, 1).Value = type;
                cmd.Parameters.Add("@school_name", System.Data.SqlDbType.VarChar, 100).Value = school_name;
                cmd.Parameters.Add("@grade_name", System.Data.SqlDbType.VarChar, 20).Value = grade_name;
                cmd.Parameters.Add("@code", System.Data.SqlDbType.VarChar, 10).Value = code;
                cmd.Parameters.Add("@codeName", System.Data.SqlDbType.VarChar, 50).Value = codeName;
                cmd.Parameters.Add("@number", System.Data.SqlDbType.Int).Value = number;

                cmd.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                cmd.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;

                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first result table of ems_get_student_exit_sum. school_list is one string of
        /// up to 200 characters passed to the procedure as is. If the procedure returns no result
        /// set, Tables[0] throws.
        /// </summary>
        internal static DataTable ems_get_student_exit_sum(string top_org_id, string school_list, int school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_exit_sum @top_org_id,@school_list,@school_year", cnn);

                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds.Tables[0];
            }
        }


        /// <summary>
        /// The _new2 readers take school_list, school_year and top_org_id in that order, while the
        /// other readers start with top_org_id. Callers moving between them must reorder their
        /// arguments.
        /// </summary>
        internal static DataTable ems_get_student_exit_sum_new2(string school_list, int school_year, string top_org_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_exit_sum_new2 @school_list,@school_year,@top_org_id", cnn);

                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// The monthly variant returns the whole DataSet, so every result set of the procedure
        /// reaches the caller.
        /// </summary>
        internal static DataSet ems_get_student_exit_sum_monthly(string top_org_id, string school_list, int school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_exit_sum_monthly @top_org_id,@school_list,@school_year", cnn);

                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }

        /// <summary>
        /// Takes arguments in the same order as the other _new2 readers and returns all result
        /// sets.
        /// </summary>
        internal static DataSet ems_get_student_exit_sum_monthly_new2(string school_list, int school_year, string top_org_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_exit_sum_monthly_new2 @school_list,@school_year,@top_org_id", cnn);

                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }


        /// <summary>
        /// Entry counterpart of ems_get_student_exit_sum, with the same parameters and the same
        /// first-table result.
        /// </summary>
        internal static DataTable ems_get_student_entry_sum(string top_org_id, string school_list, int school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_entry_sum @top_org_id,@school_list,@school_year", cnn);

                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds.Tables[0];
            }
        }


        /// <summary>
        /// Entry counterpart of ems_get_student_exit_sum_new2, with the same argument order.
        /// </summary>
        internal static DataTable ems_get_student_entry_sum_new2(string school_list, int school_year, string top_org_id)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_entry_sum_new2 @school_list,@school_year,@top_org_id", cnn);

                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds.Tables[0];
            }
        }


        /// <summary>
        /// Adds a month number to the entry summary parameters; how the procedure reads that number
        /// is decided inside it.
        /// </summary>
        internal static DataTable ems_get_student_entry_sum_month(string top_org_id, string school_list, int school_year, int month)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_entry_sum_month @top_org_id,@school_list,@school_year, @month", cnn);

                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                da.SelectCommand.Parameters.Add("@month", System.Data.SqlDbType.Int).Value = month;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Exit counterpart of ems_get_student_entry_sum_month, with the same four parameters.
        /// </summary>
        internal static DataTable ems_get_student_exit_sum_month(string top_org_id, string school_list, int school_year, int month)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_exit_sum_month @top_org_id,@school_list,@school_year, @month", cnn);

                da.SelectCommand.Parameters.Add("@top_org_id", System.Data.SqlDbType.Int).Value = top_org_id;
                da.SelectCommand.Parameters.Add("@school_list", System.Data.SqlDbType.VarChar, 200).Value = school_list;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;
                da.SelectCommand.Parameters.Add("@month", System.Data.SqlDbType.Int).Value = month;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// The only reader here keyed by a single school_id instead of an organisation and a school
        /// list; it returns all result sets.
        /// </summary>
        internal static DataSet ems_get_student_entry_sum_monthly(int school_id, int school_year)
        {
            using (SqlConnection cnn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter da = new SqlDataAdapter("Exec ems_get_student_entry_sum_monthly @school_id,@school_year", cnn);

                da.SelectCommand.Parameters.Add("@school_id", System.Data.SqlDbType.Int).Value = school_id;
                da.SelectCommand.Parameters.Add("@school_year", System.Data.SqlDbType.Int).Value = school_year;

                DataSet ds = new DataSet();
                da.Fill(ds);

                cnn.Close();
                return ds;
            }
        }

        #endregion


        

    }
}
