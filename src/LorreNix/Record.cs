/*
 * Pairs a value with the float time at which it was taken.
 */
namespace LorreNix.PlatformPackage
{
	public struct Record<T>
	{
		public float Time;
		public T Value;
	}
}
