/*
 * Power-of-two language data flags, so several can be combined in one value.
 */
namespace I2.Loc
{
    public enum eLanguageDataFlags
    {
        DISABLED		= 1,
        KEEP_LOADED		= 2,
        NOT_LOADED        = 4
    };
}
