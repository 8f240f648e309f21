// Stand-in for Sentry (old Unity crash-reporting client, global namespace): reports nothing; an unhandled
// exception is only printed.
using System;
using UnityEngine;

public static class Sentry
{
	public static void Start(MonoBehaviour owner)
	{
	}

	public static void MyHandler(object sender, UnhandledExceptionEventArgs args)
	{
		Console.Error.WriteLine("Unhandled exception: " + args.ExceptionObject);
	}
}
