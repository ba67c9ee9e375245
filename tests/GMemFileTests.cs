/*
 * Checks that two GMemFile views on one name share their strings, and what a GMemFile with no view
 * returns.
 */
using MileDex.Lib;
using Xunit;

namespace Tests
{
    public class GMemFileTests
    {
        [Fact]
        public void StringWrittenInOneViewReadsInAnother()
        {
            var writer = new GMemFile("tests.strings");
            Assert.True(writer.CreateNew());
            // A second CreateNew on a name that already exists returns false.
            Assert.False(new GMemFile("tests.strings").CreateNew());
            var reader = new GMemFile("tests.strings");
            Assert.True(reader.OpenExisting());
            Assert.Equal(5, writer.WriteString(0, "hello"));
            Assert.Equal("hello", reader.ReadString(0));
            writer.WriteString(0, "caf\u00e9");
            // WriteString returned 5 for "hello", and characters it can't store read back as '?'.
            Assert.Equal("caf?", reader.ReadString(0));
            writer.WriteString(0, "");
            // An empty string reads back as empty; null only comes when there is no view.
            Assert.Equal(string.Empty, reader.ReadString(0));
            writer.Release();
        }

        [Fact]
        public void WithoutViewWriteGivesZeroAndReadNull()
        {
            var none = new GMemFile("tests.none");
            Assert.False(none.OpenExisting());
            Assert.Equal(0, none.WriteString(0, "a"));
            Assert.Null(none.ReadString(0));
        }
    }
}
