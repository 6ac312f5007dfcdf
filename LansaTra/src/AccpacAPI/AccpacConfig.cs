using Microsoft.Win32;

namespace LansaTra.AccpacAPI
{
    /// <summary>
    /// The Sage 300 installation's configuration, read once from the registry key
    /// HKEY_LOCAL_MACHINE\SOFTWARE\ACCPAC International, Inc.\ACCPAC\Configuration with the string
    /// values VersionENG (VersionFRA, ...: the version text per language code), ClientName and
    /// ClientID. Without that key Sage 300 counts as not installed.
    /// </summary>
    public class AccpacConfig
    {
        private const string ConfigKey = @"SOFTWARE\ACCPAC International, Inc.\ACCPAC\Configuration";
        private static AccpacConfig _instance;
        private readonly RegistryKey _key;

        private AccpacConfig()
        {
            _key = Registry.LocalMachine.OpenSubKey(ConfigKey);
        }

        public static AccpacConfig GetInstance()
        {
            if (_instance == null)
                _instance = new AccpacConfig();
            return _instance;
        }

        public bool IsInstalled { get { return _key != null; } }

        public string ClientName { get { return Value("ClientName"); } }

        public string ClientID { get { return Value("ClientID"); } }

        public string GetVersionString(string lang)
        {
            return Value("Version" + lang);
        }

        private string Value(string name)
        {
            return _key == null ? null : _key.GetValue(name) as string;
        }
    }
}
