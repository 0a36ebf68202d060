/*
 * Checks that comment numbers convert both ways between the zero-padded database form and the
 * short form shown to the user, including ranges.
 */
using Xunit;

namespace Koran.Tests
{
	public class CommentsTests
	{
		[Fact]
		public void CidsRoundTripBetweenDatabaseAndUI()
		{
			foreach (string cid in new[] { "0001", "0002a", "0012", "0123b", "1234" })
				Assert.Equal(cid, Comments.FormatDBCid(Comments.FormatUICid(cid)));
			Assert.Equal("2a", Comments.FormatUICid("0002a"));
			Assert.Equal("10", Comments.FormatUICid("0010"));
			Assert.Equal("2-2a", Comments.FormatUICid("0002-0002a"));
		}
	}
}
