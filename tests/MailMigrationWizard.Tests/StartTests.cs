/*
 * Tests Program.StartUp's fall-back to the demo version, dragging the main window by its caption,
 * and ActivationResult's default messages. The assembly attribute runs all tests one at a time,
 * since they share LicenceClass's static state, the report and pad.pcf files, and the activation
 * service address.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SysFramework.Tools.SysButton;
using WelnoMex;
using WelnoMex.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MailMigrationWizard.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartUpRunsAsTheDemoVersionWhenTheLicenceServiceRefuses()
        {
            ActivationResult objResult = Program.StartUp();

            Assert.False(objResult.Success);
            Assert.Contains("demo version", objResult.Message);
            Assert.True(LicenceClass.IsDemoVersion);
            // StartUp writes the report file, so its header is present even when no file existed
            // before.
            Assert.StartsWith("File Name,File Replica ID,License Date_Time,Status", File.ReadAllText(LicenceClass.File_Path));
        }

        [Fact]
        public void DraggingTheMovableCaptionMovesTheMainWindowByTheOffset()
        {
            using (Form objMainForm = Program.CreateMainForm(ActivationResult.CreateFailure("Caption", null)))
            {
                SysLabel objCaption = (SysLabel)objMainForm.Controls[0];
                objMainForm.Location = new System.Drawing.Point(100, 100);
                Drag(objCaption);
                // The drag presses at (10,10) and moves to (15,17), an offset of (5,7), so the
                // window goes from (100,100) to (105,107).
                Assert.Equal(new System.Drawing.Point(105, 107), objMainForm.Location);

                objCaption.Movable = false;
                // With Movable off, the same drag leaves the window where it was.
                Drag(objCaption);
                Assert.Equal(new System.Drawing.Point(105, 107), objMainForm.Location);
            }
        }

        [Fact]
        public void TheActivationResultFallsBackOnABlankFailureAndANullSuccessMessage()
        {
            // A blank failure message falls back to a default. For success only null does, and an
            // empty string is kept as it is.
            Assert.Equal("Activation failed.", ActivationResult.CreateFailure(" ", null).Message);
            Assert.Equal("License activated successfully.", ActivationResult.CreateSuccess(null, null).Message);
            Assert.Equal(string.Empty, ActivationResult.CreateSuccess(string.Empty, null).Message);
        }

        private static void Drag(SysLabel p_objCaption)
        {
            Invoke(p_objCaption, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Invoke(p_objCaption, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 15, 17, 0));
        }

        private static void Invoke(SysLabel p_objCaption, string p_strMethod, MouseEventArgs p_objArgs)
        {
            // The protected mouse handlers are called directly, so the drag needs no real mouse or
            // shown window.
            typeof(SysLabel).GetMethod(p_strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p_objCaption, new object[] { p_objArgs });
        }
    }
}
