using System.IO;
using System.Management;
using SysLocalLibrary;
using DAL.QueryUtility;
namespace MailMigrationWizard
{
    class MigrationSettings
    {
        /// <summary>
        /// Shared by all users of the class; null until something assigns it.
        /// </summary>
        public static StreamWriter m_objLicenseDetails;
    }
}
