/*
 * Loads a settings XML file, then opens two more XML files whose paths it reads from that settings
 * file, keeping all three in static fields.
 */
namespace BELRETO
{
	public class Config
	{
		private Config ()
		{}
		public static XmlAccessor Setting;
		public static XmlAccessor Theme;
		public static XmlAccessor Command;
		private static Config currentConfig = null;
		public static Config Init (string filename)
		{
			currentConfig = new Config ();
			Setting = new BELRETO.XmlAccessor (filename);
			// Setting must load first, because the theme and command file paths come from it.
			Theme = new BELRETO.XmlAccessor (Setting.GetValue ("/setting/themefile"));
			Command = new BELRETO.XmlAccessor (Setting.GetValue ("/setting/commandfile"));
			return currentConfig;
		}
		public static Config Current
		{
			get {
				return currentConfig;
			}
		}
	}
}
