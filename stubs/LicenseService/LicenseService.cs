// Stand-in for the maker's licence and support service (IxneLorWcfService.IIxneLorWcfWebService):
// licence operations, ExecSQL and SendUserIPInfo always refuse; CreateTicket records tickets in a file;
// CheckNewerVersions answers from the release list below.
// Usage: mono LicenseService.exe <port> [tickets file]
using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Threading;
using IxneLorWcfService;

namespace LicenseService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    class LicenseService : IIxneLorWcfWebService
    {
        const string Refused = "Fail:1:Licence refused by this service";

        // software id, version, release date, notes
        static readonly string[][] releases = {
            new[] { "SecurePrivacy", "1.0.0.0", "2024-03-01", "First release" },
            new[] { "SecurePrivacy", "1.1.0.0", "2024-09-15", "Folder import asks Replace or Copy" },
            new[] { "SecurePrivacy", "1.2.0.0", "2025-05-20", "Files encrypted to .gsp" },
        };

        string ticketsFile;

        LicenseService(string ticketsFile)
        {
            this.ticketsFile = ticketsFile;
        }

        static void Main(string[] args)
        {
            string url = "http://127.0.0.1:" + args[0] + "/WcfWebService.svc";
            string tickets = Path.GetFullPath(args.Length > 1 ? args[1] : "tickets.txt");
            ServiceHost host = new ServiceHost(new LicenseService(tickets), new Uri(url));
            host.AddServiceEndpoint(typeof(IIxneLorWcfWebService), new BasicHttpBinding() { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
            host.Open();
            Console.WriteLine("Listening on " + url + ", tickets in " + tickets);
            Thread.Sleep(Timeout.Infinite);
        }

        public DataTable ExecSQL(string user_name, string pwd, string sql)
        {
            throw new FaultException("Refused");
        }

        public DataTable CheckNewerVersions(string software_id, string current_version)
        {
            DataTable dt = new DataTable("Versions");
            dt.Columns.Add("version");
            dt.Columns.Add("release_date");
            dt.Columns.Add("notes");
            Version current = new Version(current_version);
            foreach (string[] r in releases)
            {
                if (r[0] == software_id && new Version(r[1]) > current)
                    dt.Rows.Add(r[1], r[2], r[3]);
            }
            return dt;
        }

        public string GetUsagePeriodOnline(string software_id, string encrypted_cpu_id)
        {
            return "Fail";
        }

        public string CheckLicenseOnline(string sale_id, string software_id, string user_CPU_id, string Act_user_ext_IP)
        {
            return Refused;
        }

        public string CheckLicenseOnline_New(string license_key, string software_id, string user_CPU_id, string Act_user_ext_IP)
        {
            return Refused;
        }

        public string CreateTicket(string sup_type_id, string sup_subject, string sup_description, string email, string user_IP)
        {
            int number = File.Exists(ticketsFile) ? File.ReadAllLines(ticketsFile).Length + 1 : 1;
            string[] fields = { number.ToString(), DateTime.Now.ToString("s"), sup_type_id, email, user_IP, sup_subject, sup_description };
            for (int i = 0; i < fields.Length; i++)
                fields[i] = (fields[i] ?? "").Replace("\t", " ").Replace("\r", "").Replace("\n", "\\n");
            File.AppendAllText(ticketsFile, string.Join("\t", fields) + "\n");
            return "Suc:Ticket " + number + " received";
        }

        public string ActivateLicenseOnline(string encoded_sale_id, string software_id, string hash_key_codes1, string hash_key_codes2,
                                            string hash_key_codes3, string hash_key_codes4, string encode_cpuID, string encoded_external_IP, string encoded_internal_IP)
        {
            return Refused;
        }

        public string ActivateLicenseOnline_New(string encoded_sale_id, string software_id, string encode_cpuID,
                                                string encoded_external_IP, string encoded_internal_IP)
        {
            return Refused;
        }

        public string SendUserIPInfo(string value)
        {
            return "Fail:Refused";
        }
    }
}
