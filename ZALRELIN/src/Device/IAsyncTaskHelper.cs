/*
 * Extension shortcuts that block on WaitResult and return one field; WaitResultValue goes through
 * Result, so it can throw on error or cancellation.
 */
namespace ZALRELIN.Device
{
	public static class IAsyncTaskHelper
	{
		public static object WaitResultValue(this IAsyncTask This, int millisecondsTimeout)
		{
			IAsyncTaskCompletedEventArgs result = This.WaitResult(millisecondsTimeout);
			return result.Result;
		}

		public static int WaitResultErrorCode(this IAsyncTask This, int millisecondsTimeout)
		{
			IAsyncTaskCompletedEventArgs result = This.WaitResult(millisecondsTimeout);
			return result.ErrorCode;
		}
	}
}
