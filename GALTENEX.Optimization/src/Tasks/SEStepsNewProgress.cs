namespace GALTENEX.Optimization.Tasks
{
    /// <summary>
    /// Steps inside one task: FireComplete only ends a step; FinalComplete completes the parent.
    /// </summary>
    public class SEStepsNewProgress : SEStepsProgress
    {
        public SEStepsNewProgress(ISEProgress parent, int steps)
            : base(parent, steps)
        {
        }

        public override void FireComplete()
        {
            CompleteStep();
        }

        public void FinalComplete()
        {
            Parent.OnProgress(100);
            Parent.FireComplete();
        }
    }
}
