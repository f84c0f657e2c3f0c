using System.IO;

namespace MailMigrationWizard
{
    class MigrationSettings
    {
        /// <summary>
        /// Shared by all instances; it stays null until assigned elsewhere.
        /// </summary>
        public static System.IO.StreamWriter m_objLicenseDetails;

        public MigrationSettings()
        {
            
        }


        

    }
}
