using System;
using System.Drawing;
using System.Windows.Forms;
using PrinoVex.Web.CustomerManagement.Client.Models;
using SysFramework.Tools.SysButton;
using WelnoMex;
using WelnoMex.Helper;
using WelnoMex.Models;

namespace MailMigrationWizard
{
    static class Program
    {
        /// <summary>
        /// The program's start: the licence start-up, then the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ActivationResult objActivationResult = StartUp();
            Application.EnableVisualStyles();
            Application.Run(CreateMainForm(objActivationResult));
        }

        /// <summary>
        /// Loads the log configuration, runs the machine clock guard and the licence check, and
        /// prepares the licence details report. When the guard or the check fails, the program
        /// goes on as the demo version.
        /// </summary>
        internal static ActivationResult StartUp()
        {
            log4net.Config.XmlConfigurator.Configure();

            ActivationResult objActivationResult;
            MachineClockValidationResult objClockResult = MachineClockGuard.ValidateOrUpdate(SubscriptionHelper.GetProductId());
            if (!objClockResult.Success)
            {
                objActivationResult = ActivationResult.CreateFailure(objClockResult.Message, "The program runs as the demo version.", objClockResult.TamperDetected);
            }
            else
            {
                // The online check comes first and runs even without pad.pcf, so the log holds its
                // answer.
                LicenceClass objLicence = new LicenceClass();
                if (objLicence.CheckValidPCFFile() && SubscriptionHelper.IsActivated())
                {
                    LicenseQuota objQuota = objLicence.CheckQuotaDetails();
                    objActivationResult = ActivationResult.CreateSuccess(null, objQuota == null ? null : objQuota.Remaining + " of " + objQuota.Quota + " licences remaining.");
                }
                else
                {
                    objActivationResult = ActivationResult.CreateFailure("The licence could not be verified: the program runs as the demo version.", "Activate the product to use the full version.");
                }
            }

            LicenceClass.IsDemoVersion = !objActivationResult.Success;
            LicenceClass.CreateLicenceDetailsReport();
            return objActivationResult;
        }

        /// <summary>
        /// The borderless main window. Its caption is a movable SysLabel, by which it is dragged.
        /// </summary>
        internal static Form CreateMainForm(ActivationResult p_objActivationResult)
        {
            Form objMainForm = new Form();
            objMainForm.Text = "MailMigrationWizard";
            objMainForm.FormBorderStyle = FormBorderStyle.None;
            objMainForm.StartPosition = FormStartPosition.CenterScreen;
            objMainForm.Size = new Size(480, 120);

            SysLabel objCaption = new SysLabel();
            objCaption.Movable = true;
            objCaption.Dock = DockStyle.Fill;
            objCaption.TextAlign = ContentAlignment.MiddleCenter;
            objCaption.Text = p_objActivationResult.Message + Environment.NewLine + p_objActivationResult.Hint;
            objMainForm.Controls.Add(objCaption);
            return objMainForm;
        }
    }
}
