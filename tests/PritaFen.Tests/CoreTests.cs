/*
 * Runs lookups, raw SQL, band reserve saves and sync configuration and log calls through
 * ems_controller and dos_controller. These use the DB1 and DB2 connection strings that StandIns
 * sets in GlobalConstants. Each test first deletes the rows keyed by its own organisation or code,
 * then inserts fresh ones, so a rerun starts from the same state. The assertions read the stored
 * rows back, mostly through the Ints helper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace PritaFen.Tests
{
    /// <summary>
    /// Lookups, raw SQL, band reserve funding and the sync configuration and log (DB2)
    /// against the SQL Server stand-in; each test stores its own rows under its own organisation
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// StandIns.Use is empty, but calling it runs the StandIns static constructor once. That
        /// constructor sets the GlobalConstants connection strings before any controller call in
        /// this class.
        /// </summary>
        public CoreTests()
        {
            StandIns.Use();
        }

        /// <summary>
        /// Converts one column of every row to int, in row order. Convert.ToInt32 throws on a
        /// DBNull cell, so the column must have no nulls.
        /// </summary>
        static int[] Ints(DataTable dt, string col)
        {
            return dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[col])).ToArray();
        }

        [Fact]
        public void LookupsReadStoredSchoolsGradesYearsAndCodes()
        {
            // Children go before the organisation row so that the delete order follows the
            // references: schools and school years first, then tbl_top_orgs.
            ems_controller.ExecNonQuery("delete from tbl_schools where top_org_id = 901; delete from tbl_school_years where top_org_id = 901; delete from tbl_top_orgs where top_org_id = 901");
            ems_controller.ExecNonQuery("insert into tbl_top_orgs (top_org_id, auth_cd, org_name) values (901, 'T901', 'Test authority')");
            ems_controller.ExecNonQuery("insert into tbl_schools (school_id, ps_school_id, top_org_id, school_name, low_grade, high_grade) values (9011, 4901, 901, 'T901 Elementary', 0, 2), (9012, 4902, 901, 'T901 High', 10, 12)");
            // Grades are shared with other tests, so conflicting grade_ids are skipped instead of
            // failing the insert.
            ems_controller.ExecNonQuery("insert into tbl_grades (grade_id, grade_name) values (0, 'K'), (1, '1'), (2, '2'), (10, '10'), (11, '11'), (12, '12') on conflict (grade_id) do nothing");
            ems_controller.ExecNonQuery("insert into tbl_school_years (top_org_id, school_year, school_year_name) values (901, 2024, '2024-2025'), (901, 2025, '2025-2026')");
            ems_controller.ExecNonQuery("delete from tbl_spe_edu_codes where code like 'T901%'; insert into tbl_spe_edu_codes values ('T901A', 'Mild'), ('T901B', 'Severe')");
            ems_controller.ExecNonQuery("delete from tbl_support_types where support_type_id in (9011, 9012); insert into tbl_support_types values (9011, 'Aide'), (9012, 'Tutor')");

            // Integer division keeps only ids 9010 to 9019, for example 9011 / 10 = 901, so
            // schools stored by other tests are ignored.
            Assert.Equal(new[] { 9011, 9012 }, Ints(ems_controller.GetSchools().Tables[0], "school_id").Where(i => i / 10 == 901));
            Assert.Equal(new[] { 4901, 4902 }, Ints(ems_controller.ems_get_ps_schools_by_org("901"), "ps_school_id"));
            // School 9011 spans low_grade 0 to high_grade 2, and the test expects exactly those
            // three grade ids in ascending order.
            Assert.Equal(new[] { 0, 1, 2 }, Ints(ems_controller.Get_grades_by_school_id(9011), "grade_id"));
            Assert.Equal(new[] { 10, 11, 12 }, Ints(ems_controller.ems_get_grade_by_ps_sch("901", "4902"), "grade_id"));
            // Only checks that all six seeded grades are present, because other rows may exist in
            // tbl_grades.
            Assert.Empty(new[] { 0, 1, 2, 10, 11, 12 }.Except(Ints(ems_controller.GetGrades().Tables[0], "grade_id")));
            // Years are expected newest first: 2025 before 2024.
            Assert.Equal(new[] { 2025, 2024 }, Ints(ems_controller.ems_get_school_years_by_org("901"), "school_year"));
            // Looking up by the auth code T901 is expected to give the same years as looking up by
            // organisation 901.
            Assert.Equal(new[] { 2025, 2024 }, Ints(ems_controller.ems_get_school_year_list("T901"), "school_year"));
            Assert.Equal(new[] { "Mild", "Severe" }, ems_controller.GetSpecialEducationCodes().Tables[0].Rows.Cast<DataRow>().Where(r => r["code"].ToString().StartsWith("T901")).Select(r => r["code_name"].ToString()));
            Assert.Equal(new[] { 9011, 9012 }, Ints(ems_controller.GetStudentSupportTypes().Tables[0], "support_type_id").Where(i => i > 9010 && i < 9020));
        }

        [Fact]
        public void RawSqlPassesThroughAndErrorsComeBackAsSqlException()
        {
            ems_controller.ExecNonQuery("delete from tbl_school_years where top_org_id = 902");
            ems_controller.ExecNonQuery("insert into [tbl_school_years] (top_org_id, school_year, school_year_name) values (902, 2023, '2023-2024'), (902, 2024, '2024-2025'), (902, 2025, '2025-2026')");
            // ExecScalar hands back the scalar as a string, so the count is compared with "3".
            Assert.Equal("3", ems_controller.ExecScalar("select count(*) from tbl_school_years where top_org_id = 902"));
            DataTable top = ems_controller.ExecuteSQL("select top 1 school_year, school_year_name from tbl_school_years where top_org_id = 902 order by school_year desc").Tables[0];
            Assert.Equal("2025-2026", top.Rows.Cast<DataRow>().Single()["school_year_name"]);
            // dos_controller takes the connection string per call; here it reads DB1, where
            // ems_controller wrote the rows.
            DataTable db1 = dos_controller.ExecSQL("select school_year from tbl_school_years where top_org_id = 902 order by school_year", StandIns.DB1).Tables[0];
            Assert.Equal(new[] { 2023, 2024, 2025 }, Ints(db1, "school_year"));

            // A failing statement is expected to surface as SqlException from both controllers,
            // not to be swallowed or wrapped.
            Assert.Throws<SqlException>(() => ems_controller.ExecNonQuery("insert into no_such_table values (1)"));
            Assert.Throws<SqlException>(() => dos_controller.ExecSQL("select * from tbl_school_years where no_such_column = 1", StandIns.DB1));
        }

        [Fact]
        public void BandReserveCountsAreSavedAndResaved()
        {
            ems_controller.ExecNonQuery("delete from tbl_band_reserve_annual_sum where auth_cd = 'T929'");
            // The ems overload takes ints and the dos overload at 69 takes strings for school and
            // year.
            ems_controller.ems_save_band_reserve_annual_sum(1, 4929, 2025, 12, "T929");
            ems_controller.ems_save_band_reserve_annual_sum(2, 4929, 2025, 7, "T929");
            dos_controller.ems_save_band_reserve_annual_sum(1, "4929", "2025", 15, "T929");

            DataTable dt = ems_controller.ExecuteSQL("select code, num from tbl_band_reserve_annual_sum where auth_cd = 'T929' and ps_school_id = 4929 and school_year = 2025 order by code").Tables[0];
            Assert.Equal(new[] { 1, 2 }, Ints(dt, "code"));
            // Code 1 was saved with 12 and then with 15, and only 15 remains. A second save for
            // the same code replaces the count instead of adding a row or a sum.
            Assert.Equal(new[] { 15, 7 }, Ints(dt, "num"));
        }

        [Fact]
        public void SyncConfigIsReadAndLogEntriesAreAdded()
        {
            // The sync configuration lives in DB2, so each DB2 statement passes that connection
            // string explicitly.
            dos_controller.ExecSQL("delete from dos_sync_config where top_org_id in (930, 931)", StandIns.DB2);
            dos_controller.ExecSQL("insert into dos_sync_config (top_org_id, ps_service_link, ps_odbc_con_str) values (930, 'http://127.0.0.1/ps930', 'DSN=ps930'), (931, 'http://127.0.0.1/ps931', 'DSN=ps931')", StandIns.DB2);
            Assert.Equal("http://127.0.0.1/ps931", dos_controller.GetPSRemoteServiceLink("931"));
            Assert.Equal("DSN=ps930", dos_controller.GetPSSyncConfigDetails("930").Rows.Cast<DataRow>().Single()["ps_odbc_con_str"]);

            // The log is never cleared, so a fresh GUID in both messages picks out this run's two
            // rows.
            string tag = Guid.NewGuid().ToString();
            dos_controller.dos_sync_add_log("127.0.0.1", "started " + tag);
            dos_controller.dos_sync_add_log("127.0.0.1", "finished " + tag + new string('x', 9000));
            DataTable log = dos_controller.ExecSQL("select ip, sync_log from dos_sync_log where sync_log like '%" + tag + "%' order by log_id", StandIns.DB2).Tables[0];
            Assert.Equal(2, log.Rows.Count);
            Assert.Equal("127.0.0.1", log.Rows[0]["ip"]);
            // "finished " is 9 characters, so with a 36-character GUID the stored text must be
            // 9000 + 9 + 36 = 9045 long. The long entry is expected back untruncated.
            Assert.Equal(9000 + 9 + tag.Length, log.Rows[1]["sync_log"].ToString().Length);
        }
    }
}
