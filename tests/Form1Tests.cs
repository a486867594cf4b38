using Mikumiku;
using Xunit;

namespace Mikumiku.Tests
{
    public class Form1Tests
    {
        [Fact]
        public void FileNameIsTheIdWithSwfForNmAndFlvForTheRest()
        {
            using (var form = new Form1())
            {
                Assert.Equal("sm9flv", form.getFileExtention("sm9"));
                Assert.Equal("nm5swf", form.getFileExtention("nm5"));
            }
        }
    }
}
