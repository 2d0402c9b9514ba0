// Stand-in for Xamarin.Mac's Foundation namespace (NSObject, RegisterAttribute): only the members
// that DataEraser (MainClass.cs, AppDelegate.cs) uses, so the program builds and runs on Mono/Linux.
using System;

namespace Foundation
{
	public class NSObject
	{
	}

	/// <summary>Names a class for the Objective-C runtime; NSApplication.Main finds the delegate by this name.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
