using Xunit;

namespace Koran.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartOpensService()
		{
			frmMain main = Program.FirstStart();
			Assert.True(main.Ready);
			Assert.Equal("Священный Коран и Хадисы Пророка", main.Text);
			Assert.NotNull(main.Element("divService"));
		}
	}
}
