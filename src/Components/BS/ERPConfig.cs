using System.Configuration;

namespace renrato.Components.BS
{
	/// <summary>Texts of the program from the settings (appSettings of web.config).</summary>
	public class ERPConfig
	{
		/// <summary>The text of the key; "" when it is not set.</summary>
		public static string GetString(string key)
		{
			return ConfigurationManager.AppSettings[key] ?? "";
		}
	}
}
