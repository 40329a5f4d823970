// Stand-in for I2 Localization (I2.Loc): the current language only.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>
        /// Setting it here only stores the name; in I2 it also re-localizes the loaded texts.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "English";
    }

    public class LanguageSourceData { }
}
