/*
 * Sends license activation, license checks, usage-period queries, update checks, support requests,
 * IP reports and SQL queries to a remote WCF service over basic HTTP. Each public method of the
 * outer class builds a fresh binding with 90-second send and receive timeouts, an endpoint from
 * the configured service address, and a new nested client. It makes one service call, then closes
 * that client unless it has faulted. The nested client runs each operation on a pool thread and
 * turns any exception into a fixed return value, so a failed service call reaches the caller as a
 * string or DataTable. No client outlives its call; calls share only the service address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IxneLorWcfService;
using System.Data;
using System.Threading.Tasks;

namespace WcfClient {
    class IxneLorWcfServiceProxy {
        string m_server;
        string m_domain;
        string m_userName;
        string m_password;
        int m_port;

        /// <summary>
        /// Read once when the proxy is created, from the LicenseServiceUrl app setting; if the
        /// setting is absent, the ?? falls back to the built-in address. Every method of this class
        /// builds its endpoint from this value.
        /// </summary>
        string web_service_uri = System.Configuration.ConfigurationManager.AppSettings["LicenseServiceUrl"] ?? @"http://www.license-service.example/WcfWebService.svc";

        // Each call runs on a pool thread: Mono's HttpWebRequest resumes on the caller's SynchronizationContext,
        // which a UI thread blocked in the call would not run until the call timed out.
        private class MyWcfServiceControlClient :
                                ClientBase<IIxneLorWcfWebService>, IIxneLorWcfWebService {
            /// <summary>
            /// Hands the binding and endpoint straight to ClientBase, which opens the channel on
            /// the first operation call; the outer class creates one instance per call and never
            /// reuses it.
            /// </summary>
            public MyWcfServiceControlClient(Binding binding,
                                          EndpointAddress address)
                : base(binding, address) {
            }
            public DataTable ExecSQL(string user_name, string pwd, string sql) {
                // Stays null if the call throws, so a null return covers both a thrown exception
                // and a null reply from the service.
                DataTable _result = null;
                try {
                    // GetAwaiter().GetResult() rethrows the operation's own exception rather than
                    // an AggregateException, so the catch below receives timeouts and faults
                    // unwrapped.
                    _result = Task.Run(() => Channel.ExecSQL(user_name, pwd, sql)).GetAwaiter().GetResult();
                    return _result; //DataTable
                }
                catch (Exception) {
                    return _result;
                }
            }
            public DataTable CheckNewerVersions(string software_id, string current_version) {               
                // As with ExecSQL, any exception leaves the result null, so null means either a
                // failed call or no table in the reply.
                DataTable _result = null;
                try {
                    _result = Task.Run(() => Channel.CheckNewerVersions(software_id, current_version)).GetAwaiter().GetResult();
                    return _result; //DataTable
                }
                catch (Exception) {
                    return _result;
                }
            }
            public string GetUsagePeriodOnline(string software_id, string encrypted_cpu_id) {
                //version 1.2.2.99
                string _result = "Fail";
                // Any exception yields "Fail", the same string the variable starts with, so a
                // failed call and a "Fail" reply look identical to the caller.
                try {
                    _result = Task.Run(() => Channel.GetUsagePeriodOnline(software_id, encrypted_cpu_id)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception) {
                    return _result = "Fail"; ;
                }
            }
            public string CheckLicenseOnline(string sale_id, string software_id, string user_CPU_id, string Act_user_ext_IP) {
                //version1.2.2.130: Can't simply delete it, because many old versions will call it.
                string _result = "Suc";
                // The catch returns the same "Suc" the variable starts with, so a timeout,
                // unreachable service or fault produces the string "Suc".
                try {
                    _result = Task.Run(() => Channel.CheckLicenseOnline(sale_id, software_id, user_CPU_id, Act_user_ext_IP)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception) {
                    return _result = "Suc";
                }
            }
            public string CheckLicenseOnline_New(string license_key, string software_id, string user_CPU_id, string Act_user_ext_IP) {
                //version1.2.2.133: new license key (random string).
                string _result = "Suc";
                // Like the older check, every exception path returns "Suc", identical to the
                // initial value.
                try {
                    _result = Task.Run(() => Channel.CheckLicenseOnline_New(license_key, software_id, user_CPU_id, Act_user_ext_IP)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception) {
                    return _result = "Suc";
                }
            }
            public string CreateTicket(string sup_type_id, string sup_subject, string sup_description, string email, string user_IP) {
                string _result = "Suc";
                // The initial "Suc" is overwritten on both paths: by the reply, or by "Fail:" plus
                // the exception message, e.g. "Fail:" followed by the timeout text after 90
                // seconds without a response.
                try {
                    _result = Task.Run(() => Channel.CreateTicket(sup_type_id, sup_subject, sup_description, email, user_IP)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception ex) {
                    return _result = "Fail:" + ex.Message;
                }
            }
            public string ActivateLicenseOnline(string encoded_sale_id, string software_id, string hash_key_codes1, string hash_key_codes2, string hash_key_codes3, string hash_key_codes4, string encode_cpuID,
                                                            string encoded_external_IP, string encoded_internal_IP) {
                string _result = "Suc";
                // On failure the result is "Fail:6:" followed by the exception message; callers
                // can match on the "Fail:" prefix.
                try {
                    _result = Task.Run(() => Channel.ActivateLicenseOnline(encoded_sale_id, software_id, hash_key_codes1, hash_key_codes2, hash_key_codes3, hash_key_codes4, encode_cpuID, encoded_external_IP, encoded_internal_IP)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception ex) {
                    return _result = "Fail:6:" + ex.Message;
                }
            }
            public string ActivateLicenseOnline_New(string encoded_sale_id, string software_id, string encode_cpuID, string encoded_external_IP, string encoded_internal_IP) {
//version1.2.2.133: new license key (random string).
                string _result = "Suc";
                // Same failure form as the older activation: "Fail:6:" plus the exception message.
                try {
                    _result = Task.Run(() => Channel.ActivateLicenseOnline_New(encoded_sale_id, software_id, encode_cpuID, encoded_external_IP, encoded_internal_IP)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception ex) {
                    return _result = "Fail:6:" + ex.Message;
                }
            }
            public string SendUserIPInfo(string value) {
                string _result = null;
                // On failure the bare exception message is returned with no prefix, so only its
                // content separates it from a service reply.
                try {
                    _result = Task.Run(() => Channel.SendUserIPInfo(value)).GetAwaiter().GetResult();
                    return _result; //string
                }
                catch (Exception ex) {
                    return _result = ex.Message;
                }
            }
        }
        /// <summary>
        /// Leaves the server, port, user, password and domain fields at their defaults; every call
        /// here builds its endpoint from web_service_uri alone.
        /// </summary>
        internal IxneLorWcfServiceProxy() {
        }

        internal IxneLorWcfServiceProxy(string server, int port, string userName, string password, string domain) {
            m_server = server;
            m_port = port;
            m_userName = userName;
            m_password = password;
            m_domain = domain;
        }

        public string ActivateLicenseOnline(string encoded_sale_id, string software_id, string hash_key_codes1, string hash_key_codes2, string hash_key_codes3, string hash_key_codes4, string encode_cpuID, 
                                                        string encoded_external_IP, string encoded_internal_IP) {
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            // TimeSpan(0, 1, 30) is 0 hours, 1 minute and 30 seconds, i.e. 90 seconds for sending
            // the request and 90 for receiving the reply.
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            // A new client for this single call; it is not cached, so no channel state carries
            // over between calls.
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // The nested client has already caught any exception, so this returns either the
            // service reply or a "Fail:6:" string.
            string _task = _myChannelFactory.ActivateLicenseOnline(encoded_sale_id, software_id, hash_key_codes1, hash_key_codes2, hash_key_codes3, hash_key_codes4, encode_cpuID, encoded_external_IP, encoded_internal_IP);
            // ClientBase.Close throws CommunicationObjectFaultedException on a faulted channel, so
            // Close is skipped once a caught error has faulted it; the result is returned either
            // way.
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        public string ActivateLicenseOnline_New(string encoded_sale_id, string software_id, string encode_cpuID, string encoded_external_IP, string encoded_internal_IP) {
            //version1.2.2.133: new license key (random string).
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            // Same 90-second timeouts and per-call client as the other methods; only the operation
            // and its arguments differ.
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            string _task = _myChannelFactory.ActivateLicenseOnline_New(encoded_sale_id, software_id, encode_cpuID, encoded_external_IP, encoded_internal_IP);
            // Skips Close on a faulted channel, since Close would throw and mask the "Fail:6:"
            // result already computed.
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        internal string SendUserIPInfo(string userInfo) {
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // Returns either the reply or a bare exception message from the nested client.
            string _task = _myChannelFactory.SendUserIPInfo(userInfo);
            // The faulted check comes after the call because the channel only faults during it;
            // checking earlier would always see a usable state.
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        public string CreateTicket(string sup_type_id, string sup_subject, string sup_description, string email, string user_IP) {
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // Yields the service reply or "Fail:" plus the message; the "Suc" default never
            // survives to here.
            string _task = _myChannelFactory.CreateTicket(sup_type_id, sup_subject, sup_description, email, user_IP);
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        public string CheckLicenseOnline(string sale_id, string software_id, string user_CPU_id, string Act_user_ext_IP) {
            //version1.2.2.130: Can't simply delete it, because many old versions will call it.
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // Yields "Suc" whenever the call throws, so the caller receives "Suc" even if the
            // service was never reached.
            string _task = _myChannelFactory.CheckLicenseOnline(sale_id, software_id, user_CPU_id, Act_user_ext_IP);
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }            
            return _task;
        }
        public string CheckLicenseOnline_New(string license_key, string software_id, string user_CPU_id, string Act_user_ext_IP) {
            //version1.2.2.133: new license key (random string).
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // Like the older check, a failed call returns "Suc" rather than an error string.
            string _task = _myChannelFactory.CheckLicenseOnline_New(license_key, software_id, user_CPU_id, Act_user_ext_IP);
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        public string GetUsagePeriodOnline(string software_id, string encrypted_cpu_id) {
    //version 1.2.2.99
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // Yields "Fail" when the call throws, otherwise the service reply unchanged.
            string _task = _myChannelFactory.GetUsagePeriodOnline(software_id, encrypted_cpu_id);
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        public DataTable CheckNewerVersions(string software_id, string current_version) {
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // Null when the call throws; otherwise the DataTable the service returned.
            DataTable _task = _myChannelFactory.CheckNewerVersions(software_id, current_version);
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
        public DataTable ExecSQL(string user_name, string pwd, string sql) {
            BasicHttpBinding _myBinding = new BasicHttpBinding();
            _myBinding.SendTimeout = new TimeSpan(0, 1, 30);
            _myBinding.ReceiveTimeout = new TimeSpan(0, 1, 30);
            EndpointAddress _myEndpoint = new EndpointAddress(web_service_uri);
            MyWcfServiceControlClient _myChannelFactory = new MyWcfServiceControlClient(_myBinding, _myEndpoint);

            // The user name, password and SQL text go to the service unchanged; a null table comes
            // back if the call throws.
            DataTable _task = _myChannelFactory.ExecSQL(user_name, pwd, sql);
            // Closing a healthy client ends its HTTP channel cleanly; a faulted one is left as is
            // and the table, or null, is still returned.
            if (_myChannelFactory.State != CommunicationState.Faulted) {
                _myChannelFactory.Close();
            }
            return _task;
        }
              
    }
}
