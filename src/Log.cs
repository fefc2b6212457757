/*
 * Writes an exception's text to the Windows Application event log as an error; any failure while
 * writing is swallowed.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace RpgMakerSaveEdit
{
	internal static class Log
	{
		[ExcludeFromCodeCoverage]
		public static void LogException(object exceptionObject)
		{
			var log = new EventLog("Application", ".", ".NET Runtime");
			try
			{
                log.WriteEntry(exceptionObject.ToString(), EventLogEntryType.Error, 1026);
            }
            catch { }
        }
	}
}
