/*
 * Runs each sync of ems_controller and dos_controller against rows written through an ODBC
 * connection to StandIns.PowerSchool, or handed in as DataTables, and reads the results back
 * through the controllers' getters or raw SQL. Each test uses its own organisation id, school ids
 * and school year, so rows left by one test do not show up in another's queries. Ps writes the
 * source rows, Schools adds the matching school, term and calendar rows on both sides, and Rows
 * flattens a result into space-joined strings so one Assert.Equal checks whole tables. Several
 * expectations depend on today's month through Cur, or on today's date, because the syncs only
 * count months that have already ended.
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
    /// The syncs of enrolment, entry/exit counts, demographics, teachers and course enrolments and attendance,
    /// run on rows stored in the PowerSchool stand-in (or on DataTables) and read back from Dossier; each test uses its own
    /// organisation, schools, students and school year
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so StandIns.Use runs before every test.
        /// </summary>
        public SyncTests()
        {
            StandIns.Use();
        }

        // position of this month in the school year's months as the syncs count them (July and August: after June)
        static readonly int Cur = Array.IndexOf(new[] { 9, 10, 11, 12, 1, 2, 3, 4, 5, 6 }, DateTime.Today.Month) is int i && i >= 0 ? i : 9;

        /// <summary>
        /// Runs each statement in the order given, all on one open connection, so later statements
        /// can rely on rows from earlier ones.
        /// </summary>
        static void Ps(params string[] sql)
        {
            using (OdbcConnection cn = new OdbcConnection(StandIns.PowerSchool))
            {
                cn.Open();
                foreach (string s in sql)
                    new OdbcCommand(s, cn).ExecuteNonQuery();
            }
        }

        static DataTable Dos(string sql)
        {
            // Returns only the first table of the result set.
            return ems_controller.ExecuteSQL(sql).Tables[0];
        }

        static string[] Rows(DataTable dt, params string[] cols)
        {
            // Gives one string per row, with the named columns in order, space-joined and
            // converted with the invariant culture so decimals print as 2.0 or 50.0.
            // Convert.ToString turns DBNull into an empty string, which is why a null last column
            // leaves a trailing space, as in "49196 6 12-02 1 ".
            return dt.Rows.Cast<DataRow>().Select(r => string.Join(" ", cols.Select(c => Convert.ToString(r[c], CultureInfo.InvariantCulture)))).ToArray();
        }

        // PowerSchool schools sch and sch+1 (Dossier schools sch+50000, sch+50001 of organisation org), each with a year term
        // from 25 August of school year y to 30 June and its weekdays from..to in session
        static void Schools(int org, int sch, int y, string from, string to)
        {
            // unnest makes two rows, s = sch and s = sch + 1, so each insert below writes one row
            // per school.
            string both = "unnest(array[" + sch + ", " + (sch + 1) + "]) s";
            // The term id is s * 10 and the year id is y - 1990 (2020 gives 30). Calendar days use
            // ISO weekday numbers, where Saturday is 6 and Sunday 7, so isodow < 6 keeps only
            // Monday to Friday.
            Ps($"insert into schools select s, 'School ' || s from {both}",
                $"insert into term_rows select s * 10, {y - 1990}, s, 1, '{y}-08-25', '{y + 1}-06-30' from {both}",
                $"insert into calendar_day select s, d, 1 from {both}, generate_series(date '{from}', date '{to}', interval '1 day') d where extract(isodow from d) < 6");
            // The two schools get Dossier ids sch + 50000 and sch + 50001, so 49193 becomes 99193
            // and 99194; the later calls that take "99193,99194" depend on this.
            ems_controller.ExecNonQuery($"insert into tbl_top_orgs values ({org}, 'T{org}', 'Authority {org}'); " +
                $"insert into tbl_schools values ({sch + 50000}, {sch}, {org}, 'School {sch}', 0, 12), ({sch + 50001}, {sch + 1}, {org}, 'School {sch + 1}', 0, 12)");
        }

        [Fact]
        public void MonthlyEnrolmentIsCountedAtMonthEndsAndSetBesideTheNominalRoll()
        {
            // School 49191 takes grades 1 and 2, and 49192 takes grade 0.
            Schools(919, 49191, 2020, "2020-08-25", "2021-06-30");
            // Grade 2 loses one student who exits in mid-October, and grade 0 gains one who enters
            // in early November. This gives the month-end counts 2 then 1 from October, and 1 then
            // 2 from November.
            Ps("insert into ps_enrollment_reg (studentid, schoolid, grade_level, entrydate, exitdate) values (9191001, 49191, 1, '2020-08-25', '2021-06-30'), " +
                "(9191002, 49191, 1, '2020-08-25', '2021-06-30'), (9191003, 49191, 2, '2020-08-25', '2021-06-30'), (9191004, 49191, 2, '2020-08-25', '2020-10-15'), " +
                "(9191005, 49192, 0, '2020-08-25', '2021-06-30'), (9191006, 49192, 0, '2020-11-02', '2021-06-30')");
            ems_controller.Synchronize_monthly_enrollment_new("919", 2020, new DateTime(2021, 6, 20), StandIns.PowerSchool);

            // months before this one: the count on their last school day; this month: on the last day given (10 January early in January)
            Func<int[], int, string> months = (ends, last) => string.Join(" ", Enumerable.Range(0, 10).Select(j => j < Cur ? ends[j] : j == Cur ? last : 0));
            // The months lambda picks each month's expected value by Cur: ended months take their
            // month-end count, the current month takes the last value, and later months take 0. In
            // January, for example, Cur is 4, so September to December come from ends and January
            // from last. ends has nine entries because index 9 is reached only when Cur is 9, and
            // then last is used instead.
            DataTable dt = ems_controller.ems_get_current_year_monthly_enrollment(0, 2020, 919, "T919", "0");
            string[] cols = { "school_id", "grade_id", "sep_total", "oct_total", "nov_total", "dec_total", "jan_total", "feb_total", "mar_total", "apr_total", "may_total", "jun_total" };
            Assert.Equal(new[] { "49191 1 " + months(new[] { 2, 2, 2, 2, 2, 2, 2, 2, 2 }, 2), "49191 2 " + months(new[] { 2, 1, 1, 1, 1, 1, 1, 1, 1 }, 1),
                "49192 0 " + months(new[] { 1, 1, 2, 2, 2, 2, 2, 2, 2 }, 2) }, Rows(dt, cols).Where(r => r.StartsWith("4919")));

            // The fourth and fifth arguments show up as nominal_roll and budget, going by the
            // second table's expected "49191 1 3 2".
            ems_controller.Ems_save_nominal_roll(49191, 1, 2020, 3, 2, "T919");
            ems_controller.Ems_save_nominal_roll(49191, 2, 2020, 1, 1, "T919");
            // A second save for the same school, grade and year replaces the first: grade 2 reads
            // back with nominal roll 2, not 1.
            ems_controller.Ems_save_nominal_roll(49191, 2, 2020, 2, 1, "T919");
            ems_controller.Ems_save_nominal_roll(49192, 0, 2020, 1, 1, "T919");
            // The expected second table holds only school 49191's rows, the school passed here,
            // while the first table lists all three grades.
            ems_controller.ems_save_nominalroll_to_enrolment_history("T919", "49191", 2020);
            DataSet ds = ems_controller.ems_get_nominal_roll(2020, "T919");
            Assert.Equal(new[] { "49191 1 3", "49191 2 2", "49192 0 1" }, Rows(ds.Tables[0], "school_id", "grade_id", "nominal_roll"));
            // The nominal roll's sep_enrolment column is expected to equal the September totals
            // written by the monthly sync.
            Assert.Equal(Rows(dt, "school_id", "grade_id", "sep_total").Where(r => r.StartsWith("4919")), Rows(ds.Tables[0], "school_id", "grade_id", "sep_enrolment"));
            Assert.Equal(new[] { "49191 1 3 2", "49191 2 2 1" }, Rows(ds.Tables[1], "school_id", "grade_id", "nominal_roll", "budget"));
        }

        [Fact]
        public void EntryAndExitCountsAreSyncedPerMonthAndReported()
        {
            Schools(920, 49193, 2022, "2022-08-29", "2022-08-29");
            // Exit code T9X2 has no gen row, so its name reads back as "Other". Both known codes
            // take their names from gen, one from valuet and one from value.
            Ps("insert into gen (cat, name, value, valuet) values ('exitcodes', 'T9X1', null, 'Moved away'), ('entrycodes', 'T9E1', 'From away', null)",
                "insert into ps_enrollment_reg values (9192001, 49193, 3, '2022-08-29', '2022-10-14', null, 'T9X1'), (9192002, 49193, 3, '2022-08-29', '2022-11-10', null, 'T9X1'), " +
                "(9192003, 49193, 4, '2022-08-29', '2022-10-20', null, 'T9X2'), (9192004, 49194, 5, '2022-10-05', '2023-06-30', 'T9E1', null), (9192005, 49194, 5, '2022-11-15', '2023-06-30', 'T9E1', null)");
            // The calendar holds a single day, so only the enrolment rows' own entry and exit
            // dates drive the counts.
            ems_controller.SynchronizeStudentExitEntrySum(StandIns.PowerSchool, "920", 2022);

            // counted once a month has ended: in September nothing yet, in October one count for all after September
            Func<string[], string[], string[], string[]> by = (sep, oct, later) => Cur == 0 ? sep : Cur == 1 ? oct : later;
            string[] none = new string[0];
            // Two grade 3 students left with T9X1 and one grade 4 student with T9X2. The
            // school-level sum adds up across grades and months.
            Assert.Equal(by(none, new[] { "49193 T9X1 Moved away 2", "49193 T9X2 Other 1" }, new[] { "49193 T9X1 Moved away 2", "49193 T9X2 Other 1" }),
                Rows(ems_controller.ems_get_student_exit_sum("920", "99193,99194", 2022), "school_id", "code", "code_name", "num"));
            // For month 10: run in October, both T9X1 exits (October and November) land in
            // October. Run later, only the October exit counts there, which gives 2 against 1.
            Assert.Equal(by(none, new[] { "49193 3 T9X1 2", "49193 4 T9X2 1" }, new[] { "49193 3 T9X1 1", "49193 4 T9X2 1" }),
                Rows(ems_controller.ems_get_student_exit_sum_month("920", "99193", 2022, 10), "school_id", "grade_id", "code", "num"));
            Assert.Equal(by(none, new[] { "49194 Grade 5 T9E1 2" }, new[] { "49194 Grade 5 T9E1 2" }),
                Rows(ems_controller.ems_get_student_entry_sum_new2("99193,99194", 2022, "920"), "school_id", "grade_name", "code", "num"));
            // Entry counts behave the same way: in October both entries fall in month 10, and
            // later they split into months 10 and 11 with 1 each.
            Assert.Equal(by(none, new[] { "10 T9E1 From away 2" }, new[] { "10 T9E1 From away 1", "11 T9E1 From away 1" }),
                Rows(ems_controller.ems_get_student_entry_sum_monthly(99194, 2022).Tables[0], "month", "code", "code_name", "num"));
        }

        [Fact]
        public void DailyEnrolmentAndStudentsWithASectionAreSynced()
        {
            // The calendar covers five days, of which only three are weekdays: 11-28, 12-01 and
            // 12-02.
            Schools(921, 49195, 2031, "2031-11-28", "2031-12-02");
            // Student 9192102 exits on 12-01 and is not counted on that day, so the exit date
            // itself is excluded.
            Ps("insert into ps_enrollment_reg (studentid, schoolid, grade_level, entrydate, exitdate) values (9192101, 49195, 5, '2031-08-25', '2032-06-30'), " +
                "(9192102, 49195, 5, '2031-08-25', '2031-12-01'), (9192103, 49196, 6, '2031-08-25', '2032-06-30')",
                "insert into cc (studentid, course_number, sectionid, dateenrolled, dateleft, schoolid) values (9192101, 'T921', 921001, '2031-08-25', '2032-06-30', 49195), " +
                "(9192103, 'T921', 921002, '2031-08-25', '2031-12-02', 49196)");
            // Writes per-day counts and the monthly averages checked below.
            ems_controller.SynchronizeEnrolment(StandIns.PowerSchool, StandIns.DB1, "921", "2031");

            // The last column counts enrolled students with a section that day. The section of
            // student 9192103 ends on 12-02, so 49196 shows null there (an empty string), not 0.
            Assert.Equal(new[] { "49195 5 11-28 2 1", "49195 5 12-01 1 1", "49195 5 12-02 1 1", "49196 6 11-28 1 1", "49196 6 12-01 1 1", "49196 6 12-02 1 " },
                Rows(Dos("select school_id, grade_id, to_char(calendar_date, 'MM-DD') d, num, num_assigned_sec from tbl_daily_enrolment where top_org_id = 921 order by 1, 2, 3"),
                    "school_id", "grade_id", "d", "num", "num_assigned_sec"));
            // Monthly averages over the days in session. For 49196 in December there are 2 days
            // with 1 and 0 students with a section, so avg_assigned is (1 + 0) / 2 = 0.5. For
            // 49195 in November there is 1 day with 2 enrolled.
            Assert.Equal(new[] { "49195 5 11 1 2.0 1.0", "49195 5 12 2 1.0 1.0", "49196 6 11 1 1.0 1.0", "49196 6 12 2 1.0 0.5" },
                Rows(Dos("select * from tbl_stu_sec_assigned_sum where top_org_id = 921 and school_year = 2031 order by school_id, grade_id, month"),
                    "school_id", "grade_id", "month", "days", "avg_enrolled", "avg_assigned"));
        }

        /// <summary>
        /// Row values go into the listed columns by position. DOB is the only DateTime column, so
        /// ids and grades given as numbers are stored as strings.
        /// </summary>
        static DataTable Students(params object[][] rows)
        {
            DataTable dt = new DataTable();
            foreach (string c in "Schoolid ID first_name last_name middle_name grade_level DOB gender home_room student_number".Split(' '))
                dt.Columns.Add(c, c == "DOB" ? typeof(DateTime) : typeof(string));
            foreach (object[] r in rows)
                dt.Rows.Add(r);
            return dt;
        }

        [Fact]
        public void DemographicsAndRegistrationsAreSyncedAndLeaversSetInactive()
        {
            // enroll_status 0 gives an active registration. The student with status 2 gets none,
            // which the check on 9192203 expects.
            Ps("insert into students (id, student_number, schoolid, grade_level, enroll_status, last_name, first_name, middle_name, home_room, dob, gender) values " +
                "(9192201, 'P9221', 49197, 7, 0, 'Lee', 'Ann', 'B', 'R7', '2010-03-04', '1'), (9192202, 'P9222', 49198, 8, 0, 'Cho', 'Ben', null, 'R8', null, '0'), " +
                "(9192203, 'P9223', 49198, 8, 2, 'Day', 'Cy', null, 'R8', null, '0')");
            ems_controller.SynchronizeStudentProfileDemographicsFromPS(StandIns.PowerSchool, StandIns.DB1, "922", "2032");
            Func<string, string[]> regs = ps => Rows(ems_controller.ipp_get_dossier_powerschool("922", ps), "school_year", "school_id", "grade_id", "home_room", "enroll_status", "f_name", "gender");
            // Gender '1' reads back as True and '0' as False.
            Assert.Equal(new[] { "2032 49197 7 R7 A Ann True" }, regs("9192201"));
            Assert.Equal(new[] { "2032 49198 8 R8 A Ben False" }, regs("9192202"));
            Assert.Empty(regs("9192203"));

            // a later sync of the year from a DataTable: Ben has left, Dan is new, Gus has no grade yet; then next year's through dos_controller
            Assert.Contains("stu ID: 9192205", ems_controller.ems_sync_student_basic_demo_from_PS("922", "2032", Students(
                new object[] { 49198, 9192205, "Gus", "Ode", "", "", DBNull.Value, "0", "R8", "P9225" },
                new object[] { 49197, 9192201, "Ann", "Lee", "B", 7, new DateTime(2010, 3, 4), "1", "R7B", "P9221" },
                new object[] { 49198, 9192204, "Dan", "Fry", "", 8, DBNull.Value, "0", "R8", "P9224" })));
            // A second school year adds a new registration row rather than replacing one. The
            // first name is held per student, so the 2033 change shows on the 2032 row too, while
            // home room and grade stay per year.
            Assert.Equal("", dos_controller.SyncStudentMajorInfo(Students(new object[] { 49197, 9192201, "Anne", "Lee", "B", 8, new DateTime(2010, 3, 4), "1", "R8", "P9221" }), "922", "2033"));
            Assert.Equal(new[] { "2033 49197 8 R8 A Anne True", "2032 49197 7 R7B A Anne True" }, regs("9192201"));
            // 9192202 is missing from the 2032 DataTable sync, so their 2032 registration turns to
            // I.
            Assert.Equal(new[] { "2032 49198 8 R8 I Ben False" }, regs("9192202"));
            Assert.Equal(new[] { "2032 49198 8 R8 A Dan False" }, regs("9192204"));
            // The date of birth survives both DataTable syncs, including the one that changed the
            // name.
            Assert.Equal("2010-03-04", ((DateTime)ems_controller.ipp_get_dossier_powerschool("922", "9192201").Rows[0]["dob"]).ToString("yyyy-MM-dd"));
        }

        [Fact]
        public void TeachersAndMathAndLanguageEnrolmentsAreSynced()
        {
            Schools(923, 49199, 2033, "2033-12-01", "2033-12-01");
            // Only teachers with status 1 are expected to show up.
            Ps("insert into teachers (id, first_name, middle_name, last_name, schoolid, status) values (923001, 'Ada', 'M', 'Byron', 49199, 1), " +
                "(923002, 'Alan', '', 'Turing', 49200, 1), (923003, 'Old', '', 'Hand', 49199, 2)",
                "insert into courses values ('T923M', 'Mathematics 7'), ('T923L', 'Language Arts 8'), ('T923S', 'Science 7')",
                "insert into cc values (9192301, 'T923M', 9230001, '1', '2033-08-25', '2034-06-30', 49199, 491990, 923001), " +
                "(9192302, 'T923M', 9230001, '1', '2033-09-10', '2034-06-30', 49199, 491990, 923001), (9192302, 'T923L', 9230002, '2', '2033-08-25', '2034-06-30', 49200, 491990, 923002), " +
                "(9192303, 'T923S', 9230003, '1', '2033-08-25', '2034-06-30', 49199, 491990, 923001)");
            // Grades and home rooms come from this DataTable, not from the course rows. Student
            // 9192302 is grade 7 at 49199, yet one of their sections is at school 49200.
            ems_controller.ems_sync_student_basic_demo_from_PS("923", "2033", Students(new object[] { 49199, 9192301, "Eve", "Abe", "", 7, DBNull.Value, "0", "H7", "" },
                new object[] { 49199, 9192302, "Gus", "Bay", "", 7, DBNull.Value, "1", "H7", "" }, new object[] { 49200, 9192303, "Hal", "Cox", "", 8, DBNull.Value, "1", "H8", "" }));
            Assert.Equal("", ems_controller.SyncStudentEnrolmentDetailsAndTeachers("2033", "923", StandIns.DB1, StandIns.PowerSchool));
            Func<string[]> teachers = () => Rows(ems_controller.ems_get_ps_tch_by_sch_gr("923", "2033", "49199", "7"), "ps_teacherid", "lname", "fname", "mname");
            // Teachers are listed for school 49199, grade 7 through the grade 7 students'
            // sections, so 923002 appears although their section's schoolid is 49200.
            Assert.Equal(new[] { "923001 Byron Ada M", "923002 Turing Alan " }, teachers());
            // 9192303 is grade 8, so their course under teacher 923001 is left out of the grade 7
            // list.
            Assert.Equal(new[] { "9192301 T923M", "9192302 T923M" }, Rows(ems_controller.ems_get_students_for_teacher("923", "2033", "49199", "7", "923001", "H7"), "ps_student_id", "ps_course_number"));
            Assert.Equal(new[] { "9192302 T923L" }, Rows(ems_controller.ems_get_students_for_teacher("923", "2033", "49199", "7", "923002", "H7"), "ps_student_id", "ps_course_number"));

            // an enrolment gone from PowerSchool is deleted at the next sync
            Ps("delete from cc where studentid = 9192302 and course_number = 'T923L'");
            // Running only the enrolment-details sync is enough to drop the deleted course row,
            // and with it teacher 923002's only grade 7 link.
            Assert.Equal("", ems_controller.SynchronizeStudentEnrolmentDetails(StandIns.PowerSchool, StandIns.DB1, "923", "2033"));
            Assert.Equal(new[] { "923001 Byron Ada M" }, teachers());
        }

        [Fact]
        public void AttendanceIsSyncedInPhasesAndSummedPerStudent()
        {
            // The range covers October and November only, so the membership day in December is
            // outside it.
            DateTime from = new DateTime(2034, 10, 1), to = new DateTime(2034, 11, 30);
            // 9192401 uses daily attendance and 9192402 uses meeting attendance, each with two
            // member days in range.
            Ps("insert into attendance_code values (92401, 1, 0)",
                "insert into attendance_conversion_items values (92401, 92401, 'codeday', 1, 1), (92402, 92402, 'period', 4, 1)",
                "insert into ps_membership_reg values (9192401, 49201, '2034-10-30', 1, 1, 1, 'ATT_ModeDaily', 92401, 92401), (9192401, 49201, '2034-11-01', 1, 1, 1, 'ATT_ModeDaily', 92401, 92401), " +
                "(9192402, 49202, '2034-10-31', 1, 1, 7, 'ATT_ModeMeeting', 92402, 92402), (9192402, 49202, '2034-11-02', 1, 1, 7, 'ATT_ModeMeeting', 92402, 92402), " +
                "(9192402, 49202, '2034-12-01', 1, 1, 7, 'ATT_ModeMeeting', 92402, 92402)",
                "insert into ps_attendance_daily values (924001, 9192401, 49201, '2034-11-01', 92401, 'A', 'ATT_ModeDaily', 1, 1, 'Absent')",
                "insert into ps_attendance_meeting values (924002, 9192402, 49202, '2034-11-02', 92401, 'A', 'ATT_ModeMeeting', 1, 1, 'Absent'), " +
                "(924003, 9192402, 49202, '2034-11-02', 92401, 'A', 'ATT_ModeMeeting', 1, 1, 'Absent')");
            // The three phases run in order: copy details and daily info, then phase 2, then
            // per-student sums. Each call returns an empty string on success.
            Assert.Equal("", ems_controller.SyncAttendanceDetailsPhase1_odbc(StandIns.DB1, StandIns.PowerSchool, from, to, "924", "2034"));
            Assert.Equal("", ems_controller.SyncAttendancePhase2(from, to, "924"));
            Assert.Equal("", ems_controller.ems_sync_individual_stu_att(from, to, "924", "2034"));
            // a day is worth 1 less the share of its periods marked absent
            Assert.Equal(new[] { "9192401 10-30 1", "9192401 11-01 0", "9192402 10-31 1", "9192402 11-02 0.5" },
                Rows(Dos("select ps_studentid, to_char(calendardate, 'MM-DD') d, attendancevalue from tbl_student_attendances where top_org_id = 924 order by 1, 2"), "ps_studentid", "d", "attendancevalue"));
            // Attendance rate is attended over enrolled days times 100. For 9192402 that is (1 +
            // 0.5) / 2 = 75.0, and for 9192401 it is (1 + 0) / 2 = 50.0.
            Func<int, string[]> sums = org => Rows(Dos("select * from tbl_student_att_sum where top_org_id = " + org + " order by ps_studentid"), "ps_studentid", "days_enrolled", "days_attended", "att_rate");
            Assert.Equal(new[] { "9192401 2 1 50.0", "9192402 2 1.5 75.0" }, sums(924));

            // the same records handed in as DataTables, through dos_controller (925) and ems_controller (926)
            DataTable det = Dos("select id, studentid, schoolid, att_date, attendance_codeid, att_code, att_mode_code, insession, count_for_ada, presence_status_cd, " +
                "code_membership calculate_adm_yn, course_credit_points from tbl_att_details where top_org_id = 924");
            // The columns are renamed in SQL to the names the DataTable-based syncs read.
            DataTable daily = Dos("select studentid, schoolid, calendardate, studentmembership, calendarmembership, grade_level, attendanceperiods, att_mode dflt_att_mode_code " +
                "from tbl_att_daily_info where top_org_id = 924");
            // The return strings are concatenated, so one empty-string check covers every call.
            Assert.Equal("", dos_controller.ems_att_deleted_before_sync("925", from, to) + dos_controller.SaveAttendanceDetailsToDossier(det, "925", from, to) +
                dos_controller.SaveAttendanceDailyInfoToDossier(daily, "925") + dos_controller.SyncAttendancePhase2(from, to, "925") + dos_controller.ems_sync_individual_stu_att(from, to, "925", "2034"));
            Assert.Equal("", ems_controller.sync_attendance_details_from_PS("926", "2034", from, to, det) + ems_controller.sync_attendance_dailyInfo_from_PS("926", "2034", from, to, daily) +
                ems_controller.SyncAttendancePhase2(from, to, "926"));
            // This overload is called without checking its result, and the sums are compared
            // directly instead.
            ems_controller.ems_sync_individual_stu_att(StandIns.DB1, from, to, "926", "2034");
            Assert.Equal(sums(924), sums(925));
            Assert.Equal(sums(924), sums(926));

            // the older load: PowerSchool's ADA/ADM rows of schools 4290 and 1 (meeting) and 4291 and 1222 (daily) since the year began
            int sy = DateTime.Today.Month < 8 ? DateTime.Today.Year - 1 : DateTime.Today.Year;
            // sy is the school year's starting calendar year: before August it is last year. The
            // date range written here covers 09-02 of that year.
            ems_controller.ExecNonQuery($"insert into tbl_ps_schoolbrief (top_org_id, school_year, school_number, begin_date, end_date) values (924, {sy}, 4290, '{sy}-09-01', '{sy + 1}-06-30')");
            // The two meeting rows for 9192411 on the same day give 0.5 as its attendance value,
            // and the daily row for 9192412 gives 0.
            Ps("insert into students (id, schoolid, grade_level, enroll_status, last_name, first_name, home_room) values (9192411, 4290, 2, 0, 'Ray', 'Al', 'R2'), (9192412, 1222, 9, 0, 'Fox', 'Bo', 'R9')",
                $"insert into pssis_adaadm_meeting_ptod values (9192411, 2, 0.5, 1, '{sy}-09-02', 'MES'), (9192411, 2, 0, 0, '{sy}-09-02', 'MES')",
                $"insert into pssis_adaadm_daily_ctod values (9192412, 9, 0, 1, '{sy}-09-02', 'RJH')");
            // Before 07:00, yesterday's date is used. Only once 09-02 of the school year has been
            // reached are the rows loaded.
            bool begun = (DateTime.Now.Hour < 7 ? DateTime.Today.AddDays(-1) : DateTime.Today) >= new DateTime(sy, 9, 2);  // before that (August): nothing yet
            // The return value is compared as a lower bound, since other rows for the same date
            // range may also be loaded.
            Assert.True(ems_controller.SynchronizeAttendanceDetails_tmp(StandIns.PowerSchool) >= (begun ? 2 : 0));
            Assert.Equal(begun ? new[] { "9192411 4290 R2 09-02 0.5", "9192412 1222 R9 09-02 0" } : new string[0],
                Rows(Dos("select ps_studentid, schoolid, home_room, to_char(calendardate, 'MM-DD') d, attendancevalue from tbl_student_attendances where ps_studentid in (9192411, 9192412) order by 1, 4"),
                    "ps_studentid", "schoolid", "home_room", "d", "attendancevalue"));
        }
    }
}
