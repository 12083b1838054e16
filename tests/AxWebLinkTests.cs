/*
 * Tests the AxWebLink wrapper over real HTTP on loopback. Attached gives each test a control bound
 * to a free port. The test then starts the link, registers a Request handler that writes the
 * reply, fetches it with WebClient through Get, and stops the link. Values the handler sets are
 * captured in locals and asserted after Get returns, because the reply only comes back once the
 * handler has finished.
 */
namespace AxGaldaRo.Tests
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Windows.Forms;
    using GaldaRo;
    using Xunit;

    public class AxWebLinkTests
    {
        [Fact]
        public void MembersThrowUntilTheNativeControlIsAttached()
        {
            AxWebLink link = new AxWebLink();
            // The list covers the property getter and setter and both forms of BMP2JPEG, with and
            // without the optional arguments.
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
                // Each member runs in its own Assert.Throws, so the first throw cannot hide the
                // rest.
                Assert.Throws<AxHost.InvalidActiveXStateException>(member);
            }
        }

        [Fact]
        public void StartListensOnLocalIpAndMapPortUntilStop()
        {
            AxWebLink link = AxWebLinkTests.Attached();
            link.Request += (sender, e) => link.WriteString("up");
            Assert.True(link.Start());
            Assert.Equal("up", Encoding.UTF8.GetString(AxWebLinkTests.Get(link, "", new WebClient())));
            link.Stop();
            // After Stop nothing listens on the port, so WebClient fails with WebException.
            Assert.Throws<WebException>(() => AxWebLinkTests.Get(link, "", new WebClient()));
            // Starting again on the same port shows that Stop leaves the link usable.
            Assert.True(link.Start());
            Assert.Equal("up", Encoding.UTF8.GetString(AxWebLinkTests.Get(link, "", new WebClient())));
            link.Stop();
        }

        [Fact]
        public void StartReturnsFalseWhenThePortIsTaken()
        {
            AxWebLink link = AxWebLinkTests.Attached();
            // This holds MapPort on loopback, so Start is expected to report false rather than
            // throw.
            TcpListener taken = new TcpListener(IPAddress.Loopback, link.MapPort);
            taken.Start();
            Assert.False(link.Start());
            taken.Stop();
        }

        [Fact]
        public void RequestCarriesTheWrapperAndTheQueryFields()
        {
            AxWebLink link = AxWebLinkTests.Attached();
            object requestSender = null;
            _DWebLinkEvents_RequestEvent request = null;
            link.Request += (sender, e) =>
            {
                requestSender = sender;
                request = e;
            };
            link.Start();
            AxWebLinkTests.Get(link, "?a=1&b=2", new WebClient());
            link.Stop();
            // The sender is the wrapper itself, not the control behind it.
            Assert.Same(link, requestSender);
            // The fields arrive in query order: a before b, and 1 before 2.
            Assert.Equal(new[] { "a", "b" }, request.arguments);
            Assert.Equal(new[] { "1", "2" }, request.values);
        }

        [Fact]
        public void WritesMakeTheReplyAndAMissingFileGivesFalse()
        {
            string file = Path.GetTempFileName();
            // "string" followed by this text gives "string and file". That exact reply proves
            // writes append in call order and that the failing WriteFile adds nothing.
            File.WriteAllText(file, " and file");
            AxWebLink link = AxWebLinkTests.Attached();
            bool missingFile = true;
            link.Request += (sender, e) =>
            {
                link.WriteResponseHeader("Content-Type: text/plain");
                link.WriteString("string");
                link.WriteFile(file);
                missingFile = link.WriteFile(file + ".missing");
            };
            link.Start();
            WebClient client = new WebClient();
            Assert.Equal("string and file", Encoding.UTF8.GetString(AxWebLinkTests.Get(link, "", client)));
            link.Stop();
            // The header set through WriteResponseHeader reaches the client.
            Assert.Equal("text/plain", client.ResponseHeaders["Content-Type"]);
            Assert.False(missingFile);
        }

        [Fact]
        public void BMP2JPEGSendsTheBitmapAsJpegAndAMissingFileGivesFalse()
        {
            string bmp = AxWebLinkTests.Bitmap();
            AxWebLink link = AxWebLinkTests.Attached();
            bool missingFile = true;
            link.Request += (sender, e) =>
            {
                // The query's only field picks the overload: "default" calls BMP2JPEG without
                // quality, and any other value calls it with quality 50.
                if (((string[])e.values)[0] == "default")
                {
                    link.BMP2JPEG(bmp);
                }
                else
                {
                    link.BMP2JPEG(bmp, 50, false);
                }
                // The failing call must leave the reply a decodable JPEG, which Image.FromStream
                // below checks.
                missingFile = link.BMP2JPEG(bmp + ".missing");
            };
            link.Start();
            foreach (string query in new[] { "?quality=default", "?quality=50" })
            {
                using (Image image = Image.FromStream(new MemoryStream(AxWebLinkTests.Get(link, query, new WebClient()))))
                {
                    Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                    // A width of 8 matches the 8×8 bitmap made by Bitmap(), so the reply is that
                    // image converted.
                    Assert.Equal(8, image.Width);
                }
            }
            link.Stop();
            Assert.False(missingFile);
        }

        [Fact]
        public void BMP2GIFStaysLockedAfterEnableGIF()
        {
            string bmp = AxWebLinkTests.Bitmap();
            AxWebLink link = AxWebLinkTests.Attached();
            bool gif = true;
            link.Request += (sender, e) =>
            {
                // The licence code is arbitrary; BMP2GIF is still expected to return false
                // afterwards.
                link.EnableGIF("a licence code");
                gif = link.BMP2GIF(bmp, false);
            };
            link.Start();
            AxWebLinkTests.Get(link, "", new WebClient());
            link.Stop();
            Assert.False(gif);
        }

        [Fact]
        public void ShowAboutBoxReachesAboutBox()
        {
            AxWebLink link = new AxWebLink();
            Exception e = Assert.Throws<AxHost.InvalidActiveXStateException>(() => link.ShowAboutBox());
            // e.ToString includes the stack trace, so this passes when the failing call went
            // through AboutBox.
            Assert.Contains("AboutBox", e.ToString());
        }

        private static AxWebLink Attached()
        {
            AxWebLink link = new AxWebLink();
            // Attach comes before LocalIp and MapPort are set, because the wrapper throws on any
            // member until then.
            WebLink.Attach(link, new AxWebLinkEventMulticaster(link));
            // Port 0 lets the system choose a free port. It is read from LocalEndpoint and
            // released so that the link can bind to it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            link.LocalIp = "127.0.0.1";
            link.MapPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return link;
        }

        private static byte[] Get(AxWebLink link, string query, WebClient client)
        {
            return client.DownloadData("http://127.0.0.1:" + link.MapPort + "/" + query);
        }

        private static string Bitmap()
        {
            string file = Path.GetTempFileName();
            // This writes an 8×8 BMP over the empty temp file, for the JPEG and GIF tests to read.
            using (Bitmap bitmap = new Bitmap(8, 8))
            {
                bitmap.Save(file, ImageFormat.Bmp);
            }
            return file;
        }
    }
}
