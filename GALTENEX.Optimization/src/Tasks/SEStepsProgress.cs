using System;

namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// Splits a parent's progress into equal steps: OnProgress reports the percentage of the
    /// current step, FireComplete ends the step and hands it on to the parent's FireComplete.
    /// The result, error and abort state are the parent's.
    /// </summary>
    public class SEStepsProgress : ISEProgress
    {
        private readonly ISEProgress parent;
        private readonly int steps;
        private int completedSteps;
        private int percent;

        public SEStepsProgress(ISEProgress parent, int steps)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            if (steps <= 0) throw new ArgumentOutOfRangeException("steps");

            this.parent = parent;
            this.steps = steps;
        }

        public void OnProgress(int percent)
        {
            this.percent = Math.Max(0, Math.Min(100, percent));
            parent.OnProgress(Math.Min(100, (Math.Min(completedSteps, steps) * 100 + this.percent) / steps));
        }

        public virtual void FireComplete()
        {
            CompleteStep();
            parent.FireComplete();
        }

        protected void CompleteStep()
        {
            completedSteps++;
            percent = 0;
            parent.OnProgress(Math.Min(100, Math.Min(completedSteps, steps) * 100 / steps));
        }

        public bool Async(int percent)
        {
            OnProgress(percent);

            if (!UserAbort) return false;

            SyncResult = SESyncResult.Cancelled;
            return true;
        }

        protected ISEProgress Parent
        {
            get { return parent; }
        }

        public int ProgressPercentage
        {
            get { return percent; }
        }

        public bool UserAbort
        {
            get { return parent.UserAbort; }
        }

        public object SyncRoot
        {
            get { return parent.SyncRoot; }
        }

        public string ErrorText
        {
            get { return parent.ErrorText; }
            set { parent.ErrorText = value; }
        }

        public int ErrorCode
        {
            get { return parent.ErrorCode; }
            set { parent.ErrorCode = value; }
        }

        public SESyncResult SyncResult
        {
            get { return parent.SyncResult; }
            set { parent.SyncResult = value; }
        }
    }
}
