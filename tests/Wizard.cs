using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using DeviceUpdater;
using DeviceUpdater.DeviceDLL;
using Xunit;

namespace DeviceUpdaterTests
{
    /// <summary>
    /// Drives the wizard as a user does: sets up the simulated device of stubs/, clicks the
    /// forms' buttons and reads their labels.
    /// </summary>
    internal static class Wizard
    {
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        public static string Firmware(string name)
        {
            return Path.GetFullPath(Path.Combine(BaseDir, "../../../../stubs/firmware", name));
        }

        /// <summary>
        /// Describes the simulated device (prefix IXT_DEV_) or dock (IXT_DONGLE_); the stand-in
        /// reads it when the program calls SetDeviceAndFirmwareInfo.
        /// </summary>
        public static void Device(string product, string version = "01.02.00", string mode = "normal",
            string fault = null, string firmware = "naga.hex", string type = "1", string prefix = "IXT_DEV_",
            string pid = "001F", string blPid = "110F")
        {
            Set(prefix + "PRODUCT", product);
            Set(prefix + "VID", "1532");
            Set(prefix + "PID", pid);
            Set(prefix + "BLVID", "1532");
            Set(prefix + "BLPID", blPid);
            Set(prefix + "TYPE", type);
            Set(prefix + "MI", "MI_00");
            Set(prefix + "VERSION", version);
            Set(prefix + "VERSION_AFTER", "01.03.00");
            Set(prefix + "FIRMWARE", Firmware(firmware));
            Set(prefix + "MODE", mode);
            Set(prefix + "FAULT", fault);
            if (prefix == "IXT_DEV_")
                appContextDevice.SetDeviceAndFirmwareInfo("", "", "", "", "", "", "", 0, 0);
            else
                appContextDevice.SetDeviceDongleAndFirmwareInfo("", "", "", "", "", "", "", 0, 0);
        }

        public static void Set(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
        }

        /// <summary>
        /// Puts back the static state that one run of the program leaves behind.
        /// </summary>
        public static void Reset()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Common.IsExiting = true;
            Common.IsBundle = false;
            Common.IsSecondBundle = false;
            Common.UserClickedCancel = false;
            Common.fExiting = false;
            Common.IsSemaphoreTimeout = false;
            Common.LogEnabled = false;
            Common.KillSysTray = false;
            Common.SysTrayName = string.Empty;
            Common.SysTrayPath = Path.Combine(BaseDir, @"..\");
            global::DeviceUpdater.DeviceUpdater.IsUpdateConfirmed = false;
            frmDeviceUpdaterStep1.Instruction = string.Empty;
            frmDeviceUpdaterFinish.LastInstruction = string.Empty;
            CLocalization.RegistryPath = @"\FirmwareUpdater";
            typeof(CLocalization).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        public static T Get<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static Form Current(ApplicationContext context)
        {
            return Get<Form>(context, "currForm");
        }

        public static string Text(Form form, string label)
        {
            return Get<Control>(form, label).Text;
        }

        /// <summary>
        /// Clicks a button of the form the wizard shows now, and returns the form shown after it.
        /// </summary>
        public static Form Click(ApplicationContext context, string button)
        {
            Get<System.Windows.Forms.Button>(Current(context), button).PerformClick();
            Pump();
            return Current(context);
        }

        /// <summary>
        /// Answers the next message box with the given button, from a timer that ticks in its
        /// modal loop; the holder then has the box's text.
        /// </summary>
        public static StrongBox<string> Answer(DialogResult answer)
        {
            StrongBox<string> text = new StrongBox<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                timer.Stop();
                text.Value = Get<string>(box, "msgbox_text");
                box.DialogResult = answer;
            };
            timer.Start();
            return text;
        }

        /// <summary>
        /// Sends the main screen the message Windows sends on a device plug or unplug.
        /// </summary>
        public static void DeviceChange(Form main)
        {
            object[] args = { Message.Create(main.Handle, 0x0219, IntPtr.Zero, IntPtr.Zero) };
            main.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, args);
            Pump();
        }

        /// <summary>
        /// The number of flash bytes that differ from the firmware file, as the bootloader's
        /// checksum command reports it (the device must be in bootloader mode).
        /// </summary>
        public static int FlashDifference(DLL_Interface device)
        {
            byte[] buffer = new byte[8];
            Assert.True(device.ControlOut(0x83, 1, 0, 0, buffer));
            Assert.True(device.ControlIn(0x83, 0, 0, 2, buffer));
            return buffer[0] * 256 + buffer[1];
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
                Pump();
            return condition();
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
