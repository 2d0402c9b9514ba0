/*
 * Defines an AppKit application delegate with an empty constructor and launch handler.
 */
using Foundation;
using AppKit;
using GALTENEX.Optimization.IOS;

namespace DataEraser
{
	/// <summary>
	/// Register exposes this class to the Objective-C runtime under the given name.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public AppDelegate ()
		{
		}

		public void DidFinishLaunching (NSObject notification)
		{
            
		}
	}
}
