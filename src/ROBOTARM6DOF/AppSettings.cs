namespace ROBOTARM6DOF
{
    /// <summary>
    /// The contents of config.json, read and written by SettingsManager.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// "IMC3xx2E" (EtherCAT) or "DYNAMIXEL".
        /// </summary>
        public string ActiveBoard { get; set; } = "IMC3xx2E";

        private Mach3Settings _mach3Params = new Mach3Settings();

        /// <summary>
        /// Never null: a file that holds null for it gives the defaults.
        /// </summary>
        public Mach3Settings Mach3_Params
        {
            get { return _mach3Params; }
            set { _mach3Params = value ?? new Mach3Settings(); }
        }
    }

    public class Mach3Settings
    {
        public int DefaultFeedRate { get; set; } = 1000;
    }
}
