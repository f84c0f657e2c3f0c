/*
 * Checks a product activation code against a customer-management client and keeps a CSV report of
 * the files that were licensed. The constructor reads an app token once, and each client call
 * builds a client from ServerMode and CustomerSettings.ProductID, sets that token and an
 * activation key, and blocks until the async call finishes. CreateLicenceDetailsReport has to run
 * before AddLicenceDetailsReport: it sets File_Path, writes the header when the file is missing,
 * and loads the file IDs already recorded into LicenceDetailsCSV. AddLicenceDetailsReport uses
 * those IDs to skip rows. Most failures are logged and turned into false, null or an ErrorMSG text
 * rather than thrown.
 */
using log4net;
using MailMigrationWizard;
using PrinoVex.Web.CustomerManagement.Client;
using PrinoVex.Web.CustomerManagement.Client.Enums;
using PrinoVex.Web.CustomerManagement.Client.Exceptions;
using PrinoVex.Web.CustomerManagement.Client.Factory;
using PrinoVex.Web.CustomerManagement.Client.Models;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SysFrameworkUtils;
using Environment = PrinoVex.Web.CustomerManagement.Client.Enums.Environment;

namespace WelnoMex
{
    class LicenceClass
    {
        string CLASS_NAME = "Licence Class";
        //-------------------------------------------
        public static ILog m_objLogFile = LogManager.GetLogger("Licence Class");

        public string AppToken = string.Empty;
        public static bool IsDemoVersion = false;
        public static string File_Path = null;
        public static StreamWriter m_objLicenseDetails = null;
        /// <summary>
        /// Holds the file replica IDs from the second column of the report as keys; the shown code
        /// only looks at the keys. It stays null until ReadLicensedetailsFile runs, and in that
        /// state AddLicenceDetailsReport throws inside its try and only logs the error.
        /// </summary>
        public static IDictionary<string, StreamWriter> LicenceDetailsCSV = null;
        /// <summary>
        /// Static counter of report lines, raised once per line and not reset here, so the header
        /// skip in ReadLicensedetailsFile matches only the first line read since the process
        /// started.
        /// </summary>
        public static int ISLinecnt = 0;
        /// <summary>
        /// Set by the catch blocks of Validations for callers to show; a successful call does not
        /// clear it.
        /// </summary>
        public static string ErrorMSG;
        public Environment ServerMode = Environment.Production;

        public LicenceClass()
        {
            // Read once per instance; it is empty or null when the setting is missing, and every
            // later client call then sends that value.
            AppToken = GetAppToken();
        }

        public bool CheckActivationKey(string ActivationCode)
        {
            try
            {
                // Logs only whether the token is set, never the token itself.
                m_objLogFile.Error(CLASS_NAME + "->CheckActivationKey()+AppToken========>" + (string.IsNullOrEmpty(AppToken) ? "<empty>" : "<set>"));
                // A ProductID that is not a number makes long.Parse throw, which ends in the catch
                // below and gives false.
                ICRMClient Client = CRMClientFactory.GetInstance(ServerMode, long.Parse(CustomerSettings.ProductID));

                Client.AppToken = AppToken;
                Client.ActivationKey = ActivationCode;
                // Runs the async validation on a thread-pool thread and blocks the caller until it
                // completes. A failure comes back wrapped in an AggregateException and is turned
                // into false.
                return Task.Run(() => Client.ValidateActivationKeyAsync().Result).Result;
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "->CheckActivationKey()", ex);
                return false;
            }
        }

        public LicenseQuota CheckQuotaDetails()
        {
            LicenseQuota objLicQuota = null;
            try
            {
                objLicQuota = Task.Run(() =>
                {
                    ICRMClient Client = CRMClientFactory.GetInstance(ServerMode, long.Parse(CustomerSettings.ProductID));

                    Client.AppToken = AppToken;
                    Client.ActivationKey = CustomerSettings.ActivationCode;

                    return Client.GetQuotaAsync().Result;
                }).Result;

                // If the quota call returned null, this line throws and the catch returns that
                // null, so callers must test for null.
                m_objLogFile.Error(CLASS_NAME + "->Remaining Quota ==> " + objLicQuota.Remaining.ToString() + "Total Quota ==>" + objLicQuota.Quota.ToString());
                return objLicQuota;

            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "->CheckQuotaDetails()", ex);
                return objLicQuota;
            }
        }

        public LicenseValidity Validations(string FileReplica, string ActivationCode)
        {
            LicenseValidity ActivationResult = null;
            try
            {
                ActivationResult = Task.Run(() =>
                {
                    ICRMClient Client = CRMClientFactory.GetInstance(ServerMode, long.Parse(CustomerSettings.ProductID));
                    Client.AppToken = AppToken;
                    Client.ActivationKey = ActivationCode;
                    MachineLicense objMachineLicense = new MachineLicense();

                    // The ID is sent lower-cased, so "AB12" and "ab12" both go out as "ab12" and
                    // count as one consumption.
                    objMachineLicense.ConsumptionID = FileReplica.ToLower();
                    return Client.ActivateLicenseAsync(objMachineLicense).Result;
                }).Result;

                return ActivationResult;
            }
            catch (AggregateException ex)
            {
                // Exceptions thrown inside the lambda, including parse failures and a null
                // FileReplica, reach here wrapped in AggregateException. ExceptionMessages keeps
                // only the innermost message, and LoggingExceptions logs the whole chain.
                ErrorMSG = ExceptionMessages(ex);
                m_objLogFile.Error(ErrorMSG);
                LoggingExceptions(ex);

            }
            catch (WebException ex)
            {
                ErrorMSG = ex.Message;
                m_objLogFile.Error(ex.Message);
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    // A protocol error carries the server response, so it is cast to
                    // HttpWebResponse to log the HTTP status code and description.
                    m_objLogFile.Error("Status Code : {0} => " + ((HttpWebResponse)ex.Response).StatusCode.ToString());
                    m_objLogFile.Error("Status Description : {0}=> " + ((HttpWebResponse) ex.Response).StatusDescription);
                }
                m_objLogFile.Error("Source Description : {0}=> " + ex.Source);
            }
            catch (ArgumentNullException ex)
            {
                ErrorMSG = ex.Message;
                m_objLogFile.Error(ex);
            }
            catch (KeyValidationException ex)
            {
                ErrorMSG = ex.Message;
                m_objLogFile.Error(ex);
            }
            catch (SocketException ex)
            {
                ErrorMSG = ex.Message;
                ErrorMSG += ex.ErrorCode.ToString();
                m_objLogFile.Error(ex);
            }
            catch (Exception ex)
            {
                // This branch leaves ErrorMSG as it was and logs only the exception's type name.
                m_objLogFile.Error("Inside Last  Type is ==> " + ex.GetType().Name);
            }
           // Null unless the activation call returned a result.
           return ActivationResult;
        }
        // This method use for create license details csv file if not exist.
        public static void CreateLicenceDetailsReport()
        {
            try
            {
                // The report lives in a "workspace" folder beside the executing assembly, and the
                // folder is created on first use.
                string strWorkingDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\workspace";
                if (!Directory.Exists(strWorkingDir))
                {
                    Directory.CreateDirectory(strWorkingDir);
                }
                File_Path = strWorkingDir + "\\LicenseDetails_Report.csv";
                if (!System.IO.File.Exists(File_Path))
                {
                    // The header row is written only when the file is new, so an existing report
                    // keeps its rows.
                    MigrationSettings.m_objLicenseDetails = new StreamWriter(File_Path);

                    MigrationSettings.m_objLicenseDetails.WriteLine("File Name,File Replica ID,License Date_Time,Status");

                    MigrationSettings.m_objLicenseDetails.Flush();
                    MigrationSettings.m_objLicenseDetails.Close();
                }
                // Runs whether or not the file was just created, so the duplicate set always
                // matches the rows already on disk.
                ReadLicensedetailsFile(File_Path, MigrationSettings.m_objLicenseDetails);

            }
            catch (Exception ex)
            {
                m_objLogFile.Error("CreateLicenceDetailsReport()", ex);
            }

        }
        // This method is use to add license details of each conversion.
        public static void AddLicenceDetailsReport(ExportLicenceReport p_objExportLicenceReport)
        {
            try
            {
                // The status is rewritten in place on the caller's object: "License Quota Full."
                // or null becomes "Not Activated " (with a trailing space), and any other value
                // becomes "Activated".
                if ((p_objExportLicenceReport.Status == "License Quota Full.") || (p_objExportLicenceReport.Status == null))
                {
                    p_objExportLicenceReport.Status = "Not Activated ";
                }
                else
                {
                    p_objExportLicenceReport.Status = "Activated";

                }

                // Builds one unquoted row; the comma before the newline leaves an empty fifth
                // field after Status.
                string csvFileData = p_objExportLicenceReport.FileName + "," + p_objExportLicenceReport.FileID + "," + p_objExportLicenceReport.Date + "," + p_objExportLicenceReport.Status + "," + System.Environment.NewLine;
                // Only the IDs loaded by ReadLicensedetailsFile are checked. This method does not
                // add the new ID to the set.
                if (!LicenceDetailsCSV.ContainsKey(p_objExportLicenceReport.FileID))
                {
                    File.AppendAllText(File_Path, csvFileData);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("AddLicenceDetailsReport()", ex);
            }
        }

        public static void ReadLicensedetailsFile(string CSVFilePath, StreamWriter p_objLicenseDetails)
        {
            try
            {
                // Rebuilt on each call, so it reflects only the file as read this time.
                LicenceDetailsCSV = new Dictionary<string, StreamWriter>();

                IEnumerable<string> lines = File.ReadLines(CSVFilePath);
                //iterating through the CSV lines
                foreach (string line in lines)
                {
                    ISLinecnt++;
                    string[] values = line.Split(',');

                    if (ISLinecnt == 1) continue;// Skip Header in Excel
                    // For a row such as "mail.pst,abc123,...,Activated" the key is "abc123". A
                    // repeated ID or a line with no comma throws, the catch logs it, and the
                    // remaining lines are not loaded.
                    LicenceDetailsCSV.Add(values[1], p_objLicenseDetails);
                }
            }

            catch (Exception ex)
            {
                m_objLogFile.Error("ReadLicensedetailsFile()", ex);
            }
        }
        public string GetAppToken()
        {
            try
            {
                // The token comes from the application settings; a missing value is logged but
                // still returned as is.
                String AppToken = Settings.GetSettingValue("AppToken");
                if (String.IsNullOrEmpty(AppToken)) m_objLogFile.Error(CLASS_NAME + "->GetAppToken() ==> AppToken Empty");

                return AppToken;
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(CLASS_NAME + "->GetAppToken() ==> AppToken Empty", ex);
                return string.Empty;
            }
        }

        #region CheckValidPCFFile

        /// <summary>
        /// Returns true only when the server accepts the stored activation code and the orderId and
        /// productId claims inside it equal the configured OrderID and ProductID.
        /// </summary>
        public bool CheckValidPCFFile()
        {
            try
            {
                if (CheckActivationKey(CustomerSettings.ActivationCode))
                {
                    IEnumerable<System.Security.Claims.Claim> claims = null;
                    try
                    {
                        var handler = new JwtSecurityTokenHandler();
                        // ReadToken only parses the compact JWT into its claims; the server call
                        // above is the validation step here.
                        var jsonToken = handler.ReadToken(CustomerSettings.ActivationCode);
                        var tokenS = jsonToken as JwtSecurityToken;
                        claims = tokenS.Claims;

                        var productId = tokenS.Claims.Where(claim => claim.Type == "productId").Select(claim => claim.Value).FirstOrDefault();
                        var orderID = tokenS.Claims.Where(claim => claim.Type == "orderId").Select(claim => claim.Value).FirstOrDefault();
                        var orderDetailsId = tokenS.Claims.Where(claim => claim.Type == "orderDetailsId").Select(claim => claim.Value).FirstOrDefault();
                        var certserialnumber = tokenS.Claims.Where(claim => claim.Type == "certserialnumber").Select(claim => claim.Value).FirstOrDefault();

                        // For example, orderId "1001" with OrderID 1001 compares "1001" to "1001"
                        // and matches. A missing orderId claim leaves orderID null, and the
                        // exception that follows gives false.
                        if (orderID.Equals(CustomerSettings.OrderID.ToString()) && productId == CustomerSettings.ProductID.ToString())
                            return true;

                        return false;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Follows InnerException to the end of the chain. For an AggregateException wrapping an
        /// HttpRequestException that wraps a SocketException, it returns the socket error's
        /// message.
        /// </summary>
        public static string ExceptionMessages(Exception ex)
        {

            try
            {
                if (ex.InnerException == null)
                {
                    return ex.Message;
                }
                else
                {
                    return ExceptionMessages(ex.InnerException);
                }
            }
            catch
            {
                return string.Empty;
            }

        }

        public static void LoggingExceptions(Exception Ex)
        {

            try
            {
                // Each step logs the inner exception of the current one under a label for its
                // type, so a chain A→B→C logs B and then C. The last exception has no inner one,
                // and the final branch logs nothing for it.
                for (var exception = Ex; exception != null; exception = exception.InnerException)
                {

                    // The type checks run in order and only the first match logs.
                    if (exception.InnerException is SocketException)
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error("Socket Exception  " + exception.InnerException?.ToString() );

                    }
                    else if (exception.InnerException is AggregateException)
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error("AggregateException Exception " + exception.InnerException?.ToString());

                    }
                    else if (exception.InnerException is System.Net.Http.HttpRequestException)
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error("HttpRequestException Exception " + exception.InnerException?.ToString());
                    }
                    else if (exception.InnerException is KeyValidationException)
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error("KeyValidationException Exception " + exception.InnerException?.ToString());
                    }
                    else if (exception.InnerException is ArgumentNullException)
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error("ArgumentNullException Exception " + exception.InnerException?.ToString());
                    }
                    else if (exception.InnerException is InvalidIssuerException)
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error("InvalidIssuerException Exception " + exception.InnerException?.ToString());
                    }
                    else if (exception.InnerException is TokenMalformedException)
                    {
                           // For a malformed token the outer exception's message is logged instead
                           // of the inner one.
                           m_objLogFile.Error(exception.Message);

                    }
                    else
                    {
                        if (exception.InnerException != null)
                            m_objLogFile.Error(exception.InnerException);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex);
            }
        }
    }
}
