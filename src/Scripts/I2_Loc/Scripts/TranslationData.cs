/*
 * Byte-sized flags marking a translation as normal or automatically translated.
 */
namespace I2.Loc
{
	public enum TranslationFlag:byte
    {
		Normal        =1,
		AutoTranslated=2
    }
}
