namespace AlvoRia.Utils
{
    /// <summary>
    /// Localization keys for enum members' Display attributes, used only as nameof(LanguageKeys.X).
    /// Each value equals its name; the texts are in Resources/strings_en.xml.
    /// </summary>
    public static class LanguageKeys
    {
        public const string BATTERY_FAILURE = "BATTERY_FAILURE";
        public const string CALLBACK = "CALLBACK";
        public const string DTMF_MONITOR = "DTMF_MONITOR";
        public const string EMERGENCY_ALARM_SIMULATION = "EMERGENCY_ALARM_SIMULATION";
        public const string FACTORY_DEFAULT = "FACTORY_DEFAULT";
        public const string FAILED = "FAILED";
        public const string FRENCH = "FRENCH";
        public const string MAINS_FAILURE = "MAINS_FAILURE";
        public const string MAINTENANCE = "MAINTENANCE";
        public const string MIC_SPEAKER_FAILURE = "MIC_SPEAKER_FAILURE";
        public const string OK = "OK";
        public const string RECEIPT_ON_VOICE_CALL = "RECEIPT_ON_VOICE_CALL";
        public const string STUCK_BUTTON = "STUCK_BUTTON";
        public const string TEST_ALARM = "TEST_ALARM";
    }
}
