/*
 * Exposes static entry points over the student-records layer in ems_students. Almost every method
 * passes its arguments straight through in the same order and returns whatever that call returns,
 * so results, nulls and exceptions come back unchanged. A few methods combine several calls.
 * SynchronizeAttendanceDetails_tmp works out the current school year from today's date, reads that
 * year's begin date, clears the attendance staging table, loads meeting and daily attendance into
 * it, and then moves it into production. SynchronizeEnrolment and
 * SyncStudentEnrolmentDetailsAndTeachers run two or three synchronisations in a fixed order. The
 * class has no fields, so calls share state only through the database behind ems_students.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using PritaFen;

namespace PritaFen
{
/// <summary>
/// Every member is static and there are no fields, so callers never create an instance and no call
/// depends on an earlier one through this class.
/// </summary>
public class ems_controller
{
    /// <summary>
    /// The student id and user id are strings here, while most student-level calls below take ints.
    /// They reach ems_students.SaveCTS exactly as given, with no parsing or checks at this level.
    /// </summary>
    public static void SaveCTS(string ems_student_id, string cts_name, int cts_credits, int cts_grade_level, string user_id)
    {
            ems_students.SaveCTS(ems_student_id, cts_name, cts_credits, cts_grade_level, user_id);
    }


    /// <summary>
    /// Looks up by student_id rather than student_reg_id, so it spans the student and not a single
    /// registration year. top_org_id narrows the result to one organisation.
    /// </summary>
    public static DataSet GetHighSchoolMarks(int student_id, int top_org_id)
    {
        return ems_students.GetHighSchoolMarks(student_id, top_org_id);
    }

    /// <summary>
    /// The record id arrives as a string and is handed on without conversion, matching the string
    /// ids used by SaveCTS.
    /// </summary>
    public static void DeleteCTS(string id, string user_id)
    {
        ems_students.DeleteCTS(id, user_id);
    }

    /// <summary>
    /// Takes no arguments, so the result is the same list for every caller.
    /// </summary>
    public static DataSet GetSchools()
    {
        return ems_students.GetSchools();
    }

    public static DataSet GetGrades()
    {
        return ems_students.GetGrades();
    }

    /// <summary>
    /// The caller builds the complete SQL text; nothing here adds parameters or escaping.
    /// SynchronizeAttendanceDetails_tmp below uses the sibling ExecuteSQL in this way.
    /// </summary>
    public static string ExecScalar(string SqlStr)
    {
        return ems_students.ExecScalar(SqlStr);
    }
    /// <summary>
    /// Returns nothing, so callers get no affected-row count. SynchronizeAttendanceDetails_tmp uses
    /// it to empty the attendance staging table.
    /// </summary>
    public static void ExecNonQuery(string SqlStr)
    {
        ems_students.ExecNonQuery(SqlStr);
    }

    /// <summary>
    /// SynchronizeAttendanceDetails_tmp reads Tables[0].Rows[0] from the DataSet this returns, so
    /// it relies on the query's rows being in the first table.
    /// </summary>
    public static DataSet ExecuteSQL(string sqlStr)
    {
        return ems_students.ExecuteSQL(sqlStr);
    }

    /// <summary>
    /// Takes an int student_id and an int school_year, unlike the string school years used by many
    /// synchronisation methods further down.
    /// </summary>
    public static DataSet GetStudentRegInfoBySchoolYear(int student_id, int school_year)
    {
        return ems_students.GetStudentRegInfoBySchoolYear(student_id, school_year);
    }

    public static DataSet GetLatestStudentRegInfo(int student_id)
    {
        return ems_students.GetLatestStudentRegInfo(student_id);
    }

    public static DataSet GetAllCurrentStudents()
    {
        return ems_students.GetAllCurrentStudents();
    }

    /// <summary>
    /// GetStudentProfilesList has one-int and three-int overloads. The _old family also has a
    /// two-int form taking school_id, so the C# compiler picks the overload purely by how many ints
    /// are passed.
    /// </summary>
    public static DataSet GetStudentProfilesList(int school_year)
    {
        return ems_students.GetStudentProfilesList(school_year);
    }
    public static DataSet GetStudentProfilesList_old(int school_year)
    {
        return ems_students.GetStudentProfilesList_old(school_year);
    }

    /// <summary>
    /// The grade filter comes second here. In the three-int overloads, school_id sits between
    /// school_year and grade_id.
    /// </summary>
    public static DataSet GetStudentProfilesList_one_grade(int school_year, int grade_id)
    {
        return ems_students.GetStudentProfilesList_one_grade(school_year, grade_id);
    }
    public static DataSet GetStudentProfilesList_one_grade_old(int school_year, int grade_id)
    {
        return ems_students.GetStudentProfilesList_one_grade_old(school_year, grade_id);
    }
    public static DataSet GetStudentProfilesList_old(int school_year, int school_id)
    {
        return ems_students.GetStudentProfilesList_old(school_year, school_id);
    }

    public static DataSet GetStudentProfilesList(int school_year, int school_id, int grade_id)
    {
        return ems_students.GetStudentProfilesList(school_year, school_id, grade_id);
    }

    /// <summary>
    /// Unlike the int overloads, the organisation and the schools arrive as strings, with
    /// school_ids able to carry several schools in one value. Both strings are forwarded untouched.
    /// </summary>
    public static DataSet GetStudentProfilesList_allinone(string top_org_id, int school_year, string school_ids, int grade_id)
    {
        return ems_students.GetStudentProfilesList_allinone(top_org_id, school_year, school_ids, grade_id);
    }

    public static DataSet GetStudentProfilesList_old(int school_year, int school_id, int grade_id)
    {
        return ems_students.GetStudentProfilesList_old(school_year, school_id, grade_id);
    }

    /// <summary>
    /// Keys on student_reg_id, a single registration, rather than student_id.
    /// </summary>
    public static DataSet GetStudentProfileAllInOne_CurrentYear(int student_reg_id)
    {
        return ems_students.GetStudentProfileAllInOne_CurrentYear(student_reg_id);
    }

    public static DataSet GetStudentProfileAllInOne_CurrentYear_old(int student_reg_id)
    {
        return ems_students.GetStudentProfileAllInOne_CurrentYear_old(student_reg_id);
    }


    
    public static DataSet GetStudentProfile1(int student_reg_id)
    {
        return ems_students.GetStudentProfile1(student_reg_id);
    }

    public static DataSet GetStudentProfile1_new(int student_reg_id)
    {
        return ems_students.GetStudentProfile1_new(student_reg_id);
    }

    /// <summary>
    /// staff_id travels as a string alongside the int registration id; the _new variant below takes
    /// the same pair.
    /// </summary>
    public static DataSet GetStudentProfile2(int student_reg_id, string staff_id)
    {
        return ems_students.GetStudentProfile2(student_reg_id, staff_id);
    }
    public static DataSet GetStudentProfile2_new(int student_reg_id, string staff_id)
    {
        return ems_students.GetStudentProfile2_new(student_reg_id, staff_id);
    }


    /// <summary>
    /// Removes a comment by its own Comment_id, not by the student registration it belongs to.
    /// </summary>
    public static void DeleteStudentOneYearofComment(int Comment_id)
    {
        ems_students.DeleteStudentOneYearofComment(Comment_id);
    }

    public static DataSet GetStudentSupportTypes()
    {
        return ems_students.GetStudentSupportTypes();
    }

    /// <summary>
    /// The twenty string arguments are forwarded by position. The order of the _3, _6 and _9 groups
    /// must match ems_students.SaveStudentProfile1 exactly, because swapping two of these
    /// same-typed strings would still compile. Keyed by Student_id, not a registration id.
    /// </summary>
    public static void SaveStudentProfile1(int Student_id, string Kg_LA_Benchmark, string Kg_Math_Benchmark,
            string Accomodations_3, string Accomodations_6, string Accomodations_9, 
            string Exemptions_3, string Exemptions_6, string Exemptions_9, 
            string LA_total_3, string LA_total_6, string LA_total_9, 
            string LA_Writing_3, string LA_Writing_6, string LA_Writing_9, 
            string LA_Reading_3, string LA_Reading_6, string LA_Reading_9, 
            string Math_3, string Math_6, string Math_9)
    {
        ems_students.SaveStudentProfile1(Student_id, Kg_LA_Benchmark, Kg_Math_Benchmark,
            Accomodations_3, Accomodations_6, Accomodations_9, 
            Exemptions_3, Exemptions_6, Exemptions_9, 
            LA_total_3, LA_total_6, LA_total_9, 
            LA_Writing_3, LA_Writing_6, LA_Writing_9, 
            LA_Reading_3, LA_Reading_6, LA_Reading_9, 
            Math_3, Math_6, Math_9);
    }


    /// <summary>
    /// A new intervention attaches to a registration via student_reg_id. An update, in the method
    /// below, addresses the intervention itself by Intervention_ID.
    /// </summary>
    public static void AddNewIntervention(int student_reg_id, string comments, int comment_by_user_id)
    {
        ems_students.AddNewIntervention(student_reg_id, comments, comment_by_user_id);
    }

    public static void UpdateIntervention(int Intervention_ID, string comments, int comment_by_user_id)
    {
        ems_students.UpdateIntervention(Intervention_ID, comments, comment_by_user_id);
    }

    /// <summary>
    /// Profile part one for a single year takes attendance and program text, while part two below
    /// takes the four STAR level readings. Both key on student_reg_id.
    /// </summary>
    public static void SaveOneyearofStudentProfile1(int student_reg_id, string Attendance, string Program, string Program_Comment)
    {
        ems_students.SaveOneyearofStudentProfile1(student_reg_id, Attendance, Program, Program_Comment);
    }

    public static void SaveOneyearofStudentProfile2(int student_reg_id, string Starlevel_Nov, string Starlevel_March, string Starlevel_June, string Starlevel_Sep)
    {
        ems_students.SaveOneyearofStudentProfile2(student_reg_id, Starlevel_Nov, Starlevel_March, Starlevel_June, Starlevel_Sep);
    }

    /// <summary>
    /// Unlike UpdateStudentOneyearOfComments below, this one hands back the int produced by
    /// ems_students.
    /// </summary>
    public static int AddNewStudentOneyearOfComments(int student_reg_id, string comment, int comment_by_user_id)
    {
       return ems_students.AddNewStudentOneyearOfComments(student_reg_id, comment, comment_by_user_id);
    }

    public static void UpdateStudentOneyearOfComments(int Comment_id, string comment, int comment_by_user_id)
    {
        ems_students.UpdateStudentOneyearOfComments(Comment_id, comment, comment_by_user_id);
    }

    /// <summary>
    /// Returns the string from ems_students. DateApplied is passed as text, so any date format is
    /// whatever the caller supplies.
    /// </summary>
    public static string AddStudentCurLevel(int student_reg_id, 
       string Cur_Writing_Level,
       string Cur_Math_Level, 
       string Cur_Reading_Level,
       string DateApplied)
    {
      return ems_students.AddStudentCurLevel(student_reg_id, Cur_Writing_Level, Cur_Math_Level, Cur_Reading_Level, DateApplied);
    }


    /// <summary>
    /// Updates address a level row by cur_level_id, while adds and reads use student_reg_id.
    /// </summary>
    public static void UpdateStudentCurLevel(int cur_level_id, 
       string Cur_Writing_Level,
       string Cur_Math_Level, 
       string Cur_Reading_Level,
       string DateApplied)
    {
        ems_students.UpdateStudentCurLevel(cur_level_id, Cur_Writing_Level, Cur_Math_Level, Cur_Reading_Level, DateApplied);
    }

    public static DataSet GetStudentCurLevel(int student_reg_id)
    { 
       return ems_students.GetStudentCurLevel(student_reg_id);
    }

    public static void DeleteStudentCurLevel(int cur_level_id)
    {
        ems_students.DeleteStudentCurLevel(cur_level_id);
    }


    /// <summary>
    /// Reads one comment by comment_id. GetOneYearOfStudentComments below reads the whole set for a
    /// registration and a staff_id.
    /// </summary>
    public static DataSet GetStudentOneYearOfCommentById(int comment_id)
    {
        return ems_students.GetStudentOneYearOfCommentById(comment_id);
    }

    public static DataSet GetStudentInterventions(int student_reg_id)
    {
        return ems_students.GetStudentInterventions(student_reg_id);
    }

    public static DataSet GetStudentInterventionsById(int Intervention_ID)
    {
        return ems_students.GetStudentInterventionsById(Intervention_ID);
    }
    

    /// <summary>
    /// Takes no arguments, so every caller gets the same code list.
    /// </summary>
    public static DataSet GetSpecialEducationCodes()
    {
        return ems_students.GetSpecialEducationCodes();
    }

    /// <summary>
    /// Keys on student_id, so it can cover many registrations; the by-registration reads above key
    /// on student_reg_id.
    /// </summary>
    public static DataSet GetStudentRegSchoolYears(int student_id)
    {
        return ems_students.GetStudentRegSchoolYears(student_id);
    }

    public static DataSet GetOneYearOfStudentComments(int student_reg_id, string staff_id)
    {
        return ems_students.GetOneYearOfStudentComments(student_reg_id, staff_id);
    }

    /// <summary>
    /// Takes no arguments and returns nothing, so callers cannot see what was refreshed.
    /// </summary>
    public static void RefreshPATToStuProfile()
    {
        ems_students.RefreshPATToStuProfile();
    }

    /// <summary>
    /// The name differs from the method it calls, ems_get_current_year_edu_prgs_sum_new. Searching
    /// ems_students for this wrapper's own name will not find the target.
    /// </summary>
    public static DataSet get_student_edu_prgs_sum_new(int top_org_id, short flag, int school_year, string dos_school_ids)
    {
        return ems_students.ems_get_current_year_edu_prgs_sum_new(top_org_id, flag, school_year, dos_school_ids);
    }
    /// <summary>
    /// All three values, including the school year, are strings. school_list can hold several
    /// schools.
    /// </summary>
    public static System.Data.DataTable ems_get_student_reg_sum_with_home_room(string top_org_id, string school_year, string school_list)
    {
        return ems_students.ems_get_student_reg_sum_with_home_room(top_org_id, school_year, school_list);
    }


    /// <summary>
    /// Same int and short types as get_student_edu_prgs_sum_new, but it returns a DataTable broken
    /// down by month instead of a DataSet.
    /// </summary>
    public static System.Data.DataTable ems_get_current_year_edu_prgs_sum_by_month_new(int top_org_id, short flag, int school_year, string school_list)
    {
        return ems_students.ems_get_current_year_edu_prgs_sum_by_month_new(top_org_id, flag, school_year, school_list);
    }


    public static System.Data.DataTable ems_get_school_year_list(string auth_cd)
    {
        return ems_students.ems_get_school_year_list(auth_cd);
    }

    /// <summary>
    /// flag comes first and school_year before top_org_id. This is a different order from the other
    /// summary calls, so callers must follow this signature rather than a neighbour's.
    /// </summary>
    public static System.Data.DataTable ems_get_current_year_monthly_enrollment(short flag, int school_year, int top_org_id, string auth_cd, string schoolid)
    {
        return ems_students.ems_get_current_year_monthly_enrollment(flag, school_year, top_org_id, auth_cd, schoolid);
    }

    /// <summary>
    /// Targets a registration by student_reg_id. The two methods below target a student by
    /// student_id.
    /// </summary>
    public static void Save_attendance_to_dossier(int student_reg_id, string Attendance)
    {
        ems_students.Save_attendance_to_dossier(student_reg_id, Attendance);
    }

    public static void Save_attendance_to_dossier_By_stu_id(int student_id, string Attendance)
    {
        ems_students.Save_attendance_to_dossier_By_stu_id(student_id, Attendance);
    }
    public static void Save_attendance_to_dossier_By_stu_id_old(int student_id, string Attendance)
    {
        ems_students.Save_attendance_to_dossier_By_stu_id_old(student_id, Attendance);
    }

    /// <summary>
    /// Returns a DataTable, unlike the DataSet-returning lookups near the top of the class.
    /// </summary>
    public static DataTable Get_grades_by_school_id(int school_id)
    {
        return ems_students.Get_grades_by_school_id(school_id);
    }

    /// <summary>
    /// The current form takes a school year as a string; the _old form below takes none.
    /// </summary>
    public static void Sync_special_edu_codes(string school_year)
    {
        ems_students.Sync_special_edu_codes(school_year);
    }
    public static void Sync_special_edu_codes_old()
    {
        ems_students.Sync_special_edu_codes_old();
    }

    /// <summary>
    /// Two overloads share this name: this one takes only a connection string, and the four-string
    /// form below adds school, program and grade filters. In both, the connection string comes
    /// last.
    /// </summary>
    public static DataTable GetStudentListWithSpecialEducationPrograms(string PSDbOdbcConString)
    {
        return ems_students.GetStudentListWithSpecialEducationPrograms(PSDbOdbcConString);
    }

    /// <summary>
    /// schoolid and grade are strings and the connection string comes last, as in the four-argument
    /// program overload.
    /// </summary>
    public static DataTable GetStudentListWithEducationFormat(string schoolid, string grade, string PSDbOdbcConString)
    {
        return ems_students.GetStudentListWithEducationFormat(schoolid, grade, PSDbOdbcConString);
    }

    public static DataTable GetStudentListWithSpecialEducationPrograms(string schoolid, string prgid, string grade, string PSDbOdbcConString)
    {
        return ems_students.GetStudentListWithSpecialEducationPrograms(schoolid, prgid, grade, PSDbOdbcConString);
    }

    /// <summary>
    /// The connection string comes first here, with int organisation and year.
    /// SynchronizeEducationProgram below takes all strings with the connection string last, so
    /// argument order differs between these siblings.
    /// </summary>
    public static void SynchronizeEducationProgramTypes(string PSODBCConStr, int top_org_id, int school_year)
    {
        ems_students.SynchronizeEducationProgramTypes(PSODBCConStr, top_org_id, school_year);
    }

    public static void SynchronizeEducationProgram(string top_org_id, string school_year, string PSDbOdbcConString)
    {
        ems_students.SynchronizeEducationProgram(top_org_id, school_year, PSDbOdbcConString);
    }

    /// <summary>
    /// Needs no connection string; the student is identified by an int powerschool_stu_id.
    /// </summary>
    public static void SynchronizeEduProgram_comment(string top_org_id, string school_year, int powerschool_stu_id, string program_comment)
    {
        ems_students.SynchronizeEduProgram_comment(top_org_id, school_year, powerschool_stu_id, program_comment);
    }

    /// <summary>
    /// The connection string is first, with organisation and year as strings.
    /// </summary>
    public static void SynchronizeSTARLevel(string PSConnStr, string top_org_id, string school_year)
    {
        ems_students.SynchronizeSTARLevel(PSConnStr, top_org_id, school_year);
    }

    /// <summary>
    /// Connection string first, then int organisation and year, as in
    /// SynchronizeEducationProgramTypes.
    /// </summary>
    public static void SynchronizeRegistrationHomeRoomSum(string PSODBCConStr, int top_org_id, int school_year)
    {
        ems_students.SynchronizeRegistrationHomeRoomSum(PSODBCConStr, top_org_id, school_year);
    }

    public static void SynchronizeSpecialEduPrgsSummary(string PSODBCConStr, int top_org_id, int school_year)
    {
        ems_students.SynchronizeSpecialEduPrgsSummary(PSODBCConStr, top_org_id, school_year);
    }

    
    /// <summary>
    /// Forwards to the same ems_students.SynchronizeRegistrationHomeRoomSum as the method above,
    /// with identical arguments, so both entry points do the same work.
    /// </summary>
    public static void SynchronizeRegistrationHomeRoomSum_single(string PSOdbcConStr, int top_org_id, int school_year)
    {
        ems_students.SynchronizeRegistrationHomeRoomSum(PSOdbcConStr, top_org_id, school_year);
    }
    /// <summary>
    /// top_org_id is a string but school_year is an int in this signature.
    /// </summary>
    public static void SynchronizeStudentExitEntrySum(string PSConStr, string top_org_id, int school_year)
    {
        ems_students.SynchronizeStudentExitEntrySum(PSConStr, top_org_id, school_year);
    }
    
    /// <summary>
    /// lastDate is handed on as a DateTime, and the connection string goes last.
    /// </summary>
    public static void Synchronize_monthly_enrollment_new(string top_org_id, int school_year, DateTime lastDate, string PSDbOdbcConString)
    {
        ems_students.Synchronize_monthly_enrollment_new(top_org_id, school_year, lastDate, PSDbOdbcConString);
    }

    /// <summary>
    /// Organisation first, then the school list, then the year. The _new2 variant below puts
    /// school_list first and top_org_id last, so switching between them means reordering arguments.
    /// </summary>
    public static DataTable ems_get_student_entry_sum(string top_org_id, string school_list, int school_year)
    {
        return ems_students.ems_get_student_entry_sum(top_org_id, school_list, school_year);
    }


    public static DataTable ems_get_student_entry_sum_new2(string school_list, int school_year, string top_org_id)
    {
        return ems_students.ems_get_student_entry_sum_new2(school_list, school_year, top_org_id);
    }

    /// <summary>
    /// Adds an int month to the arguments of ems_get_student_entry_sum in the same order.
    /// </summary>
    public static DataTable ems_get_student_entry_sum_month(string top_org_id, string school_list, int school_year, int month)
    {
        return ems_students.ems_get_student_entry_sum_month(top_org_id, school_list, school_year, month);
    }

    /// <summary>
    /// Takes a single int school_id rather than a school list, and no organisation.
    /// </summary>
    public static DataSet ems_get_student_entry_sum_monthly(int school_id, int school_year)
    {
        return ems_students.ems_get_student_entry_sum_monthly(school_id, school_year);
    }

    public static DataSet ems_get_student_entry_sum_monthly_new2(string school_list, int school_year, string top_org_id)
    {
        return ems_students.ems_get_student_entry_sum_monthly_new2(school_list, school_year, top_org_id);
    }

    /// <summary>
    /// Same argument order as ems_get_student_entry_sum, with organisation first.
    /// </summary>
    public static DataTable ems_get_student_exit_sum(string top_org_id, string school_list, int school_year)
    {
        return ems_students.ems_get_student_exit_sum(top_org_id, school_list, school_year);
    }

    /// <summary>
    /// Like the entry _new2 methods, this takes the school list first and the organisation last.
    /// </summary>
    public static System.Data.DataTable ems_get_student_exit_sum_new2(string school_list, int school_year, string top_org_id)
    {
        return ems_students.ems_get_student_exit_sum_new2(school_list, school_year, top_org_id);
    }

    /// <summary>
    /// Returns a DataSet for the monthly breakdown, where the non-monthly exit summary returns a
    /// DataTable.
    /// </summary>
    public static DataSet ems_get_student_exit_sum_monthly(string top_org_id, string school_list, int school_year)
    {
        return ems_students.ems_get_student_exit_sum_monthly(top_org_id, school_list, school_year);
    }

    public static DataSet ems_get_student_exit_sum_monthly_new2(string school_list, int school_year, string top_org_id)
    {
        return ems_students.ems_get_student_exit_sum_monthly_new2(school_list, school_year, top_org_id);
    }

    /// <summary>
    /// Takes no arguments and returns nothing; the method names are used as they stand.
    /// </summary>
    public static void Synch_interventoin_from_ps()
    {
        ems_students.Synch_interventoin_from_ps();        
    }

    public static void Synch_interventoin_from_ps_old()
    {
        ems_students.Synch_interventoin_from_ps_old();
    }

    /// <summary>
    /// Rebuilds this school year's attendance by staging meeting and daily records and then moving
    /// them into production. It returns the sum of the counts from the two loads.
    /// </summary>
    public static int SynchronizeAttendanceDetails_tmp(string PSDbOdbcConString)
    {
        // The school year is treated as starting in August. A run in March of year Y uses Y-1,
        // while a run in August or September of year Y uses Y.
        int sy = DateTime.Today.Year;
        if (DateTime.Today.Month < 8) sy = sy - 1;
        // The year is joined into the SQL text. If tbl_ps_schoolbrief has no row for it, Rows[0]
        // throws IndexOutOfRangeException before the staging table is touched.
        DataSet dsdt = ExecuteSQL("select top 1 begin_date,end_date from tbl_ps_schoolbrief where school_year=" + sy.ToString());
        DateTime syb, sda,syed;        
            // syb and sda both take begin_date, so the meeting and daily loads start from the same
            // day. A DBNull in a column makes its cast throw before the delete runs.
            syb = (DateTime)dsdt.Tables[0].Rows[0][0];
            sda = (DateTime)dsdt.Tables[0].Rows[0][0];
            syed = (DateTime)dsdt.Tables[0].Rows[0][1];
        // Empties the whole staging table, not only this year's rows, so it holds just what the
        // two loads below add. This must run before them.
        ExecNonQuery("delete from tbl_student_attendances_tmp  ");
        // Both loads pass true as their second argument. The int each returns is added into i,
        // which becomes this method's result.
        int i = ems_students.SynchronizeAttendance_meeting(syb, true, PSDbOdbcConString);//sync student_attendance_meeting for the whole school year since beginning;
        i = i + ems_students.SynchronizeAttendance_daily(sda, true, PSDbOdbcConString);//sync student_attendance_daily_info as of the beginning of school year; 
        // Runs only after both loads have filled the staging table, over the span from the
        // school-year start to today.
        ems_students.ems_move_att_tmp_to_product(syb, DateTime.Today);//move attendance in tmp into production
        return i;
    }

    /// <summary>
    /// Runs three steps in a fixed order with the same connection strings, organisation and year.
    /// An exception in any step stops the ones after it.
    /// </summary>
    public static void SynchronizeEnrolment(string PSOdbcConStr, string DosSqlConStr, string top_org_id, string school_year)
    {
        // Plain enrolment is synchronised first.
        ems_students.SynchronizeEnrolment(PSOdbcConStr, DosSqlConStr, top_org_id, school_year);
        // The section-assigned pass runs next, after the plain enrolment pass.
        ems_students.SynchronizeEnrolmentWithSectionAssigned(PSOdbcConStr, DosSqlConStr, top_org_id, school_year);
        // The section-assigned summary is rebuilt last, after both enrolment passes have run; it
        // takes only the database connection string.
        ems_students.ems_update_stu_sec_assigned_sum(DosSqlConStr, top_org_id, school_year);
    }

    public static DataTable GetAllSpecialEducationPrograms(string PSDbOdbcConString)
    {
        return ems_students.GetAllSpecialEducationPrograms(PSDbOdbcConString);
    }

    /// <summary>
    /// Same four string parameters in the same order as the four-argument
    /// GetStudentListWithSpecialEducationPrograms overload, but it calls a differently named
    /// ems_students method.
    /// </summary>
    public static DataTable GetStudentListWithSpecialEducation(string schoolid, string prgid, string grade, string PSDbOdbcConString)
    {
        return ems_students.GetStudentListWithSpecialEducation(schoolid, prgid, grade, PSDbOdbcConString);
    }

    /// <summary>
    /// school_year is an int and the authority code a string.
    /// </summary>
    public static DataSet ems_get_nominal_roll(int school_year, string auth_cd)
    {
        return ems_students.ems_get_nominal_roll(school_year, auth_cd);
    }

    /// <summary>
    /// The two benchmark values and b_date are text; the method returns whatever string
    /// ems_students produces.
    /// </summary>
    public static string AddStudentBenchmark(int student_id, 
       string Kg_LA_Benchmark,
       string Kg_Math_Benchmark, string b_date)
    {
        return ems_students.AddStudentBenchmark(student_id, Kg_LA_Benchmark, Kg_Math_Benchmark, b_date);
    }

    /// <summary>
    /// Updates address a benchmark by bmark_id. Adds and reads use student_id.
    /// </summary>
    public static void UpdateStudentBenchmark(int bmark_id, 
       string Kg_LA_Benchmark,
       string Kg_Math_Benchmark,
        string b_date)
    {
        ems_students.UpdateStudentBenchmark(bmark_id, Kg_LA_Benchmark, Kg_Math_Benchmark, b_date);
    }

    public static DataSet GetStudentBenchmarks(int student_id)
    {
        return ems_students.GetStudentBenchmarks(student_id);
    }

    public static void DeleteStudentOneKBMark(int bmark_id)
    {
        ems_students.DeleteStudentOneKBMark(bmark_id);
    }

    /// <summary>
    /// The nominal roll and budget are plain ints, forwarded with the school, grade and year ids in
    /// this fixed order.
    /// </summary>
    public static void Ems_save_nominal_roll(int school_id, int grade_id, int school_year, int NominalRoll, int budget, string auth_cd)
    {
        ems_students.Ems_save_nominal_roll(school_id, grade_id, school_year, NominalRoll, budget, auth_cd);
    }

    public static void ems_save_nominalroll_to_enrolment_history(string auth_cd, string sch_cd, int school_year)
    {
        ems_students.ems_save_nominalroll_to_enrolment_history(auth_cd, sch_cd, school_year);
    }

    /// <summary>
    /// Returns the string from ems_students. Both the source and target connection strings are
    /// supplied by the caller.
    /// </summary>
    public static string SynchronizeStudentProfileDemographicsFromPS(string PSDbOdbcConStr, string EmsDbConnectionStr, string TopOrgId, string school_year)
    {        
       return ems_students.SynchronizeStudentProfileDemographicsFromPS(PSDbOdbcConStr, EmsDbConnectionStr, TopOrgId, school_year);   
    }

    /// <summary>
    /// att_avg is a decimal, while mon_no and school_year are ints.
    /// </summary>
    public static void ems_save_att_history_sum(string org_name, int school_year, int mon_no, decimal att_avg)
    {
        ems_students.ems_save_att_history_sum(org_name, school_year, mon_no, att_avg);
    }
    public static void ems_save_band_reserve_annual_sum(int code, int ps_school_id, int school_year, int num, string auth_cd)
    {
        ems_students.ems_save_band_reserve_annual_sum(code, ps_school_id, school_year, num, auth_cd);
    }

    /// <summary>
    /// Today's date arrives as a string, and the connection string is supplied per call rather than
    /// held by the class.
    /// </summary>
    public static System.Data.DataTable ems_get_report_schedules_for_month_end(string todayStr,  string conString)
    {
        return ems_students.ems_get_report_schedules_for_month_end(todayStr,  conString);

    }

    public static System.Data.DataTable dossier_get_rpt_conv_req(string conString)
    {
        return ems_students.dossier_get_rpt_conv_req(conString);
    }
    /// <summary>
    /// suc carries the outcome of converting one report, identified by doc_id, together with the
    /// file name produced.
    /// </summary>
    public static void  ems_save_rpt_conv_req_result(string conString, string doc_id, string rpt_file_name, bool suc)
    {
        ems_students.ems_save_rpt_conv_req_result(conString, doc_id, rpt_file_name, suc);
    }

    /// <summary>
    /// The caller supplies the SQL script, titles and date range as they are, and the DataSet from
    /// ems_students comes back unchanged.
    /// </summary>
    public static DataSet dossier_request_rpt_conv(string conString, string user_id, string report_id, string school_year, string sql_script, string title, DateTime beginDate, DateTime endDate, string main_title)
    {
        return ems_students.dossier_request_rpt_conv(conString, user_id, report_id, school_year, sql_script, title, beginDate, endDate, main_title);
    }

    /// <summary>
    /// Identifies the request through a user schedule number instead of passing a script and dates.
    /// </summary>
    public static DataSet dossier_request_rpt_conv_from_sche(string conString, string user_id, string report_id, string user_sched_no, string school_year)
    {
        return ems_students.dossier_request_rpt_conv_from_sche( conString, user_id, report_id, user_sched_no, school_year);
    }

    public static System.Data.DataTable ems_get_report_schedules_for_month_begin(string todayStr, string conString)
    {
        return ems_students.ems_get_report_schedules_for_month_begin(todayStr, conString);
    }
    /// <summary>
    /// The weekday is a string, passed ahead of today's date string.
    /// </summary>
    public static System.Data.DataTable ems_get_report_schedules_by_weekday(string weekday, string todayStr, string conString)
    { 
        return ems_students.ems_get_report_schedules_by_weekday(weekday, todayStr, conString);
    }

    public static System.Data.DataTable ems_get_report_schedules_for_today(string todayStr, string conString)
    {
        return ems_students.ems_get_report_schedules_for_today(todayStr, conString);
    }

    /// <summary>
    /// user_id and report_id are ints here, while the schedule number and delivery date and time
    /// are strings.
    /// </summary>
    public static void  ems_save_report_delivery_result(string conString,int user_id, int report_id, string user_sched_no, string deliver_date, string deliver_time, bool suc)
    {
        ems_students.ems_save_report_delivery_result(conString, user_id, report_id, user_sched_no, deliver_date, deliver_time, suc);
    }

    public static System.Data.DataTable ems_get_staff_email_top_org_id(int user_id, string conString)
    {
        return ems_students.ems_get_staff_email_top_org_id(user_id, conString);
    }

    /// <summary>
    /// The date range is passed as strings, not DateTime values.
    /// </summary>
    public static System.Data.DataTable ps_rpt_intervention_summary(string beginDate, string endDate, string auth_cd, string conString)
    {
        return ems_students.ps_rpt_intervention_summary(beginDate, endDate, auth_cd, conString);
    }

    /// <summary>
    /// The six int flags and ids follow ps_id and the two date strings. They are positional and
    /// same-typed, so their order must match the callee.
    /// </summary>
    public static DataTable ps_rpt_interventions(int ps_id, string beginDate, string endDate, int type, int incom, int incoma, int inactive, string auth_cd, string conString)
    {
        return ems_students.ps_rpt_interventions(ps_id, beginDate, endDate, type, incom, incoma, inactive, auth_cd, conString);
    }

    /// <summary>
    /// Nineteen positional arguments: seven ints, two floats, nine trait and average strings, then
    /// rubric. Ints, floats and strings cannot swap across types, but values within one type can.
    /// </summary>
    public static void ems_save_LA_writing_mark_fa(int student_reg_id, int fa_Ideas_m, int fa_Org_m, int fa_Voc_m, int fa_SF_m, int fa_Voice_m, int fa_Conv_m, int fa_num, float fa_ave_m, float grade_ave_m, string fa_Ideas, string fa_Org, string fa_Voc, string fa_SF, string fa_Voice, string fa_Conv, string fa_ave, string grade_ave, string rubric)
    {
        ems_students.ems_save_LA_writing_mark_fa(student_reg_id, fa_Ideas_m, fa_Org_m, fa_Voc_m, fa_SF_m, fa_Voice_m, fa_Conv_m, fa_num, fa_ave_m, grade_ave_m, fa_Ideas, fa_Org, fa_Voc, fa_SF, fa_Voice, fa_Conv, fa_ave, grade_ave, rubric);
    }

    /// <summary>
    /// Mirrors the _fa save, with sp_total in place of fa_num and no rubric argument.
    /// </summary>
    public static void ems_save_LA_writing_mark_sp(int student_reg_id, int sp_Ideas_m, int sp_Org_m, int sp_Voc_m, int sp_SF_m, int sp_Voice_m, int sp_Conv_m, int sp_total, float sp_ave_m, float grade_ave_m, string sp_Ideas, string sp_Org, string sp_Voc, string sp_SF, string sp_Voice, string sp_Conv, string sp_ave, string grade_ave)
    {
        ems_students.ems_save_LA_writing_mark_sp(student_reg_id, sp_Ideas_m, sp_Org_m, sp_Voc_m, sp_SF_m, sp_Voice_m, sp_Conv_m, sp_total, sp_ave_m, grade_ave_m, sp_Ideas, sp_Org, sp_Voc, sp_SF, sp_Voice, sp_Conv, sp_ave, grade_ave);
    }

    public static System.Data.DataTable ems_get_LA_writing_marks_reg_id(int student_reg_id)
    {
        return ems_students.ems_get_LA_writing_marks_reg_id(student_reg_id);
    }

    public static System.Data.DataTable ems_get_Math_marks_by_reg_id(int student_reg_id)
    {
        return ems_students.ems_get_Math_marks_by_reg_id(student_reg_id);
    }

    /// <summary>
    /// term_no is a string for the Math calls, whereas the reading-mark calls below use a short.
    /// </summary>
    public static System.Data.DataTable ems_get_Math_marks_by_reg_id_term_no(int student_reg_id, string term_no)
    {
        return ems_students.ems_get_Math_marks_by_reg_id_term_no(student_reg_id, term_no);
    }

    public static void ems_del_Math_marks_by_reg_id_term_no(int student_reg_id, string term_no)
    {
        ems_students.ems_del_Math_marks_by_reg_id_term_no(student_reg_id, term_no);
    }

    /// <summary>
    /// Every value except the two bools arrives as a string, so any number or date conversion is
    /// left to ems_students.
    /// </summary>
    public static void ems_save_Math_marks(string student_reg_id, string term_no, string kn_gr_level_used, string kn_below_num, string kn_approaching_num, string kn_At, string kn_total_qstn, string kn_total_points, string kn_gr_level_achieved, string sk_gr_level_used, string sk_total_qstn, string sk_total_points, string sk_gr_level_achieved, string comments, bool req_resource, string staff_id_created, string date_tested, bool kn_calc_detail)
    {
        ems_students.ems_save_Math_marks(student_reg_id, term_no, kn_gr_level_used, kn_below_num, kn_approaching_num, kn_At, kn_total_qstn, kn_total_points, kn_gr_level_achieved, sk_gr_level_used, sk_total_qstn, sk_total_points, sk_gr_level_achieved, comments, req_resource, staff_id_created, date_tested, kn_calc_detail);
    }

    /// <summary>
    /// Takes the same arguments as ems_save_Math_marks plus previous_term_no at the end, which is
    /// also handed on.
    /// </summary>
    public static void ems_update_Math_marks(string student_reg_id, string term_no, string kn_gr_level_used, string kn_below_num, string kn_approaching_num, string kn_At, string kn_total_qstn, string kn_total_points, string kn_gr_level_achieved, string sk_gr_level_used, string sk_total_qstn, string sk_total_points, string sk_gr_level_achieved, string comments, bool req_resource, string staff_id_created, string date_tested,  bool kn_calc_detail, string previous_term_no)
    {
        ems_students.ems_update_Math_marks(student_reg_id, term_no, kn_gr_level_used, kn_below_num, kn_approaching_num, kn_At, kn_total_qstn, kn_total_points, kn_gr_level_achieved, sk_gr_level_used, sk_total_qstn, sk_total_points, sk_gr_level_achieved, comments, req_resource, staff_id_created, date_tested, kn_calc_detail, previous_term_no);
    }

    public static System.Data.DataTable ems_get_LA_reading_marks_reg_id(int student_reg_id)
    {
        return ems_students.ems_get_LA_reading_marks_reg_id(student_reg_id);
    }

    /// <summary>
    /// A reading-mark row is picked by the pair of student_reg_id and a DateTime test_date.
    /// </summary>
    public static System.Data.DataTable ems_get_LA_reading_marks_details(int student_reg_id, DateTime test_date)
    {
        return ems_students.ems_get_LA_reading_marks_details(student_reg_id, test_date);
    }

    /// <summary>
    /// Mixes float, decimal and string scores in a fixed order, with RFA_eq_gr the only decimal.
    /// </summary>
    public static void ems_save_LA_reading_marks(int student_reg_id, DateTime test_date, int term_no, string fill_form, float WRA, float RFA, decimal RFA_eq_gr, float RFE, string RFE_desc, float RC)
    {
        ems_students.ems_save_LA_reading_marks(student_reg_id, test_date, term_no, fill_form, WRA, RFA, RFA_eq_gr, RFE, RFE_desc, RC);
    }

    public static void ems_save_LA_reading_marks_16_dtl(int student_reg_id, short term_no, string spelling, string sight_words, string compreh, string fluency, string STAR, string sight_words_form, string compreh_form, string fluency_form, string STAR_early)
    {
        ems_students.ems_save_LA_reading_marks_16_dtl(student_reg_id, term_no, spelling, sight_words, compreh, fluency, STAR, sight_words_form, compreh_form, fluency_form, STAR_early);
    }

    /// <summary>
    /// Extends the _16_dtl save with compreh_form_n and fluency_form_n placed before STAR_early, so
    /// that last string moves from tenth to twelfth position.
    /// </summary>
    public static void ems_save_LA_reading_marks_16_dtl_new(int student_reg_id, short term_no, string spelling, string sight_words, string compreh_score, string fluency_score, string STAR, string sight_words_form, string compreh_form, string fluency_form, string compreh_form_n, string fluency_form_n, string STAR_early)
    {
        ems_students.ems_save_LA_reading_marks_16_dtl_new(student_reg_id, term_no, spelling, sight_words, compreh_score, fluency_score, STAR, sight_words_form, compreh_form, fluency_form, compreh_form_n, fluency_form_n, STAR_early);
    }

    /// <summary>
    /// Covers only the comprehension and fluency fields of the _new save, with the same short
    /// term_no.
    /// </summary>
    public static void ems_save_LA_reading_marks_jhs_new(int student_reg_id, short term_no, string compreh_score, string fluency_score, string compreh_form, string fluency_form, string compreh_form_n, string fluency_form_n)
    {
        ems_students.ems_save_LA_reading_marks_jhs_new(student_reg_id, term_no, compreh_score, fluency_score, compreh_form, fluency_form, compreh_form_n, fluency_form_n);
    }


    public static System.Data.DataTable ems_get_LA_reading_marks_16_reg_id(int student_reg_id)
    {
        return ems_students.ems_get_LA_reading_marks_16_reg_id(student_reg_id);
    }

    /// <summary>
    /// Unlike the DataTable reads above, this one also takes a string top_org_id and returns a
    /// DataSet.
    /// </summary>
    public static System.Data.DataSet ems_get_LA_reading_marks_16_dtl_reg_id(int student_reg_id, string top_org_id)
    {
        return ems_students.ems_get_LA_reading_marks_16_dtl_reg_id(student_reg_id, top_org_id);
    }

    public static System.Data.DataSet ems_get_LA_reading_marks_jhs_reg_id(int student_reg_id, string top_org_id)
    {
        return ems_students.ems_get_LA_reading_marks_jhs_reg_id(student_reg_id, top_org_id);
    }

    public static System.Data.DataTable ems_get_LA_reading_marks_16_dtl_term(int student_reg_id, short term_no)
    {
        return ems_students.ems_get_LA_reading_marks_16_dtl_term(student_reg_id, term_no);
    }

    public static System.Data.DataTable ems_get_LA_reading_marks_jhs_term(int student_reg_id, short term_no)
    {
        return ems_students.ems_get_LA_reading_marks_jhs_term(student_reg_id, term_no);
    }

    public static void ems_save_LA_reading_marks_16_comments(int student_reg_id, string comments)
    {
        ems_students.ems_save_LA_reading_marks_16_comments(student_reg_id, comments);
    }
    
    public static System.Data.DataSet ems_get_student_achv_sum_desc(int student_reg_id)
    {
        return ems_students.ems_get_student_achv_sum_desc(student_reg_id);
    }

    /// <summary>
    /// Deletes by registration and test date. The _16 and _jhs deletes below use a short term_no
    /// instead.
    /// </summary>
    public static void ems_del_LA_reading_marks(int student_reg_id, DateTime test_date)
    {
        ems_students.ems_del_LA_reading_marks(student_reg_id, test_date);
    }

    public static void ems_del_LA_reading_marks_16(int student_reg_id, short term_no)
    {
        ems_students.ems_del_LA_reading_marks_16(student_reg_id, term_no);
    }

    public static void ems_del_LA_reading_marks_jhs(int student_reg_id, short term_no)
    {
        ems_students.ems_del_LA_reading_marks_jhs(student_reg_id, term_no);
    }

    public static System.Data.DataTable ems_get_student_exit_sum_month(string top_org_id, string school_list, int school_year, int month)
    {
        return ems_students.ems_get_student_exit_sum_month(top_org_id, school_list, school_year, month);
    }

    /// <summary>
    /// Returns the string from ems_students. The PS connection string comes first and the EMS
    /// connection string second.
    /// </summary>
    public static string SynchronizePSStaffData(string PSOdbcConStr, string EmsDBConStr, string top_org_id)
    {
        return ems_students.SynchronizePSStaffData(PSOdbcConStr, EmsDBConStr, top_org_id);
    }

    public static string SynchronizeStudentEnrolmentDetails(string PSOdbcConStr, string EmsDBConStr, string top_org_id, string school_year)
    {
        return ems_students.SynchronizeStudentEnrolmentDetails(PSOdbcConStr, EmsDBConStr, top_org_id, school_year);
    }

    /// <summary>
    /// Takes school_year first and dosConStr before PSConStr. The calls below reorder these to
    /// match each callee, so callers must follow this signature.
    /// </summary>
    public static string SyncStudentEnrolmentDetailsAndTeachers(string school_year, string top_org_id, string dosConStr, string PSConStr)
    { 
        string re="";
        // Staff are synchronised before enrolment details.
        re = ems_students.SynchronizePSStaffData(PSConStr, dosConStr, top_org_id);

        // The enrolment result is appended directly to the staff result with no separator; an
        // exception in either call ends the method without a result.
        re += ems_students.SynchronizeStudentEnrolmentDetails(PSConStr, dosConStr, top_org_id, school_year);

        return re;
    }

    /// <summary>
    /// Two overloads exist. This one takes a connection string and returns nothing, while the later
    /// one omits it and returns a string.
    /// </summary>
    public static void ems_sync_individual_stu_att(string ConStr, DateTime startDate, DateTime endDate, string top_org_id, string school_year)
    {
        ems_students.ems_sync_individual_stu_att(ConStr, startDate, endDate, top_org_id, school_year);
    }

    public static string SyncAttendanceDetailsPhase1_odbc(string EmsConStr, string OdbcConStr, DateTime startDate, DateTime endDate, string top_org_id, string school_year)
    {
        return ems_students.SyncAttendanceDetailsPhase1_odbc(EmsConStr, OdbcConStr, startDate, endDate, top_org_id, school_year);
    }
    
    /// <summary>
    /// Converts the grade marker "all" to "0" before forwarding.
    /// </summary>
    public static DataTable ems_get_rpt_scr_no_for_sch_grade(string top_org_id, string ps_school_id, string ps_grade_id)
    {
        // Only the exact, case-sensitive "all" is replaced. Any other value, including "ALL" or
        // null, goes through unchanged.
        if (ps_grade_id == "all")
            ps_grade_id="0";

        return ems_students.ems_get_rpt_scr_no_for_sch_grade(top_org_id, ps_school_id, ps_grade_id);
    }

    public static DataTable ems_get_rpt_scr_no_by_reg_id(string stu_reg_id)
    {
        return ems_students.ems_get_rpt_scr_no_by_reg_id(stu_reg_id);
    }

    public static DataTable ems_get_school_years_by_org(string top_org_id)
    {
        return ems_students.ems_get_school_years_by_org(top_org_id);
    }

    public static System.Data.DataTable ems_get_ps_schools_by_org(string top_org_id)
    {
        return ems_students.ems_get_ps_schools_by_org(top_org_id);
    }

    public static System.Data.DataTable ems_get_grade_by_ps_sch(string top_org_id, string ps_school_id)
    {
        return ems_students.ems_get_grade_by_ps_sch(top_org_id, ps_school_id);
    }

    /// <summary>
    /// All four values are strings, including school_year and grade_id.
    /// </summary>
    public static System.Data.DataTable ems_get_ps_tch_by_sch_gr(string top_org_id, string school_year, string ps_school_id, string grade_id)
    {
        return ems_students.ems_get_ps_tch_by_sch_gr(top_org_id, school_year, ps_school_id, grade_id);
    }

    public static System.Data.DataTable ems_get_home_room_by_sch_gr_tch(string top_org_id, string school_year, string ps_school_id, string grade_id, string ps_teacher_id)
    {
        return ems_students.ems_get_home_room_by_sch_gr_tch(top_org_id, school_year, ps_school_id, grade_id, ps_teacher_id);
    }

    public static System.Data.DataTable ems_get_students_for_teacher(string top_org_id, string school_year, string ps_school_id, string grade_id, string ps_teacher_id, string home_room)
    {
        return ems_students.ems_get_students_for_teacher(top_org_id, school_year, ps_school_id, grade_id, ps_teacher_id, home_room);
    }

    /// <summary>
    /// The student is assigned from ps_teacherid to des_ps_teacher_id for the given course number
    /// and year.
    /// </summary>
    public static void ems_assign_student_to_teacher(string top_org_id, string ps_student_id, string ps_course_number, string ps_teacherid, string school_year, string des_ps_teacher_id)
    {
        ems_students.ems_assign_student_to_teacher(top_org_id, ps_student_id, ps_course_number, ps_teacherid,  school_year,  des_ps_teacher_id);
    }

    public static void ems_remove_student_from_teacher(string top_org_id, string ps_student_id, string ps_course_number, string ps_teacherid, string school_year)
    {
        ems_students.ems_remove_student_from_teacher(top_org_id, ps_student_id, ps_course_number, ps_teacherid, school_year);
    }

    /// <summary>
    /// The caller supplies the PowerSchool rows as a DataTable, so no connection string is needed.
    /// </summary>
    public static string ems_sync_student_basic_demo_from_PS(string top_org_id, string school_year, System.Data.DataTable ps_dt)
    {
        return ems_students.ems_sync_student_basic_demo_from_PS(top_org_id,school_year,ps_dt);
    }

    /// <summary>
    /// Like the method above, it works on a caller-supplied DataTable, limited to startDate through
    /// endDate.
    /// </summary>
    public static string sync_attendance_details_from_PS(string top_org_id, string school_year, DateTime startDate, DateTime endDate, System.Data.DataTable ps_dt)
    {
        return ems_students.sync_attendance_details_from_PS(top_org_id, school_year, startDate, endDate, ps_dt);
    }

    public static string sync_attendance_dailyInfo_from_PS(string top_org_id, string school_year, DateTime startDate, DateTime endDate, System.Data.DataTable ps_dt)
    {
        return ems_students.sync_attendance_dailyInfo_from_PS(top_org_id, school_year, startDate, endDate, ps_dt);
    }

    /// <summary>
    /// Takes only the date range and organisation; no connection string or school year is passed.
    /// </summary>
    public static string SyncAttendancePhase2(DateTime startDate, DateTime endDate, string top_org_id)
    {
        return ems_students.SyncAttendancePhase2(startDate, endDate, top_org_id);
    }

    public static string ems_sync_individual_stu_att(DateTime startDate, DateTime endDate, string top_org_id, string school_year)
    {
        return ems_students.ems_sync_individual_stu_att(startDate, endDate, top_org_id, school_year);
    }

    public static string ipp_approve_transfer(string student_id, string school_request_id, string request_by_id, string current_school_id, string login_id)
    {
        return ems_students.ipp_approve_transfer(  student_id,  school_request_id,  request_by_id,  current_school_id, login_id);
    }

    /// <summary>
    /// Eighteen arguments go by position: mostly strings, with psgender and enroll_status as bools.
    /// Reordering same-typed strings would still compile.
    /// </summary>
    public static string ipp_update_student_info(string reg_id, string gr, string reg_date,
        string psfname, string psmname, string pslname, string band_num1, string band_num2,
        string psprovid, string psstudnum, string psDOB, bool psgender, string treaty_status, string previous_schools,
        string login_id, bool enroll_status, string band_num3, string home_room)
    {
        return ems_students.ipp_update_student_info(reg_id, gr, reg_date,
        psfname, psmname, pslname, band_num1, band_num2, psprovid, psstudnum, psDOB, psgender, treaty_status, previous_schools,
        login_id, enroll_status, band_num3, home_room);
    }


    /// <summary>
    /// Contact and guardian phone numbers arrive split into area, first and last parts, each as a
    /// separate string.
    /// </summary>
    public static string ipp_update_student_contact(string student_id, string address1, string city, string province, string postal_code, 
        string phone_area1, string phone_f1, string phone_l1, 
        string g1_f_name, string g1_l_name, string g1_phone_area1, string g1_phone_f1, string g1_phone_l1, string login_id)
    {
        return ems_students.ipp_update_student_contact(student_id, address1, city, province, postal_code,
        phone_area1, phone_f1, phone_l1,
        g1_f_name, g1_l_name, g1_phone_area1, g1_phone_f1, g1_phone_l1, login_id);
    }

    /// <summary>
    /// Takes the two codes as strings and returns nothing.
    /// </summary>
    public static void ems_set_ror_code(string student_id, string ror, string bor)
    {
        ems_students.ems_set_ror_code(student_id, ror, bor);
    }

    public static System.Data.DataTable ipp_get_dossier_powerschool(string top_org_id, string powerschool_id)
    { 
        return ems_students.ipp_get_dossier_powerschool(top_org_id, powerschool_id);
    }
    
    /// <summary>
    /// The school rows arrive as a caller-supplied DataTable, and the district id and year as
    /// strings.
    /// </summary>
    public static string SyncSchoolBriefInfoFromPS(string district_id, string school_year, System.Data.DataTable dt_school)
    {
        return ems_students.SyncSchoolBriefInfoFromPS(district_id, school_year, dt_school);
    }

}
}
