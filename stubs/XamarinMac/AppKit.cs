// Stand-in for Xamarin.Mac's AppKit namespace (NSApplication, NSApplicationDelegate): only what
// DataEraser calls. Main stands for the Cocoa run loop: it creates the class registered as
// "AppDelegate" in the entry assembly, calls its DidFinishLaunching(NSObject), then blocks until
// the process is ended.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Foundation;

namespace AppKit
{
	public class NSApplicationDelegate : NSObject
	{
	}

	public class NSApplication : NSObject
	{
		public static void Init()
		{
		}

		public static void Main(string[] args)
		{
			Assembly entry = Assembly.GetEntryAssembly();
			Type delegateType = entry == null ? null : entry.GetTypes().FirstOrDefault(t =>
				t.GetCustomAttributes(typeof(RegisterAttribute), false).Cast<RegisterAttribute>().Any(a => a.Name == "AppDelegate"));
			if (delegateType != null)
			{
				object appDelegate = Activator.CreateInstance(delegateType);
				MethodInfo didFinish = delegateType.GetMethod("DidFinishLaunching", new[] { typeof(NSObject) });
				if (didFinish != null)
					didFinish.Invoke(appDelegate, new object[] { new NSObject() });
			}
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
