using Xunit;

namespace ESB.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void XsltExtensionObjectJoinsNames()
        {
            Assert.Equal("function=John_Smith", new XsltExtensionObject().Name("John", "Smith"));
        }
    }
}
