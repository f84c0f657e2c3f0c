/*
 * Adds one static writer field to the partial settings class.
 */
using System.IO;
using System.Management;
namespace MailMigrationWizard
{
    partial class MigrationSettings
    {
        /// <summary>
        /// Static, so all code shares this single writer.
        /// </summary>
        public static StreamWriter m_objLicenseDetails;
    }
}
