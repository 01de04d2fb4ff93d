// Shared functions
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// Appends timestamped lines to a log file in the user's application data folder, with one write
/// lock around each entry and rotation to a single ".old" backup.
/// </summary>
public static class LogWriter
{
	public static string FilePath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\RalreZa";
	public static string FileName { get; set; } = "AvdTools.log";
	/// <summary>
	/// Size is in bytes and is checked before each write, so the file can grow past it by one
	/// entry.
	/// </summary>
	public static int MaxFileSize = 5000000; // 5MB

	// Define a ReaderWriterLockSlim instance for log file writing.
	private static readonly ReaderWriterLockSlim LockSlim = new ReaderWriterLockSlim();


	public static bool Verbose { get; set; }

	public static void Info(string message) {

		WriteToFile(message, "Information");
	}

	public static void Warning(string message) {

		WriteToFile(message, "Warning");
	}

	public static void Error(string message) {

		WriteToFile(message, "Error");
	}

	public static void Debug(string message) {

		WriteToFile(message, "Debug");
	}

	private static void WriteToFile(string message, string category)
	{
		Directory.CreateDirectory(FilePath);

		//construct log entry
		string logEntry;

		DateTime now = DateTime.Now;
		// The timestamp is padded to 24 characters and the category to 13, so the message starts
		// at column 37, which continuation lines reuse.
		logEntry = now.ToString("yyyy.MM.dd-HH:mm:ss:fff").PadRight(24);
		logEntry += category.PadRight(13);
		logEntry += message;

		string logPre = "";

		LockSlim.EnterWriteLock();
		// rotate log file if larger than MaxFileSize
		try
		{
			FileInfo logFile = new FileInfo(FilePath + "\\" + FileName);
			// If the log file does not exist yet, reading Length throws and the empty catch skips
			// rotation.
			if (logFile.Length > MaxFileSize)
			{
				if (File.Exists(FilePath + "\\" + FileName + ".old"))
				{
					File.Delete(FilePath + "\\" + FileName + ".old");
				}

				// Only one backup is kept, and any older one is deleted first.
				File.Move(FilePath + "\\" + FileName, FilePath + "\\" + FileName + ".old");
			}
		}
		catch
		{
			//ignored
		}

		try
		{
			using (StreamWriter writer = new StreamWriter(FilePath + "\\" + FileName, true))
			{
				// Indent continuation lines of multi-line messages (date + category = 37 characters)
				foreach (string logLine in logEntry.Split('\n'))
				{
					writer.WriteLine(logPre + logLine);
					logPre = "".PadRight(37);
				}

				if (Verbose)
				{
					// Padding of 46 spaces is the 9-character "Verbose: " prefix plus the 37
					// columns, so console continuation lines line up under the message.
					logEntry = logEntry.Replace("\n", "\n".PadRight(47));
					Console.WriteLine("Verbose: " + logEntry);
				}
			}
		}
		catch (Exception)
		{
			// ignored
		}
		finally
		{
			// The lock is released in finally, so a failed write does not block later calls.
			LockSlim.ExitWriteLock();
		}
	}
}
