/*
 * Runs the user interface of a firmware update and sizes itself to a DPI-scaled background bitmap,
 * optionally clipping its window region to that bitmap. On Load it subscribes to the state
 * handler's updater and progress events, registers the device and bootloader IDs with the
 * listener, starts the listener on this window's handle and fires one starting event chosen from
 * the current state. WndProc hands every window message to the listener, and updater events are
 * routed to methods that show or hide buttons, reset the progress bar and set status labels.
 * Status text is copied from designer labels, so it comes from the form's resources. Closing
 * unsubscribes and ends the application; shared flags in Common (updateInfo, bundle and fail-popup
 * flags) decide which closing path runs.
 */
namespace DeviceUpdater
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Threading;
    using CustomShapedFormRegion;

    internal partial class frmDeviceUpdaterMain : Form
    {
        /// <summary>
        /// Collaborators passed in by reference and shared with the rest of the program;
        /// UnSubscribe sets deviceUpdater to null as its last step.
        /// </summary>
        private DeviceUpdater deviceUpdater = null;
        private StateHandler stateHandler = null;
        private DeviceListener deviceListener = null;
        /// <summary>
        /// Copied from the updater in the constructor and registered with the listener on Load, so
        /// that both the normal device and its bootloader are watched.
        /// </summary>
        private Common.VidPid deviceVidPid;
        private Common.VidPid blVidPid;
        /// <summary>
        /// Mouse position at the last press, in the pressed control's own coordinates; the drag
        /// handlers move the borderless form by the offset from this point.
        /// </summary>
        private Point lastPoint;
        /// <summary>
        /// Set only by ChangeTheme. When true it turns off the lime border paint, allows dragging
        /// through the progress bar, and makes the finish and cancel paths reposition btnExit using
        /// myTheme's offsets.
        /// </summary>
        private bool changedTheme = false;
        private Theme myTheme;

        /// <summary>
        /// The default constructor
        /// </summary>
        public frmDeviceUpdaterMain(ref DeviceUpdater rDeviceUpdater, ref StateHandler rStateHandler, ref DeviceListener rDeviceListener, string productName)
        {
            deviceUpdater = rDeviceUpdater;

            // Creates every control, so it must run before any line below touches
            // customProgressBar, BackgroundImage or labelHeader.
            InitializeComponent();

            stateHandler = rStateHandler;
            deviceVidPid = deviceUpdater.GetDeviceVidPid();
            blVidPid = deviceUpdater.GetBLVidPid();
            deviceListener = rDeviceListener;

            // Reading Handle forces the window to be created, so the Graphics can report the
            // screen DPI that sets the form's size.
            Graphics graph = Graphics.FromHwnd(Handle);

            //Setup Progress bar
            customProgressBar.BorderStyle = BorderStyle.Fixed3D;
            customProgressBar.BackColor = System.Drawing.Color.Transparent;
            customProgressBar.ProgressBarColor = System.Drawing.Color.Blue;

            // Only the horizontal DPI is passed in; the returned size scales the background
            // bitmap, and that bitmap's width and height become the form's size.
            Size myResizedSize = BitmapToRegion.GetNewSize((int)graph.DpiX);
            graph.Dispose();

            // Builds a scaled copy of the designer background, so the region below matches the
            // form's new size.
            Bitmap myNewBitmap = new Bitmap(BackgroundImage, myResizedSize);

            FormBorderStyle = FormBorderStyle.None;
            Width = myNewBitmap.Width;
            Height = myNewBitmap.Height;

            // Shapes the window from the scaled bitmap instead of a plain rectangle. The copy is
            // disposed once the region is built; BackgroundImage itself is left as it is.
            Region = BitmapToRegion.getRegionFast(myNewBitmap, Color.White, 100);
            myNewBitmap.Dispose();

            // Prefixes the resource header with the product name, so productName "X" and a header
            // of " Updater" give "X Updater". The window caption is set to match.
            this.labelHeader.Text = productName + labelHeader.Text;
            this.Text = labelHeader.Text;
        }

        /// <summary>
        /// Parameterized constructor for custom themes
        /// </summary>
        public frmDeviceUpdaterMain(ref DeviceUpdater rDeviceUpdater, ref StateHandler rStateHandler, ref DeviceListener rDeviceListener, Theme theme)
        {
            deviceUpdater = rDeviceUpdater;

            InitializeComponent();

            stateHandler = rStateHandler;
            deviceVidPid = deviceUpdater.GetDeviceVidPid();
            blVidPid = deviceUpdater.GetBLVidPid();
            deviceListener = rDeviceListener;

            Graphics graph = Graphics.FromHwnd(Handle);

            // Runs before the size is computed, so the theme's background is what gets scaled
            // below. It also places btnExit from Width and Height while they still hold the
            // designer values, before the lines below reset them.
            ChangeTheme(theme);

            Size myResizedSize = BitmapToRegion.GetNewSize((int)graph.DpiX);
            graph.Dispose();

            Bitmap myNewBitmap = new Bitmap(BackgroundImage, myResizedSize);


            FormBorderStyle = FormBorderStyle.None;
            Width = myNewBitmap.Width;
            Height = myNewBitmap.Height;
            // Without TrimBorders the form keeps a rectangular region at the themed bitmap's size.
            if (theme.TrimBorders) Region = BitmapToRegion.getRegionFast(myNewBitmap, Color.White, 100);
            myNewBitmap.Dispose();
            // Here the product name comes from Common.updateInfo rather than a parameter, and both
            // parts of the header are uppercased.
            this.labelHeader.Text = Common.updateInfo.GetProductName().ToUpper() + this.labelHeader.Text.ToUpper();
            this.Text = labelHeader.Text;
        }

        /// <summary>
        /// A method that configures the settings of all controls based on a theme
        /// </summary>
        private void ChangeTheme(Theme theme)
        {
            // Stores the theme so that OnFinishUpdate and ShowUpToDate can later move btnExit with
            // the same offsets.
            changedTheme = true;
            myTheme = theme;
            this.AutoScaleMode = AutoScaleMode.Dpi;

            //Change Background
            this.BackgroundImage = theme.Background;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            btnExit.BackgroundImage = theme.ButtonImage;
            // Sizes the button to its image, so the image is drawn unscaled and the flat style
            // below hides the usual border.
            btnExit.Size = btnExit.BackgroundImage.Size;
            btnExit.FlatStyle = FlatStyle.Flat;
            btnExit.FlatAppearance.BorderSize = 0;
            //Set X and Y coordinates of button
            btnExit.Location = new Point(Width - theme.ButtonLocationX, Height - theme.ButtonLocationY);

            //Font of Text on button
            btnExit.ForeColor = theme.ButtonForeColor;
            btnExit.TextAlign = ContentAlignment.MiddleCenter;

            //Close Button(X marking on top corner of form)
            btnClose.Location = new Point(btnClose.Location.X - 12, btnClose.Location.Y + 10);

            //Progress Bar
            customProgressBar.Visible = true;
            customProgressBar.BorderStyle = BorderStyle.FixedSingle;
            customProgressBar.BackColor = theme.ProgressBackColor;
            customProgressBar.ProgressBarColor = theme.ProgressBarColor;
            customProgressBar.ProgressBarBorderColor = theme.ProgressBorderColor;

            lblUpdateStatus.TextAlign = ContentAlignment.MiddleLeft;

            // With UseCustomFontAlways the custom font applies to every control; otherwise the
            // theme's default font is used and the custom font is kept for the header and the
            // button.
            Font f;
            if (theme.UseCustomFontAlways == true)
            {
                f = theme.CustomFont;
            }
            else f = theme.DefaultFont;
            this.Font = f;
            //'HEADER' and other bottom labels
            foreach (Control c in this.Controls)
            {
                // Only direct children of the form are visited. The header gets the custom font
                // family at a fixed 10 pt regular, and every other control gets f.
                if (c.Name == "labelHeader")
                {
                    Font newFont = new Font(theme.CustomFont.FontFamily, 10, FontStyle.Regular);

                    //Set the Text Alignment
                    labelHeader.TextAlign = ContentAlignment.MiddleLeft;

                    labelHeader.ForeColor = theme.HeaderForeColor;
                    c.Font = newFont;

                }
                else c.Font = f;
            }
            //Set font on Button
            btnExit.Font = theme.CustomFont;

            //Other Label positions
            labelHeader.Location = new Point(labelHeader.Location.X + theme.HeaderX, labelHeader.Location.Y + theme.HeaderY);
            // Shrinking the width by the same HeaderX the label moved keeps its right edge in
            // place. X 10 and width 300 with HeaderX 20 become X 30 and width 280, still ending at
            // 310.
            labelHeader.Width = labelHeader.Width - theme.HeaderX;
            labelHeader.Height = labelHeader.Height - 14;
        }

        /// <summary>
        /// The event handler responsible for responding to the UpdaterEvent.
        /// </summary>
        protected void HandleUpdaterEvent(object sender, UpdaterEvent e)
        {
            // Maps state-handler events to screen changes; any event not listed is ignored.
            switch (e.Get())
            {
                case eEvent.EVENT_BOOTLOADER_SWITCH_START:
                    {
                        // Hides Close while the device is switching to its bootloader.
                        ButtonClose_Show(false);
                    }
                    break;
                case eEvent.EVENT_BOOTLOADER_ARRIVAL:
                    {
                        OnBootloaderArrival();
                    }
                    break;
                // Removal of either the bootloader or the normal device is handled the same way.
                case eEvent.EVENT_BOOTLOADER_REMOVE:
                case eEvent.EVENT_DEVICE_REMOVE:
                    {
                        OnDeviceRemove();
                    }
                    break;
                case eEvent.EVENT_VERSION_CURRENT:
                    {
                        ShowUpToDate();
                    }
                    break;
                case eEvent.EVENT_UPDATE_FINISH:
                    {
                        OnFinishUpdate(true);
                    }
                    break;
                case eEvent.EVENT_UPDATE_FAIL:
                    {
                        OnFinishUpdate(false);
                    }
                    break;
                case eEvent.EVENT_ERASE_FLASH_START:
                    {
                        OnEraseFlashStart();
                    }
                    break;
                case eEvent.EVENT_PROCESS_DATA_START:
                    {
                        OnProcessDataStart();
                    }
                    break;
                // Writing and verifying both restart the bar from zero, so each phase shows its
                // own progress.
                case eEvent.EVENT_WRITE_FIRMWARE_START:
                case eEvent.EVENT_VERIFY_FIRMWARE_START:
                    {
                        OnDownloadDataStart();
                    }
                    break;
                case eEvent.EVENT_STATE_CHANGE:
                    {
                        ShowState();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every message goes to the listener before default processing. Load starts the listener
        /// with this form's Handle, so the device notifications for this window are seen here.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Process any device events
            deviceListener.Process(ref m);
            base.WndProc(ref m);
        }


        protected void HandleProgressEvent(object sender, ProgressEvent e)
        {
            // DoEvents pumps pending messages so the new value is painted even while the caller
            // keeps the UI thread busy. Other queued events can also run here, inside this
            // handler.
            Common.SetProgressBar(ref customProgressBar, e.Get());
            Application.DoEvents();
        }

        /// <summary>
        /// Also invoked with null arguments by OnBootloaderArrival, which starts the update
        /// automatically.
        /// </summary>
        protected void ButtonUpdate_Click(object sender, System.EventArgs e)
        {
            // Disable Update button
            ButtonUpdate_Show(false);
            // Refresh paints the hidden button and the empty bar before DoEvent starts the update
            // step.
            Common.ResetProgressBar(ref customProgressBar);
            this.Refresh();
            // Start the Update
            stateHandler.DoEvent(eEvent.EVENT_UPDATE_BUTTON_CLICK);

            Logger.getInstance().writeLog("ButtonUpdate() start", Logger.LOG_LEVEL.INFO);
        }

        /// <summary>
        /// This handles btnExit. When its text equals labelFinish's text, set by a failed update or
        /// a cancelled prompt, the click takes the full application exit path. Otherwise it reports
        /// Next and closes only this form, which raises FormClosing.
        /// </summary>
        protected void ButtonNext_Click(object sender, System.EventArgs e)
        {
            Common.ReviveSysTray();
            if (btnExit.Text.Equals(labelFinish.Text))
            {
                ButtonClose_Click(sender, e);
                return;
            }

            stateHandler.DoEvent(eEvent.EVENT_NEXT_BUTTON_CLICK);
            this.Close();
        }

        protected void ButtonClose_Click(object sender, System.EventArgs e)
        {
            Common.ReviveSysTray();
            // The state handler is told about the close before any shutdown, while subscriptions
            // and the listener are still in place.
            stateHandler.DoEvent(eEvent.EVENT_CLOSE_BUTTON_CLICK);

            // Only when the user has not started the update and the device sits in bootloader
            // mode; ShowState sets that flag on STATE_WAITING_USER_START.
            if ((eState.STATE_WAITING_USER_START == stateHandler.GetState()) &&
                (Common.updateInfo.IsInBootloaderMode()))
            { // slight delay for BL driver to go away before going away itself
                Thread.Sleep(100); // just enough for the BL driver to go away
            }
            UnSubscribe();

            Common.fExiting = true;
            // Marking the update finished before Application.Exit makes
            // frmDeviceUpdaterMain_FormClosing skip its own call back into this method.
            Common.updateInfo.SetUpdateFinished(true);

            Application.Exit(); // all threads
        }

        /// <summary>
        /// Enabled and Visible always change together, so a hidden button can never be clicked by
        /// keyboard.
        /// </summary>
        protected void ButtonUpdate_Show(bool show)
        {
            if (show)
            {
                btnUpdate.Enabled = true;
                btnUpdate.Visible = true;
            }
            else
            {
                btnUpdate.Enabled = false;
                btnUpdate.Visible = false;
            }
        }

        protected void ButtonClose_Show(bool show)
        {
            if (show)
            {
                btnClose.Enabled = true;
                btnClose.Visible = true;
            }
            else
            {
                btnClose.Enabled = false;
                btnClose.Visible = false;
            }
        }

        protected void Form_DeviceUpdater_Load(object sender, System.EventArgs e)
        {
            // IsUpdateConfirmed is static. Clearing it for the second bundle lets ShowUpToDate ask
            // the user again for the next device.
            if (Common.IsSecondBundle)
            {
                DeviceUpdater.IsUpdateConfirmed = false;
            }
            // Subscribing before the listener starts and before the first DoEvent ensures that
            // state changes caused by that event reach this form.
            stateHandler.RaiseUpdaterEvent += new EventHandler<UpdaterEvent>(this.HandleUpdaterEvent);
            stateHandler.RaiseProgressEvent += new EventHandler<ProgressEvent>(this.HandleProgressEvent);

            Show(); // Important to put at top to bring app in front.
            BringToFront();

            // Start to listen for Device Change messages
            deviceListener.AddDevice(deviceVidPid);
            // Both IDs are registered because the device shows up under a different ID once it is
            // in bootloader mode.
            deviceListener.AddDevice(blVidPid);

            // The updater subscribes to the listener before Start, so no arrival reported after
            // start is missed.
            deviceUpdater.SubscribeEvents(ref deviceListener);

            // Let Windows wake us on device arrival /removal
            deviceListener.Start(this.Handle);

            // Picks the starting event from the state the program was left in. Waiting for the
            // user to start means the device is already in bootloader mode, and waiting for the
            // driver resumes the firmware check. Waiting for the user to finish replays the
            // version-current event, and any other state starts a fresh version check.
            switch (stateHandler.GetState())
            {
                case (eState.STATE_WAITING_USER_START):
                    // we check Update already in bootloader mode
                    stateHandler.DoEvent(eEvent.EVENT_BOOTLOADER_ARRIVAL);
                    break;
                case (eState.STATE_WAITING_DRIVER):
                    // we check Update current firmware version.
                    stateHandler.DoEvent(eEvent.EVENT_DEVICE_VERIFY_FINISH);
                    break;
                case eState.STATE_WAITING_USER_FINISH:
                    stateHandler.DoEvent(eEvent.EVENT_VERSION_CURRENT);
                    break;
                default:
                    stateHandler.DoEvent(eEvent.EVENT_VERSION_CHECK_START);
                    break;
            }
        }

        // deregister everything nice and orderly (stop listening for events/device changes)
        private void UnSubscribe()
        {
            // Removes the devices, detaches the updater and stops listening on this window, in
            // that order, before the listener is released.
            if (deviceListener != null)
            {
                deviceListener.RemoveAll();
                deviceUpdater.UnsubscribeEvents(ref deviceListener);
                deviceListener.Stop(this.Handle);
            }
            // Remove an Event Handler for Update Events
            if (stateHandler != null)
            {
                // Removing with a new delegate works because delegates to the same method on the
                // same target compare equal.
                stateHandler.RaiseUpdaterEvent -= new EventHandler<UpdaterEvent>(this.HandleUpdaterEvent);
                stateHandler.RaiseProgressEvent -= new EventHandler<ProgressEvent>(this.HandleProgressEvent);
            }
            this.deviceUpdater = null;
        }

        protected void Form_DeviceUpdater_FormClosing(object sender, FormClosingEventArgs e)
        {
            UnSubscribe();

            // If the update is not finished, closing this form shuts down the whole application
            // instead of leaving other threads running.
            if (Common.updateInfo.IsUpdateFinished() == false)
            {
                Application.Exit(); // all threads
            }
        }

        protected void Form_DeviceUpdater_Paint(object sender, PaintEventArgs e)
        {
            // Themed forms rely on their background and region, so the lime frame is drawn only on
            // the default look.
            if (changedTheme == true) return;

            Brush brush = Brushes.Lime;
            Pen pen = new Pen(brush);
            pen.Width = 2.0F;
            Graphics graphics = Graphics.FromHwnd(Handle);

            pen.Width = 3.0F;
            // Width - 1 and Height - 1 keep the right and bottom lines of the 3 px frame inside
            // the client area.
            graphics.DrawRectangle(pen, 0, 0, Width - 1, this.Height - 1);
            graphics.Dispose();
            pen.Dispose();
        }

        protected void OnDeviceStarted()
        {
            // After a finished update the labels are left as the finish path set them.
            if (Common.updateInfo.IsUpdateFinished() == true) return;

            // Automatic mode clears the messages. Manual bootloader mode while waiting for the
            // driver instead asks the user to connect the device in bootloader mode and shows only
            // Close.
            if (Common.updateInfo.IsManualBL() == false)
            {
                lblUpdateStatus.Text = "";
                lblDeviceInfo.Text = "";
                lblDeviceInfo1.Text = "";
            }
            else if (stateHandler.GetState() == eState.STATE_WAITING_DRIVER)
            {
                lblDeviceInfo.ForeColor = Color.White;
                lblDeviceInfo1.ForeColor = Color.White;
                if (Common.updateInfo.IsManualBL() == true)
                {
                    lblDeviceInfo.Text = "Connect Ixtelin " + Common.updateInfo.GetProductName() + " in bootloader mode";
                }

                lblUpdateStatus.Text = labelWaitingForBootloader.Text; // "Waiting for device bootloader. . .";
                ButtonUpdate_Show(false);
                ButtonClose_Show(true);
            }
        }


        protected void OnDeviceRemove()
        {
            ButtonClose_Show(true);
            ButtonUpdate_Show(false);
        }


        protected void OnBootloaderArrival()
        {
            // An update starts automatically only if no earlier attempt failed; after a failure
            // the user must act.
            if (stateHandler.GetState() == eState.STATE_WAITING_USER_START &&
                Common.updateInfo.IsUpdateFailed() == false)
            {
                ButtonUpdate_Click(null, null);
            }
        }

        protected void OnEraseFlash()
        {
            ButtonClose_Show(false);
        }

        /// <summary>
        /// Handler for Event.EVENT_ERASE_FLASH_START
        /// </summary>
        protected void OnEraseFlashStart()
        {
            // Hides Close as erasing begins, so the user cannot quit from this button while flash
            // is being erased.
            Common.ResetProgressBar(ref customProgressBar);
            ButtonClose_Show(false);
        }

        protected void OnProcessDataStart()
        {
            Common.ResetProgressBar(ref customProgressBar);
            // Refresh repaints the reset bar at once, before the next progress event arrives.
            this.Refresh();
        }

        protected void OnDownloadDataStart()
        {
            Common.ResetProgressBar(ref customProgressBar);
            this.Refresh();
        }

        protected void OnFinishUpdate(bool fSuccess)
        {
            // In manual bootloader mode the user is told to reconnect the device once the update
            // reaches the finish state.
            if (stateHandler.GetState() == eState.STATE_WAITING_USER_FINISH &&
                Common.updateInfo.IsManualBL() == true)
            {
                lblDeviceInfo.Text = labelPleaseReconnect.Text;
            }

            if (changedTheme == true)
            {
                //Changes updater exit button position
                btnExit.Location = new Point(Width - myTheme.ButtonLocationX + 20, Height - myTheme.ButtonLocationY);
            }

            if (fSuccess)
            {
                btnExit.Enabled = true;
                btnExit.Visible = true;
                btnExit.Focus();

                lblUpdateStatus.ForeColor = Color.White;

                ButtonClose_Show(true); // just in case they want to try again

                // Marks the update finished, after which ShowState and OnDeviceStarted stop
                // changing labels and closing no longer forces an exit.
                Common.updateInfo.SetUpdateFinished(true);
                Logger.getInstance().writeLog("Update Done", Logger.LOG_LEVEL.INFO);
                this.Refresh();
            }
            else
            {
                // With the fail popup enabled and a semaphore timeout, btnExit is not shown;
                // ShowState's STATE_FAILED branch shows the first-try message for this case.
                if (Common.FailPopUpEnabled == true && Common.IsSemaphoreTimeout == true)
                {
                    return;
                }

                // Giving btnExit the Finish text makes ButtonNext_Click take the full exit path.
                btnExit.Text = labelFinish.Text; // "Finish";
                btnExit.Enabled = true;
                btnExit.Visible = true;
                btnExit.Focus();
            }
        }

        protected void ShowUpToDate()
        {

            // Asks only once until Load clears the flag for a second bundle; the flag is set at
            // the end whichever answer was given.
            if (DeviceUpdater.IsUpdateConfirmed == true)
            {
                return;
            }

            lblUpdateStatus.Text = "";
            string message;
            // The message differs for an equal version and a newer version on the device.
            if (Common.updateInfo.IsSameVersion())
            {
                message = labelDeviceHasTargetFW.Text;
            }
            else
            {
                message = labelDeviceHasNewerVersion.Text;

            }

            // A modal Yes/No box owned by the active form blocks this handler until the user
            // answers.
            DialogResult result = MessageBox.Show(Form.ActiveForm, message, this.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (DialogResult.No == result)
            {
                lblUpdateStatus.Text = labelUpdateCancelled.Text;

                // Finish is offered when this is not a bundle, or on the second bundle after an
                // earlier cancel. UserClickedCancel is set only after this check, so a first
                // cancel in a bundle does not show Finish.
                if (Common.IsBundle == false || (Common.IsBundle == true && Common.IsSecondBundle == true && Common.UserClickedCancel == true))
                {
                    Logger.getInstance().writeLog("Cancelled @1st device.", Logger.LOG_LEVEL.INFO);
                    btnExit.Text = labelFinish.Text;
                }
                Common.UserClickedCancel = true;

                if (changedTheme == true)
                {
                    //Change Mode to Relative when Clicking Cancel
                    btnExit.Location = new Point(Width - myTheme.ButtonLocationX + 20, btnExit.Location.Y);
                }

                btnExit.Enabled = true;
                btnExit.Visible = true;
                btnExit.Focus();
            }
            else
            {
                // Firmware version available, Device are available to enter bootloader mode.
                deviceUpdater.EnterBootloader(); // Start to force Device Enter Bootloader mode.
            }
            DeviceUpdater.IsUpdateConfirmed = true;
        }

        protected void ShowState()
        {
            // Once the update has finished, later state changes leave the labels alone.
            if (Common.updateInfo.IsUpdateFinished() == true) return;

            // Colours reset to light gray unless a failure is recorded, so the red from a failure
            // stays on screen.
            if (Common.updateInfo.IsUpdateFailed() == false)
            {
                lblUpdateStatus.ForeColor = System.Drawing.Color.LightGray;
                lblDeviceInfo.ForeColor = System.Drawing.Color.LightGray;
                lblDeviceInfo1.ForeColor = System.Drawing.Color.LightGray;

            }

            Trace.WriteLine(stateHandler.GetState().ToString());
            Logger.getInstance().writeLog(stateHandler.GetState().ToString(), Logger.LOG_LEVEL.INFO);
            switch (stateHandler.GetState())
            {
                case eState.STATE_WAITING_DEVICE:
                    {
                        // Several states change the text only while the bar is at 0, so a repeated
                        // state during an update does not overwrite the progress messages.
                        if (customProgressBar.Value == 0)
                        {
                            lblUpdateStatus.ForeColor = System.Drawing.Color.Red;
                            lblUpdateStatus.Text = labelNoIxtelinDetected.Text;
                        }
                    }
                    break;
                case eState.STATE_WAITING_USER_START:
                    if (customProgressBar.Value == 0)
                    {
                        // Records bootloader mode so that ButtonClose_Click waits briefly before
                        // exiting from this state.
                        Common.updateInfo.SetInBootloaderMode(true);
                        lblUpdateStatus.Text = labelBootloaderDetected.Text;
                        lblDeviceInfo.Text = "";
                        lblDeviceInfo1.Text = "";
                    }
                    break;
                case eState.STATE_WAITING_DRIVER:
                    if (customProgressBar.Value == 0)
                    {
                        lblUpdateStatus.Text = labelWaitingForDriver.Text; // "Loading Driver. . .";
                        lblDeviceInfo.Text = labelCheckingFirmwareVersion.Text; // "Check firmware version. . .";
                        Logger.getInstance().writeLog(
                            string.Format("VID: {0}, PID: {1}", Common.updateInfo.GetBLVID(), Common.updateInfo.GetBLPID()), Logger.LOG_LEVEL.INFO);
                    }
                    break;
                case eState.STATE_WAITING_BOOTLOADER:
                    {
                        float deviceFW = 0.0f;
                        float firmwareFW = 0.0f;
                        if (Common.updateInfo.IsManualBL() == true)
                        {
                            lblUpdateStatus.Text = labelEnteringBootloader.Text; // "Entering bootloader mode.";
                        }
                        else
                        {
                            lblUpdateStatus.Text = labelEnteringBootloader.Text;// "Entering bootloader mode.";
                            deviceFW = Common.updateInfo.GetDeviceFirmwareVersion();
                            firmwareFW = Common.updateInfo.GetFirmwareVersion();
                        }
                        labelCurrentVersion.Visible = true;
                        labelNewVersion.Visible = true;
                        // The label text of the first visit is kept in Tag as the prefix, so a
                        // later visit to STATE_WAITING_BOOTLOADER replaces the version number.
                        // When the device is in manual bootloader mode both values stay 0.0 and
                        // show as "0.00". The format keeps two decimals, so 1.5f shows as "1.50".
                        if (labelCurrentVersion.Tag == null)
                        {
                            labelCurrentVersion.Tag = labelCurrentVersion.Text;
                            labelNewVersion.Tag = labelNewVersion.Text;
                        }
                        labelCurrentVersion.Text = labelCurrentVersion.Tag + string.Format("{0:0.00}", deviceFW);
                        labelNewVersion.Text = labelNewVersion.Tag + string.Format("{0:0.00}", firmwareFW);
                    }
                    break;
                case eState.STATE_ERASING_FLASH:
                    {
                        lblUpdateStatus.Text = labelErasingFlash.Text; // "Erasing Device Flash Memory. . .";
                        lblDeviceInfo.Text = labelUpdateInProgress.Text; // "Update in progress, do not disconnect.";
                        lblDeviceInfo1.Text = "";
                    }
                    break;
                case eState.STATE_PROCESSING_DATA:
                    {
                        lblUpdateStatus.Text = labelProcessingFirmwareData.Text;// "Processing firmware data. . .";
                        // Fills the device line only when it is empty, so text set earlier (for
                        // example by OnDeviceStarted) is kept.
                        if (lblDeviceInfo.Text.Equals(string.Empty))
                        {
                            lblDeviceInfo.Text = labelUpdateInProgress.Text; // "Update in progress, do not disconnect.";
                        }
                    }
                    break;
                case eState.STATE_DOWNLOADING_DATA:
                    {
                        lblUpdateStatus.Text = labelUpdatingFirmware.Text; // "Updating Firmware. . .";
                        if (lblDeviceInfo.Text.Equals(string.Empty))
                        {
                            lblDeviceInfo.Text = labelUpdateInProgress.Text; // "Update in progress, do not disconnect.";
                        }
                    }
                    break;
                case eState.STATE_VERIFYING_FIRMWARE:
                    {
                        lblUpdateStatus.Text = labelVerifyingFirmware.Text; // "Verifying Firmware. . .";
                        if (lblDeviceInfo.Text.Equals(string.Empty))
                        {
                            lblDeviceInfo.Text = labelUpdateInProgress.Text; // "Update in progress, do not disconnect.";
                        }
                    }
                    break;
                case (eState.STATE_WAITING_USER_FINISH):
                    {
                        lblUpdateStatus.Text = labelUpdateCompleted.Text; // "Update Completed.";
                        labelCurrentVersion.Visible = false;
                        labelNewVersion.Visible = false;
                        lblDeviceInfo.Text = "";

                    }
                    break;
                case (eState.STATE_FAILED):
                    {
                        lblDeviceInfo.Text = "";
                        lblDeviceInfo1.Text = "";
                        // With the fail popup enabled and a semaphore timeout, the bar is filled
                        // and the first-try message replaces the status. Otherwise the failure
                        // text is appended to the current status, for example "Updating Firmware.
                        // . ." followed by "Update Failed.".
                        if (Common.FailPopUpEnabled == true && Common.IsSemaphoreTimeout == true)
                        {

                            Common.SetProgressBar(ref customProgressBar, customProgressBar.Maximum);

                            lblUpdateStatus.Text = labelFailFirstTry.Text;// "First device update failed.";

                            Logger.getInstance().writeLog("Waiting for device to be removed.", Logger.LOG_LEVEL.INFO);
                        }
                        else
                        {
                            lblUpdateStatus.ForeColor = System.Drawing.Color.Red;
                            lblUpdateStatus.Text = lblUpdateStatus.Text + labelUpdateFailed.Text; // "Update Failed.";
                        }

                        // Set in both branches, which keeps the status colours on later states and
                        // stops OnBootloaderArrival from starting another update on its own.
                        Common.updateInfo.SetUpdateFailed(true);
                    }
                    break;
                case eState.STATE_CHECKING_VERSION:
                    {
                        lblUpdateStatus.Text = labelCheckingFirmwareVersion.Text; // "Check firmware version. . .";
                        labelCurrentVersion.Visible = false;
                        labelNewVersion.Visible = false;
                        lblDeviceInfo.Text = "";
                        Logger.getInstance().writeLog(
                            string.Format(
                                "VID: {0}, PID: {1}, DeviceName: {2}. ",
                                Common.updateInfo.GetVID(),
                                Common.updateInfo.GetPID(),
                                Common.updateInfo.GetDeviceName()),
                                Logger.LOG_LEVEL.INFO);
                        // Pumps messages so the checking message is painted before the version
                        // check runs.
                        Application.DoEvents();
                    }
                    break;
                default:
                    break;
            }

        }

        protected void Form_DeviceUpdater_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Trace.WriteLine(string.Format("MouseDown at: {0},{1}.", e.X, e.Y));
            // Stored in the coordinates of whichever control was pressed; MouseMove must come from
            // the same control for the offset to be right.
            this.lastPoint = new Point(e.X, e.Y);
        }

        protected void Form_DeviceUpdater_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // Moves the form by how far the cursor drifted from the press point. A press at
            // (50,10) and a move to (60,14) shift the form 10 right and 4 down, which puts the
            // press point back under the cursor.
            this.Left += e.X - this.lastPoint.X;
            this.Top += e.Y - this.lastPoint.Y;
        }

        protected void labelHeader_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Form_DeviceUpdater_MouseDown(sender, e);
        }

        protected void labelHeader_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Form_DeviceUpdater_MouseMove(sender, e);
        }

        protected void progressBar_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Form_DeviceUpdater_MouseDown(sender, e);
        }

        protected void progressBar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Form_DeviceUpdater_MouseMove(sender, e);
        }

        private void frmDeviceUpdaterMain_Click(object sender, EventArgs e)
        {

        }

        private void btnExit_MouseLeave(object sender, EventArgs e)
        {
        }

        private void btnExit_MouseHover(object sender, EventArgs e)
        {
        }

        private void frmDeviceUpdaterMain_MouseDown(object sender, MouseEventArgs e)
        {
            Form_DeviceUpdater_MouseDown(sender, e);
        }

        private void customProgressBar_MouseDown(object sender, MouseEventArgs e)
        {
            // The progress bar only drags the form in themed mode.
            if (!changedTheme) return;
            Form_DeviceUpdater_MouseDown(sender, e);
        }

        private void customProgressBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (!changedTheme) return;
            Form_DeviceUpdater_MouseMove(sender, e);
        }

        private void frmDeviceUpdaterMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            {
                // A close by Application.Exit is already the exit (Mono's Exit, unlike .NET's, would
                // run again from ButtonClose_Click without end).
                if (Common.updateInfo.IsUpdateFinished() == false && e.CloseReason != CloseReason.ApplicationExitCall)
                {
                    // For a bundle this exits only on the second device once Finish is shown; for
                    // a single device any unfinished close takes the full exit path.
                    if ((Common.IsBundle == true && Common.IsSecondBundle == true && btnExit.Text.Equals(labelFinish.Text)) || 
                        Common.IsBundle == false)
                    {
                        ButtonClose_Click(sender, e);
                    }
                }
            }
        }
    }
}
