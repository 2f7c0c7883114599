/*
 * Exposes public static entry points that each pass their arguments, unchanged and in the same
 * order, to the matching static method on pritafen and return its result. Callers can depend on
 * this class rather than on pritafen directly. No state is kept here, and this layer imposes no
 * order on the calls.
 */
using System;
using System.Data;


namespace PritaFen
{
    public class dos_controller
    {
        #region sync log
        /// <summary>
        /// This returns void, so the caller gets nothing back. Any exception from pritafen reaches
        /// the caller because nothing is caught here.
        /// </summary>
        public static void dos_sync_add_log(string IP, string log)
        {
            pritafen.dos_sync_add_log(IP, log);
        }

        #endregion

        #region student source info

        public static string GetPSRemoteServiceLink(string top_org_id)
        {
            return pritafen.GetPSRemoteServiceLink(top_org_id);
        }

        #endregion

 
        #region student basic info

        public static string SyncStudentMajorInfo(DataTable dt, string top_org_id, string school_year)
        {
            return pritafen.SyncStudentMajorInfo(dt, top_org_id, school_year);
        }
        #endregion

        #region Access Large Result Sets in .NET - Paging Demystified
        /// <summary>
        /// The SQL text and connection string are passed on without any checks at this layer.
        /// </summary>
        public static DataSet ExecSQL(string SqlStr, string dbConnectionStr)
        {
            return pritafen.ExecSQL(SqlStr, dbConnectionStr);

        }
        #endregion

        #region Attendance

        /// <summary>
        /// Watch the parameter order. This method and SaveAttendanceDetailsToDossier take
        /// top_org_id before the dates, while SyncAttendancePhase2 and ems_sync_individual_stu_att
        /// take the dates first.
        /// </summary>
        public static string ems_att_deleted_before_sync(string top_org_id, DateTime startDate, DateTime endDate)
        {
            return pritafen.ems_att_deleted_before_sync(top_org_id,startDate,endDate);
        }
        public static string SaveAttendanceDetailsToDossier(DataTable dt, string top_org_id, DateTime startDate, DateTime endDate)
        {
            return pritafen.SaveAttendanceDetailsToDossier( dt,  top_org_id,  startDate,  endDate);
        }

        public static string SaveAttendanceDailyInfoToDossier(DataTable dt, string top_org_id)
        {
            return pritafen.SaveAttendanceDailyInfoToDossier(dt, top_org_id);
            }

        public static string SyncAttendancePhase2(DateTime startDate, DateTime endDate, string top_org_id)
        {
            return pritafen.SyncAttendancePhase2(startDate,endDate,top_org_id);
        }

        public static string ems_sync_individual_stu_att(DateTime startDate, DateTime endDate, string top_org_id, string school_year)
        {
            return pritafen.ems_sync_individual_stu_att(startDate,endDate,top_org_id,school_year);
        }
        #endregion

        #region PS sync_config

        public static DataTable GetPSSyncConfigDetails(string top_org_id)
        {
            return pritafen.GetPSSyncConfigDetails(top_org_id);
        }
        #endregion

        #region funding
        /// <summary>
        /// Like dos_sync_add_log, this returns void, so no result reaches the caller.
        /// </summary>
        public static void ems_save_band_reserve_annual_sum(int code, string ps_school_id, string school_year, int num, string auth_cd)
        {
            pritafen.ems_save_band_reserve_annual_sum(code, ps_school_id, school_year, num, auth_cd);
        }
        #endregion

    }
}
