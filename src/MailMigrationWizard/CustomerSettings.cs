using SysFrameworkUtils;

namespace MailMigrationWizard
{
    /// <summary>
    /// The customer's licence details, as the program's settings hold them.
    /// </summary>
    static class CustomerSettings
    {
        public static string ProductID
        {
            get { return Settings.GetSettingValue("Product Id"); }
        }

        public static string ActivationCode
        {
            get { return Settings.GetSettingValue("Activation Code"); }
        }

        public static string OrderID
        {
            get { return Settings.GetSettingValue("Order Id"); }
        }
    }
}
