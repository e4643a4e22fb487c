using System.Globalization;

namespace library.render {
	public class TextUtils {
		public static string trim(string text) {
			return text.Trim();
		}

		/// <summary>
		/// The system's culture as language_COUNTRY, e.g. en_US; English where the system names none.
		/// </summary>
		public static string getLocale() {
			string name = CultureInfo.CurrentCulture.Name;
			return (name.Length == 0 ? "en-US" : name).Replace('-', '_');
		}
	}
}
