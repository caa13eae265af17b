/*
 * Callers pass these const strings wherever a localization key is needed. The compiler copies a
 * const value into each place that uses it, so code in other assemblies sees a changed value only
 * after it is rebuilt. Keep each value equal to its entry in the strings file.
 */
namespace AlvoRia.Localization.Constants
{
    /// <summary>
    /// Localization keys looked up through ILocalizer. Each value equals its name, so the constants also
    /// work as attribute arguments; the texts are in Resources/strings_en.xml.
    /// </summary>
    public static class LocalizationKeys
    {
        public const string CURRENT_FLOOR = "CURRENT_FLOOR";
        public const string DISCONNECT = "DISCONNECT";
        /// <summary>
        /// Some keys pair a base or _TITLE key with a _DESCRIPTION key, as EDIT_UNIT_INFO and
        /// MUST_SELECT_OWNER_COMPANY do.
        /// </summary>
        public const string EDIT_UNIT_INFO = "EDIT_UNIT_INFO";
        public const string EDIT_UNIT_INFO_DESCRIPTION = "EDIT_UNIT_INFO_DESCRIPTION";
        public const string FAILED_TO_UPLOAD = "FAILED_TO_UPLOAD";
        public const string LEARNING_TRIP = "LEARNING_TRIP";
        public const string LEARNING_TRIP_DESCRIPTION = "LEARNING_TRIP_DESCRIPTION";
        public const string LEARNING_TRIP_IS_COMPLETE = "LEARNING_TRIP_IS_COMPLETE";
        public const string LEARNING_TRIP_RUN_TO_EACH_FLOOR = "LEARNING_TRIP_RUN_TO_EACH_FLOOR";
        public const string LEARNING_TRIP_START_DESCRIPTION = "LEARNING_TRIP_START_DESCRIPTION";
        public const string LEARNING_TRIP_WAS_CANCELLED = "LEARNING_TRIP_WAS_CANCELLED";
        public const string MUST_SELECT_OWNER_COMPANY_DESCRIPTION = "MUST_SELECT_OWNER_COMPANY_DESCRIPTION";
        public const string MUST_SELECT_OWNER_COMPANY_TITLE = "MUST_SELECT_OWNER_COMPANY_TITLE";
        /// <summary>
        /// LanguageKeys also has OK with the same value, so both classes name one text.
        /// </summary>
        public const string OK = "OK";
        public const string WAIT_FOR_IPS_TEMPERATURE_TO_STABILIZE = "WAIT_FOR_IPS_TEMPERATURE_TO_STABILIZE";
    }
}
