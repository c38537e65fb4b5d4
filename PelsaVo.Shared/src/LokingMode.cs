/*
 * The kind of lock a ProtectedObjectOf<T> handle holds on its Protector<T>.
 */
namespace PelsaVo.Shared
{
	public enum LokingMode
	{
		Read,
		Write,
		UpgradeableRead
	}
}
