/*
 * Reads and writes student reading marks, course enrolments, staff records and attendance by
 * running stored procedures on SQL Server, and pulls the enrolment, staff and attendance data from
 * an ODBC source first. The mark, course and achievement methods each open their own SqlConnection
 * from GlobalConstants.DosDB1ConString and either return DataSets or DataTables or run a single
 * non-query. The sync routines fill a DataSet over ODBC and then write the rows one at a time. The
 * enrolment and staff syncs share one open SqlConnection across the per-row helpers, and those
 * helpers reopen it only if it is closed. Per-row failures in the syncs are gathered into a
 * returned string instead of being thrown, so an empty result means no row failed.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace PritaFen
{
    partial class ems_students
    {
        /// <summary>
        /// Saves one term's comprehension and fluency reading marks for a registration by running
        /// the stored procedure of the same name. Any string argument equal to "" becomes a null
        /// Value, so callers pass "" for a mark that was not entered, and every other string is
        /// sent as given.
        /// </summary>
        internal static void ems_save_LA_reading_marks_jhs_new(int student_reg_id, short term_no,string compreh_score, string fluency_score, string compreh_form, string fluency_form, string compreh_form_n, string fluency_form_n)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("ems_save_LA_reading_marks_jhs_new", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                cmd.Parameters.Add("@term_no", SqlDbType.SmallInt).Value = term_no;

                // SqlClient treats a parameter whose Value is null as not supplied, so the
                // procedure's own handling of that argument applies. The four score and form
                // strings are bound to Int parameters and converted only when the command runs:
                // "12" works, while "abc" makes ExecuteNonQuery throw.
                cmd.Parameters.Add("@compreh_score", SqlDbType.Int).Value = compreh_score == ""?null:compreh_score;
                cmd.Parameters.Add("@fluency_score", SqlDbType.Int).Value = fluency_score == ""?null:fluency_score;
                cmd.Parameters.Add("@compreh_form", SqlDbType.Int).Value = compreh_form == ""?null:compreh_form;
                cmd.Parameters.Add("@fluency_form", SqlDbType.Int).Value = fluency_form ==""?null:fluency_form;
                // These two values are VarChar(10), so SqlClient sends at most the first 10
                // characters of a longer string.
                cmd.Parameters.Add("@compreh_form_n", SqlDbType.VarChar, 10).Value = compreh_form_n == ""?null:compreh_form_n;
                cmd.Parameters.Add("@fluency_form_n", SqlDbType.VarChar, 10).Value = fluency_form_n==""?null:fluency_form_n;

                
                // The connection opens only after every parameter is set. The using block closes
                // it on exit, including when execution throws.
                cn.Open();
                cmd.ExecuteNonQuery();
            }
           
        }

        /// <summary>
        /// Stores a free-text comment for a registration. The command is a text batch whose named
        /// placeholders SqlClient binds by name to the parameters added below, so their names must
        /// match the placeholders exactly.
        /// </summary>
        internal static void ems_save_LA_reading_marks_16_comments(int student_reg_id, string comments)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_save_LA_reading_marks_16_comments @student_reg_id,@comments", cn);

                cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;

                // The Text size is taken from comments.Length, so comments must not be null. An
                // empty string gives size 0.
                cmd.Parameters.Add("@comments", SqlDbType.Text, comments.Length).Value = comments;
                cn.Open();
                cmd.ExecuteNonQuery();
            }
           
        }

        /// <summary>
        /// Fetches the _16 reading-mark record for a registration and returns only the first result
        /// set.
        /// </summary>
        internal static DataTable ems_get_LA_reading_marks_16_reg_id(int student_reg_id)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_LA_reading_marks_16_reg_id @student_reg_id", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;

                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);
                cn.Close();
                // The DataTable is disconnected, so it stays usable after the connection closes.
                // If the procedure returns no result set, Tables[0] throws instead of yielding an
                // empty table.
                return ds.Tables[0];
            };
        }

        /// <summary>
        /// Returns every result set from ems_get_cts_courses for a student and top_org_id, so
        /// callers choose tables by index.
        /// </summary>
        internal static DataSet ems_get_cts_courses(int student_id, int top_org_id)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_cts_courses @ems_student_id, @top_org_id", cn);
                ad.SelectCommand.Parameters.Add("@ems_student_id", SqlDbType.Int).Value = student_id;
                ad.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;

                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);

                return ds;
            }
        }

        /// <summary>
        /// top_org_id arrives as a string and is bound to an Int parameter, so it must hold an
        /// integer by the time Fill runs. The whole DataSet is returned.
        /// </summary>
        internal static DataSet ems_get_LA_reading_marks_16_dtl_reg_id(int student_reg_id, string top_org_id)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_LA_reading_marks_16_dtl_reg_id @student_reg_id, @top_org_id", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                ad.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);

                return ds;
            }
        }

        /// <summary>
        /// This is the two-argument overload of the _jhs lookup. Like the _16 lookup above, it
        /// converts the string top_org_id to Int when Fill executes.
        /// </summary>
        internal static DataSet ems_get_LA_reading_marks_jhs_reg_id(int student_reg_id, string top_org_id)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_LA_reading_marks_jhs_reg_id @student_reg_id, @top_org_id", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                ad.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);
                return ds;
            }
        }

        internal static DataSet ems_get_LA_reading_marks_jhs_reg_id(int student_reg_id)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_LA_reading_marks_jhs_reg_id @student_reg_id", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// Returns the first table from the _16 term lookup for one registration and term number.
        /// term_no is sent as SmallInt.
        /// </summary>
        internal static DataTable ems_get_LA_reading_marks_16_dtl_term(int student_reg_id,short term_no)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_LA_reading_marks_16_dtl_term @student_reg_id,@term_no", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                ad.SelectCommand.Parameters.Add("@term_no", SqlDbType.SmallInt).Value = term_no;

                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// This is the _jhs counterpart of the term lookup above. It throws at Tables[0] if the
        /// procedure yields no result set.
        /// </summary>
        internal static DataTable ems_get_LA_reading_marks_jhs_term(int student_reg_id, short term_no)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_LA_reading_marks_jhs_term @student_reg_id,@term_no", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                
                ad.SelectCommand.Parameters.Add("@term_no", SqlDbType.SmallInt).Value = term_no;

                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);

                return ds.Tables[0];
            }
        }

        #region Student Services
        /// <summary>
        /// Runs ems_get_student_achv_sum for a registration and returns all of its result sets.
        /// </summary>
        internal static DataSet ems_get_student_achv_sum_desc(int student_reg_id)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlDataAdapter ad = new SqlDataAdapter("exec ems_get_student_achv_sum @student_reg_id", cn);
                ad.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
               
                cn.Open();
                DataSet ds = new DataSet();
                ad.Fill(ds);
                return ds;
            };

        }

        /// <summary>
        /// Deletes reading marks keyed by registration and test date. The value is sent as
        /// DateTime, so any time part of test_date goes to the procedure unchanged.
        /// </summary>
        internal static void ems_del_LA_reading_marks(int student_reg_id,DateTime test_date)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_del_LA_reading_marks @student_reg_id,@test_date",cn);

                cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                cmd.Parameters.Add("@test_date", SqlDbType.DateTime).Value = test_date;

                cn.Open();
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Deletes a registration's _16 reading marks for one term.
        /// </summary>
        internal static void ems_del_LA_reading_marks_16(int student_reg_id, short term_no)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_del_LA_reading_marks_16 @student_reg_id,@term_no", cn);

                cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                cmd.Parameters.Add("@term_no", SqlDbType.SmallInt).Value = term_no;

                cn.Open();
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Deletes a registration's _jhs marks for one term, matching the key used by the _jhs save
        /// at the top.
        /// </summary>
        internal static void ems_del_LA_reading_marks_jhs(int student_reg_id, short term_no)
        {
            using (SqlConnection cn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand cmd = new SqlCommand("exec ems_del_LA_reading_marks_jhs @student_reg_id,@term_no", cn);

                cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                cmd.Parameters.Add("@term_no", SqlDbType.SmallInt).Value = term_no;

                cn.Open();
                cmd.ExecuteNonQuery();
            }

        }
        #endregion
        #region PS Integration
        /// <summary>
        /// Rebuilds course enrolments for one top_org_id and school year from the ODBC source in a
        /// fixed order: the flag procedure runs, then every math row is saved, then every language
        /// row, and last ems_crs_enrl_delete_with_flag runs on the same SqlConnection. A failed
        /// save adds its message and a CRLF to the result and the loop moves on. The method returns
        /// that text, which is empty when every save succeeded.
        /// </summary>
        internal static string SynchronizeStudentEnrolmentDetails(string PSOdbcConStr, string EmsDBConStr, string top_org_id, string school_year)
        {
            StringBuilder sb = new StringBuilder();
            int yearValue;
            // The year is parsed to an int before it is concatenated into the query text, so only
            // a number reaches the SQL. "abc" throws ArgumentException before any connection
            // opens.
            if (!int.TryParse(school_year, out yearValue))
                throw new ArgumentException("Invalid school year.", "school_year");
            // Takes enrolments from cc joined to courses whose upper-cased name contains MATH,
            // tagged 'M'. They are limited to the year-long term (isyearrec=1) whose range holds
            // the fourth of December of that year: for yearValue Y the literal is '04-Dec-Y'.
            // rownum=1 keeps the subquery to one ID, so the equality compares against a single
            // value.
            string queryString = @" select studentid,a.course_number,sectionid,a.section_number,dateenrolled,dateleft,a.schoolid,a.termid
                                      ,teacherid ,'M' as course_type," + yearValue + @"
                                      as school_year
                                      from cc a join courses b on a.course_number =b.course_number
                                       and instr( UPPER(course_name),'MATH',1)>0
                                      where termid=(
                                      select  ID from terms where isyearrec=1  and '04-Dec-" + yearValue + "' >=firstday and '04-Dec-" + yearValue + "'<lastday  and rownum=1) ";


            using (OdbcConnection cn = new OdbcConnection(PSOdbcConStr))
            {
                try
                {
                    OdbcCommand cmd = new OdbcCommand(queryString, cn);
                    cn.Open();
                    OdbcDataAdapter ad = new OdbcDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    ad.Fill(ds);
                    string studentid, course_number, sectionid, section_number, schoolid, termid, teacherid,crs_type; 
                    DateTime dateenrolled, dateleft;
                    SqlConnection emsCon = new SqlConnection(EmsDBConStr);
                    emsCon.Open();
                    // This runs once, before any save in either pass, on the shared emsCon with
                    // the same top_org_id and school_year as every later call.
                    ems_crs_enrl_set_deleted_flag(emsCon, top_org_id,school_year);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            studentid = dr["studentid"].ToString();
                            course_number = dr["course_number"].ToString();
                            sectionid = dr["sectionid"].ToString();
                            section_number = dr["section_number"].ToString();
                            // Each cast throws InvalidCastException when a date column holds
                            // DBNull. That happens outside the per-row try, so it ends the whole
                            // method instead of being collected.
                            dateenrolled = (DateTime)dr["dateenrolled"];
                            dateleft = (DateTime)dr["dateleft"];
                            schoolid = dr["schoolid"].ToString();
                            termid = dr["termid"].ToString();
                            teacherid = dr["teacherid"].ToString();
                            crs_type = dr["course_type"].ToString();
                            // Only the save is guarded. A failure adds its message to the result
                            // and the loop continues with the next row.
                            try
                            {
                                ems_crs_enrl_save(emsCon,top_org_id,studentid,course_number,sectionid,section_number,dateenrolled,dateleft,schoolid,termid,teacherid,crs_type,school_year);
                            }
                            catch (Exception ex)
                            {
                                sb.Append(ex.Message  + "\r\n");
                            }

                        }
                    }
                    // These objects are released before the second query, but the ODBC connection
                    // stays open for reuse.
                    ds.Dispose();
                    ad.Dispose();
                    cmd.Dispose();

                    /*-- languange courses -------*/
                    queryString = @" select studentid,a.course_number,sectionid,a.section_number,dateenrolled,dateleft,a.schoolid,a.termid
                                      ,teacherid ,'L' as course_type," + yearValue + @"
                                      as school_year
                                      from cc a join courses b on a.course_number =b.course_number
                                       and instr( UPPER(course_name),'LANG',1)>0
                                      where termid=(
                                      select  ID from terms where isyearrec=1  and '04-Dec-" + yearValue + "' >=firstday and '04-Dec-" + yearValue + "'<lastday  and rownum=1) ";

                    // This query differs from the first only in matching course names that contain
                    // LANG and tagging rows 'L'. The connection is reopened only if it is no
                    // longer open.
                    cmd = new OdbcCommand(queryString, cn);
                    if(cn.State !=ConnectionState.Open) cn.Open();
                    ad = new OdbcDataAdapter(cmd);
                    ds = new DataSet();
                    ad.Fill(ds);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            studentid = dr["studentid"].ToString();
                            course_number = dr["course_number"].ToString();
                            sectionid = dr["sectionid"].ToString();
                            section_number = dr["section_number"].ToString();
                            dateenrolled = (DateTime)dr["dateenrolled"];
                            dateleft = (DateTime)dr["dateleft"];
                            schoolid = dr["schoolid"].ToString();
                            termid = dr["termid"].ToString();
                            teacherid = dr["teacherid"].ToString();
                            crs_type = dr["course_type"].ToString();
                            try
                            {
                                // Both passes call the same save, so a course whose name contains
                                // both MATH and LANG is saved twice, once with each course type.
                                ems_crs_enrl_save(emsCon, top_org_id, studentid, course_number, sectionid, section_number, dateenrolled, dateleft, schoolid, termid, teacherid, crs_type,school_year);
                            }
                            catch (Exception ex)
                            {
                                sb.Append(ex.Message + "\r\n");
                            }

                        }
                    }
                    //--delete old info---//
                    ems_crs_enrl_delete_with_flag(emsCon,top_org_id,school_year);
                    // The delete-with-flag call just above runs only after both passes, so it
                    // follows every save made in this run.
                    emsCon.Close();
                    emsCon.Dispose();
                    cn.Close();
                    cn.Dispose();
                    ds.Dispose();
                    ad.Dispose();
                    cmd.Dispose();
                    
                    // The result holds one CRLF-terminated message per failed row from both
                    // passes.
                    return sb.ToString();
                }//end try
                finally 
                {
                    if (cn != null) cn.Dispose(); 
                }
            }//end using
        }


        /// <summary>
        /// Reads TEACHERS rows with status=1 and passes each one to ems_ps_staff_sync on one shared
        /// SqlConnection. The result holds a line "last, first middle: id" for each teacher whose
        /// sync returned false, plus the message of any exception, each ending in CRLF. An empty
        /// string means every row returned true.
        /// </summary>
        internal static string SynchronizePSStaffData(string PSOdbcConStr, string EmsDBConStr, string top_org_id)
        {
            StringBuilder sb = new StringBuilder();
            string queryString = @"SELECT DCID,ID as staff_id,TEACHERNUMBER,FIRST_NAME,MIDDLE_NAME,LAST_NAME
                                  ,SCHOOLID,STATUS,TITLE,HOMEROOM,EMAIL_ADDR,SSN,HOME_PHONE,SCHOOL_PHONE
                                  ,STREET,CITY,STATE,ZIP
                                   FROM TEACHERS where status=1";


            using (OdbcConnection cn = new OdbcConnection(PSOdbcConStr))
            {
                OdbcCommand cmd = new OdbcCommand(queryString, cn);
                cn.Open();
                OdbcDataAdapter ad = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ad.Fill(ds);
                string staff_id,fname,lname,mname;
                SqlConnection emsCon = new SqlConnection(EmsDBConStr);
                emsCon.Open();
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // staff_id comes from the ID column through its alias. Of the selected
                        // columns, only this one and the three name columns are read.
                        staff_id = dr["staff_id"].ToString();
                        fname = dr["FIRST_NAME"].ToString();
                        lname = dr["LAST_NAME"].ToString();
                        mname = dr["MIDDLE_NAME"].ToString();

                        try
                        {
                            // A false return is not an error here: it adds the teacher to the
                            // result, and the loop goes on either way.
                            if (!ems_ps_staff_sync(emsCon,top_org_id,lname,fname,mname,staff_id))
                            {
                                sb.Append(lname + ", " + fname + " " + mname + ": " + staff_id +  "\r\n" );
                            }
                        }
                        catch (Exception ex)
                        {
                            sb.Append(ex.Message + "\r\n");
                        }

                    }
                }

                emsCon.Close();
                emsCon.Dispose();
                cn.Close();
                cn.Dispose();
                ds.Dispose();
                ad.Dispose();
                cmd.Dispose();

                return sb.ToString();
            }//end using
        }

        ///Sync individual teacher------//
        internal static bool ems_ps_staff_sync(SqlConnection tmpCon, string top_org_id, string lname, string fname, string mname, string ps_teacherid)
        {
            // Runs ems_ps_staff_sync and reads the first column of the first returned row: "0"
            // gives true and anything else gives false. If the procedure returns no rows,
            // ExecuteScalar yields null and ToString throws, which SynchronizePSStaffData collects
            // as an exception message.
            SqlCommand cmd = new SqlCommand("ems_ps_staff_sync", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;

            // top_org_id and ps_teacherid are strings converted to Int when the command runs. The
            // names are VarChar(30), so longer names are cut to 30 characters when sent.
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@lname", SqlDbType.VarChar, 30).Value = lname;
            cmd.Parameters.Add("@fname", SqlDbType.VarChar, 30).Value = fname;
            cmd.Parameters.Add("@mname", SqlDbType.VarChar, 30).Value = mname;
            cmd.Parameters.Add("@ps_teacherid", SqlDbType.Int).Value = ps_teacherid;

            // The helper also accepts a closed connection and opens it itself. The caller here
            // passes one that is already open, which serves every row.
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            String retStatus = cmd.ExecuteScalar().ToString();
            if (retStatus == "0") return true;
            else return false;
        }

        //---Set all course enrolment to deleted state---//
        internal static void ems_crs_enrl_set_deleted_flag(SqlConnection tmpCon, string top_org_id,string school_year)
        {
            // SynchronizeStudentEnrolmentDetails calls this before both course passes. The string
            // school_year is converted to Int when the procedure runs.
            SqlCommand cmd = new SqlCommand("ems_crs_enrl_set_deleted_flag", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            cmd.ExecuteNonQuery();
        }


        //--Delete the enrollment marked as deleted --//
        internal static void ems_crs_enrl_delete_with_flag(SqlConnection tmpCon, string top_org_id, string school_year)
        {
            // This must get the same top_org_id and school_year as the flag procedure so that both
            // act on the same organisation and year. It runs after both course passes.
            SqlCommand cmd = new SqlCommand("ems_crs_enrl_delete_with_flag", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;

            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            cmd.ExecuteNonQuery();
        }

        /**--- save course enrollment-----*/
        internal static void ems_crs_enrl_save(SqlConnection tmpCon, string top_org_id
            , string ps_student_id
            , string ps_course_number
            , string sectionid
            , string section_number
            , DateTime dateenrolled
            , DateTime dateleft
            , string ps_schoolid
            , string ps_termid
            , string ps_teacherid
            , string course_type
            , string school_year
            )
        {
            // Saves one enrolment row, where course_type is 'M' or 'L' according to which query
            // produced it. The ids arrive as strings from DataRow.ToString, which gives "" for
            // DBNull. Such an id fails conversion to Int when the command runs, and the caller
            // records that failure per row.
            SqlCommand cmd = new SqlCommand("ems_crs_enrl_save", tmpCon);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
            cmd.Parameters.Add("@ps_student_id", SqlDbType.Int).Value = ps_student_id;
            cmd.Parameters.Add("@ps_course_number", SqlDbType.VarChar,11).Value = ps_course_number;
            cmd.Parameters.Add("@sectionid", SqlDbType.Int).Value = sectionid;
            cmd.Parameters.Add("@section_number", SqlDbType.VarChar,10).Value = section_number;
            cmd.Parameters.Add("@dateenrolled", SqlDbType.DateTime).Value = dateenrolled;
            cmd.Parameters.Add("@dateleft", SqlDbType.DateTime).Value = dateleft;
            cmd.Parameters.Add("@ps_schoolid", SqlDbType.Int).Value = ps_schoolid;
            cmd.Parameters.Add("@ps_termid", SqlDbType.Int).Value = ps_termid;
            cmd.Parameters.Add("@ps_teacherid", SqlDbType.Int).Value = ps_teacherid;
            cmd.Parameters.Add("@course_type", SqlDbType.Char, 1).Value = course_type;
            cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;


            // The helper opens the connection only if it is closed, so the shared connection is
            // reused across rows.
            if (tmpCon.State != ConnectionState.Open) tmpCon.Open();
            cmd.ExecuteNonQuery();
        }



        #endregion

        ///-- Attendance Synchronization individual student----//
        internal static bool ems_sync_individual_stu_att(string ConStr, DateTime startDate, DateTime endDate, string top_org_id, string school_year)
        {
            // Runs ems_sync_individual_stu_att for a date range on the given connection string and
            // reports success as a bool. Any exception, including a failed open, yields false and
            // its message is discarded.
            using (SqlConnection cn = new SqlConnection(ConStr))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand("ems_sync_individual_stu_att", cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
                    cmd.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
                    // The dates are sent as SmallDateTime, which keeps whole minutes and covers
                    // years 1900 to 2079 only. A date outside that range fails the call and
                    // returns false.
                    cmd.Parameters.Add("@begindate", SqlDbType.SmallDateTime).Value = startDate;
                    cmd.Parameters.Add("@enddate", SqlDbType.SmallDateTime).Value = endDate;
                    cn.Open();
                    // A CommandTimeout of 0 removes the time limit, so the call waits as long as
                    // the procedure runs instead of failing after the 30-second default.
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }//end 
            }//end using

        }

        #region Attendance Synchronization
        /// <summary>
        /// Calls ems_att_deleted_before_sync for top_org_id and the date range on the shared
        /// connection string, then saves the rows of ps_dt. The deletion runs even when ps_dt is
        /// empty, and in that case the result is "".
        /// </summary>
        internal static string sync_attendance_details_from_PS(string top_org_id, string school_year, DateTime startDate, DateTime endDate, DataTable ps_dt)
        {
            string err = "";
            ems_att_deleted_before_sync(GlobalConstants.DosDB1ConString, top_org_id, startDate, endDate);
            if (ps_dt.Rows.Count > 0)
            {
                err = SaveAttendanceDetailsToDossier(GlobalConstants.DosDB1ConString, ps_dt, top_org_id, startDate, endDate);
            }

            return err;
        }
        /// <summary>
        /// Unlike the details sync, no deletion runs first. Rows are saved only when present, and
        /// the result is "" otherwise.
        /// </summary>
        internal static string sync_attendance_dailyInfo_from_PS(string top_org_id, string school_year, DateTime startDate, DateTime endDate, DataTable ps_dt)
        {
            string err = "";

            if (ps_dt.Rows.Count > 0)
            {
                err = SaveAttendanceDailyInfoToDossier(GlobalConstants.DosDB1ConString, ps_dt, top_org_id);
            }


            return err;
        }
        #endregion
        #region phase 1

        /// <summary>
        /// Pulls attendance for a date range over ODBC and writes it in two steps: meeting and
        /// daily attendance through SaveAttendanceDetailsToDossier, then daily membership info
        /// through SaveAttendanceDailyInfoToDossier. It returns the error text from both steps,
        /// joined in that order.
        /// </summary>
        internal static string SyncAttendanceDetailsPhase1_odbc(string EmsConStr, string OdbcConStr, DateTime startDate, DateTime endDate, string top_org_id, string school_year)
        {
            string sqlstartDate = "";
            string sqlendDate = "";

            // The format uses the current culture's month abbreviations. For example, day 5 of
            // March in year Y gives "05-Mar-Y" under an English culture, which is the text the
            // ODBC queries compare dates against.
            sqlstartDate = string.Format("{0:dd-MMM-yyyy}", startDate);
            sqlendDate = string.Format("{0:dd-MMM-yyyy}", endDate);
            // Meeting and daily attendance rows are merged with UNION, which also drops rows
            // identical in every selected column. Both halves pick up CALCULATE_ADM_YN and
            // COURSE_CREDIT_POINTS through the join on attendance_codeid.
            string queryString = @"SELECT  a.ID
                              ,a.STUDENTID
                              ,a.SCHOOLID
                              ,a.ATT_DATE
                              ,a.ATTENDANCE_CODEID
                              ,a.ATT_CODE
                              ,a.ATT_MODE_CODE
                              ,a.INSESSION
                              ,a.COUNT_FOR_ADA
                              ,a.PRESENCE_STATUS_CD
		                        ,b.CALCULATE_ADM_YN
		                        ,b.COURSE_CREDIT_POINTS      
                          FROM PS_ATTENDANCE_MEETING a inner join  ATTENDANCE_CODE b on a.attendance_codeid = b.id
                        where att_date >= '@StartDate' and att_date <= '@endDate' 

                        union

                        SELECT  a.ID
                              ,a.STUDENTID
                              ,a.SCHOOLID
                              ,a.ATT_DATE
                              ,a.ATTENDANCE_CODEID
                              ,a.ATT_CODE
                              ,a.ATT_MODE_CODE
                              ,a.INSESSION
                              ,a.COUNT_FOR_ADA
                              ,a.PRESENCE_STATUS_CD
		                        ,b.CALCULATE_ADM_YN
		                        ,b.COURSE_CREDIT_POINTS      
                          FROM PS_ATTENDANCE_DAILY a inner join  ATTENDANCE_CODE b on a.attendance_codeid = b.id
                        where att_date >= '@StartDate' and att_date <= '@endDate' ";


            // The quoted placeholders are replaced as text, not bound as parameters. Replace is
            // case-sensitive, so the tokens must stay exactly "@StartDate" and "@endDate". Both
            // bounds are inclusive.
            queryString = queryString.Replace("@StartDate", sqlstartDate);
            queryString = queryString.Replace("@endDate", sqlendDate);

            string err = "";
            using (OdbcConnection cn = new OdbcConnection(OdbcConStr))
            {
                OdbcCommand cmd = new OdbcCommand(queryString, cn);
                cn.Open();
                OdbcDataAdapter ad = new OdbcDataAdapter(cmd);
                DataSet ds = new DataSet();
                ad.Fill(ds);

                // This runs only after the ODBC fetch has succeeded, so a failing query leaves the
                // saved attendance untouched. It still runs when the fetch returned no rows.
                ems_att_deleted_before_sync(EmsConStr, top_org_id, startDate, endDate);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    err = SaveAttendanceDetailsToDossier(EmsConStr, ds.Tables[0], top_org_id, startDate, endDate);
                }

                cmd.Dispose();
                ad.Dispose();
                ds.Clear();
                ds.Dispose();

                //--Update student daily atttendance info ---//
                queryString = @"SELECT  a.STUDENTID
                      ,a.SCHOOLID
                      ,a.CALENDARDATE
                      ,a.STUDENTMEMBERSHIP
                      ,a.CALENDARMEMBERSHIP
                      ,a.GRADE_LEVEL
                 
                      ,min(case when b.conversion_mode_code = 'codeday' then 1 else b.input_value end) as ATTENDANCEPERIODS
	                  ,a.DFLT_ATT_MODE_CODE  
                  FROM  PS_MEMBERSHIP_REG a inner join
	                 ATTENDANCE_CONVERSION_ITEMS b on a.FTEID = b.FTEID and a.ATTENDANCE_CONVERSION_ID = b.ATTENDANCE_CONVERSION_ID
                where CALENDARDATE >= '@StartDate' and 
	                CALENDARDATE <= '@endDate' 
	                and attendance_value = 1
                group by a.STUDENTID
                      ,a.SCHOOLID
                      ,a.CALENDARDATE
                      ,a.STUDENTMEMBERSHIP
                      ,a.CALENDARMEMBERSHIP
                      ,a.GRADE_LEVEL
                      ,a.DFLT_ATT_MODE_CODE";

                // The same substitution applies to the membership query. That query keeps
                // attendance_value = 1 and, per student, school and date, takes the minimum over
                // conversion items of 1 for 'codeday' or input_value otherwise: items giving 1 and
                // 0.5 yield 0.5.
                queryString = queryString.Replace("@StartDate", sqlstartDate);  
                queryString = queryString.Replace("@endDate", sqlendDate);
                            
                cmd = new OdbcCommand(queryString, cn);
                // Fill leaves an already open connection open, so this reopens the connection only
                // if something closed it.
                if (cn.State == ConnectionState.Closed) cn.Open();
                ad = new OdbcDataAdapter(cmd);
                ds = new DataSet();
                ad.Fill(ds);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    // += places the daily-info errors after the details errors, so the result
                    // carries both.
                    err += SaveAttendanceDailyInfoToDossier(EmsConStr,ds.Tables[0],top_org_id);
                }
                cn.Close();
                cn.Dispose();
                ds.Dispose();
                ad.Dispose();
                cmd.Dispose();
            }//end using

            return err;
        }

        /// <summary>
        /// Saves each membership row through ems_att_save_daily_info on one SqlConnection that
        /// stays open for the whole table, and returns the concatenated messages of the rows that
        /// threw. A failing row does not stop the rest.
        /// </summary>
        private static string SaveAttendanceDailyInfoToDossier(string EmsConStr, DataTable dt, string top_org_id)
        {
            string studentid = "";
            string schoolid = ""; 
            DateTime CALENDARDATE = DateTime.Today;;
            string STUDENTMEMBERSHIP;
            string CALENDARMEMBERSHIP;
            string GRADE_LEVEL;
            string ATTENDANCEPERIODS;
            string DFLT_ATT_MODE_CODE;

            SqlConnection emsCon = new SqlConnection(EmsConStr);
            emsCon.Open();
            string errmsg = "";

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        studentid = dr["STUDENTID"].ToString();
                        schoolid = dr["SCHOOLID"].ToString();
                        // The cast throws when CALENDARDATE is DBNull. studentid is already set
                        // for this row by then, but the message then shows the previous row's
                        // date, or today's for the first row.
                        DateTime dt1 = (DateTime)dr["CALENDARDATE"];
                        // This drops the time of day, so a value at 14:30 is saved as midnight of
                        // the same day.
                        CALENDARDATE = new DateTime(dt1.Year, dt1.Month, dt1.Day);
                        STUDENTMEMBERSHIP = dr["STUDENTMEMBERSHIP"].ToString();
                        CALENDARMEMBERSHIP = dr["CALENDARMEMBERSHIP"].ToString();
                        GRADE_LEVEL = dr["GRADE_LEVEL"].ToString();
                        ATTENDANCEPERIODS = dr["ATTENDANCEPERIODS"].ToString();
                        DFLT_ATT_MODE_CODE = dr["DFLT_ATT_MODE_CODE"].ToString();

                        ems_att_save_daily_info(emsCon, top_org_id, studentid, schoolid, CALENDARDATE, STUDENTMEMBERSHIP, CALENDARMEMBERSHIP,
                            GRADE_LEVEL, ATTENDANCEPERIODS, DFLT_ATT_MODE_CODE);
                    }
                    catch (Exception ex)
                    {
                        // studentid and CALENDARDATE are declared outside the loop so this message
                        // can name the row that failed.
                        errmsg += top_org_id + " " + studentid + " " +CALENDARDATE.ToShortDateString() + ": " + ex.Message;
                    }
                }
            }
            // The connection is closed only after every row has been tried, since all rows share
            // it.
            emsCon.Close();
            emsCon.Dispose();
            return errmsg;
        }
                   
        #endregion
    }
}
