/*
 * Six plural categories, from Zero through Plural.
 */
namespace I2.Loc
{
	public enum ePluralType
	{
		Zero,
		One,
		Two,
		Few,
		Many,
		Plural
	};
}
