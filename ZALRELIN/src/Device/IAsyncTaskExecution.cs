/*
 * Contract for a task that runs child tasks and reports its own progress as named, weighted steps.
 * ExecuteTask and WaitTaskDone take an IAsyncTask plus, in their longer overloads, a step name, a
 * TaskStep value, a value name and a stepWeight, which ties each child run to step data.
 * OnStepStart returns a disposable IAsyncTaskStep that is ended with Complete. The OnStepChanged
 * overloads take a start percent and a weight, from the fullest form down to weight alone.
 * FireCompleted reports the final outcome as a single success flag.
 */
namespace ZALRELIN.Device
{
	public interface IAsyncTaskExecution : IAsyncTask
	{
        bool Start();

        bool ExecuteTask(IAsyncTask task);
		bool ExecuteTask(IAsyncTask task, double stepWeight);
		bool ExecuteTask(IAsyncTask task, string stepName, TaskStep stepValue, double stepWeight);
        bool ExecuteTask(IAsyncTask task, string stepName, TaskStep stepValue, string valueName, double stepWeight);

		bool WaitTaskDone(IAsyncTask task);
		bool WaitTaskDone(IAsyncTask task, int miliseconds);
        bool WaitTaskDone(IAsyncTask task, int miliseconds, double stepWeight);
		bool WaitTaskDone(IAsyncTask task, string stepName, TaskStep stepValue, double stepWeight);
		bool WaitTaskDone(IAsyncTask task, int miliseconds, string stepName, TaskStep stepValue, string valueName, double stepWeight);

		IAsyncTaskStep OnStepStart(string stepName, TaskStep stepValue, string valueName, double stepWeight);
		bool OnStepChanging(string stepName, TaskStep stepValue);
		void OnStepChanged(string stepName, TaskStep stepValue, double stepWeight, int startPercent, TaskCompletedStatus status);
		void OnStepChanged(int startPercent, double stepWeight);
		void OnStepChanged(double stepWeight);
		void Sleep(int miliseconds);

		void FireCompleted(bool isSuccess);
	}
}
