/*
 * Enrols fresh students for organisation 86 in each test. Enrol and AddReg insert into
 * ems_students and ems_student_registration and return the generated ids. The tests then call
 * ems_controller save, update and delete methods and read the rows back. The Year field and the
 * lastPsId counter are shared by every test, so each test works only with its own newly generated
 * student, registration and PS ids. The constructor ensures the organisation row exists before any
 * enrolment refers to it. Col returns raw cell values, so the assertions also pin the column
 * types: int, long, decimal, DateTime or DBNull.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace PritaFen.Tests
{
    // Student records (registrations, profiles, comments, interventions, levels, benchmarks, marks, class lists,
    // attendance figures, scheduled reports, registration edits) through ems_controller against the Dossier stand-in
    public class StudentRecordTests
    {
        /// <summary>
        /// Kept as a string because it is concatenated into SQL text and passed to string
        /// parameters.
        /// </summary>
        const string Org = "86";
        /// <summary>
        /// Seven months back turns an August start into the school year. In March 2025 Year is
        /// 2024, and in August 2025 it is 2025.
        /// </summary>
        static readonly int Year = DateTime.Today.AddMonths(-7).Year;
        /// <summary>
        /// Static, so successive Enrol calls get 860001, 860002 and so on for as long as the test
        /// process runs.
        /// </summary>
        static int lastPsId = 860000;

        public StudentRecordTests()
        {
            StandIns.Use();
            // xUnit builds a new instance for every test, so the insert skips the existing
            // organisation instead of failing.
            ems_controller.ExecNonQuery("insert into tbl_top_orgs values (86, 'AUTH86', 'Test org') on conflict do nothing");
        }

        // a student registered this school year; returns (student_id, student_reg_id, ps_student_id)
        static (int stu, int reg, int ps) Enrol(string name, int school = 8601, int grade = 3, int year = 0)
        {
            // Pre-increment hands out the next unused PS id before it is stored.
            int ps = ++lastPsId;
            string stu = ems_controller.ExecScalar("insert into ems_students (ps_student_id, top_org_id, f_name, l_name) values ("
                + ps + ", " + Org + ", '" + name + "', 'Test') returning student_id");
            // A year of 0 means the current Year, so the default enrolment is always current.
            return (int.Parse(stu), AddReg(stu, year == 0 ? Year : year, school, grade), ps);
        }

        /// <summary>
        /// The home room is "R" plus the grade, for example "R4" for grade 4, and TeacherClassLists
        /// relies on that. The enroll status starts as 'A'.
        /// </summary>
        static int AddReg(string stu, int year, int school, int grade)
        {
            return int.Parse(ems_controller.ExecScalar("insert into ems_student_registration (student_id, school_year, school_id, grade_id,"
                + " home_room, enroll_status, top_org_id) values (" + stu + ", " + year + ", " + school + ", " + grade + ", 'R" + grade
                + "', 'A', " + Org + ") returning student_reg_id"));
        }

        /// <summary>
        /// Values are left untyped so that assertions compare the exact types the queries return.
        /// </summary>
        static object[] Col(DataTable t, string col) { return t.Rows.Cast<DataRow>().Select(r => r[col]).ToArray(); }

        [Fact]
        public void FindRegistration()
        {
            var a = Enrol("Ann");
            var b = Enrol("Ben", 8602, 4);
            int old = AddReg(a.stu.ToString(), Year - 1, 8601, 2);

            // Years come back newest first: the current one and then the one added through AddReg.
            Assert.Equal(new object[] { Year, Year - 1 }, Col(ems_controller.GetStudentRegSchoolYears(a.stu).Tables[0], "school_year"));
            Assert.Equal(a.reg, ems_controller.GetLatestStudentRegInfo(a.stu).Tables[0].Rows[0]["student_reg_id"]);
            Assert.Equal(old, ems_controller.GetStudentRegInfoBySchoolYear(a.stu, Year - 1).Tables[0].Rows[0]["student_reg_id"]);
            // Ben has no registration for the previous year, so the lookup is expected to return
            // no rows.
            Assert.Empty(ems_controller.GetStudentRegInfoBySchoolYear(b.stu, Year - 1).Tables[0].Rows);
            var current = Col(ems_controller.GetAllCurrentStudents().Tables[0], "student_reg_id");
            Assert.Contains(a.reg, current);
            Assert.Contains(b.reg, current);
            // Only current-year registrations count as current, so the older registration for Ann
            // is excluded.
            Assert.DoesNotContain(old, current);
            // The lookup goes from organisation and PS id back to the generated student_id.
            Assert.Equal(b.stu, ems_controller.ipp_get_dossier_powerschool(Org, b.ps.ToString()).Rows[0]["student_id"]);
        }

        [Fact]
        public void ProfileLists()
        {
            var a = Enrol("Al", 8611, 1);
            var b = Enrol("Bo", 8611, 2);
            var c = Enrol("Cy", 8612, 1);

            // Lists every grade in school 8611 for the year, in registration order.
            Assert.Equal(new object[] { a.reg, b.reg }, Col(ems_controller.GetStudentProfilesList_old(Year, 8611).Tables[0], "student_reg_id"));
            Assert.Equal(new object[] { c.reg }, Col(ems_controller.GetStudentProfilesList(Year, 8612, 1).Tables[0], "student_reg_id"));
            // The schools go in as one comma-separated string, and grade 1 selects Al and Cy
            // across both schools.
            Assert.Equal(new object[] { a.reg, c.reg }, Col(ems_controller.GetStudentProfilesList_allinone(Org, Year, "8611, 8612", 1).Tables[0], "student_reg_id"));
            Assert.Contains(b.reg, Col(ems_controller.GetStudentProfilesList_one_grade(Year, 2).Tables[0], "student_reg_id"));
            Assert.Contains(c.reg, Col(ems_controller.GetStudentProfilesList(Year).Tables[0], "student_reg_id"));
            // School 8612 has no grade-2 student, so the result is empty rather than an error.
            Assert.Empty(ems_controller.GetStudentProfilesList(Year, 8612, 2).Tables[0].Rows);
        }

        [Fact]
        public void ProfileViewAndSave()
        {
            var a = Enrol("Di");
            ems_controller.SaveStudentProfile1(a.stu, "Meets", "Below", "", "", "", "", "", "", "", "", "", "3", "", "", "2", "", "", "", "", "");
            ems_controller.SaveOneyearofStudentProfile1(a.reg, "90%", "ESL", "reads daily");
            // The second save for the same registration replaces the first, and 359 reads back
            // 93%.
            ems_controller.SaveOneyearofStudentProfile1(a.reg, "93%", "ESL", "reads daily");
            ems_controller.SaveOneyearofStudentProfile2(a.reg, "2", "3", "4", "1");
            ems_controller.ExecNonQuery("insert into tbl_pat_results values (" + a.stu + ", 3, 'Acceptable', 'Excellence')");
            // The grade-3 PAT row appears in the profile as la_total_3 and math_3 only after this
            // refresh.
            ems_controller.RefreshPATToStuProfile();
            ems_controller.ems_save_LA_writing_mark_fa(a.reg, 3, 3, 3, 3, 3, 3, 6, 3f, 3f, "3", "3", "3", "3", "3", "3", "3", "3", "B");

            DataRow p = ems_controller.GetStudentProfile1_new(a.reg).Tables[0].Rows[0];
            Assert.Equal(new object[] { "Meets", "3", "2", "Acceptable", "Excellence" },
                new[] { p["kg_la_benchmark"], p["la_writing_3"], p["la_reading_3"], p["la_total_3"], p["math_3"] });
            p = ems_controller.GetStudentProfile2_new(a.reg, "1").Tables[0].Rows[0];
            Assert.Equal(new object[] { "93%", "ESL", "4" }, new[] { p["attendance"], p["program"], p["starlevel_june"] });
            ems_controller.AddNewStudentOneyearOfComments(a.reg, "good term", 1);
            DataSet all = ems_controller.GetStudentProfileAllInOne_CurrentYear(a.reg);
            // The all-in-one result has four tables, with the comments in table 1.
            Assert.Equal(4, all.Tables.Count);
            Assert.Equal("good term", all.Tables[1].Rows[0]["comment"]);
            DataRow w = ems_controller.ems_get_student_achv_sum_desc(a.reg).Tables[0].Rows[0];
            // The count arrives as a long (1L), so comparing it with an int would fail.
            Assert.Equal(new object[] { "LA writing", 1L, "3" }, w.ItemArray);
        }

        [Fact]
        public void YearlyComments()
        {
            var a = Enrol("Ed");
            int c1 = ems_controller.AddNewStudentOneyearOfComments(a.reg, "Works hard", 7);
            // The apostrophes are expected to round-trip unchanged through the save.
            int c2 = ems_controller.AddNewStudentOneyearOfComments(a.reg, "O'Neil's remark", 8);
            ems_controller.UpdateStudentOneyearOfComments(c1, "Works very hard", 7);
            Assert.Equal(new object[] { "Works very hard", "O'Neil's remark" }, Col(ems_controller.GetOneYearOfStudentComments(a.reg, "7").Tables[0], "comment"));
            ems_controller.DeleteStudentOneYearofComment(c1);
            Assert.Equal(new object[] { c2 }, Col(ems_controller.GetOneYearOfStudentComments(a.reg, "7").Tables[0], "comment_id"));
            // Looking up a deleted comment by id is expected to return no rows, not to throw.
            Assert.Empty(ems_controller.GetStudentOneYearOfCommentById(c1).Tables[0].Rows);
        }

        [Fact]
        public void Interventions()
        {
            var a = Enrol("Flo", 8621);
            var b = Enrol("Gus", 8621);
            ems_controller.AddNewIntervention(a.reg, "reading group", 5);
            ems_controller.AddNewIntervention(a.reg, "tutor", 5);
            // Rows[1] is the second intervention added ("tutor"), which relies on the rows coming
            // back in insertion order.
            int id = (int)ems_controller.GetStudentInterventions(a.reg).Tables[0].Rows[1]["intervention_id"];
            ems_controller.UpdateIntervention(id, "tutor twice a week", 6);
            Assert.Equal("tutor twice a week", ems_controller.GetStudentInterventionsById(id).Tables[0].Rows[0]["comments"]);
            // 1 October of Year lies inside the 1 September to 30 June range used at 398.
            string day = new DateTime(Year, 10, 1).ToString("yyyy-MM-dd");
            ems_controller.ExecNonQuery("insert into tbl_ps_interventions values (86001, " + b.ps + ", '" + day + "', 2, 'C', 'speech', 9),"
                + " (86002, " + b.ps + ", '" + day + "', 2, 'A', 'math club', 9)");
            ems_controller.Synch_interventoin_from_ps();
            // The PS sync runs twice, and 396 still expects exactly two rows, so a repeated sync
            // must not duplicate interventions.
            ems_controller.Synch_interventoin_from_ps();
            Assert.Equal(new object[] { "speech", "math club" }, Col(ems_controller.GetStudentInterventions(b.reg).Tables[0], "comments"));

            string from = new DateTime(Year, 9, 1).ToString("yyyy-MM-dd"), to = new DateTime(Year + 1, 6, 30).ToString("yyyy-MM-dd");
            // DataTable.Select filters in memory for type 2. The two PS interventions count as 2L,
            // and one of them counts as completed.
            DataRow s = ems_controller.ps_rpt_intervention_summary(from, to, "AUTH86", StandIns.DB1).Select("type = 2")[0];
            Assert.Equal(new object[] { 8621, 2L, 1L }, new[] { s["school_id"], s["interventions"], s["completed"] });
            Assert.Equal(new object[] { "math club" }, Col(ems_controller.ps_rpt_interventions(8621, from, to, 2, 0, 1, 0, "AUTH86", StandIns.DB1), "comments"));
        }

        [Fact]
        public void CurrentLevels()
        {
            var a = Enrol("Hal");
            // Dates may be given without zero padding. An empty date is stored as today, as 413
            // checks.
            string id1 = ems_controller.AddStudentCurLevel(a.reg, "W2", "M2", "R2", "2024-9-15");
            string id2 = ems_controller.AddStudentCurLevel(a.reg, "W3", "M3", "R3", "");
            ems_controller.UpdateStudentCurLevel(int.Parse(id1), "W2+", "M2", "R2", "2024-9-16");
            DataTable t = ems_controller.GetStudentCurLevel(a.reg).Tables[0];
            Assert.Equal(new object[] { "W2+", "W3" }, Col(t, "cur_writing_level"));
            Assert.Equal(new object[] { new DateTime(2024, 9, 16), DateTime.Today }, Col(t, "updated_date"));
            ems_controller.DeleteStudentCurLevel(int.Parse(id1));
            // After the delete only the second level is left, identified by the id
            // AddStudentCurLevel returned as a string.
            Assert.Equal(new object[] { int.Parse(id2) }, Col(ems_controller.GetStudentCurLevel(a.reg).Tables[0], "cur_level_id"));
        }

        [Fact]
        public void KindergartenBenchmarks()
        {
            var a = Enrol("Ida", 8601, 0);
            // Benchmarks are keyed by student id, not by registration id.
            string b1 = ems_controller.AddStudentBenchmark(a.stu, "Beginning", "Developing", "2024-10-1");
            string b2 = ems_controller.AddStudentBenchmark(a.stu, "Developing", "Developing", "");
            ems_controller.UpdateStudentBenchmark(int.Parse(b1), "Beginning", "Beginning", "2024-10-2");
            DataTable t = ems_controller.GetStudentBenchmarks(a.stu).Tables[0];
            Assert.Equal(new object[] { "Beginning", "Developing" }, Col(t, "kg_math_benchmark"));
            // The update moved the first date to 2 October, and the empty date became today.
            Assert.Equal(new object[] { new DateTime(2024, 10, 2), DateTime.Today }, Col(t, "b_date"));
            ems_controller.DeleteStudentOneKBMark(int.Parse(b2));
            Assert.Single(ems_controller.GetStudentBenchmarks(a.stu).Tables[0].Rows);
        }

        [Fact]
        public void HighSchoolCtsCredits()
        {
            var a = Enrol("Jo", 8601, 10);
            // The credit arguments 1, 1 and 5 add up to the total_credits of 7 read from the first
            // row.
            ems_controller.SaveCTS(a.stu.ToString(), "Foods 1010", 1, 10, "4");
            ems_controller.SaveCTS(a.stu.ToString(), "Wood 1010", 1, 10, "4");
            ems_controller.SaveCTS(a.stu.ToString(), "Foods 2010", 5, 11, "4");
            DataTable t = ems_controller.GetHighSchoolMarks(a.stu, 86).Tables[0];
            Assert.Equal(7L, t.Rows[0]["total_credits"]);
            // Row 1 is Wood 1010, the second saved, so deleting it leaves the two Foods courses.
            ems_controller.DeleteCTS(t.Rows[1]["id"].ToString(), "4");
            t = ems_controller.GetHighSchoolMarks(a.stu, 86).Tables[0];
            Assert.Equal(new object[] { "Foods 1010", "Foods 2010" }, Col(t, "cts_name"));
            // Organisation 87 yields no rows for the same student.
            Assert.Empty(ems_controller.GetHighSchoolMarks(a.stu, 87).Tables[0].Rows);
        }

        [Fact]
        public void WritingMarks()
        {
            var a = Enrol("Kim");
            ems_controller.ems_save_LA_writing_mark_fa(a.reg, 2, 2, 2, 2, 2, 2, 6, 2f, 2f, "2", "2", "2", "2", "2", "2", "2", "2", "A");
            ems_controller.ems_save_LA_writing_mark_sp(a.reg, 4, 3, 4, 3, 4, 3, 6, 3.5f, 2.75f, "4", "3", "4", "3", "4", "3", "3", "3");
            // A second "fa" save replaces the first, so one fa row and one sp row remain. ideas_m
            // is 3 from this save and 4 from the sp save.
            ems_controller.ems_save_LA_writing_mark_fa(a.reg, 3, 2, 2, 2, 2, 2, 6, 2.17f, 2.75f, "3", "2", "2", "2", "2", "2", "2", "3", "A");
            DataTable t = ems_controller.ems_get_LA_writing_marks_reg_id(a.reg);
            Assert.Equal(new object[] { "fa", "sp" }, Col(t, "kind"));
            Assert.Equal(new object[] { 3, 4 }, Col(t, "ideas_m"));
            // ave_m comes back as a double, 3.5 from the spring save.
            Assert.Equal(3.5, (double)t.Rows[1]["ave_m"]);
        }

        [Fact]
        public void MathMarks()
        {
            string reg = Enrol("Lu").reg.ToString();
            // Empty strings are stored as DBNull, and the empty date as today, as 469 checks.
            ems_controller.ems_save_Math_marks(reg, "1", "3", "", "4", "6", "10", "8.5", "3", "", "", "", null, "", false, "2", "", true);
            ems_controller.ems_save_Math_marks(reg, "2", "3", "1", "2", "7", "10", "9", "3", "4", "20", "15.5", "4", "check facts", true, "2", "2024-11-5", false);
            // The last argument "2" names the stored term, which this call moves to term 3 and
            // updates, leaving terms 1 and 3.
            ems_controller.ems_update_Math_marks(reg, "3", "3", "1", "2", "7", "10", "9.5", "3", "4", "20", "16", "4", "moved", true, "2", "2024-11-6", false, "2");
            DataTable t = ems_controller.ems_get_Math_marks_by_reg_id(int.Parse(reg));
            Assert.Equal(new object[] { 1, 3 }, Col(t, "term_no"));
            Assert.Equal(new object[] { DBNull.Value, DateTime.Today, DBNull.Value }, new[] { t.Rows[0]["kn_below_num"], t.Rows[0]["date_tested"], t.Rows[0]["comments"] });
            Assert.Equal(16m, ems_controller.ems_get_Math_marks_by_reg_id_term_no(int.Parse(reg), "3").Rows[0]["sk_total_points"]);
            ems_controller.ems_del_Math_marks_by_reg_id_term_no(int.Parse(reg), "1");
            Assert.Single(ems_controller.ems_get_Math_marks_by_reg_id(int.Parse(reg)).Rows);
        }

        [Fact]
        public void ReadingMarks()
        {
            int reg = Enrol("Mo").reg;
            DateTime d1 = new DateTime(2024, 10, 3), d2 = new DateTime(2025, 2, 3);
            // Reading marks are keyed by registration and test date, and 483 deletes by that date.
            ems_controller.ems_save_LA_reading_marks(reg, d1, 1, "A", 10f, 20f, 2.5m, 30f, "fair", 40f);
            ems_controller.ems_save_LA_reading_marks(reg, d2, 2, "B", 11f, 21f, 3.1m, 31f, "good", 41f);
            Assert.Equal(3.1m, ems_controller.ems_get_LA_reading_marks_details(reg, d2).Rows[0]["rfa_eq_gr"]);
            ems_controller.ems_del_LA_reading_marks(reg, d1);
            Assert.Equal(new object[] { d2 }, Col(ems_controller.ems_get_LA_reading_marks_reg_id(reg), "test_date"));

            ems_controller.ems_save_LA_reading_marks_16_dtl(reg, 1, "12", "30", "B", "C", "2.1", "1", "2", "3", "E1");
            // Empty strings are stored as DBNull, and "95" as the integer 95 in fluency_score.
            ems_controller.ems_save_LA_reading_marks_16_dtl_new(reg, 2, "14", "", "", "95", "2.4", "1", "", "2", "", "F2", "E2");
            ems_controller.ems_save_LA_reading_marks_16_comments(reg, "reads with expression");
            DataRow t2 = ems_controller.ems_get_LA_reading_marks_16_dtl_term(reg, 2).Rows[0];
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, 95, "F2" }, new[] { t2["sight_words"], t2["compreh_score"], t2["fluency_score"], t2["fluency_form_n"] });
            // The organisation filter gives both terms for "86" and none for "87".
            Assert.Equal(2, ems_controller.ems_get_LA_reading_marks_16_dtl_reg_id(reg, Org).Tables[0].Rows.Count);
            Assert.Empty(ems_controller.ems_get_LA_reading_marks_16_dtl_reg_id(reg, "87").Tables[0].Rows);
            Assert.Equal("reads with expression", ems_controller.ems_get_LA_reading_marks_16_reg_id(reg).Rows[0]["comments"]);
            ems_controller.ems_del_LA_reading_marks_16(reg, 1);
            Assert.Single(ems_controller.ems_get_LA_reading_marks_16_dtl_reg_id(reg, Org).Tables[0].Rows);

            ems_controller.ems_save_LA_reading_marks_jhs_new(reg, 1, "70", "", "3", "", "", "");
            ems_controller.ems_save_LA_reading_marks_jhs_new(reg, 2, "75", "120", "3", "4", "G7", "G8");
            Assert.Equal(new object[] { 70, 75 }, Col(ems_controller.ems_get_LA_reading_marks_jhs_reg_id(reg, Org).Tables[0], "compreh_score"));
            Assert.Empty(ems_controller.ems_get_LA_reading_marks_jhs_reg_id(reg, "87").Tables[0].Rows);
            ems_controller.ems_del_LA_reading_marks_jhs(reg, 1);
            Assert.Empty(ems_controller.ems_get_LA_reading_marks_jhs_term(reg, 1).Rows);
            // Term 2 keeps its fluency score of 120 after term 1 is deleted.
            Assert.Equal(120, ems_controller.ems_get_LA_reading_marks_jhs_term(reg, 2).Rows[0]["fluency_score"]);
        }

        [Fact]
        public void TeacherClassLists()
        {
            var a = Enrol("Sam", 8651, 4);
            var b = Enrol("Tia", 8651, 4);
            var c = Enrol("Uma", 8651, 5);
            string y = Year.ToString();
            // Ben has two courses with different teachers, and Uma is in grade 5.
            ems_controller.ExecNonQuery("insert into tbl_ps_teachers values (86, 8661, 'Vance', 'Val', ''), (86, 8662, 'Wong', 'Wes', '');"
                + " insert into tbl_crs_enrollments (top_org_id, school_year, ps_student_id, ps_course_number, sectionid, ps_teacherid, course_type)"
                + " values (86, " + y + ", " + a.ps + ", 'MA4', 1, 8661, 'M'), (86, " + y + ", " + b.ps + ", 'MA4', 1, 8661, 'M'),"
                + " (86, " + y + ", " + b.ps + ", 'LA4', 2, 8662, 'L'), (86, " + y + ", " + c.ps + ", 'MA5', 3, 8662, 'M')");
            // Both teachers teach a grade-4 student at school 8651, so both ids are returned.
            // Uma's grade-5 course adds nothing.
            Assert.Equal(new object[] { 8661, 8662 }, Col(ems_controller.ems_get_ps_tch_by_sch_gr(Org, y, "8651", "4"), "ps_teacherid"));
            Assert.Equal(new object[] { "R4" }, Col(ems_controller.ems_get_home_room_by_sch_gr_tch(Org, y, "8651", "4", "8661"), "home_room"));
            Assert.Equal(new object[] { "Sam", "Tia" }, Col(ems_controller.ems_get_students_for_teacher(Org, y, "8651", "4", "8661", "R4"), "f_name"));
            // Afterwards 523 finds Ben's MA4 course under teacher 8662, so this moves it from
            // 8661.
            ems_controller.ems_assign_student_to_teacher(Org, b.ps.ToString(), "MA4", "8661", y, "8662");
            ems_controller.ems_remove_student_from_teacher(Org, a.ps.ToString(), "MA4", "8661", y);
            // With Ben moved and Sam removed, teacher 8661 has no grade-4 students left.
            Assert.Empty(ems_controller.ems_get_students_for_teacher(Org, y, "8651", "4", "8661", "R4").Rows);
            Assert.Equal(new object[] { "LA4", "MA4" }, Col(ems_controller.ems_get_students_for_teacher(Org, y, "8651", "4", "8662", "R4"), "ps_course_number"));
            Assert.Empty(ems_controller.ems_get_home_room_by_sch_gr_tch(Org, y, "8651", "5", "8661").Rows);
        }

        [Fact]
        public void AttendanceFigures()
        {
            var a = Enrol("Ned");
            var b = Enrol("Oz");
            ems_controller.Save_attendance_to_dossier(a.reg, "91%");
            ems_controller.Save_attendance_to_dossier_By_stu_id(b.stu, "85%");
            // The _old variant writes after the other save, so 536 reads 87% for Oz.
            ems_controller.Save_attendance_to_dossier_By_stu_id_old(b.stu, "87%");
            Assert.Equal("91%", ems_controller.GetStudentProfile2_new(a.reg, "1").Tables[0].Rows[0]["attendance"]);
            Assert.Equal("87%", ems_controller.GetStudentProfile2_new(b.reg, "1").Tables[0].Rows[0]["attendance"]);
            ems_controller.ems_save_att_history_sum("Test org", Year, 9, 94.5m);
            ems_controller.ems_save_att_history_sum("Test org", Year, 10, 92m);
            // A second save for month 10 replaces 92 with 93.25, so only two months remain.
            ems_controller.ems_save_att_history_sum("Test org", Year, 10, 93.25m);
            DataTable t = ems_controller.ExecuteSQL("select att_avg from tbl_att_history_sum where org_name = 'Test org' order by mon_no").Tables[0];
            Assert.Equal(new object[] { 94.5m, 93.25m }, Col(t, "att_avg"));
        }

        [Fact]
        public void ScheduledReportsAndConversionQueue()
        {
            string db = StandIns.DB1, today = DateTime.Today.ToString("yyyy-MM-dd");
            // Four schedules of kinds D, W, B and E are inserted. D carries today's date and W
            // carries weekday "3", and 552 to 559 find each one through its matching query.
            ems_controller.ExecNonQuery("insert into tbl_staff values (8601, 'teacher@school.test', 86);"
                + " insert into tbl_report_schedules values (8601, 1, 1, 'D', '" + today + "', null), (8601, 2, 1, 'W', null, '3'),"
                + " (8601, 3, 1, 'B', null, null), (8601, 4, 1, 'E', null, null);"
                + " insert into tbl_rpt_screens values (86, 8631, 1, 11), (86, 8631, 2, 12)");
            Assert.Equal(new object[] { 1 }, Col(ems_controller.ems_get_report_schedules_for_today(today, db), "report_id"));
            Assert.Equal(new object[] { 2 }, Col(ems_controller.ems_get_report_schedules_by_weekday("3", today, db), "report_id"));
            Assert.Equal(new object[] { 3 }, Col(ems_controller.ems_get_report_schedules_for_month_begin(today, db), "report_id"));
            ems_controller.ems_save_report_delivery_result(db, 8601, 1, "1", today, "07:00:00", false);
            // A failed delivery (false) leaves the schedule in today's list. A successful one at
            // 557 removes it.
            Assert.Single(ems_controller.ems_get_report_schedules_for_today(today, db).Rows);
            ems_controller.ems_save_report_delivery_result(db, 8601, 1, "1", today, "07:05:00", true);
            Assert.Empty(ems_controller.ems_get_report_schedules_for_today(today, db).Rows);
            Assert.Single(ems_controller.ems_get_report_schedules_for_month_end(today, db).Rows);
            Assert.Equal("teacher@school.test", ems_controller.ems_get_staff_email_top_org_id(8601, db).Rows[0]["email"]);

            // Both conversion requests return the new doc_id in table 0. Marking doc1 done at 564
            // removes it from the pending queue while doc2 stays.
            int doc1 = (int)ems_controller.dossier_request_rpt_conv(db, "8601", "5", Year.ToString(), "select 1", "Marks", DateTime.Today, DateTime.Today, "Term 1").Tables[0].Rows[0]["doc_id"];
            int doc2 = (int)ems_controller.dossier_request_rpt_conv_from_sche(db, "8601", "2", "1", Year.ToString()).Tables[0].Rows[0]["doc_id"];
            ems_controller.ems_save_rpt_conv_req_result(db, doc1.ToString(), "marks.pdf", true);
            var queue = Col(ems_controller.dossier_get_rpt_conv_req(db), "doc_id");
            Assert.Contains(doc2, queue);
            Assert.DoesNotContain(doc1, queue);

            // "all" returns every screen of school 8631, and "2" only grade 2's.
            Assert.Equal(new object[] { 11, 12 }, Col(ems_controller.ems_get_rpt_scr_no_for_sch_grade(Org, "8631", "all"), "rpt_scr_no"));
            Assert.Equal(new object[] { 12 }, Col(ems_controller.ems_get_rpt_scr_no_for_sch_grade(Org, "8631", "2"), "rpt_scr_no"));
            // A grade-1 enrolment at school 8631 resolves to screen 11 through its registration.
            Assert.Equal(new object[] { 11 }, Col(ems_controller.ems_get_rpt_scr_no_by_reg_id(Enrol("Pat", 8631, 1).reg.ToString()), "rpt_scr_no"));
        }

        [Fact]
        public void RegistrationEdits()
        {
            var a = Enrol("Quin", 8641, 5);
            var b = Enrol("Rae", 8641, 6);
            // An empty string means the update succeeded. 589 then finds grade 6, home room R6,
            // enroll status "I" and the new name.
            Assert.Equal("", ems_controller.ipp_update_student_info(a.reg.ToString(), "6", "2024-09-03", "Quinn", "J", "Test", "1", "22", "P86",
                "S86", "2014-05-06", true, "1", "Elm School", "3", false, "7", "R6"));
            // These arguments are expected to produce error text, and 592 still shows Rae in grade
            // 6.
            Assert.NotEqual("", ems_controller.ipp_update_student_info(b.reg.ToString(), "7", "", "Rae", "", "Test", "", "", "", "", "", false, "1", "", "3", true, "", "R7"));
            Assert.Equal("", ems_controller.ipp_update_student_contact(b.stu.ToString(), "1 Main St", "Wetaskiwin", "AB", "T9A0A1", "780", "555", "0101",
                "Sue", "Test", "780", "555", "0102", "3"));
            // After the transfer Rae's registration points at school 8642, as 592 checks.
            Assert.Equal("", ems_controller.ipp_approve_transfer(b.stu.ToString(), "8642", "4", "8641", "3"));
            ems_controller.ems_set_ror_code(a.stu.ToString(), "R1", "B2");

            DataRow r = ems_controller.ExecuteSQL("select s.f_name, s.gender, s.previous_schools, s.ror, r.grade_id, r.enroll_status, r.home_room"
                + " from ems_students s join ems_student_registration r using (student_id) where r.student_reg_id = " + a.reg).Tables[0].Rows[0];
            Assert.Equal(new object[] { "Quinn", true, "Elm School", "R1", 6, "I", "R6" }, r.ItemArray);
            r = ems_controller.ExecuteSQL("select r.grade_id, r.school_id, c.city from ems_student_registration r join tbl_student_contacts c"
                + " using (student_id) where r.student_reg_id = " + b.reg).Tables[0].Rows[0];
            Assert.Equal(new object[] { 6, 8642, "Wetaskiwin" }, r.ItemArray);
        }
    }
}
