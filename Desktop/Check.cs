/*
 * Assertion helpers that throw a bare Exception when a condition fails, plus a record of which
 * thread is the main thread.
 */
using System;
using System.Threading;

namespace Desktop
{
	class Check
	{
		private static ThreadLocal<bool> _mainThread;

		private static readonly object Lock = new object();

		internal static void SetMainThread()
		{
			lock (Lock)
			{
				if (_mainThread != null)
				{
					throw new Exception("Main thread already set.");
				}
				// Only the calling thread's value becomes true, and every other thread reads false
				// from the factory. SetMainThread must run once, before MainThread or
				// NotMainThread are called.
				_mainThread = new ThreadLocal<bool>(() => false) { Value = true };
			}
		}

		public static void True(bool expression)
		{
			if (!expression)
			{
				throw new Exception();
			}
		}

		public static void NotNull(object obj)
		{
			if (obj == null)
			{
				throw new Exception();
			}
		}

		public static void MainThread()
		{
			if (!_mainThread.Value)
			{
				throw new Exception();
			}
		}

		public static void NotMainThread()
		{
			if (_mainThread.Value)
			{
				throw new Exception();
			}
		}
	}
}
