/*
 * Checks the static text helpers of FlashMessgeHandler on sample flashing-tool output lines. A
 * percentage is taken only from lines carrying a partition counter, and userdata lines get a fixed
 * Chinese note inserted before their counter. The elapsed time is pulled from the bracketed finish
 * line.
 */
using ROMFlasher;
using Xunit;

namespace WperHelper.Tests
{
    public class FlashMessgeHandlerTests
    {
        [Fact]
        public void ProgressIsReadFromPartitionLinesOnly()
        {
            Assert.Equal(42.0, FlashMessgeHandler.getProgressNum("Sending 'data' (a) partition: [12/40] (42%)"));
            // Without the "partition: [n/m]" part, the same percentage is ignored and 0 comes
            // back.
            Assert.Equal(0.0, FlashMessgeHandler.getProgressNum("Sending 'data' (42%)"));
        }

        [Fact]
        public void ConvertMessageNotesUserdataLinesAndKeepsOtherMessages()
        {
            Assert.Equal("Sending 'userdata' 部分文件可能存在中文字符，该进度条为过时进度条，请耐心等待... (1/3)",
                FlashMessgeHandler.ConvertMessage("Sending 'userdata' (1/3)"));
            // Lines for other partitions and plain messages come back unchanged.
            Assert.Equal("Sending 'cache'", FlashMessgeHandler.ConvertMessage("Sending 'cache'"));
            Assert.Equal("Phone ready", FlashMessgeHandler.ConvertMessage("Phone ready"));
        }

        [Fact]
        public void FlashTimeIsReadFromTheFinishLine()
        {
            Assert.Equal("刷机完成，本次刷机耗时：12.5秒", FlashMessgeHandler.GetFlashTime("Finish cmd. Time Use [12.5s]"));
            // Any line that is not the finish line yields an empty string.
            Assert.Equal("", FlashMessgeHandler.GetFlashTime("Sending 'cache'"));
        }
    }
}
