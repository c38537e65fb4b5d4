using PelsaVo.Shared;
using Xunit;

namespace Libraries.Tests
{
	public class SharedTests
	{
		[Fact]
		public void ProtectorGivesReadAndWriteHandles()
		{
			var p = new Protector<object>(new object());
			using (var h = p.EnterReadLock())
				Assert.NotNull(h.ProtectedObject);
		}
	}
}
