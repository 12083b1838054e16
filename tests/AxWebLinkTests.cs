namespace AxGaldaRo.Tests
{
    using System;
    using System.Windows.Forms;
    using Xunit;

    public class AxWebLinkTests
    {
        [Fact]
        public void MembersThrowUntilTheNativeControlIsAttached()
        {
            AxWebLink link = new AxWebLink();
            Action[] members =
            {
                () => link.LocalIp = "127.0.0.1",
                () => link.MapPort.ToString(),
                () => link.Start(),
                () => link.Stop(),
                () => link.WriteResponseHeader("Content-Type: text/plain"),
                () => link.WriteString("text"),
                () => link.WriteFile("file"),
                () => link.BMP2JPEG("image.bmp"),
                () => link.BMP2JPEG("image.bmp", 50, false),
                () => link.EnableGIF("code"),
                () => link.BMP2GIF("image.bmp", false),
                () => link.AboutBox(),
            };
            foreach (Action member in members)
            {
                Assert.Throws<AxHost.InvalidActiveXStateException>(member);
            }
        }
    }
}
