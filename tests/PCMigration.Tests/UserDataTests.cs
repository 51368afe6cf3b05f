/*
 * Checks the icon resource name UserData builds.
 */
namespace PCMigration.Tests
{
    using System;
    using PCMigration.Model;
    using Xunit;

    public class UserDataTests
    {
        [Fact]
        public void GenerateSvgPathUsesTheLastPartOfTheId()
        {
            // "ids_user_Documents" yields "svg:documentsDrawingImage"; a second argument with no
            // underscore yields an empty string.
            Assert.Equal("svg:documentsDrawingImage", new UserData("Documents", "ids_user_Documents", Guid.Empty).GenerateSvgPath());
            Assert.Equal(string.Empty, new UserData("Documents", "Documents", Guid.Empty).GenerateSvgPath());
        }
    }
}
