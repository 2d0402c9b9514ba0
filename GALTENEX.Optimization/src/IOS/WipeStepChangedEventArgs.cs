using System;

namespace GALTENEX.Optimization.IOS
{
    public delegate void WipeStepChangedEventHandler(object sender, WipeStepChangedEventArgs e);

    public class WipeStepChangedEventArgs : EventArgs
    {
        private readonly WipeStep step;

        public WipeStepChangedEventArgs(WipeStep oldStep, WipeStep step)
        {
            this.step = step;
        }

        /// <summary>
        /// The step the wipe has entered.
        /// </summary>
        public WipeStep Step
        {
            get { return step; }
        }
    }
}
