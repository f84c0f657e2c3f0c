/*
 * Gives MigrationSettings a public parameterless constructor whose body sets nothing.
 */
using System.IO;

namespace MailMigrationWizard
{
    partial class MigrationSettings
    {
        public MigrationSettings()
        {
            
        }


        

    }
}
