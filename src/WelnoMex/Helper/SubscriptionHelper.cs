/*
 * Answers licensing questions for the app: whether an activation marker file sits beside the
 * running assembly, and whether an activation code validates through a client built from the
 * "Product Id" setting. A second group judges whether the system date was moved, by comparing the
 * local clock with the Date header of a web response, with a stored date string, or with recent
 * System event log entries. Every member is static and logs through one logger taken from the
 * GPLSCommonStructure instance. Network, parsing and event-log failures are caught and turned into
 * a default boolean or time instead of being thrown.
 */
using Logger;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using SysStartUpHelper;
using System.Security.Authentication;
using System.Diagnostics;
using System.Globalization;
using PrinoVex.Web.CustomerManagement.Client.Enums;
using PrinoVex.Web.CustomerManagement.Client.Factory;
using PrinoVex.Web.CustomerManagement.Client;
using SysFrameworkUtils;
using Version = PrinoVex.Web.CustomerManagement.Client.Enums.Version;
using Environment = PrinoVex.Web.CustomerManagement.Client.Enums.Environment;

namespace WelnoMex.Helper
{
    class SubscriptionHelper
    {
        private static GPLSCommonStructure m_GPLSCommonStructure = null;
        private static  Logger.ExceptionLogger m_objLogger = null;
  
        /// <summary>
        /// Runs once, before the first member is used; if GetInstance or GetLoggerInstance throws,
        /// the type fails to initialize and every later call throws TypeInitializationException.
        /// </summary>
        static SubscriptionHelper()
        {
            m_GPLSCommonStructure = GPLSCommonStructure.GetInstance();
            m_objLogger = m_GPLSCommonStructure.GetLoggerInstance();
                
        }
        public static bool IsActivated()
        {
            var accessDir = Path.GetDirectoryName(System.Reflection.
                                               Assembly.GetExecutingAssembly().Location);

            // Only the file's existence is tested; its contents are never read, so an empty file
            // still counts as activated.
            if(File.Exists(accessDir + "\\pad.pcf"))
                return true;
            
            return false;
        }

        public static String GetProductId()
        {
            // A null or empty setting becomes String.Empty, which GetCRMClientInstanceAsync then
            // rejects because it does not parse as an int.
            var productId = Settings.GetSettingValue("Product Id");
            if (!string.IsNullOrEmpty(productId))
            {
                return productId;
            }
            return String.Empty;
        }

        public static async Task<ICRMClient> GetCRMClientInstanceAsync(string appToken, string userAgent, string activationCode)
        {
            string productid = GetProductId();
            int pid;
            // A setting of "42" gives pid 42; an empty, non-numeric or out-of-Int32-range value
            // throws here, and IsLicenseValidAsync turns that into false.
            if (!int.TryParse(productid, out pid))
            {
                throw new InvalidOperationException("Invalid ProductID obtained from GetProductId().");
            }

            // The client always targets Production and Normal; the caller's token, agent and
            // activation code are set on it before any validation call.
            var crmClient = CRMClientFactory.GetInstance(Environment.Production, pid, Version.Normal);
            crmClient.AppToken = appToken;
            crmClient.UserAgent = userAgent;
            crmClient.ActivationKey = activationCode;
            return crmClient;
        }
        


        public static async Task<bool> IsLicenseValidAsync(string appToken, string userAgent, string activationCode)
        {


            // Any exception, from the product id or from validation, is logged by message only and
            // yields false, so callers just see a boolean.
            try
            {
                ICRMClient crmClient = await GetCRMClientInstanceAsync(appToken, userAgent, activationCode);

                

                    if (crmClient != null)
                {
                    // Validation runs on a thread-pool task and its result is awaited
                    // synchronously; a null client skips validation entirely.
                    return Task.Run(async () => await crmClient.ValidateActivationKeyAsync()).Result;
                }
                else
                {
                    return false;
                }

                    
                
                

            }
            catch (Exception ex)
            {
                m_objLogger.LogError("SubscriptionHelper", "IsLicenseValidAsync", ex.Message);
                return false;
            }
        }

        #region Time check functions

        public static bool CheckIsSystemDateModified(string dbCurrentDate)
        {

            DateTime currentDateTime = GetCurrentDateTime();
            DateTime dbDateTime = DateTime.UtcNow;
            // A failed TryParse overwrites the UtcNow placeholder with DateTime.MinValue, which is
            // what the false-path log then shows.
            bool isParsable = DateTime.TryParse(dbCurrentDate, out dbDateTime);

            if (isParsable)
            {
                // DateTime comparison ignores Kind and compares ticks, so a stored later than the
                // fetched UTC time returns true, meaning the clock reads no later than the
                // recorded date.
                if (currentDateTime <= dbDateTime)
                {
                    m_objLogger.LogError("SubscriptionHelper", "CheckIsSystemDateModified--->TrueCurrentDateTime" + currentDateTime.ToString(), "DBDateTime" + dbDateTime.ToString());
                    return true;
                }
            }
            m_objLogger.LogError("SubscriptionHelper", "CheckIsSystemDateModified--->falseCurrentDateTime" + currentDateTime.ToString(), "DBDateTime" + dbDateTime.ToString());
            return false;
        }

        /// <summary>
        /// Takes the response Date header in the fixed RFC 1123 pattern as UTC; a missing header
        /// makes GetValues throw, which lands in the catch like a lost connection.
        /// </summary>
        public static DateTime GetCurrentDateTime()
        {
            string MethodName = "GetCurrentTimeFromInternet";
            try
            {
                using (var client = new HttpClient())
                {
                    var response = client.GetAsync("http://www.google.com").GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        var date = response.Headers.GetValues("Date").FirstOrDefault();

                        if (date != null && DateTime.TryParseExact(date, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                                            out DateTime serverTime))
                        {
                            return serverTime.ToUniversalTime();



                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogger.LogError("SubscriptionHelper", MethodName, "Internet Connection Not Available" + ex);

            }

            // Fallback on any failure: the local clock in UTC, which reflects whatever the system
            // date currently is.
            return DateTime.Now.ToUniversalTime();
        }

        public static bool CheckIfSystemsDateChanged()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = client.GetAsync("http://www.google.com").GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        var date = response.Headers.GetValues("Date").FirstOrDefault();

                        if (date != null && DateTime.TryParseExact(date, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                                            out DateTime serverTime))
                        {
                            // Only the day-of-month numbers are compared, so the 5th of one month
                            // matches the 5th of another.
                            if (serverTime.ToUniversalTime().Day == DateTime.Now.ToUniversalTime().Day)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            // Reached on request failure, non-success status, unparsable header or differing day,
            // so "changed" is also the answer when offline.
            return true;
        }

        /// <summary>
        /// Scans the System log from its first entry and decides on the first entry with InstanceId
        /// 1 generated within the last local day; no such entry gives false.
        /// </summary>
        public static bool HasDateChangedByEventLog()
        {
            try
            {
                String logName = "System"; // Event viewer log name
                Int64 instanceId = 1;
                DateTime oneDayAgo = System.DateTime.Now.AddDays(-1); // One day

                EventLog eventLog = new EventLog(logName);
                foreach (EventLogEntry entry in eventLog.Entries)
                {
                    //Check system time modify event
                    if (entry.InstanceId == instanceId && entry.TimeGenerated > oneDayAgo)
                    {
                        // The entry's local date at or before today returns false, and only a date
                        // after today returns true.
                        if (entry.TimeGenerated.Date <= System.DateTime.Now.Date)
                        {
                            m_objLogger.LogError("SubscriptionHelper", "HasDateChangedByEventLog", "in HasDateChangedByEventLog method date has not chnaged" + entry.TimeGenerated.Day.ToString());
                            return false;
                        }
                        else
                        {
                            m_objLogger.LogError("SubscriptionHelper", "HasDateChangedByEventLog", "in HasDateChangedByEventLog method date has been chnaged" + entry.TimeGenerated.Day.ToString());
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening or enumerating the log is logged and reported as no
                // change.
                m_objLogger.LogError("SubscriptionHelper", "HasDateChangedByEventLog", ex);
                return false;
            }

            return false;
        }

        #endregion
    }
}
