/*
 * Wraps SQL Server stored procedures that report on and store student marks, one static method per
 * procedure. Each method opens its own connection, binds typed parameters and makes a single call.
 * Read methods open the connection, fill a DataSet through a SqlDataAdapter and return its first
 * table. Write methods run ExecuteNonQuery and return nothing. The two report methods take the
 * connection string as an argument; the rest read GlobalConstants.DosDB1ConString, and no other
 * state is shared between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace PritaFen
{
    internal partial class ems_students
    {

        /// <summary>
        /// Runs ps_rpt_intervention_summary for a date range and auth_cd against the caller's
        /// connection string and returns the first result set. beginDate and endDate are strings
        /// bound as SmallDateTime, so they are converted when the command runs; text that the
        /// conversion cannot read makes Fill throw.
        /// </summary>
        internal static DataTable ps_rpt_intervention_summary(string beginDate, string endDate, string auth_cd, string conString)
        {
            using (SqlConnection conn = new SqlConnection(conString))
            {

                // The command is text that calls the procedure with positional arguments. The
                // order of the placeholders in this string, not the order of the Parameters.Add
                // calls below, decides which procedure parameter gets each value.
                SqlDataAdapter da = new SqlDataAdapter("exec ps_rpt_intervention_summary @from,@to,@auth_cd", conn);
                da.SelectCommand.Parameters.Add("@from", SqlDbType.SmallDateTime).Value = beginDate;
                da.SelectCommand.Parameters.Add("@to", SqlDbType.SmallDateTime).Value = endDate;
                // The parameter size is fixed at 10, so at most 10 characters of auth_cd are sent.
                da.SelectCommand.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;

                // Because the connection is opened before Fill, Fill leaves it open, hence the
                // explicit Close. The using block still disposes the connection when Fill throws.
                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                // Only the first table is returned. If the procedure produces no result set,
                // Tables is empty and this index throws.
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Follows the same pattern as the summary report, with ps_id and four more integers (type,
        /// incom, incoma, inactive) passed through unchanged. All eight values reach the procedure
        /// in the order of the exec text.
        /// </summary>
        internal static DataTable ps_rpt_interventions(int ps_id, string beginDate, string endDate, int type, int incom, int incoma, int inactive, string auth_cd, string conString)
        {
            using (SqlConnection conn = new SqlConnection(conString))
            {

                SqlDataAdapter da = new SqlDataAdapter("exec ps_rpt_interventions @ps_id,@from,@to,@type,@incom,@incoma,@inactive,@auth_cd", conn);
                da.SelectCommand.Parameters.Add("@ps_id", SqlDbType.Int).Value = ps_id;
                da.SelectCommand.Parameters.Add("@from", SqlDbType.SmallDateTime).Value = beginDate;
                da.SelectCommand.Parameters.Add("@to", SqlDbType.SmallDateTime).Value = endDate;
                da.SelectCommand.Parameters.Add("@type", SqlDbType.Int).Value = type;
                da.SelectCommand.Parameters.Add("@incom", SqlDbType.Int).Value = incom;
                da.SelectCommand.Parameters.Add("@incoma", SqlDbType.Int).Value = incoma;
                da.SelectCommand.Parameters.Add("@inactive", SqlDbType.Int).Value = inactive;
                da.SelectCommand.Parameters.Add("@auth_cd", SqlDbType.VarChar, 10).Value = auth_cd;
                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                return ds.Tables[0];
            }
        }
        #region Literacy and Assessment




        /// <summary>
        /// Stores one set of writing marks for a student. It sends six integer marks, a count, two
        /// float averages and nine short text codes, all positionally in the order of the exec
        /// text. Any SQL error surfaces as an exception from ExecuteNonQuery, and nothing is
        /// returned.
        /// </summary>
        internal static void ems_save_LA_writing_mark_fa(int student_reg_id, int fa_Ideas_m, int fa_Org_m, int fa_Voc_m
            , int fa_SF_m, int fa_Voice_m, int fa_Conv_m, int fa_num, float fa_ave_m, float grade_ave_m, string fa_Ideas, string fa_Org, string fa_Voc
            , string fa_SF, string fa_Voice, string fa_Conv, string fa_ave, string grade_ave, string rubric)
        {

            // Uses the shared DosDB1ConString rather than a caller-supplied string, unlike the two
            // report methods above.
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                // Each placeholder is matched by name to a parameter added below. Their
                // left-to-right order is what the procedure receives positionally; the space
                // before @grade_ave_m has no effect.
                SqlCommand comm = new SqlCommand("exec ems_save_LA_writing_mark_fa @student_reg_id,@fa_Ideas_m,@fa_Org_m,@fa_Voc_m"
                    + ",@fa_SF_m,@fa_Voice_m,@fa_Conv_m,@fa_num,@fa_ave_m, @grade_ave_m,@fa_Ideas,@fa_Org,@fa_Voc"
                    + ",@fa_SF,@fa_Voice,@fa_Conv,@fa_ave,@grade_ave,@rubric"
                    , conn);
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@fa_Ideas_m", System.Data.SqlDbType.Int).Value = fa_Ideas_m;
                comm.Parameters.Add("@fa_Org_m", System.Data.SqlDbType.Int).Value = fa_Org_m;
                comm.Parameters.Add("@fa_Voc_m", System.Data.SqlDbType.Int).Value = fa_Voc_m;
                comm.Parameters.Add("@fa_SF_m", System.Data.SqlDbType.Int).Value = fa_SF_m;
                comm.Parameters.Add("@fa_Voice_m", System.Data.SqlDbType.Int).Value = fa_Voice_m;
                comm.Parameters.Add("@fa_Conv_m", System.Data.SqlDbType.Int).Value = fa_Conv_m;
                comm.Parameters.Add("@fa_num", System.Data.SqlDbType.Int).Value = fa_num;
                // A C# float widens to SQL Float without loss, so the averages arrive exactly as
                // passed.
                comm.Parameters.Add("@fa_ave_m", System.Data.SqlDbType.Float).Value = fa_ave_m;
                comm.Parameters.Add("@grade_ave_m", System.Data.SqlDbType.Float).Value = grade_ave_m;
                // Each of these VarChar parameters has size 2, so a longer string is cut to its
                // first two characters before it reaches the procedure.
                comm.Parameters.Add("@fa_Ideas", System.Data.SqlDbType.VarChar, 2).Value = fa_Ideas;
                comm.Parameters.Add("@fa_Org", System.Data.SqlDbType.VarChar, 2).Value = fa_Org;
                comm.Parameters.Add("@fa_Voc", System.Data.SqlDbType.VarChar, 2).Value = fa_Voc;
                comm.Parameters.Add("@fa_SF", System.Data.SqlDbType.VarChar, 2).Value = fa_SF;
                comm.Parameters.Add("@fa_Voice", System.Data.SqlDbType.VarChar, 2).Value = fa_Voice;
                comm.Parameters.Add("@fa_Conv", System.Data.SqlDbType.VarChar, 2).Value = fa_Conv;
                comm.Parameters.Add("@fa_ave", System.Data.SqlDbType.VarChar, 2).Value = fa_ave;
                comm.Parameters.Add("@grade_ave", System.Data.SqlDbType.VarChar, 2).Value = grade_ave;
                comm.Parameters.Add("@rubric", System.Data.SqlDbType.VarChar, 2).Value = rubric;

                conn.Open();
                // The row count returned by ExecuteNonQuery is discarded, so a call that affects
                // no rows looks the same to the caller as one that does.
                comm.ExecuteNonQuery();
            }
        }

        internal static void ems_save_LA_writing_mark_sp(int student_reg_id, int sp_Ideas_m, int sp_Org_m, int sp_Voc_m
            , int sp_SF_m, int sp_Voice_m, int sp_Conv_m, int sp_num, float sp_ave_m, float grade_ave_m, string sp_Ideas, string sp_Org, string sp_Voc
            , string sp_SF, string sp_Voice, string sp_Conv, string sp_ave, string grade_ave)
        {

            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                // There are eighteen placeholders, one per Parameters.Add below. A placeholder
                // without a matching Add makes SQL Server reject the batch for an undeclared
                // variable.
                SqlCommand comm = new SqlCommand("exec ems_save_LA_writing_mark_sp @student_reg_id,@sp_Ideas_m,@sp_Org_m,@sp_Voc_m"
                    + ",@sp_SF_m,@sp_Voice_m,@sp_Conv_m,@sp_num,@sp_ave_m, @grade_ave_m,@sp_Ideas,@sp_Org,@sp_Voc"
                    + ",@sp_SF,@sp_Voice,@sp_Conv,@sp_ave,@grade_ave"
                    , conn);
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@sp_Ideas_m", System.Data.SqlDbType.Int).Value = sp_Ideas_m;
                comm.Parameters.Add("@sp_Org_m", System.Data.SqlDbType.Int).Value = sp_Org_m;
                comm.Parameters.Add("@sp_Voc_m", System.Data.SqlDbType.Int).Value = sp_Voc_m;
                comm.Parameters.Add("@sp_SF_m", System.Data.SqlDbType.Int).Value = sp_SF_m;
                comm.Parameters.Add("@sp_Voice_m", System.Data.SqlDbType.Int).Value = sp_Voice_m;
                comm.Parameters.Add("@sp_Conv_m", System.Data.SqlDbType.Int).Value = sp_Conv_m;
                comm.Parameters.Add("@sp_num", System.Data.SqlDbType.Int).Value = sp_num;
                comm.Parameters.Add("@sp_ave_m", System.Data.SqlDbType.Float).Value = sp_ave_m;
                comm.Parameters.Add("@grade_ave_m", System.Data.SqlDbType.Float).Value = grade_ave_m;

                comm.Parameters.Add("@sp_Ideas", System.Data.SqlDbType.VarChar, 2).Value = sp_Ideas;
                comm.Parameters.Add("@sp_Org", System.Data.SqlDbType.VarChar, 2).Value = sp_Org;
                comm.Parameters.Add("@sp_Voc", System.Data.SqlDbType.VarChar, 2).Value = sp_Voc;
                comm.Parameters.Add("@sp_SF", System.Data.SqlDbType.VarChar, 2).Value = sp_SF;
                comm.Parameters.Add("@sp_Voice", System.Data.SqlDbType.VarChar, 2).Value = sp_Voice;
                comm.Parameters.Add("@sp_Conv", System.Data.SqlDbType.VarChar, 2).Value = sp_Conv;
                comm.Parameters.Add("@sp_ave", System.Data.SqlDbType.VarChar, 2).Value = sp_ave;
                comm.Parameters.Add("@grade_ave", System.Data.SqlDbType.VarChar, 2).Value = grade_ave;
           
                conn.Open();
                comm.ExecuteNonQuery();
            }
        }

   
        /// <summary>
        /// Reads the stored writing marks for one registration id and returns the first result set.
        /// </summary>
        internal static DataTable ems_get_LA_writing_marks_reg_id(int student_reg_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                SqlDataAdapter da = new SqlDataAdapter("exec ems_get_LA_writing_marks_reg_id @student_reg_id", conn);
                da.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                return ds.Tables[0];
            }
        }


        /// <summary>
        /// Reads the math marks for one registration id and returns the first result set.
        /// </summary>
        internal static DataTable ems_get_Math_marks_by_reg_id(int student_reg_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                SqlDataAdapter da = new SqlDataAdapter("exec ems_get_Math_marks_by_reg_id @student_reg_id", conn);
                da.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Narrows the math lookup to one term. term_no arrives as a string but is bound as Int, so
        /// it is converted when the command runs; non-numeric text such as "T1" makes Fill throw.
        /// </summary>
        internal static DataTable ems_get_Math_marks_by_reg_id_term_no(int student_reg_id, string term_no)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                SqlDataAdapter da = new SqlDataAdapter("exec ems_get_Math_marks_by_reg_id_term_no @student_reg_id,@term_no", conn);
                da.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                da.SelectCommand.Parameters.Add("@term_no", SqlDbType.Int).Value = term_no;
                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Runs the _del_ procedure with the same two keys as the matching getter and returns
        /// nothing. The same string-to-Int conversion of term_no applies.
        /// </summary>
        internal static void ems_del_Math_marks_by_reg_id_term_no(int student_reg_id, string term_no)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand comm = new SqlCommand("exec ems_del_Math_marks_by_reg_id_term_no @student_reg_id,@term_no "
                    , conn);
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@term_no", System.Data.SqlDbType.Int).Value = term_no;

                conn.Open();
                comm.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Builds the ems_save_Math_marks call from form text. Numeric values arrive as strings and
        /// are converted to their SQL types at execution, so non-numeric text makes ExecuteNonQuery
        /// throw. Empty optional fields become DBNull, and an empty date_tested becomes today.
        /// </summary>
        internal static void ems_save_Math_marks(
                 string student_reg_id
               , string term_no
               , string kn_gr_level_used
               , string kn_below_num
               , string kn_approaching_num
               , string kn_At
               , string kn_total_qstn
               , string kn_total_points
               , string kn_gr_level_achieved
               , string sk_gr_level_used
               , string sk_total_qstn
               , string sk_total_points
               , string sk_gr_level_achieved
               , string comments
               , bool req_resource
               , string staff_id_created
               , string date_tested
               , bool kn_calc_detail)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                // With CommandType.StoredProcedure, parameters are matched by name to the
                // procedure's declaration, so every name below must match exactly, including
                // @req_res for req_resource. The order of the Add calls does not matter.
                SqlCommand comm = new SqlCommand("ems_save_Math_marks", conn);
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@term_no", System.Data.SqlDbType.Int).Value = term_no;
                // kn_gr_level_used has no empty check, so it is always sent as given.
                comm.Parameters.Add("@kn_gr_level_used", System.Data.SqlDbType.SmallInt).Value = kn_gr_level_used;

                // Empty text becomes DBNull, so the column gets NULL instead of failing conversion
                // to SmallInt. Reading Length means a null argument throws NullReferenceException
                // before any database work, so callers pass "" for no value.
                if (kn_below_num.Length > 0) comm.Parameters.Add("@kn_below_num", System.Data.SqlDbType.SmallInt).Value = kn_below_num;
                else comm.Parameters.Add("@kn_below_num", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_approaching_num.Length > 0) comm.Parameters.Add("@kn_approaching_num", System.Data.SqlDbType.SmallInt).Value = kn_approaching_num;
                else comm.Parameters.Add("@kn_approaching_num", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_At.Length > 0) comm.Parameters.Add("@kn_At", System.Data.SqlDbType.SmallInt).Value = kn_At;
                else comm.Parameters.Add("@kn_At", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_total_qstn.Length > 0) comm.Parameters.Add("@kn_total_qstn", System.Data.SqlDbType.SmallInt).Value = kn_total_qstn;
                else comm.Parameters.Add("@kn_total_qstn", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_total_points.Length > 0) comm.Parameters.Add("@kn_total_points", System.Data.SqlDbType.Decimal, 5).Value = kn_total_points;
                else comm.Parameters.Add("@kn_total_points", System.Data.SqlDbType.Decimal, 5).Value = DBNull.Value;

                // The two level-achieved fields are tested for null rather than length. A null
                // becomes DBNull, while an empty string is passed through as is.
                if (kn_gr_level_achieved != null) comm.Parameters.Add("@kn_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = kn_gr_level_achieved;
                else comm.Parameters.Add("@kn_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                // Compared with "" rather than by Length, so a null here does not throw and is not
                // replaced by DBNull.
                if (sk_gr_level_used != "") comm.Parameters.Add("@sk_gr_level_used", System.Data.SqlDbType.SmallInt).Value = sk_gr_level_used;
                else comm.Parameters.Add("@sk_gr_level_used", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                // sk_total_qstn is bound as Decimal, while kn_total_qstn above is bound as
                // SmallInt.
                if (sk_total_qstn.Length > 0) comm.Parameters.Add("@sk_total_qstn", System.Data.SqlDbType.Decimal, 5).Value = sk_total_qstn;
                else comm.Parameters.Add("@sk_total_qstn", System.Data.SqlDbType.Decimal, 5).Value = DBNull.Value;

                if (sk_total_points.Length > 0) comm.Parameters.Add("@sk_total_points", System.Data.SqlDbType.Decimal, 5).Value = sk_total_points;
                else comm.Parameters.Add("@sk_total_points", System.Data.SqlDbType.Decimal, 5).Value = DBNull.Value;

                if (sk_gr_level_achieved != null) comm.Parameters.Add("@sk_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = sk_gr_level_achieved;
                else comm.Parameters.Add("@sk_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                // Empty comments are stored as NULL. Non-empty text longer than 256 characters is
                // cut to 256 by the parameter size.
                if (comments.Length > 0) comm.Parameters.Add("@comments", System.Data.SqlDbType.VarChar, 256).Value = comments;
                else comm.Parameters.Add("@comments", System.Data.SqlDbType.VarChar, 256).Value = DBNull.Value;
                comm.Parameters.Add("@req_res", System.Data.SqlDbType.Bit).Value = req_resource;
                comm.Parameters.Add("@staff_id_created", System.Data.SqlDbType.Int).Value = staff_id_created;
                // An empty date_tested records DateTime.Today, which is the current local date at
                // midnight. Any other text is parsed by hand below.
                if (date_tested.Length == 0) comm.Parameters.Add("@date_tested", System.Data.SqlDbType.DateTime).Value = DateTime.Today;
                else
                {
                    // The text is split on '-' and its parts are read as year, month and day in
                    // that order. Fewer than three parts throws IndexOutOfRangeException, a
                    // non-numeric part throws FormatException, and an impossible date such as
                    // month 13 throws ArgumentOutOfRangeException. Parts after the third are
                    // ignored.
                    string[] strArrayDate = date_tested.Split('-');
                    DateTime td = new DateTime(int.Parse(strArrayDate[0]), int.Parse(strArrayDate[1]), int.Parse(strArrayDate[2]));
                    comm.Parameters.Add("@date_tested", System.Data.SqlDbType.DateTime).Value = td;
                }
                // Sent as a Bit from the bool, so it is always present and never NULL.
                comm.Parameters.Add("@kn_calc_detail", System.Data.SqlDbType.Bit).Value = kn_calc_detail;
                conn.Open();
                comm.ExecuteNonQuery();
            }
        }

        internal static void ems_update_Math_marks(
         string student_reg_id
       , string term_no
       , string kn_gr_level_used
       , string kn_below_num
       , string kn_approaching_num
       , string kn_At
       , string kn_total_qstn
       , string kn_total_points
       , string kn_gr_level_achieved
       , string sk_gr_level_used
       , string sk_total_qstn
       , string sk_total_points
       , string sk_gr_level_achieved
       , string comments
       , bool req_resource
       , string staff_id_created
       , string date_tested
       , bool kn_calc_detail
       ,string previous_term_no)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                SqlCommand comm = new SqlCommand("ems_update_Math_marks", conn);
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@term_no", System.Data.SqlDbType.Int).Value = term_no;
                comm.Parameters.Add("@kn_gr_level_used", System.Data.SqlDbType.SmallInt).Value = kn_gr_level_used;

                if (kn_below_num.Length > 0) comm.Parameters.Add("@kn_below_num", System.Data.SqlDbType.SmallInt).Value = kn_below_num;
                else comm.Parameters.Add("@kn_below_num", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_approaching_num.Length > 0) comm.Parameters.Add("@kn_approaching_num", System.Data.SqlDbType.SmallInt).Value = kn_approaching_num;
                else comm.Parameters.Add("@kn_approaching_num", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_At.Length > 0) comm.Parameters.Add("@kn_At", System.Data.SqlDbType.SmallInt).Value = kn_At;
                else comm.Parameters.Add("@kn_At", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_total_qstn.Length > 0) comm.Parameters.Add("@kn_total_qstn", System.Data.SqlDbType.SmallInt).Value = kn_total_qstn;
                else comm.Parameters.Add("@kn_total_qstn", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (kn_total_points.Length > 0) comm.Parameters.Add("@kn_total_points", System.Data.SqlDbType.Decimal, 5).Value = kn_total_points;
                else comm.Parameters.Add("@kn_total_points", System.Data.SqlDbType.Decimal, 5).Value = DBNull.Value;

                if (kn_gr_level_achieved != null) comm.Parameters.Add("@kn_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = kn_gr_level_achieved;
                else comm.Parameters.Add("@kn_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (sk_gr_level_used != "") comm.Parameters.Add("@sk_gr_level_used", System.Data.SqlDbType.SmallInt).Value = sk_gr_level_used;
                else comm.Parameters.Add("@sk_gr_level_used", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (sk_total_qstn.Length > 0) comm.Parameters.Add("@sk_total_qstn", System.Data.SqlDbType.Decimal, 5).Value = sk_total_qstn;
                else comm.Parameters.Add("@sk_total_qstn", System.Data.SqlDbType.Decimal, 5).Value = DBNull.Value;

                if (sk_total_points.Length > 0) comm.Parameters.Add("@sk_total_points", System.Data.SqlDbType.Decimal, 5).Value = sk_total_points;
                else comm.Parameters.Add("@sk_total_points", System.Data.SqlDbType.Decimal, 5).Value = DBNull.Value;

                if (sk_gr_level_achieved != null) comm.Parameters.Add("@sk_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = sk_gr_level_achieved;
                else comm.Parameters.Add("@sk_gr_level_achieved", System.Data.SqlDbType.SmallInt).Value = DBNull.Value;

                if (comments.Length > 0) comm.Parameters.Add("@comments", System.Data.SqlDbType.VarChar, 256).Value = comments;
                else comm.Parameters.Add("@comments", System.Data.SqlDbType.VarChar, 256).Value = DBNull.Value;
                comm.Parameters.Add("@req_res", System.Data.SqlDbType.Bit).Value = req_resource;
                comm.Parameters.Add("@staff_id_created", System.Data.SqlDbType.Int).Value = staff_id_created;
                // Uses the same date rule as the save: empty means today, otherwise year-month-day
                // text separated by '-'.
                if (date_tested.Length == 0) comm.Parameters.Add("@date_tested", System.Data.SqlDbType.DateTime).Value = DateTime.Today;
                else
                {
                    string[] strArrayDate = date_tested.Split('-');
                    DateTime td = new DateTime(int.Parse(strArrayDate[0]), int.Parse(strArrayDate[1]), int.Parse(strArrayDate[2]));
                    comm.Parameters.Add("@date_tested", System.Data.SqlDbType.DateTime).Value = td;
                }
                comm.Parameters.Add("@kn_calc_detail", System.Data.SqlDbType.Bit).Value = kn_calc_detail;
                // Bound as Int with no empty-to-DBNull step, so previous_term_no must always be
                // numeric text.
                comm.Parameters.Add("@pre_term_no", System.Data.SqlDbType.Int).Value = previous_term_no;
                conn.Open();
                comm.ExecuteNonQuery();
            }
        }


        #region Reading


        /// <summary>
        /// Reads the reading marks for one registration id and returns the first result set.
        /// </summary>
        internal static DataTable ems_get_LA_reading_marks_reg_id(int student_reg_id)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                SqlDataAdapter da = new SqlDataAdapter("exec ems_get_LA_reading_marks_reg_id @student_reg_id", conn);
                da.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// test_date narrows the lookup to one test. The DateTime is bound directly, so its time
        /// part is sent along with the date and must match what the procedure compares against.
        /// </summary>
        internal static DataTable ems_get_LA_reading_marks_details(int student_reg_id, DateTime test_date)
        {
            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {

                SqlDataAdapter da = new SqlDataAdapter("exec ems_get_LA_reading_marks_details @student_reg_id,@test_date", conn);
                da.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
                da.SelectCommand.Parameters.Add("@test_date", System.Data.SqlDbType.DateTime).Value = test_date;

                conn.Open();

                DataSet ds = new DataSet();
                da.Fill(ds);
                conn.Close();
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Saves one reading record: float scores WRA, RFA, RFE and RC, a decimal RFA_eq_gr, a term
        /// number and two short texts. All values are passed positionally in the exec text.
        /// </summary>
        internal static void ems_save_LA_reading_marks(int student_reg_id, DateTime test_date, int term_no
        , string fill_form, float WRA, float RFA, decimal RFA_eq_gr, float RFE, string RFE_desc, float RC)
        {

            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand comm = new SqlCommand("exec ems_save_LA_reading_marks @student_reg_id,@test_date,@term_no,@fill_form,@WRA,@RFA,@RFA_eq_gr,@RFE,@RFE_desc,@RC",
                    conn);
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@test_date", System.Data.SqlDbType.DateTime).Value = test_date;
                comm.Parameters.Add("@term_no", System.Data.SqlDbType.Int).Value = term_no;
                // The parameter sizes cap fill_form at 10 characters and RFE_desc (below) at 20;
                // longer text is cut.
                comm.Parameters.Add("@fill_form", System.Data.SqlDbType.VarChar, 10).Value = fill_form;
                comm.Parameters.Add("@WRA", System.Data.SqlDbType.Float).Value = WRA;
                comm.Parameters.Add("@RFA", System.Data.SqlDbType.Float).Value = RFA;
                comm.Parameters.Add("@RFA_eq_gr", System.Data.SqlDbType.Decimal, 4).Value = RFA_eq_gr;
                comm.Parameters.Add("@RFE", System.Data.SqlDbType.Float).Value = RFE;
                comm.Parameters.Add("@RFE_desc", System.Data.SqlDbType.VarChar, 20).Value = RFE_desc;
                comm.Parameters.Add("@RC", System.Data.SqlDbType.Float).Value = RC;

              

                conn.Open();
                comm.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Saves per-term detail fields, with term_no taken as a short and bound as SmallInt. The
        /// text fields are capped at 20 characters.
        /// </summary>
        internal static void ems_save_LA_reading_marks_16_dtl(int student_reg_id, short term_no
       , string spelling, string sight_words, string compreh, string fluency
       , string STAR, string sight_words_form, string compreh_form, string fluency_form, string STAR_early)
        {

            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand comm = new SqlCommand("exec ems_save_LA_reading_marks_16_dtl @student_reg_id,@term_no,@spelling,@sight_words"
                        + ",@compreh,@fluency,@STAR,@sight_words_form,@compreh_form,@fluency_form,@STAR_early",
                     conn);
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@term_no", System.Data.SqlDbType.SmallInt).Value = term_no;
                comm.Parameters.Add("@spelling", System.Data.SqlDbType.VarChar, 20).Value = spelling;
                comm.Parameters.Add("@sight_words", System.Data.SqlDbType.VarChar, 20).Value = sight_words;
                comm.Parameters.Add("@compreh", System.Data.SqlDbType.VarChar, 20).Value = compreh;
                comm.Parameters.Add("@fluency", System.Data.SqlDbType.VarChar, 20).Value = fluency;
                comm.Parameters.Add("@STAR", System.Data.SqlDbType.VarChar, 20).Value = STAR;
                // The three _form values arrive as strings but are bound as Int, so they must be
                // numeric text when the command runs. An empty string is not turned into NULL
                // here.
                comm.Parameters.Add("@sight_words_form", System.Data.SqlDbType.Int).Value = sight_words_form;
                comm.Parameters.Add("@compreh_form", System.Data.SqlDbType.Int).Value = compreh_form;
                comm.Parameters.Add("@fluency_form", System.Data.SqlDbType.Int).Value = fluency_form;
                comm.Parameters.Add("@STAR_early", System.Data.SqlDbType.VarChar, 20).Value = STAR_early;

                conn.Open();
                comm.ExecuteNonQuery();
            }
        }



         /// <summary>
         /// Like _16_dtl, but it calls the procedure by name as a StoredProcedure, takes integer
         /// score text for comprehension and fluency, and adds two VarChar(10) form fields. Most
         /// optional inputs map an empty string to null.
         /// </summary>
         internal static void ems_save_LA_reading_marks_16_dtl_new(int student_reg_id, short term_no
       , string spelling, string sight_words, string compreh_score, string fluency_score
       , string STAR, string sight_words_form, string compreh_form, string fluency_form
       , string compreh_form_n, string fluency_form_n
       , string STAR_early)
        {

            using (SqlConnection conn = new SqlConnection(GlobalConstants.DosDB1ConString))
            {
                SqlCommand comm = new SqlCommand("ems_save_LA_reading_marks_16_dtl_new",
                     conn);
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@student_reg_id", System.Data.SqlDbType.Int).Value = student_reg_id;
                comm.Parameters.Add("@term_no", System.Data.SqlDbType.SmallInt).Value = term_no;
                comm.Parameters.Add("@spelling", System.Data.SqlDbType.VarChar, 20).Value = spelling;
                // Setting Value to null rather than DBNull sends the parameter with no value. The
                // procedure then uses its declared default for it, or the call fails if that
                // parameter has none.
                comm.Parameters.Add("@sight_words", System.Data.SqlDbType.VarChar, 20).Value = sight_words == "" ? null : sight_words;
                // Only an exact empty string is mapped. Text made of spaces is still sent and must
                // convert to Int.
                comm.Parameters.Add("@compreh_score", System.Data.SqlDbType.Int).Value = compreh_score == "" ? null : compreh_score;
                comm.Parameters.Add("@fluency_score", System.Data.SqlDbType.Int).Value = fluency_score == "" ? null : fluency_score;
                // spelling, STAR, sight_words_form and STAR_early skip the empty-to-null mapping,
                // so an empty string reaches them as given.
                comm.Parameters.Add("@STAR", System.Data.SqlDbType.VarChar, 20).Value = STAR;
                comm.Parameters.Add("@sight_words_form", System.Data.SqlDbType.Int).Value = sight_words_form;
                comm.Parameters.Add("@compreh_form", System.Data.SqlDbType.Int).Value = compreh_form == "" ? null : compreh_form ;
                comm.Parameters.Add("@fluency_form", System.Data.SqlDbType.Int).Value = fluency_form == "" ? null : fluency_form;
                comm.Parameters.Add("@compreh_form_n", System.Data.SqlDbType.VarChar,10).Value = compreh_form_n == "" ? null : compreh_form_n;
                comm.Parameters.Add("@fluency_form_n", System.Data.SqlDbType.VarChar,10).Value = fluency_form_n == "" ? null : fluency_form_n;
                comm.Parameters.Add("@STAR_early", System.Data.SqlDbType.VarChar, 20).Value = STAR_early;

                // Binding is by name, so a parameter renamed in the procedure but not here makes
                // ExecuteNonQuery throw.
                conn.Open();
                comm.ExecuteNonQuery();
            }
        }


        #endregion





        #endregion




    }
}
