using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace 流光游戏编辑器.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Parse() => Assert.Equal(3.5, EditorTools.number.parse("3.5"));
    }
}
