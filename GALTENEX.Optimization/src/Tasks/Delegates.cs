/*
 * Delegate types for async task work and for command execution notifications.
 */
using System;
namespace GALTENEX.Optimization.Tasks
{
    public delegate bool AsyncTaskWorkCallback(SEAsyncTask sender, Object userState);

    public delegate void CommadExecuteHandler(Object sender, CommadExecuteArgs args);
}
