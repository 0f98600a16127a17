/*
 * These tests drive the updater's wizard forms in-process and check what each product context puts
 * on screen and changes around it. Every test starts with Wizard.Reset, registers devices or
 * settings through Wizard.Device or Wizard.Set, and builds a product context or invokes
 * Startup.Main by reflection. It then moves through the forms by clicking named buttons with
 * Wizard.Click. The assertions read static Common fields, Application.OpenForms, the thread's UI
 * culture, Trace output, running processes, the registry and a log file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceUpdater;
using DeviceUpdater.DeviceDLL;
using DeviceUpdater.DeviceDll;
using Microsoft.Win32;
using Xunit;

namespace DeviceUpdaterTests
{
    /// <summary>
    /// The wizards as Startup and the product contexts put them together.
    /// </summary>
    public class WizardTests
    {
        [Fact]
        public void StartupPicksTheWizardByProductNameAndEndsOnAnUnknownOne()
        {
            Wizard.Reset();
            // Startup.Main is a non-public static method, so it is found by name with NonPublic
            // and Static binding flags rather than called directly.
            MethodInfo main = typeof(appContextDevice).Assembly.GetType("DeviceUpdater.Startup")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string title = null;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The timer polls Application.OpenForms every 200 ms while Main runs, records the
            // title of the first open form and then closes that form through its ButtonClose
            // button.
            timer.Tick += (s, e) =>
            {
                Form step1 = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (step1 == null)
                    return;
                // The timer is stopped before the click so that a later tick cannot act on
                // whatever form opens next.
                timer.Stop();
                title = step1.Text;
                Wizard.Get<System.Windows.Forms.Button>(step1, "ButtonClose").PerformClick();
            };
            timer.Start();
            Wizard.Device("Naga Epic Dock");

            // The empty string array is wrapped in an object array because Invoke takes the
            // argument list itself, and Main receives one string[] argument.
            main.Invoke(null, new object[] { new string[0] });

            Assert.Equal("Naga Epic Dock FIRMWARE UPDATER", title);
            // Choosing the dock wizard also sets Common.SysTrayName as a side effect, which this
            // checks.
            Assert.Equal("IxtelinNagaSysTray.exe", Common.SysTrayName);

            var log = new StringWriter();
            Trace.Listeners.Add(new TextWriterTraceListener(log));
            Wizard.Device("Unknown Gadget");
            main.Invoke(null, new object[] { new string[0] });
            Trace.Listeners.RemoveAt(Trace.Listeners.Count - 1);
            Assert.Contains("Failed to initialize device!", log.ToString());
            // For an unknown product, no form may be left open after Main returns.
            Assert.Empty(Application.OpenForms);
        }

        [Fact]
        public void Step1ShowsTheProductAndTheDongleNote()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic", type: "4");
            // The dongle note is answered with OK. WaitFor then polls until the note's text has
            // been captured, with a limit of 5.
            var note = Wizard.Answer(DialogResult.OK);
            var context = new appContextNagaEpic();
            Form step1 = Wizard.Current(context);
            Wizard.WaitFor(() => note.Value != null, 5);

            Assert.Equal("Naga Epic FIRMWARE UPDATER", step1.Text);
            Assert.Contains("Ixtelin Naga Epic is connected", Wizard.Text(step1, "label2_front"));
            // Assert.Same checks reference identity, so the panel must use the context's own
            // m_Product_Image object rather than an equal copy.
            Assert.Same(Wizard.Get<Image>(context, "m_Product_Image"), Wizard.Get<Panel>(step1, "panel1").BackgroundImage);
            Assert.Equal(Wizard.Text(step1, "labelInfo"), note.Value);
        }

        [Fact]
        public void TronMouseWizardShowsItsTheme()
        {
            Wizard.Reset();
            Wizard.Device("Tron Mouse", version: "01.00.00");
            var context = new appContextTronMouse();
            Form step1 = Wizard.Current(context);

            Assert.Equal("TRON MOUSE FIRMWARE UPDATER", step1.Text);
            Assert.Equal(Color.FromArgb(14, 216, 255), Wizard.Get<Label>(step1, "labelHeader").ForeColor);
            // The first button must take its size from the TRON background button image.
            Assert.Equal(DeviceUpdater.Properties.Resources.TRON_background_Buttons.Size, Wizard.Get<Control>(step1, "Button1").Size);

            Form main = Wizard.Click(context, "Button1");
            Assert.Equal(Color.FromArgb(1, 154, 229), Wizard.Get<CustomProgressBar.CustomProgressBar>(main, "customProgressBar").ProgressBarColor);
            Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
        }

        [Fact]
        public void MambaBundleUpdatesTheMouseThenTheDock()
        {
            Wizard.Reset();
            // The mouse uses PID 0024 and bootloader PID 1124. The dock uses the IXT_DONGLE_
            // prefix with PID 0025 and 1125.
            Wizard.Device("Mamba", pid: "0024", blPid: "1124");
            Wizard.Device("Mamba Dock", prefix: "IXT_DONGLE_", pid: "0025", blPid: "1125");
            var context = new appContextMambaEliteBundle();
            Assert.IsType<frmDeviceUpdaterStep1Bundle>(Wizard.Current(context));

            Assert.IsType<frmDeviceUpdaterStep1>(Wizard.Click(context, "Button1"));
            Form mouse = Wizard.Click(context, "Button1");
            Assert.Equal("Update Completed.", Wizard.Text(mouse, "lblUpdateStatus"));
            Assert.Equal(0, Wizard.FlashDifference(new DLL_Device()));

            // btnExit on the mouse's main form leads to the second bundle step, not to the finish
            // form.
            Assert.IsType<frmDeviceUpdaterStep2Bundle>(Wizard.Click(context, "btnExit"));
            Assert.IsType<frmDeviceUpdaterStep1>(Wizard.Click(context, "Button1"));
            Assert.True(Common.IsSecondBundle);
            // On the second pass, Common reports the second bundle and the dock's PID 0025.
            Assert.Equal("0025", Common.updateInfo.GetPID());
            Form dock = Wizard.Click(context, "Button1");
            // The dock gets a new main form instead of reusing the mouse's form.
            Assert.NotSame(mouse, dock);
            Assert.Equal("Update Completed.", Wizard.Text(dock, "lblUpdateStatus"));
            Assert.Equal(0, Wizard.FlashDifference(new DLL_DeviceDongle()));
            Assert.IsType<frmDeviceUpdaterFinish>(Wizard.Click(context, "btnExit"));
        }

        [Fact]
        public void MegalodonIsFlashedThroughItsOwnLibraryAndFinishEndsTheWizard()
        {
            Wizard.Reset();
            Wizard.Set("IXT_ENA_MODE", "update");
            var context = new appContextMegalodon();
            bool ended = false;
            context.ThreadExit += (s, e) => ended = true;
            Assert.StartsWith("•     Connect the USB cable directly", Wizard.Text(Wizard.Current(context), "labelInstruction5"));

            Form main = Wizard.Click(context, "Button1");
            Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
            ulong bytes = 0;
            Assert.True(new EnaDeviceDll().ReadFirmware(ref bytes));
            // ReadFirmware reports through its ref argument as many bytes as the Megalodon_BTL
            // resource holds.
            Assert.Equal((ulong)DeviceUpdater.Properties.Resources.Megalodon_BTL.Length, bytes);

            Form finish = Wizard.Click(context, "btnExit");
            Assert.Equal(frmDeviceUpdaterFinish.LastInstruction, Wizard.Text(finish, "labelCompleted"));
            Wizard.Click(context, "Button1");
            Assert.True(ended);
        }

        [Fact]
        public void LanguageComesFromTheRegistryAndFallsBackToEnglish()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic");
            // Writing under HKLM needs write access to the local machine hive. The finally block
            // deletes the whole Ixtelin tree, so the second half of the test finds no Language
            // value.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ixtelin\Naga Epic\FirmwareUpdater"))
                key.SetValue("Language", "French");
            try
            {
                new appContextNagaEpic();
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ixtelin");
            }

            Wizard.Reset();
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            new appContextNagaEpic();
            // With no registry value, the de-DE culture is replaced by the invariant culture,
            // whose name is the empty string.
            Assert.Equal("", Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void TrayIsStoppedForTheUpdateAndStartedAgainOnClose()
        {
            Wizard.Reset();
            Wizard.Device("Naga Epic Dock", version: "01.00.00");
            // The tray executable is started from the parent of BaseDir, and the test waits until
            // exactly one instance is running.
            Process.Start(Path.Combine(Wizard.BaseDir, "..", "IxtelinNagaSysTray.exe"));
            Wizard.WaitFor(() => Process.GetProcessesByName("IxtelinNagaSysTray").Length == 1, 5);
            try
            {
                var context = new appContextNagaEpicDock();
                // Building the dock context alone stops the tray process.
                Assert.Empty(Process.GetProcessesByName("IxtelinNagaSysTray"));

                Form main = Wizard.Click(context, "Button1");
                Assert.Equal("Update Completed.", Wizard.Text(main, "lblUpdateStatus"));
                Wizard.Click(context, "btnExit");
                Assert.Single(Process.GetProcessesByName("IxtelinNagaSysTray"));
            }
            finally
            {
                // Any tray instance still running is killed, whether or not the assertions passed.
                foreach (Process tray in Process.GetProcessesByName("IxtelinNagaSysTray"))
                    tray.Kill();
            }
        }

        [Fact]
        public void LogFileIsWrittenWhenTheContextEnablesIt()
        {
            Wizard.Reset();
            string logFile = Path.Combine(Wizard.BaseDir, "DeviceUpdater.log");
            // File.Delete does not throw when the file is absent, so any stale log is removed
            // before the run.
            File.Delete(logFile);
            Wizard.Device("Mamba", pid: "0024", blPid: "1124");
            Wizard.Device("Mamba Dock", prefix: "IXT_DONGLE_", pid: "0025", blPid: "1125");

            new appContextMambaEliteBundle();

            // Constructing the bundle context is enough to write the log entry; no form is clicked
            // here.
            Assert.Contains("Language: English", File.ReadAllText(logFile));
        }
    }
}
