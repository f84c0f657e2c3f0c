/*
 * Tests LicenceClass and SubscriptionHelper against the refusing licence client and the test
 * App.config. The cases cover the refused key check, a Product Id that is not a number, the
 * licence details report, the settings values and pad.pcf.
 */
using System;
using System.IO;
using WelnoMex;
using WelnoMex.Helper;
using Xunit;

namespace MailMigrationWizard.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void TheOnlineKeyCheckIsRefusedSoTheInstalledLicenceIsNotValid()
        {
            LicenceClass objLicence = new LicenceClass();

            // The refusing client rejects the key, so the key check, the async validity check and
            // the PCF check all give false.
            Assert.False(objLicence.CheckActivationKey(CustomerSettings.ActivationCode));
            Assert.False(SubscriptionHelper.IsLicenseValidAsync(objLicence.AppToken, "MailMigrationWizard", CustomerSettings.ActivationCode).Result);
            Assert.False(objLicence.CheckValidPCFFile());
        }

        [Fact]
        public void AProductIdThatIsNotANumberIsRefusedAndLogged()
        {
            // Settings are read once a process, so the program runs in a domain of its own with a
            // copy of its App.config; the log is written by one domain at a time.
            string strConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NotANumber.config");
            // Replace only takes effect if App.config holds exactly "Product Id" value="1001".
            // Otherwise the copy keeps the number and the log assertions below fail.
            File.WriteAllText(strConfigFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("\"Product Id\" value=\"1001\"", "\"Product Id\" value=\"not a number\""));
            log4net.LogManager.Shutdown();
            // The same ApplicationBase lets the new domain load the test's assemblies, and only
            // the configuration file differs.
            AppDomain objDomain = AppDomain.CreateDomain("NotANumber", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = strConfigFile });
            try
            {
                // DoCallBack runs the static method inside the new domain, and an assertion
                // failure there comes back to this test as an exception.
                objDomain.DoCallBack(CheckKeyWithANonNumericProductId);
            }
            finally
            {
                // Unloading in finally drops the domain even when the callback throws.
                AppDomain.Unload(objDomain);
            }

            string strLog = ReadLog();
            // The first line has the string overload's "class->method ==> message" form. The
            // second comes from the Exception overload, whose exception text follows on the next
            // log line.
            Assert.Contains("SubscriptionHelper->IsLicenseValidAsync ==> Invalid ProductID", strLog);
            Assert.Contains("Licence Class->CheckActivationKey()" + System.Environment.NewLine + "System.FormatException", strLog);
        }

        private static void CheckKeyWithANonNumericProductId()
        {
            log4net.Config.XmlConfigurator.Configure();
            try
            {
                // With a non-numeric Product Id the client factory call throws
                // InvalidOperationException. The two callers below catch it and give false.
                Assert.Throws<InvalidOperationException>(() => SubscriptionHelper.GetCRMClientInstanceAsync("token", "agent", "code").GetAwaiter().GetResult());
                Assert.False(SubscriptionHelper.IsLicenseValidAsync("token", "agent", "code").Result);
                Assert.False(new LicenceClass().CheckActivationKey("code"));
            }
            finally
            {
                // Shutting log4net down closes its appenders, so the domain's lines are in the log
                // file before it is read.
                log4net.LogManager.Shutdown();
            }
        }

        [Fact]
        public void TheRefusingServiceGivesNoQuota()
        {
            // The stub's GetQuotaAsync faults, and CheckQuotaDetails turns that into null.
            Assert.Null(new LicenceClass().CheckQuotaDetails());
        }

        [Fact]
        public void ARefusedLicenceKeepsTheInnermostErrorMessage()
        {
            // ErrorMSG is static, so it is cleared to keep a value left by another test from
            // satisfying the assertion.
            LicenceClass.ErrorMSG = null;

            Assert.Null(new LicenceClass().Validations("Replica-1", CustomerSettings.ActivationCode));
            // The message is the stub exception's own text, not that of a wrapper around it.
            Assert.Equal("The licence service refused the activation key.", LicenceClass.ErrorMSG);
        }

        [Fact]
        public void TheReportKeepsItsHeaderMapsTheStatusAndSkipsFileIdsAlreadyInIt()
        {
            string strWorkspace = Path.Combine(Path.GetDirectoryName(typeof(LicenceClass).Assembly.Location), "workspace");
            Directory.CreateDirectory(strWorkspace);
            string strReport = Path.Combine(strWorkspace, "LicenseDetails_Report.csv");
            // The report is seeded with its header and a row for ID-1, and each row ends with a
            // comma.
            File.WriteAllText(strReport, "File Name,File Replica ID,License Date_Time,Status" + System.Environment.NewLine + "a.eml,ID-1,d,Activated," + System.Environment.NewLine);

            // CreateLicenceDetailsReport keeps an existing report, so the header and the ID-1 row
            // stay as first written.
            LicenceClass.CreateLicenceDetailsReport();
            // ID-1 is already in the report, so this row is skipped. "OK" maps to "Activated", and
            // any other status, null included, maps to "Not Activated " with a trailing space.
            LicenceClass.AddLicenceDetailsReport(new ExportLicenceReport { FileName = "a.eml", FileID = "ID-1", Date = "d", Status = "OK" });
            LicenceClass.AddLicenceDetailsReport(new ExportLicenceReport { FileName = "b.eml", FileID = "ID-2", Date = "d", Status = "License Quota Full." });
            LicenceClass.AddLicenceDetailsReport(new ExportLicenceReport { FileName = "c.eml", FileID = "ID-3", Date = "d", Status = null });
            LicenceClass.AddLicenceDetailsReport(new ExportLicenceReport { FileName = "d.eml", FileID = "ID-4", Date = "d", Status = "OK" });

            Assert.Equal(new[] {
                "File Name,File Replica ID,License Date_Time,Status",
                "a.eml,ID-1,d,Activated,",
                "b.eml,ID-2,d,Not Activated ,",
                "c.eml,ID-3,d,Not Activated ,",
                "d.eml,ID-4,d,Activated," }, File.ReadAllLines(strReport));
        }

        [Fact]
        public void TheProductIdAndAppTokenComeFromTheSettings()
        {
            // Both values are the ones set in the test project's App.config.
            Assert.Equal("1001", SubscriptionHelper.GetProductId());
            Assert.Equal("APP-TOKEN-PLACEHOLDER", new LicenceClass().GetAppToken());
        }

        [Fact]
        public void ThePadFileBesideTheProgramMarksItActivated()
        {
            string strPadFile = Path.Combine(Path.GetDirectoryName(typeof(LicenceClass).Assembly.Location), "pad.pcf");
            File.Delete(strPadFile);
            Assert.False(SubscriptionHelper.IsActivated());

            // An empty file is enough, so only the file's existence beside the assembly marks the
            // program activated.
            File.WriteAllText(strPadFile, string.Empty);
            try
            {
                Assert.True(SubscriptionHelper.IsActivated());
            }
            finally
            {
                // The file is removed again so that other tests, such as the start-up test, still
                // see the unactivated state.
                File.Delete(strPadFile);
            }
        }

        private static string ReadLog()
        {
            // FileShare.ReadWrite lets the log be read while log4net in this domain may still hold
            // it open.
            using (FileStream objLog = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailMigrationWizard.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader objReader = new StreamReader(objLog))
            {
                return objReader.ReadToEnd();
            }
        }
    }
}
