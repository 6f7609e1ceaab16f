/*
 * Writes timestamped lines to a log file in the temp folder. The constructor overwrites any
 * earlier log; later messages are appended, and any write error is ignored.
 */
using System;
using System.IO;

namespace SollaRia
{
	public class Logger
	{
		private readonly string _logPath;

		public Logger()
		{
			_logPath = Path.Combine(Path.GetTempPath(), "SollaRia.log");
			File.WriteAllText(_logPath, $"{DateTime.Now}: Initializing Log\r\n");
		}

		public void LogMessage(string message)
		{
			try
			{
				File.AppendAllText(_logPath, $"{DateTime.Now}: {message}\r\n");
			}
			catch { }
		}
	}
}
