/*
 * Seeds two schools and a few grades through ems_controller, then prints the school list and the
 * grades for school 11. It then saves band reserve counts for one auth code and year through both
 * controllers and prints their sum. Last, it resets the sync config row for org 1 in the DosDB2
 * database, reads its PowerSchool link back, adds a log entry and prints the log count.
 */
using System;
using System.Data;
using PritaFen;

namespace PritaFenExample
{
    // Stores a few lookup rows, band reserve counts and a sync log entry through the library, then reads them back
    class Program
    {
        static void Main(string[] args)
        {
            // Removing ids 10 and 11 first lets the insert below run again on a rerun without a
            // duplicate key.
            ems_controller.ExecNonQuery("delete from tbl_schools where school_id in (10, 11)");
            ems_controller.ExecNonQuery("insert into tbl_schools (school_id, ps_school_id, top_org_id, school_name, low_grade, high_grade) values (10, 4290, 1, 'Meadow Elementary', 0, 6), (11, 1222, 1, 'River Junior High', 7, 9)");
            // "on conflict do nothing" leaves grade rows that already exist, so reruns don't fail
            // here.
            ems_controller.ExecNonQuery("insert into tbl_grades (grade_id, grade_name) values (0, 'K'), (1, '1'), (2, '2'), (7, '7'), (8, '8') on conflict (grade_id) do nothing");
            foreach (DataRow dr in ems_controller.GetSchools().Tables[0].Rows)
                Console.WriteLine("school " + dr["school_id"] + " " + dr["school_name"] + " (PowerSchool " + dr["ps_school_id"] + ")");
            foreach (DataRow dr in ems_controller.Get_grades_by_school_id(11).Rows)
                Console.WriteLine("grade at school 11: " + dr["grade_name"]);

            ems_controller.ems_save_band_reserve_annual_sum(1, 4290, 2025, 12, "A100");
            // This call passes the school id and year as strings, where the ems_controller call
            // above passes them as numbers.
            dos_controller.ems_save_band_reserve_annual_sum(2, "4290", "2025", 5, "A100");
            Console.WriteLine("band reserve students 2025: " + ems_controller.ExecScalar("select sum(num) from tbl_band_reserve_annual_sum where auth_cd = 'A100' and school_year = 2025"));

            // Both statements run in one batch, so org 1 is left with a single config row.
            dos_controller.ExecSQL("delete from dos_sync_config where top_org_id = 1; insert into dos_sync_config (top_org_id, ps_service_link) values (1, 'http://127.0.0.1/ps')", GlobalConstants.DosDB2ConString);
            Console.WriteLine("PowerSchool service link: " + dos_controller.GetPSRemoteServiceLink("1"));
            dos_controller.dos_sync_add_log("127.0.0.1", "example run " + DateTime.Now);
            // The count is the first column of the first row in the first table.
            Console.WriteLine("sync log entries: " + dos_controller.ExecSQL("select count(*) from dos_sync_log", GlobalConstants.DosDB2ConString).Tables[0].Rows[0][0]);
        }
    }
}
