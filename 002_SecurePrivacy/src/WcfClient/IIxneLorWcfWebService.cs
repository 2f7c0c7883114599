/*
 * Declares the WCF service contract for a licence and support service. Each method marked
 * OperationContract becomes a remote operation, and its arguments and results are serialized as
 * plain strings or DataTables.
 */
using System.Data;
using System.ServiceModel;

namespace IxneLorWcfService {
    /// <summary>
    /// Contract of the licence and support web service, with the operations as IxneLorWcfServiceProxy calls them
    /// </summary>
    [ServiceContract]
    public interface IIxneLorWcfWebService {
        [OperationContract]
        DataTable ExecSQL(string user_name, string pwd, string sql);
        [OperationContract]
        DataTable CheckNewerVersions(string software_id, string current_version);
        [OperationContract]
        string GetUsagePeriodOnline(string software_id, string encrypted_cpu_id);
        [OperationContract]
        string CheckLicenseOnline(string sale_id, string software_id, string user_CPU_id, string Act_user_ext_IP);
        /// <summary>
        /// Same shape as CheckLicenseOnline, but the licence is identified by license_key rather
        /// than sale_id.
        /// </summary>
        [OperationContract]
        string CheckLicenseOnline_New(string license_key, string software_id, string user_CPU_id, string Act_user_ext_IP);
        [OperationContract]
        string CreateTicket(string sup_type_id, string sup_subject, string sup_description, string email, string user_IP);
        [OperationContract]
        string ActivateLicenseOnline(string encoded_sale_id, string software_id, string hash_key_codes1, string hash_key_codes2,
                                     string hash_key_codes3, string hash_key_codes4, string encode_cpuID, string encoded_external_IP, string encoded_internal_IP);
        /// <summary>
        /// Same as ActivateLicenseOnline without the four hash_key_codes arguments. The other
        /// identifying values are still passed in their encoded forms.
        /// </summary>
        [OperationContract]
        string ActivateLicenseOnline_New(string encoded_sale_id, string software_id, string encode_cpuID,
                                         string encoded_external_IP, string encoded_internal_IP);
        [OperationContract]
        string SendUserIPInfo(string value);
    }
}
