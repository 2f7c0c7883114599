/*
 * Runs stored procedures and ad hoc SQL against the database named by
 * GlobalConstants.DosDB1ConString, covering schools, grades, student profiles, interventions,
 * one-year comments and current levels. Every method is static and independent: it opens its own
 * connection inside a using block, binds typed parameters, and either fills a new DataSet for
 * reads or executes the command for writes. No state is shared between calls except the connection
 * string, so the methods can be called in any order. Several lookups come in plain, _new and _old
 * forms that take the same inputs but call different procedures.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace PritaFen
{
	internal partial class ems_students
	{
		const int MAXSPECPROGNUM = 12;

		#region Schools
		
		/// <summary>
		/// Returns whatever result sets the procedure yields, one DataTable per set, named Table,
		/// Table1 and so on. Fill opens the closed connection itself and leaves it closed
		/// afterwards, so no Open call is needed here.
		/// </summary>
		internal static DataSet GetSchools()
		{
			// The using block disposes the connection when it exits, including when Fill throws.
			// The explicit Close below therefore only runs on the success path.
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmdSchools = new SqlDataAdapter("Exec ems_get_schools", con);
				DataSet ds = new DataSet();

				cmdSchools.Fill(ds);
				con.Close();
				return ds;
			}
		}
		/// <summary>
		/// Same read pattern as GetSchools. A procedure that returns a result set with no rows
		/// still yields a table with columns and zero rows, so callers should check Rows.Count
		/// rather than relying on Tables.Count alone.
		/// </summary>
		internal static DataSet GetGrades()
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmdGrades = new SqlDataAdapter("Exec ems_get_grades", con);
				DataSet ds = new DataSet();

				cmdGrades.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Runs the caller's SQL text exactly as given, with no parameters, so any values must
		/// already be in the text. The affected-row count from ExecuteNonQuery is discarded.
		/// </summary>
		internal static void ExecNonQuery(string SqlStr)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand(SqlStr, con);

				// A SqlCommand, unlike the adapter, does not open the connection for itself.
				// Without this Open, ExecuteNonQuery throws.
				con.Open();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns the first column of the first row. Convert.ToString turns both a null (no rows)
		/// and DBNull into an empty string, so a result of "" can mean no row, a NULL value or a
		/// genuinely empty value.
		/// </summary>
		internal static string ExecScalar(string SqlStr)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand(SqlStr, con);

				con.Open();
				string ret = Convert.ToString(cmd.ExecuteScalar());

				con.Close();
				return ret; 
			}
		}
		
		/// <summary>
		/// A general-purpose read that fills a DataSet from caller-built SQL text with no
		/// parameters. Every result set the text produces becomes its own table.
		/// </summary>
		internal static DataSet ExecuteSQL(String sqlStr)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter(sqlStr, con);
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}
		#endregion
		#region student
	
		/// <summary>
		/// Loads one student's profile by registration id through a single Int parameter.
		/// </summary>
		internal static DataSet GetStudentProfile1( int student_reg_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_profile1 @student_reg_id", con);
	
				// The parameter name must match the placeholder in the text. The EXEC text passes
				// placeholders positionally, so their order in the text, not the order of the Add
				// calls, decides which procedure parameter each one fills.
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes the same input as GetStudentProfile1 but calls the _new procedure. The shape of
		/// the returned tables is whatever that procedure produces.
		/// </summary>
		internal static DataSet GetStudentProfile1_new( int student_reg_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_profile1_new @student_reg_id", con);
				
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;

			}
		}

		/// <summary>
		/// Loads the all-in-one current-year profile for one registration id from the _new
		/// procedure. The _old method below calls the procedure without that suffix.
		/// </summary>
		internal static DataSet GetStudentProfileAllInOne_CurrentYear( int student_reg_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_profile_allinone_cur_year_new @student_reg_id", con);
	
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes the same input as the method above but calls the procedure without the _new
		/// suffix.
		/// </summary>
		internal static DataSet GetStudentProfileAllInOne_CurrentYear_old( int student_reg_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_profile_allinone_cur_year @student_reg_id", con);
	
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Collects profiles for every student in one school year.
		/// </summary>
		internal static DataSet GetStudentProfilesList( int school_year)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_new @school_year", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes the same single year argument as the overload above but calls the procedure
		/// without the _new suffix.
		/// </summary>
		internal static DataSet GetStudentProfilesList_old( int school_year)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles @school_year", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Narrows the year list to one grade. The arguments are year first, then grade, matching
		/// the placeholder order in the text.
		/// </summary>
		internal static DataSet GetStudentProfilesList_one_grade( int school_year, int grade_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_one_grade_new @school_year,@grade_id", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				cmd.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Has the same signature and argument order as GetStudentProfilesList_one_grade but calls
		/// the procedure without _new.
		/// </summary>
		internal static DataSet GetStudentProfilesList_one_grade_old( int school_year, int grade_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_one_grade @school_year,@grade_id", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				cmd.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// This two-int overload filters by school, not grade. Its signature is the same as
		/// GetStudentProfilesList_one_grade_old, so calling the wrong name compiles without error
		/// and silently swaps the meaning of the second argument.
		/// </summary>
		internal static DataSet GetStudentProfilesList_old( int school_year, int school_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_one_school @school_year,@school_id", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				cmd.SelectCommand.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Filters by year, school and grade, in that order. The _old overload below has an
		/// identical signature.
		/// </summary>
		internal static DataSet GetStudentProfilesList( int school_year, int school_id, int grade_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_one_school_grade_new @school_year,@school_id,@grade_id", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				cmd.SelectCommand.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
				cmd.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes the same three arguments in the same order as the overload above but calls the
		/// procedure without _new.
		/// </summary>
		internal static DataSet GetStudentProfilesList_old( int school_year, int school_id, int grade_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_one_school_grade @school_year,@school_id,@grade_id", con);
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				cmd.SelectCommand.Parameters.Add("@school_id", SqlDbType.Int).Value = school_id;
				cmd.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}
		/// <summary>
		/// top_org_id arrives as a string but is bound as Int, so it is converted only when Fill
		/// runs and must hold integer text or the call throws. school_ids travels as a single
		/// VarChar of up to 200 characters; any longer value is cut to 200 when sent, and splitting
		/// the list is left to the procedure.
		/// </summary>
		internal static DataSet GetStudentProfilesList_allinone( string top_org_id, int school_year, string school_ids, int grade_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_collect_students_profiles_all_in_one @top_org_id,@school_year,@school_ids,@grade_id", con);
				cmd.SelectCommand.Parameters.Add("@top_org_id", SqlDbType.Int).Value = top_org_id;
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				cmd.SelectCommand.Parameters.Add("@school_ids", SqlDbType.VarChar, 200).Value = school_ids;
				cmd.SelectCommand.Parameters.Add("@grade_id", SqlDbType.Int).Value = grade_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes a student id, not a registration id, and returns the procedure's rows for that
		/// student.
		/// </summary>
		internal static DataSet GetLatestStudentRegInfo( int student_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_latest_student_reg_id @student_id", con);
				cmd.SelectCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Looks up a student's registration data for a given school year. The student id comes
		/// first and the year second.
		/// </summary>
		internal static DataSet GetStudentRegInfoBySchoolYear( int student_id, int school_year)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_reg_id_by_schoolyear @student_id,@school_year", con);
				cmd.SelectCommand.Parameters.Add("@student_id", SqlDbType.Int).Value = student_id;
				cmd.SelectCommand.Parameters.Add("@school_year", SqlDbType.Int).Value = school_year;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes no parameters and returns every table the procedure yields.
		/// </summary>
		internal static DataSet GetAllCurrentStudents()
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_all_current_students", con);

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}
		#endregion

		/// <summary>
		/// staff_id is a string bound to an Int parameter. It is converted when Fill runs, so
		/// non-numeric text makes the call throw.
		/// </summary>
		internal static DataSet GetStudentProfile2( int student_reg_id, string staff_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_oneyear_student_profile @student_reg_id,@staff_id", con);
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				cmd.SelectCommand.Parameters.Add("@staff_id", SqlDbType.Int).Value = staff_id;

				DataSet ds = new DataSet();
				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Takes the same inputs and makes the same staff_id conversion as GetStudentProfile2, but
		/// calls the _new procedure.
		/// </summary>
		internal static DataSet GetStudentProfile2_new( int student_reg_id, string staff_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_oneyear_student_profile_new @student_reg_id,@staff_id", con);
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				cmd.SelectCommand.Parameters.Add("@staff_id", SqlDbType.Int).Value = staff_id;

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Loads the support-type list. Like the other parameterless reads, it depends only on the
		/// connection string.
		/// </summary>
		internal static DataSet GetStudentSupportTypes()
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_support_types", con);

				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}
		}

		/// <summary>
		/// Writes 21 values in one call: the student id, two kindergarten benchmarks, and six
		/// measures each at the _3, _6 and _9 suffixes (6 × 3 = 18). The placeholders in the EXEC
		/// text must stay in the same order as the procedure's parameter list.
		/// </summary>
		internal static void SaveStudentProfile1(
			int Student_id,
			string Kg_LA_Benchmark,
			string Kg_Math_Benchmark,
			string Accomodations_3,
			string Accomodations_6,
			string Accomodations_9,
			string Exemptions_3,
			string Exemptions_6,
			string Exemptions_9,
			string LA_total_3,
			string LA_total_6,
			string LA_total_9,
			string LA_Writing_3,
			string LA_Writing_6,
			string LA_Writing_9,
			string LA_Reading_3,
			string LA_Reading_6,
			string LA_Reading_9,
			string Math_3,
			string Math_6,
			string Math_9)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_SaveStudentProfile1 @Student_id, @Kg_LA_Benchmark,@Kg_Math_Benchmark,@Accomodations_3,@Accomodations_6,@Accomodations_9,@Exemptions_3,@Exemptions_6,@Exemptions_9,@LA_total_3,@LA_total_6,@LA_total_9,@LA_Writing_3,@LA_Writing_6,@LA_Writing_9,@LA_Reading_3,@LA_Reading_6,@LA_Reading_9,@Math_3,@Math_6,@Math_9 ", con);

				cmd.Parameters.Add("@Student_id", SqlDbType.Int).Value = Student_id;
				// The two benchmark values allow 50 characters; every later text value allows 10.
				// A longer string is cut to the parameter's Size when sent, so a value of 12
				// characters is stored as its first 10.
				cmd.Parameters.Add("@Kg_LA_Benchmark", SqlDbType.VarChar, 50).Value = Kg_LA_Benchmark;
				cmd.Parameters.Add("@Kg_Math_Benchmark", SqlDbType.VarChar, 50).Value = Kg_Math_Benchmark;
				cmd.Parameters.Add("@Accomodations_3", SqlDbType.VarChar, 10).Value = Accomodations_3;
				cmd.Parameters.Add("@Accomodations_6", SqlDbType.VarChar, 10).Value = Accomodations_6;
				cmd.Parameters.Add("@Accomodations_9", SqlDbType.VarChar, 10).Value = Accomodations_9;

				cmd.Parameters.Add("@Exemptions_3", SqlDbType.VarChar, 10).Value = Exemptions_3;
				cmd.Parameters.Add("@Exemptions_6", SqlDbType.VarChar, 10).Value = Exemptions_6;
				cmd.Parameters.Add("@Exemptions_9", SqlDbType.VarChar, 10).Value = Exemptions_9;

				cmd.Parameters.Add("@LA_total_3", SqlDbType.VarChar, 10).Value = LA_total_3;
				cmd.Parameters.Add("@LA_total_6", SqlDbType.VarChar, 10).Value = LA_total_6;
				cmd.Parameters.Add("@LA_total_9", SqlDbType.VarChar, 10).Value = LA_total_9;

				cmd.Parameters.Add("@LA_Writing_3", SqlDbType.VarChar, 10).Value = LA_Writing_3;
				cmd.Parameters.Add("@LA_Writing_6", SqlDbType.VarChar, 10).Value = LA_Writing_6;
				cmd.Parameters.Add("@LA_Writing_9", SqlDbType.VarChar, 10).Value = LA_Writing_9;

				cmd.Parameters.Add("@LA_Reading_3", SqlDbType.VarChar, 10).Value = LA_Reading_3;
				cmd.Parameters.Add("@LA_Reading_6", SqlDbType.VarChar, 10).Value = LA_Reading_6;
				cmd.Parameters.Add("@LA_Reading_9", SqlDbType.VarChar, 10).Value = LA_Reading_9;

				cmd.Parameters.Add("@Math_3", SqlDbType.VarChar, 10).Value = Math_3;
				cmd.Parameters.Add("@Math_6", SqlDbType.VarChar, 10).Value = Math_6;
				cmd.Parameters.Add("@Math_9", SqlDbType.VarChar, 10).Value = Math_9;

				// An explicit Open is required because the command is executed directly rather
				// than through an adapter.
				con.Open();
				cmd.ExecuteNonQuery();
				con.Close();
			}
		}

		/// <summary>
		/// Adds an intervention row for a registration id. The comment text is limited to 512
		/// characters; anything longer is truncated by the parameter Size.
		/// </summary>
		internal static void AddNewIntervention(
			int student_reg_id, 
			string comments,
			int comment_by_user_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_add_new_intervention @student_reg_id, @comments,@comment_by_user_id", con);

				cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				cmd.Parameters.Add("@comments", SqlDbType.VarChar, 512).Value = comments;
				cmd.Parameters.Add("@comment_by_user_id", SqlDbType.Int).Value = comment_by_user_id;
				con.Open();
				cmd.ExecuteNonQuery();
				con.Close();
			}
		}

		/// <summary>
		/// Works like AddNewIntervention but is keyed by Intervention_ID instead of the
		/// registration id, with the same 512-character limit on comments.
		/// </summary>
		internal static void UpdateIntervention(
			int Intervention_ID,
			string comments,
			int comment_by_user_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_update_intervention @Intervention_ID, @comments,@comment_by_user_id", con);

				cmd.Parameters.Add("@Intervention_ID", SqlDbType.Int).Value = Intervention_ID;
				cmd.Parameters.Add("@comments", SqlDbType.VarChar, 512).Value = comments;
				cmd.Parameters.Add("@comment_by_user_id", SqlDbType.Int).Value = comment_by_user_id;
				con.Open();
				cmd.ExecuteNonQuery();
				con.Close();
			}
		}
		/// <summary>
		/// Size limits are 20 for Attendance, 50 for Program and 100 for Program_Comment. Longer
		/// input is truncated rather than rejected.
		/// </summary>
		internal static void SaveOneyearofStudentProfile1(
			int student_reg_id,
			string Attendance,
			string Program,
			string Program_Comment)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_save_oneyear_student_profile1 @student_reg_id, @Attendance,@Program,@Program_Comment", con);

				cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				cmd.Parameters.Add("@Attendance", SqlDbType.VarChar, 20).Value = Attendance;
				cmd.Parameters.Add("@Program", SqlDbType.VarChar, 50).Value = Program;
				cmd.Parameters.Add("@Program_Comment", SqlDbType.VarChar, 100).Value = Program_Comment;;

				con.Open();
				cmd.ExecuteNonQuery();
				con.Close();
			}
		}

		/// <summary>
		/// Saves four star levels for one registration year, each limited to 20 characters.
		/// Placeholder order in the text matches the order of the method's arguments.
		/// </summary>
		internal static void SaveOneyearofStudentProfile2(
			int student_reg_id,
			string Starlevel_Nov,
			string Starlevel_March,
			string Starlevel_June,
			string Starlevel_Sep)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_save_oneyear_student_profile2 @student_reg_id, @Starlevel_Nov,@Starlevel_March,@Starlevel_June,@Starlevel_Sep", con);

				cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				cmd.Parameters.Add("@Starlevel_Nov", SqlDbType.VarChar, 20).Value = Starlevel_Nov;
				cmd.Parameters.Add("@Starlevel_March", SqlDbType.VarChar, 20).Value = Starlevel_March;
				cmd.Parameters.Add("@Starlevel_June", SqlDbType.VarChar, 20).Value = Starlevel_June;
				cmd.Parameters.Add("@Starlevel_Sep", SqlDbType.VarChar, 20).Value = Starlevel_Sep;

				con.Open();
				cmd.ExecuteNonQuery();
				con.Close();
			}
		}

		
		/// <summary>
		/// Returns the scalar the procedure selects, parsed as an int. If no row comes back,
		/// ExecuteScalar gives null and ToString throws a NullReferenceException; a DBNull or
		/// non-integer value makes int.Parse throw a FormatException.
		/// </summary>
		internal static int AddNewStudentOneyearOfComments(
			int student_reg_id, 
			string comment,
			int comment_by_user_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_add_new_student_oneyear_comments @student_reg_id, @comment,@comment_by_user_id", con);

				cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				// SqlDbType.Text carries no length cap here, unlike the 512-character intervention
				// comments.
				cmd.Parameters.Add("@comment", SqlDbType.Text).Value = comment;
				cmd.Parameters.Add("@comment_by_user_id", SqlDbType.Int).Value = comment_by_user_id;
				con.Open();
				
				return int.Parse(cmd.ExecuteScalar().ToString());
			}
		}

		/// <summary>
		/// Keyed by Comment_id rather than registration id. The connection is closed only by the
		/// using block's dispose.
		/// </summary>
		internal static void UpdateStudentOneyearOfComments(
			int Comment_id, 
			string comment,
			int comment_by_user_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_save_student_oneyear_comments @Comment_id, @comment,@comment_by_user_id", con);

				cmd.Parameters.Add("@Comment_id", SqlDbType.Int).Value = Comment_id;
				cmd.Parameters.Add("@comment", SqlDbType.Text).Value = comment;
				cmd.Parameters.Add("@comment_by_user_id", SqlDbType.Int).Value = comment_by_user_id;
				con.Open();
				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Returns the procedure's scalar as text. A null scalar, meaning no row, makes ToString
		/// throw.
		/// </summary>
		internal static string AddStudentCurLevel(
			int student_reg_id,
			string Cur_Writing_Level,
			string Cur_Math_Level,
			string Cur_Reading_Level,
			string DateApplied)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_add_student_cur_level @student_reg_id, @Cur_Writing_Level,@Cur_Math_Level,@Cur_Reading_Level,@updatedDate", con);

				cmd.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				cmd.Parameters.Add("@Cur_Writing_Level", SqlDbType.VarChar, 20).Value = Cur_Writing_Level;
				cmd.Parameters.Add("@Cur_Math_Level", SqlDbType.VarChar, 20).Value = Cur_Math_Level;
				cmd.Parameters.Add("@Cur_Reading_Level", SqlDbType.VarChar, 20).Value = Cur_Reading_Level;

				DateTime updatedDate;
				// An empty string selects DateTime.Today, which is today's date at midnight. A
				// null DateApplied does not equal "", so it reaches Split and throws a
				// NullReferenceException.
				if( DateApplied == "")
				{
					updatedDate = System.DateTime.Today;
				}
				else 
				{
					// The text is split on '-' and read as year, month and day, in that order.
					// Input with only two parts throws an IndexOutOfRangeException at sDate[2],
					// parts after the third are ignored, and a month of 13 makes the DateTime
					// constructor throw an ArgumentOutOfRangeException.
					string[] sDate = DateApplied.Split(new Char [] {'-'});
					updatedDate = new DateTime(int.Parse(sDate[0]), int.Parse(sDate[1]), int.Parse(sDate[2]));

				}

				// The date is added last, but its placeholder is last in the EXEC text too, so it
				// maps to the procedure's final parameter.
				cmd.Parameters.Add("@updatedDate", SqlDbType.DateTime).Value = updatedDate;
				con.Open();
				return cmd.ExecuteScalar().ToString();
			}
		}

		/// <summary>
		/// Updates an existing level row by cur_level_id. It applies the same
		/// empty-or-year-month-day date rules as AddStudentCurLevel.
		/// </summary>
		internal static void UpdateStudentCurLevel(
			int cur_level_id,
			string Cur_Writing_Level,
			string Cur_Math_Level,
			string Cur_Reading_Level,
			string DateApplied)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_update_student_cur_level @cur_level_id, @Cur_Writing_Level,@Cur_Math_Level,@Cur_Reading_Level,@updatedDate", con);

				cmd.Parameters.Add("@cur_level_id", SqlDbType.Int).Value = cur_level_id;
				cmd.Parameters.Add("@Cur_Writing_Level", SqlDbType.VarChar, 20).Value = Cur_Writing_Level;
				cmd.Parameters.Add("@Cur_Math_Level", SqlDbType.VarChar, 20).Value = Cur_Math_Level;
				cmd.Parameters.Add("@Cur_Reading_Level", SqlDbType.VarChar, 20).Value = Cur_Reading_Level;
				
				DateTime updatedDate;
				// As in AddStudentCurLevel, an empty string means today at midnight and null
				// throws at Split.
				if( DateApplied == "")
				{
					updatedDate = System.DateTime.Today;
				}
				else 
				{
					string[] sDate = DateApplied.Split(new Char [] {'-'});
					updatedDate = new DateTime(int.Parse(sDate[0]), int.Parse(sDate[1]), int.Parse(sDate[2]));

				}

				cmd.Parameters.Add("@updatedDate", SqlDbType.DateTime).Value = updatedDate;

				con.Open();
				cmd.ExecuteNonQuery();
			}
		}

		
		/// <summary>
		/// Deletes by cur_level_id. ExecuteNonQuery's row count is discarded, so an id that matches
		/// nothing is not reported.
		/// </summary>
		internal static void DeleteStudentCurLevel(
			int cur_level_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_del_student_cur_level @cur_level_id", con);

				cmd.Parameters.Add("@cur_level_id", SqlDbType.Int).Value = cur_level_id;
				
				con.Open();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes one comment by Comment_id. As with DeleteStudentCurLevel, a missing id produces
		/// no error here.
		/// </summary>
		internal static void DeleteStudentOneYearofComment(int Comment_id)
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlCommand cmd = new SqlCommand ("exec ems_del_student_oneyear_comments @Comment_id", con);

				cmd.Parameters.Add("@Comment_id", SqlDbType.Int).Value = Comment_id;
				
				con.Open();
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns the current-level rows for one registration id. Fill manages the connection's
		/// open state.
		/// </summary>
		internal static DataSet GetStudentCurLevel(int student_reg_id) 
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_cur_level @student_reg_id", con);
				cmd.SelectCommand.Parameters.Add("@student_reg_id", SqlDbType.Int).Value = student_reg_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}		
		}

		internal static DataSet GetStudentOneYearOfCommentById(int comment_id) 
		{
			using( SqlConnection con = new SqlConnection(GlobalConstants.DosDB1ConString)) 
			{
				// Create the command and set its properties.
				SqlDataAdapter cmd = new SqlDataAdapter("Exec ems_get_student_oneyear_comment_byid @Comment_id", con);
				cmd.SelectCommand.Parameters.Add("@Comment_id", SqlDbType.Int).Value = comment_id;
				DataSet ds = new DataSet();

				cmd.Fill(ds);
				con.Close();
				return ds;
			}		
		}

	}
}
