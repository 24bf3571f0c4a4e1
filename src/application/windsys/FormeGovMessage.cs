/*
 * Looks up main, cause and help message texts by numeric code in three configuration files under
 * ./Resources, loaded once in the static constructor. In each file the connection string entries
 * act as a list, and the code is an entry's position in it. A missing entry or an out-of-range
 * code yields an empty string. The main message can be filled in with words as string.Format
 * arguments.
 */
using System.Configuration;

namespace zentaLio.application.windsys
{
	public static class FormeGovMessage
	{
		private const string BASENAME_MAIN_MESSAGE = "./Resources/MainMessage_ja.config";
		private const string BASENAME_CAUSE_MESSAGE = "./Resources/CauseMessage_ja.config";
		private const string BASENAME_HELP_MESSAGE = "./Resources/HelpMessage_ja.config";

		private static System.Configuration.Configuration mainMessageRb;
		private static System.Configuration.Configuration causeMessageRb;
		private static System.Configuration.Configuration helpMessageRb;

		static FormeGovMessage()
		{

			var filemap = new ExeConfigurationFileMap
			{
				ExeConfigFilename = BASENAME_MAIN_MESSAGE
			};
			mainMessageRb = ConfigurationManager.OpenMappedExeConfiguration(filemap, ConfigurationUserLevel.None);

			var filemap1 = new ExeConfigurationFileMap
			{
				ExeConfigFilename = BASENAME_CAUSE_MESSAGE
			};
			causeMessageRb = ConfigurationManager.OpenMappedExeConfiguration(filemap1, ConfigurationUserLevel.None);

			var filemap2 = new ExeConfigurationFileMap
			{
				ExeConfigFilename = BASENAME_HELP_MESSAGE
			};
			helpMessageRb = ConfigurationManager.OpenMappedExeConfiguration(filemap2, ConfigurationUserLevel.None);


		}


		public static string getMainMessage(int code)
		{
			return getMainMessage(code, null);
		}

		public static string getMainMessage(int code, string[] words)
		{
			var s = getEntry(mainMessageRb, code);
			if (s == null)
			{
				return string.Empty;
			}

			// Without words the text is returned unformatted, so braces need no escaping; with
			// words, a text of "{0} failed" and words ["Save"] gives "Save failed", and a
			// placeholder beyond words.Length - 1 makes string.Format throw FormatException.
			if (words != null && words.Length > 0)
			{
				return string.Format(s, words);
			}

			return s;
		}

		public static string getCauseMessage(int code)
		{
			var s = getEntry(causeMessageRb, code);
			return s ?? string.Empty;
		}

		public static string getHelpMessage(int code)
		{
			var s = getEntry(helpMessageRb, code);
			return s ?? string.Empty;

		}

		/// <summary>
		/// The text at position code, or null when the file holds no entry there.
		/// </summary>
		private static string getEntry(System.Configuration.Configuration rb, int code)
		{
			var entries = rb?.ConnectionStrings?.ConnectionStrings;
			// e.g. code 2 reads the third entry; negative codes and codes at or past the entry
			// count give null.
			return (entries != null && code >= 0 && code < entries.Count) ? entries[code]?.ConnectionString : null;
		}
	}

}
