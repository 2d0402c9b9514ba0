using System;

namespace GALTENEX.Optimization.Tasks
{
    public class CommadExecuteArgs : EventArgs
    {
    }
}
