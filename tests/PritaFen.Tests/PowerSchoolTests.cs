/*
 * Writes rows straight into the PS database over ODBC, runs the ems_controller reads or sync
 * methods, then compares rendered rows. The rows land either in ems tables read back through
 * ems_controller or in ems_controller's own report queries. Each test uses its own number nn for
 * schools 8nn1/8nn2, students nn001 and up and organisation nn, so tests do not see each other's
 * rows. Rows joins selected columns with "/", which keeps each assertion a single string per row.
 * Sy, the current school year, is shared by the sync calls and the registration rows so that they
 * agree.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using Xunit;

namespace PritaFen.Tests
{
    /// <summary>
    /// PowerSchool (through ODBC) read and synchronised into Dossier; each test stores its own PowerSchool rows
    /// (schools 8nn1/8nn2, students nn001.. and organisation nn, nn being the test's own number) and reads back what reached Dossier
    /// </summary>
    public class PowerSchoolTests
    {
        /// <summary>
        /// ODBC connection string used both for the direct inserts in Ps and as the source argument
        /// of the controller methods.
        /// </summary>
        static readonly string PS = StandIns.PowerSchool;
        /// <summary>
        /// A school year starts in August. In March 2025 Sy is 2024, and in September 2025 it is
        /// 2025.
        /// </summary>
        static readonly int Sy = DateTime.Today.Month < 8 ? DateTime.Today.Year - 1 : DateTime.Today.Year;

        public PowerSchoolTests()
        {
            StandIns.Use();
        }

        /// <summary>
        /// Runs the statements in the given order on one connection, which is closed when the using
        /// block ends. Later inserts may rely on earlier ones.
        /// </summary>
        static void Ps(params string[] sqls)
        {
            using (OdbcConnection con = new OdbcConnection(PS))
            {
                con.Open();
                foreach (string sql in sqls)
                    new OdbcCommand(sql, con).ExecuteNonQuery();
            }
        }

        // today plus some days, as a date literal
        static string Day(int days)
        {
            // The invariant culture fixes the yyyy-MM-dd form regardless of machine settings. If
            // today is 2025-01-10, Day(30) gives '2025-02-09' including the quotes.
            return "'" + DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
        }

        static string[] Rows(DataTable dt, params string[] cols)
        {
            // DBNull renders as an empty string, so a null column shows as an empty segment. An
            // example is the trailing "/" of "Roe, Bo /3/SEP 03, 2024/".
            return dt.Rows.Cast<DataRow>().Select(r => string.Join("/", cols.Select(c => r[c].ToString()))).ToArray();
        }

        [Fact]
        public void SpecialEducationListsComeFromPowerSchool()
        {
            // Exit date 1900-01-01 marks an open enrolment, and the expectations at 152 show it as
            // an empty exit_date. Student 15002 has no middle name, which leaves a trailing space
            // in "Roe, Bo ".
            Ps("insert into schools values (8151, 'Fifteen A'), (8152, 'Fifteen B')",
                "insert into gen (id, cat, name) values (151, 'specprog', 'Speech15'), (152, 'specprog', 'Gifted15')",
                "insert into students (id, schoolid, grade_level, enroll_status, last_name, first_name, middle_name) values " +
                "(15001, 8151, 2, 0, 'Lee', 'Ann', 'M'), (15002, 8151, 3, 0, 'Roe', 'Bo', null), (15003, 8152, 2, 0, 'Kay', 'Cy', null)",
                "insert into spenrollments (programid, studentid, gradelevel, enter_date, exit_date) values (151, 15001, 2, '2024-09-03', '1900-01-01'), " +
                "(151, 15002, 2, '2024-09-03', '1900-01-01'), (152, 15003, 2, '2024-09-03', '2030-06-30')",
                "insert into virtualtablesdata values (15001, 15001, '2024-09-03', null, 'Medical')",
                "insert into ps_customfields.fieldvalues values ('EducationDelivery', 15001, 'student_delivery_format', 'Online'), ('EducationDelivery', 15001, 'comments', 'Weekly')");

            Assert.Contains("151/Speech15", Rows(ems_controller.GetAllSpecialEducationPrograms(PS), "id", "name"));
            Assert.Equal(new[] { "Lee, Ann M/2/SEP 03, 2024/", "Roe, Bo /3/SEP 03, 2024/" },
                Rows(ems_controller.GetStudentListWithSpecialEducationPrograms("8151", "151", "", PS), "student", "grade_level", "enter_date", "exit_date"));
            // Filters by school 8152 and grade "2", so only 15003's Gifted15 enrolment qualifies,
            // with its 2030-06-30 exit rendered as "JUN 30, 2030".
            Assert.Equal(new[] { "Gifted15/Fifteen B/JUN 30, 2030" },
                Rows(ems_controller.GetStudentListWithSpecialEducation("8152", "", "2", PS), "program", "schoolname", "exit_date"));
            // without filters a programme counts only in the grade it was given for
            Assert.Equal(new[] { "15001", "15003" }, Rows(ems_controller.GetStudentListWithSpecialEducationPrograms(PS), "studentid").Where(s => s.StartsWith("150")));
            // Delivery format and comments come from the custom field rows, and the reason comes
            // from virtualtablesdata, all for student 15001 in school 8151, grade 2.
            Assert.Equal(new[] { "Online/Weekly/SEP 03, 2024/Medical/Lee, Ann M/Fifteen A" },
                Rows(ems_controller.GetStudentListWithEducationFormat("8151", "2", PS), "DeliveryFormat", "Comments", "StartDate", "Reason", "student", "SchoolName"));
        }

        [Fact]
        public void SpecialEducationProgrammesReachDossierAndItsSummaries()
        {
            // 16001 and 16003 have running programmes. 16002 has none. 16004's programme ended 400
            // days ago, and the expectations at 185 count it as regular.
            Ps("insert into schools values (8161, 'Sixteen A'), (8162, 'Sixteen B')",
                "insert into gen (id, cat, name) values (161, 'specprog', 'Modified16'), (162, 'specprog', 'Adapted16')",
                "insert into students (id, schoolid, grade_level, enroll_status, last_name, first_name) values " +
                "(16001, 8161, 1, 0, 'A', 'A'), (16002, 8161, 1, 0, 'B', 'B'), (16003, 8162, 4, 0, 'C', 'C'), (16004, 8162, 4, 0, 'D', 'D')",
                "insert into spenrollments (programid, studentid, gradelevel, enter_date, exit_date) values (161, 16001, 1, '2024-09-03', '1900-01-01'), " +
                "(162, 16003, 4, '2024-09-03', " + Day(30) + "), (161, 16004, 4, '2023-09-03', " + Day(-400) + ")");
            // The ems schools 9161/9162 point at PS schools 8161/8162 through ps_school_id, under
            // organisation 16.
            ems_controller.ExecNonQuery("insert into tbl_schools (school_id, ps_school_id, top_org_id, school_name) values (9161, 8161, 16, 'Sixteen A'), (9162, 8162, 16, 'Sixteen B')");
            ems_controller.ExecNonQuery("insert into ems_students (student_id, ps_student_id, top_org_id) values (916001, 16001, 16), (916003, 16003, 16)");
            // The registration school_id holds the PS school number 8161/8162, which is also what
            // the summary at 185 reports as school_id.
            ems_controller.ExecNonQuery("insert into ems_student_registration (student_id, school_year, school_id, grade_id, top_org_id) values (916001, " + Sy + ", 8161, 1, 16), (916003, " + Sy + ", 8162, 4, 16)");

            // The summary, the per-student programmes and the code list are synchronised in this
            // order before any read.
            ems_controller.SynchronizeSpecialEduPrgsSummary(PS, 16, Sy);
            ems_controller.SynchronizeEducationProgram("16", Sy.ToString(), PS);
            ems_controller.Sync_special_edu_codes(Sy.ToString());

            Assert.Equal("Modified16", ems_controller.ipp_get_dossier_powerschool("16", "16001").Rows[0]["program"]);
            Assert.Equal("Adapted16", ems_controller.ipp_get_dossier_powerschool("16", "16003").Rows[0]["program"]);
            Assert.Contains("161/Modified16", Rows(ems_controller.GetSpecialEducationCodes().Tables[0], "code", "code_name"));
            DataSet sum = ems_controller.get_student_edu_prgs_sum_new(16, 0, Sy, "9161,9162");
            string[] types = Rows(sum.Tables[0], "prg_name");
            // Program columns are named by position in table 0. If Modified16 is the second
            // program listed, m is "prg2". A missing name gives IndexOf -1 and so "prg0".
            string m = "prg" + (Array.IndexOf(types, "Modified16") + 1), a = "prg" + (Array.IndexOf(types, "Adapted16") + 1);
            // School 8161 grade 1 holds 16002 as regular and 16001 under Modified16, total 2.
            // School 8162 grade 4 holds 16004 as regular, its programme having ended, and 16003
            // under Adapted16, total 2.
            Assert.Equal(new[] { "8161/1/Grade 1/1/1//2", "8162/4/Grade 4/1//1/2" }, Rows(sum.Tables[1], "school_id", "grade_id", "grade_name", "regular", m, a, "total"));
            Assert.Equal(new[] { "Sixteen A/1/1/2" },
                Rows(ems_controller.ems_get_current_year_edu_prgs_sum_by_month_new(16, 0, Sy, "9161"), "school_name", "regular", m, "total"));
        }

        [Fact]
        public void StarLevelsReachTheStudentsYear()
        {
            // The test expects 17001 to get 2.5 in September and 3.1 in March. For 17002 it
            // expects only 4 under November, with the 0 score leaving June empty.
            Ps("insert into studenttestscore values (17001, 1, 51, 2.5), (17001, 2, 53, 3.1), (17002, 3, 52, 4), (17002, 4, 54, 0)");
            ems_controller.ExecNonQuery("insert into ems_students (student_id, ps_student_id, top_org_id) values (917001, 17001, 17), (917002, 17002, 17)");
            ems_controller.ExecNonQuery("insert into ems_student_registration (student_id, school_year, school_id, grade_id, top_org_id) values (917001, " + Sy + ", 8171, 2, 17), (917002, " + Sy + ", 8172, 5, 17)");

            ems_controller.SynchronizeSTARLevel(PS, "17", Sy.ToString());

            string[] cols = { "starlevel_sep", "starlevel_nov", "starlevel_march", "starlevel_june" };
            Assert.Equal(new[] { "2.5//3.1/" }, Rows(ems_controller.ipp_get_dossier_powerschool("17", "17001"), cols));
            Assert.Equal(new[] { "/4//" }, Rows(ems_controller.ipp_get_dossier_powerschool("17", "17002"), cols));
        }

        [Fact]
        public void HomeRoomCountsReachDossierAndTheReport()
        {
            // The terms table keys years as offsets from 1990, so a Sy of 2025 becomes yearid 35.
            string year = (Sy - 1990).ToString();
            // 'k1 ' and 'K1' are expected to merge into one K1 group. The null home room becomes
            // "Unassigned", and 18005, with enroll_status 2, is not counted. Only 18001 and 18004
            // have cc rows, which gives their groups a sec_total of 1.
            Ps("insert into schools values (8181, 'Eighteen A'), (8182, 'Eighteen B')",
                "insert into students (id, schoolid, grade_level, enroll_status, home_room) values (18001, 8181, 0, 0, 'k1 '), " +
                "(18002, 8181, 0, 0, 'K1'), (18003, 8181, 0, 0, null), (18004, 8182, 7, 0, 'H7'), (18005, 8182, 7, 2, 'H7')",
                "insert into terms (id, yearid, schoolid, isyearrec, firstday, lastday) values (18001, " + year + ", 8181, 1, " + Day(0) + ", " + Day(1) + "), " +
                "(18002, " + year + ", 8182, 1, " + Day(0) + ", " + Day(1) + ")",
                "insert into calendar_day (schoolid, date_value) values (8181, " + Day(0) + "), (8182, " + Day(0) + ")",
                "insert into ps_enrollment_reg (studentid, schoolid, grade_level, entrydate, exitdate) values (18001, 8181, 0, " + Day(-30) + ", " + Day(30) + "), " +
                "(18002, 8181, 0, " + Day(-30) + ", " + Day(30) + "), (18004, 8182, 7, " + Day(-30) + ", " + Day(30) + ")",
                "insert into cc (studentid, dateleft) values (18001, " + Day(30) + "), (18004, " + Day(30) + ")");
            ems_controller.ExecNonQuery("insert into tbl_schools (school_id, ps_school_id, top_org_id, school_name) values (9181, 8181, 18, 'Eighteen A'), (9182, 8182, 18, 'Eighteen B')");

            // Reads PS for organisation 18 and the school year Sy, mapping PS schools to the ems
            // schools inserted at 217.
            ems_controller.SynchronizeRegistrationHomeRoomSum(PS, 18, Sy);

            // total: active students; sec_total: those in a class section today
            Assert.Equal(new[] { "8181/0/K1/2/1/1", "8181/0/Unassigned/1/0/1", "8182/7/H7/1/1/0" },
                Rows(ems_controller.ems_get_student_reg_sum_with_home_room("18", Sy.ToString(), "9181,9182"), "school_id", "grade_id", "home_room", "total", "sec_total", "kg"));
        }

        [Fact]
        public void SchoolBriefInfoReachesDossier()
        {
            // Builds by hand the table that SyncSchoolBriefInfoFromPS consumes, with every cell a
            // string.
            DataTable dt = new DataTable();
            foreach (string c in "SCHOOL_NUMBER NAME ADDRESS LOW_GRADE HIGH_GRADE SORTORDER SCHOOLPHONE SCHOOLFAX PRINCIPAL numberofstudents male_numberofstudents female_numberofstudents Samson_number Erminskin_number LouisBull_number Montana_number other_numberofstudents staffnumber teachernumber".Split(' '))
                dt.Columns.Add(c);
            // totalstaff is expected to be staffnumber plus teachernumber: 5 + 9 = 14 here and 8 +
            // 14 = 22 for the second school.
            dt.Rows.Add("8261", "TwentySix A", "1 Main St", "0", "6", "1", "555-0101", "555-0102", "P. One", "120", "60", "60", "30", "30", "20", "20", "20", "5", "9");
            dt.Rows.Add("8262", "TwentySix B", "2 Main St", "7", "12", "2", "555-0201", "555-0202", "P. Two", "200", "90", "110", "50", "50", "40", "40", "20", "8", "14");

            // An empty string is the success result, and any other text is the error.
            Assert.Equal("", ems_controller.SyncSchoolBriefInfoFromPS("26", Sy.ToString(), dt));
            Assert.Equal(new[] { "8261/TwentySix A/P. One/120/14/9", "8262/TwentySix B/P. Two/200/22/14" }, Rows(ems_controller.ExecuteSQL(
                "select school_number, name, principal, numberofstudents, totalstaff, teachernumber from tbl_ps_schoolbrief where top_org_id = 26 order by school_number").Tables[0],
                "school_number", "name", "principal", "numberofstudents", "totalstaff", "teachernumber"));
            // a row that does not parse stops the sync and comes back as the error text
            dt.Rows[0]["numberofstudents"] = "many";
            Assert.NotEqual("", ems_controller.SyncSchoolBriefInfoFromPS("26", Sy.ToString(), dt));
        }
    }
}
