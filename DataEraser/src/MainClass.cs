/*
 * Runs as a console entry point that takes seven command-line arguments, listens for one iOS
 * device by id, and on each connection runs a full wipe, partial wipe, photo import or fill-data
 * command through a control manager. Main checks and stores the arguments in static fields, hooks
 * DeviceConnectChanged to the listener, then hands over to the AppKit run loop. The static control
 * instance and ConnectCount are shared by connect and disconnect events: control is built on
 * connect and disposed on disconnect, while ConnectCount tells a reconnect during a wipe from a
 * fresh start. Status codes are written to standard output as negative numbers.
 */
using System;
using System.Threading;
using System.Diagnostics;

using GALTENEX.Optimization.IOS;

namespace DataEraser
{
	class MainClass
	{
		static string EraserAllCmd = "1000";
		static string EraserPrivacyCmd = "2000";
		static string EraserUuid;
		static string DeviceOSVersion;
		static string BackupDir;
		static string PhotoLibraryDir;
		static string EraserCmd;
		static string CmdPath;

		static GALTENEX.Optimization.IOS.ControlManger control;
		/// <summary>
		/// Counts connections since the last reset; a disconnect resets it to zero unless the wipe
		/// is in a step where the device is expected to come back.
		/// </summary>
		static int ConnectCount;

		static GALTENEX.Optimization.IOS.Listener checkDevice;

		static void Main(string[] args)
		{
            string productName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            string version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            InitLog(productName, version);



            // Seven arguments are required although args[0] is never read; with fewer, -999 is
            // printed and the method returns before any listener starts.
            if (args.Length < 7)
			{
                Trace.WriteLine(string.Format("{0}: Program Start Product = {1}, Version = {2}", DateTime.Now, productName, version));
                Trace.WriteLine(System.DateTime.Now.ToString() + ": Program InitLog");
                Loger.WriteLine("Start Eraser program");
                Loger.WriteLine(string.Format("UI params is Error, args count is {0}", args.Length));
                Console.WriteLine(-999);
                Loger.WriteLine("DataEraser Exit: args error");
                return;
			}

            for (int i = 0; i < args.Length; i++)
            {
                Trace.WriteLine("args" + i.ToString() + ": " + args[i]);
            }


			control = null;
			ConnectCount = 0;
			DeviceOSVersion = args[1];
			BackupDir = args[2];
			PhotoLibraryDir = args[3];
			EraserCmd = args[4];
            CmdPath = args[5];
            EraserUuid = args [6];
			// Only commands 1000 and 2000 write these start lines; 1007, 2011 and 2012 skip them.
			if (EraserCmd.ToLower().Equals (EraserAllCmd.ToLower()) || EraserCmd.ToLower ().Equals (EraserPrivacyCmd.ToLower ())) {
                Trace.WriteLine(string.Format("{0}: Program Start Product = {1}, Version = {2}", DateTime.Now, productName, version));
                Trace.WriteLine(System.DateTime.Now.ToString() + ": Program InitLog");
                Loger.WriteLine("Start Eraser program");
                Loger.WriteLine(string.Format("Eraser Device udid: {0}, Version: {1}", EraserUuid, DeviceOSVersion));
			}
			// The listener must be hooked up before NSApplication.Main, which blocks in the run
			// loop; connection events then arrive through it.
			CheckListenDevice ();

			AppKit.NSApplication.Init ();
			AppKit.NSApplication.Main (args);

			// Reached only after the AppKit run loop returns.
			Loger.WriteLine ("DataEraser Exit");
		}

		/// <summary>
		/// Handles a change of the device connection.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Connection event data.</param>
		public static void DeviceConnectChanged(object sender, DeviceConnectEventArgs e){
			SmartDevice device = e.Device;
			DeviceConnectAction action = e.ConnectionAction;

			if (action == DeviceConnectAction.Connect) {
				ConnectCount= ConnectCount+1;
				// Kept from an earlier connect if no disconnect has disposed it yet.
				if (control == null) {
					control = new GALTENEX.Optimization.IOS.ControlManger (device, 
						EraserUuid, 
						DeviceOSVersion, 
						BackupDir, 
						PhotoLibraryDir, 
						EraserCmd, 
						CmdPath);
				}

				// Blocks the event handler, polling once per second and printing -37 or -35 each
				// time, until Find My iPhone is off and the screen is unlocked.
				while (true) {
					if (control.FindmyiPhoneOpen) {
						Console.WriteLine (-37);
						Loger.WriteLine("Please close the iPhone icloud Find my iphone");
						Thread.Sleep (1000);
					}else if (control.IsLockScreen ()) {
						Console.WriteLine (-35);
						Loger.WriteLine("Please put in lockscreen password");
						Thread.Sleep (1000);
					}else {
						break;
					}
				}


				if (EraserCmd.ToLower().Equals(EraserAllCmd.ToLower())) {
					Loger.WriteLine ("Start eraser All");
					// On the first connection ConnectCount is 1 and the wipe starts at once; on a
					// later one (count 2 or more) it waits for the device to reload and resumes
					// from the step before wiping.
					if(ConnectCount>1){
						WaitReConnect (120 * 1000);
						control.SetWipeDataBeforeStepKind();
					}
					control.FullWipe ();
				} else if (EraserCmd.Equals ("1007")) {
					Loger.WriteLine ("Start eraser All fill data");
					WaitReConnect (60 * 1000);
					control.SetWipeDataBeforeStepKind();
					control.FullWipe ();
				}else if (EraserCmd.ToLower ().Equals (EraserPrivacyCmd.ToLower ())) {
					Loger.WriteLine ("Start eraser part");
					control.PartWipe ();
				} else if (EraserCmd.Equals ("2011")) {
					Loger.WriteLine ("Start exc cmd Import photo");
					WaitReConnect (60 * 1000);
					control.SetPartWipeCurStep(EraseDataStep.MEPartWipePhoto);
					control.PartWipe ();
				} else if (EraserCmd.Equals ("2012")) {
					Loger.WriteLine ("Start exc cmd Fill Data");
					WaitReConnect (60 * 1000);
					control.SetPartWipeCurStep(EraseDataStep.MEPartWipeFillData);
					control.FillData ();
				}

			} else if (action == DeviceConnectAction.Disconnect) {
				// Keeping ConnectCount during the fill-data step (full wipe) or the restore and
				// photo steps (partial wipe) makes the next connect count as a reconnect; other
				// commands never reset it here.
				if (EraserCmd.ToLower ().Equals (EraserAllCmd.ToLower ())) {
					if ((int)control.FullEraserObject.CurrentStepKind != (int)EraseDataStep.MEFillData) {
						ConnectCount = 0;
					}
				} else if (EraserCmd.ToLower ().Equals (EraserPrivacyCmd.ToLower ())) {
					if (control.PartEraserObject.CurErasePartStep != EraseDataStep.MEPartWipeRestore && 
						control.PartEraserObject.CurErasePartStep != EraseDataStep.MEPartWipePhoto) {
						ConnectCount = 0;
					}
				}
				// Disposed on every disconnect, so the next connect builds a new manager.
				control.Dispose ();
				control = null;
			}

		}
		/// <summary>
		/// Waits for the device to reconnect.
		/// </summary>
		/// <param name="waittime">Waittime.</param>
		static void WaitReConnect(int waittime){
			Loger.WriteLine ("WaitReConnect...........", LogerLevel.Info);
			 int retryNum = 0;
			 
			// Each try sleeps waittime and then asks the device to reload, for at most three
			// tries; with 120000 ms that is up to 360 seconds.
			if (control != null) {
				do {
					Thread.Sleep (waittime);
					bool reload = control.iOSDevice.BaseDevice.Reload (control.iOSDevice.BaseDevice.Handle);
					if (reload) {
						break;
					}
					retryNum++;
				} while (retryNum < 3);
			}

			Loger.WriteLine ("End WaitReConnect...........", LogerLevel.Info);
		}


		static void CheckListenDevice(){
			checkDevice = new GALTENEX.Optimization.IOS.Listener (EraserUuid);
			if (checkDevice.StartListen ()) {
				checkDevice.Connect += new DeviceConnectEventHandler (DeviceConnectChanged); //hook the connection event.
			}
		}





        /// <summary>
        /// Puts a Log folder beside the entry assembly and names the file after the product; a file
        /// over 10485760 bytes is deleted first, otherwise new trace output is added to it.
        /// </summary>
        private static void InitLog(string AppFileName, string AppVersion)
        {
            string basePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Log");
            if (!System.IO.Directory.Exists(basePath))
            {
                System.IO.Directory.CreateDirectory(basePath);
            }
            string fileName = System.IO.Path.Combine(basePath, AppFileName + ".log");
            AutoTruncLogFile(fileName, 10485760L);
            TextWriterTraceListener textWriterTrace = new TextWriterTraceListener(fileName);
            textWriterTrace.TraceOutputOptions |= System.Diagnostics.TraceOptions.DateTime;
            Trace.Listeners.Add(textWriterTrace);
        }

        /// <summary>
        /// Any error while checking or deleting is swallowed, so logging setup carries on with the
        /// file as it is.
        /// </summary>
        private static void AutoTruncLogFile(string fileName, long maxSize)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName) && new System.IO.FileInfo(fileName).Length > maxSize)
                {
                    System.IO.File.Delete(fileName);
                }
            }
            catch { }
        }
    }
}
