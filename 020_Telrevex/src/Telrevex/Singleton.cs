/*
 * Uses named system mutexes to tell whether another process already created one with the same
 * name, keeping them in static fields so they stay referenced after the call returns.
 */
using System;
using System.Threading;

namespace Telrevex
{
	public class Singleton
	{
		private static Mutex mutex;
		private static Mutex m_tray;

		public static bool AmIFirst(string processName)
		{
			bool createdNew;
			// The mutex is created unowned; createdNew is false when a mutex with that name
			// already exists, for example one held by an instance that is still running.
			mutex = new Mutex(false,processName,out createdNew);
			if (!createdNew)//if mutex already exists
			{
				return false;//exit
			}
			else
			{
				return true;
			}
		}

		public static void Dispose()
		{
			try
			{
				GC.KeepAlive(mutex);
			}
			catch (Exception)
			{
			
			}
		}

		public static void ReleaseMutex()
		{
			if (mutex==null)
                return;
                
				mutex.WaitOne();
				mutex.ReleaseMutex();
				mutex = null;
		}

		public static void CreateMutexForTray(string processName)
		{
			try
			{
				m_tray = new Mutex(false,processName);
			}
			catch (Exception)
			{
			}
		}

		public static void ReleaseMutexForTray()
		{
			try
			{
				if (m_tray!=null)
				{
					m_tray.WaitOne();
					m_tray.ReleaseMutex();
					m_tray = null;
				}
			}
			catch (Exception)
			{
			}
		}

		public static void Main()
		{
           // The result is discarded, so the call only creates and holds the named mutex.
           AmIFirst("Rendavan");
		}
	}
}
