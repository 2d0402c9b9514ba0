/*
 * Runs a chained full wipe of an iOS device by starting one FullWipe call after another and
 * reacting to its callbacks. DoFullWipe starts a stage. WipeStepChanged records the step the
 * device reports. WipeItemComplete takes that recorded step and asks GotoNextWipeStep to start the
 * next category, giving the order Media, Photo, App, Setting. The Find My iPhone stage has its own
 * completion handler, which starts the Media stage on success. Progress and failure values are
 * written to standard output as integers, and the log gets the details.
 */
using System;
using GALTENEX.Optimization.Tasks;
using System.ComponentModel;

namespace GALTENEX.Optimization.IOS
{
	public class FullEraserManger
	{
		#region wipe Private Field
		/// <summary>
		/// Last step reported through WipeStepChanged. WipeItemComplete reads it to decide whether
		/// the chain stops, so it depends on the step callback having fired before completion.
		/// </summary>
		private WipeStep currentStep;
		/// <summary>
		/// The task of the stage now running. The completion handlers set it to null, so between
		/// stages Cancel has nothing to stop.
		/// </summary>
		private ISEAsyncTask wipeTask;
		/// <summary>
		/// Stage of the chain. Both WipeStepChanged and GotoNextWipeStep write it, and
		/// GotoNextWipeStep uses it to pick the successor.
		/// </summary>
		private WipeFullKind currentWipeAllKind;
		/// <summary>
		/// Category handed to the next DoFullWipe. Only GotoNextWipeStep assigns it.
		/// </summary>
		private WipeCategory currentWipCategory;
		private SafeIOSDevice devicemanger;
		#endregion

		#region Constructed
		public FullEraserManger(SafeIOSDevice dev)
		{
		    devicemanger = dev;
		}
		#endregion
        
        #region public method
        public void Cancel()
        {
            // Cancel is a no-op when no stage is running, including after a stage has completed.
            if (wipeTask != null)
            {
                wipeTask.Cancel();
            }
        }
        
        public void Dispose()
        {
            this.Cancel();
        }
		#endregion
        
        #region Attach Event
		/// <summary>
		/// Starts one stage and stores its task so Cancel can reach it. The next stage is started
		/// from the completion callback, not from here.
		/// </summary>
		public void DoFullWipe(WipeCategory wipeCategory)
        {
            try
            {
                if (wipeCategory == WipeCategory.OpenFindMyiPhone)
                {
                    // Find My iPhone completes into FindiPhoneCompleted instead of
                    // WipeItemComplete, so it does not feed GotoNextWipeStep.
                    wipeTask = devicemanger.WipeManager.FullWipe(WipeCategory.OpenFindMyiPhone,
                        FindiPhoneCompleted, WipeStepChanged, null);
                }
                else
                {
                    wipeTask = devicemanger.WipeManager.FullWipe(wipeCategory, WipeItemComplete,
                        WipeStepChanged, null);
                    if (wipeCategory == WipeCategory.WipeData)
                    {
                        // Removing before adding keeps one progress handler on the task even if it
                        // was already attached.
                        wipeTask.ProgressChanged -= new ProgressChangedEventHandler(OnFillDataProgress);
                        wipeTask.ProgressChanged += new ProgressChangedEventHandler(OnFillDataProgress);
                    }
                }
            }
            catch (Exception ex)
            {
                // A throwing FullWipe leaves wipeTask unchanged, writes -1000 to standard output
                // and ends the chain.
                Loger.WriteLine("FullWipe failed: " + ex, LogerLevel.Error);
                Console.WriteLine(-1000);
            }
        }

        /// <summary>
        /// Maps the finished kind to the next kind and category, then starts that stage. Example:
        /// Photos becomes Apps with category App, so (int)Apps is printed and DoFullWipe(App) runs.
        /// Apps leads to Setting. PrivacylData only moves the kind to SystemSetting and starts
        /// nothing.
        /// </summary>
        private void GotoNextWipeStep(WipeFullKind curStep)
        {
            if (curStep == WipeFullKind.SystemSetting) //lastly step
                return;
            switch (curStep)
            {
                case WipeFullKind.Media:
                    currentWipeAllKind = WipeFullKind.Photos;
                    currentWipCategory = WipeCategory.Photo;
                    break;
                case WipeFullKind.Photos:
                    currentWipeAllKind = WipeFullKind.Apps;
                    currentWipCategory = WipeCategory.App;
                    break;
                case WipeFullKind.Apps:
                    currentWipeAllKind = WipeFullKind.PrivacylData;
                    currentWipCategory = WipeCategory.Setting;
                    break;
                case WipeFullKind.PrivacylData:
                    currentWipeAllKind = WipeFullKind.SystemSetting;
                    break;
            }
            Console.WriteLine((int)currentWipeAllKind);
            // No stage is started once SystemSetting is reached, or while the kind still holds its
            // default value.
            if (currentWipeAllKind != WipeFullKind.SystemSetting &&
                currentWipeAllKind != default(WipeFullKind))
                this.DoFullWipe(currentWipCategory);
            Loger.WriteLine(string.Format("{0}", currentWipeAllKind), LogerLevel.All);
        }
		#endregion

        #region Event handle

        private void OnFillDataProgress(object sender, ProgressChangedEventArgs e)
        {
            Console.WriteLine(e.ProgressPercentage);
        }
		/// <summary>
		/// Completion handler for every stage except Find My iPhone. On Success it either ends the
		/// chain or advances it.
		/// </summary>
		private void WipeItemComplete(object sender, SESyncCompletedEventArgs e)
        {
            Loger.WriteLine(
                      "<SE_Wiping> currentStep: " + currentStep.ToString() + "  Result: " + e.Result,
                      LogerLevel.All);
            if (currentWipeAllKind == WipeFullKind.WipeData && wipeTask != null)
            {
                wipeTask.ProgressChanged -= new ProgressChangedEventHandler(OnFillDataProgress);
            }
            // Cleared before advancing, because GotoNextWipeStep may store a new task through
            // DoFullWipe.
            wipeTask = null;
            if (e.Result == SESyncResult.Success)
            {
                // A successful WipeData step is terminal: it is logged and no further stage
                // starts.
                if (currentStep == WipeStep.WipeData)
                {
                    Console.WriteLine(currentStep.ToString());
                    Loger.WriteLine(currentStep.ToString(), LogerLevel.All);
                    return;
                }
                GotoNextWipeStep(currentWipeAllKind);
            }
            else if (e.Result != SESyncResult.Cancelled)
            {
                // A Cancelled result is silent. Any other failure logs the error code, writes
                // -1000 and stops the chain.
                Loger.WriteLine(
                  "Wipe Failed, Error code is: " + e.ErrorCode.ToString(),
                  LogerLevel.Error);
                Console.WriteLine(-1000);
            }
        }
        
        /// <summary>
        /// On Success the chain continues with the Media stage. Failed writes -37. Any other
        /// result, such as Cancelled, does nothing.
        /// </summary>
        private void FindiPhoneCompleted(object sender, SESyncCompletedEventArgs e)
        {
            wipeTask = null;
            switch (e.Result)
            {
                case SESyncResult.Success:
                    this.DoFullWipe(WipeCategory.Media);
                    break;
                case SESyncResult.Failed:
                    Console.WriteLine(-37);
                    break;
            }
        }
        
        private void WipeStepChanged(object sender, WipeStepChangedEventArgs e)
        {
            // Each reported step overwrites the kind. Setting maps to SystemSetting, so the later
            // GotoNextWipeStep call returns at once and the chain ends after the Setting stage.
            currentStep = e.Step;
            switch (currentStep)
            {
                case WipeStep.App:
                    currentWipeAllKind = WipeFullKind.Apps;
                    break;
                case WipeStep.Media:
                    currentWipeAllKind = WipeFullKind.Media;
                    break;
                case WipeStep.Photo:
                    currentWipeAllKind = WipeFullKind.Photos;
                    break;
                case WipeStep.Setting:
                    currentWipeAllKind = WipeFullKind.SystemSetting;
                    break;
                case WipeStep.WipeData:
                    currentWipeAllKind = WipeFullKind.WipeData;
                    break;
            }
            Loger.WriteLine("<SE_Wipeing> : Current wipestep: " + currentStep, LogerLevel.All);
            Console.WriteLine((int)currentWipeAllKind);
        }

		/// <summary>
		/// The setter changes the kind GotoNextWipeStep will advance from, but the next
		/// WipeStepChanged overwrites it.
		/// </summary>
		public WipeFullKind CurrentStepKind
		{
			get{return this.currentWipeAllKind;}
			set{this.currentWipeAllKind = value;}
		}
		#endregion
	}
}
