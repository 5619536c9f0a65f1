/*
 * Checks how TemplateParser fills tokens and handles extensions, without touching disk.
 */
using System;
using Xunit;

namespace MassFileRenamer.Tests
{
    public class TemplateParserTests
    {
        [Fact]
        public void ParseTemplate_FillsOperationDateAndKeepsExtensionOnce()
        {
            // The fixed time gives {дата} 2024-03-05 and {время} 14-07-09.
            var parser = new TemplateParser(new DateTime(2024, 3, 5, 14, 7, 9));

            Assert.Equal("2024-03-05_14-07-09.png", parser.ParseTemplate("{дата}_{время}", "a.png", 1, 1));
            Assert.Equal("my.file.txt", parser.ParseTemplate("{оригинальное_имя}", "my.file.txt", 1, 1));
            Assert.Equal("b.jpeg", parser.ParseTemplate("{оригинальное_имя}.jpeg", "b.png", 1, 1));
            // The parser itself leaves {дата_создания} empty.
            Assert.Equal("_b.png", parser.ParseTemplate("{дата_создания}_{оригинальное_имя}", "b.png", 1, 1));
            // An empty template keeps the original name.
            Assert.Equal("b.png", parser.ParseTemplate("", "b.png", 1, 1));
        }
    }
}
