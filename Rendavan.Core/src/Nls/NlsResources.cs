using System;
using System.Globalization;
using System.IO;
using System.Text;
using Rendavan.Environment;
using Rendavan.Util.Log;
using Telrevex.Nls;

namespace Rendavan.Nls
{
	/// <summary>
	/// The texts of the language in use, read from the language files of the install folder:
	/// nls/NoTranslated.txt holds the texts of every language, and nls/&lt;language&gt;/ holds
	/// Strings.txt, Welcome.txt, WelcomeNoScheduler.txt, License.txt and the help file. The
	/// language is the LanguageOverride setting when set, else the one of the operating system,
	/// else English (ENU), the one shipped.
	/// </summary>
	public class NlsResources
	{
		private const string DEFAULT_LANGUAGE = "ENU";
		private static NlsResources instance;
		private static object instancelock = new object();

		private string language;
		private string directory;
		private NlsStrings translated;
		private NlsStrings notranslated;

		/// <summary>
		/// Loads the language files on first use; throws LanguageNotFoundException when the
		/// language has no folder and ResourceNotLoadedException when a table cannot be read.
		/// </summary>
		public static NlsResources Instance
		{
			get
			{
				lock(instancelock)
				{
					if(instance == null)
						instance = new NlsResources(Path.Combine(EnvironmentManager.InstallDirectory, "nls"), EnvironmentManager.Instance.LanguageOverride);
					return instance;
				}
			}
		}

		private NlsResources(string nlsdirectory, string languageoverride)
		{
			if(languageoverride != null && languageoverride.Trim().Length > 0)
				language = languageoverride.Trim().ToUpper(CultureInfo.InvariantCulture);
			else
			{
				language = CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName;
				if(!Directory.Exists(Path.Combine(nlsdirectory, language)))
					language = DEFAULT_LANGUAGE;
			}
			directory = Path.Combine(nlsdirectory, language);
			if(!Directory.Exists(directory))
				throw new LanguageNotFoundException("No language files for " + language + " in " + nlsdirectory);
			translated = Load(Path.Combine(directory, "Strings.txt"));
			notranslated = Load(Path.Combine(nlsdirectory, "NoTranslated.txt"));
			RendavanLogger.Instance.Info("Language in use: " + language);
		}

		private static NlsStrings Load(string file)
		{
			try
			{
				return new NlsStrings(file);
			}
			catch(Exception e)
			{
				throw new ResourceNotLoadedException("The language file " + file + " could not be read.", e);
			}
		}

		/// <summary>
		/// The file's text; a missing file gives an empty text.
		/// </summary>
		private string ReadText(string name)
		{
			string file = Path.Combine(directory, name);
			if(!File.Exists(file))
			{
				RendavanLogger.Instance.Severe("Missing language file " + file);
				return "";
			}
			return File.ReadAllText(file, Encoding.UTF8);
		}

		public NlsStrings TranslatedStrings { get { return translated; } }
		public NlsStrings NoTranslatedStrings { get { return notranslated; } }
		public string WelcomeText { get { return ReadText("Welcome.txt"); } }
		public string WelcomeTextNoScheduler { get { return ReadText("WelcomeNoScheduler.txt"); } }
		public string License { get { return ReadText("License.txt"); } }

		/// <summary>
		/// The help file of the language, named by the HelpFileName setting.
		/// </summary>
		public string Help { get { return Path.Combine(directory, EnvironmentManager.Instance.HelpFileName); } }

		/// <summary>
		/// The Windows three-letter code of the language in use, for example ENU.
		/// </summary>
		public string OsLanguage { get { return language; } }

		/// <summary>
		/// The language id that package descriptors give their readme and licence files.
		/// </summary>
		public string LanguageForReadmeAndLicense { get { return notranslated.GetString("README_LANGUAGE_" + language); } }
	}
}
