// Stand-in for the native web-link ActiveX control, which cannot be had here: a small web server on
// System.Net.HttpListener, and Attach, which connects it to an AxHost as COM does on Windows.
namespace GaldaRo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public class WebLink : _DWebLink
    {
        private readonly List<_DWebLinkEvents> sinks = new List<_DWebLinkEvents>();
        private HttpListener listener;
        private HttpListenerResponse response;
        private MemoryStream body;

        public string LocalIp { get; set; }

        public int MapPort { get; set; }

        /// <summary>
        /// Does what COM does on Windows and Mono does not: puts the control where AxHost.GetOcx finds it,
        /// lets the host attach its interfaces, and connects the event sink.
        /// </summary>
        public static WebLink Attach(AxHost host, _DWebLinkEvents sink)
        {
            WebLink control = new WebLink();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(AxHost).GetField("instance", flags).SetValue(host, control);
            typeof(AxHost).GetMethod("AttachInterfaces", flags).Invoke(host, null);
            control.sinks.Add(sink);
            return control;
        }

        public bool Start()
        {
            HttpListener listener = new HttpListener();
            try
            {
                listener.Prefixes.Add("http://" + this.LocalIp + ":" + this.MapPort + "/");
                listener.Start();
            }
            catch (Exception)
            {
                listener.Close();
                return false;
            }
            this.listener = listener;
            new Thread(() => this.Serve(listener)) { IsBackground = true }.Start();
            return true;
        }

        public void Stop()
        {
            if (this.listener != null)
            {
                this.listener.Close();
                this.listener = null;
            }
        }

        public bool WriteResponseHeader(string header)
        {
            int colon = header.IndexOf(':');
            if (this.response == null || colon < 0)
            {
                return false;
            }
            this.response.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
            return true;
        }

        public bool WriteString(string text)
        {
            return this.Write(Encoding.UTF8.GetBytes(text));
        }

        public bool WriteFile(string filename)
        {
            try
            {
                return this.Write(File.ReadAllBytes(filename));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// GDI+ writes baseline JPEG only, so progressive is accepted and ignored.
        /// </summary>
        public bool BMP2JPEG(string filename, object quality, object progressive)
        {
            MemoryStream jpeg = new MemoryStream();
            try
            {
                using (Bitmap bitmap = new Bitmap(filename))
                {
                    if (quality is Missing)
                    {
                        bitmap.Save(jpeg, ImageFormat.Jpeg);
                    }
                    else
                    {
                        ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                        EncoderParameters parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Convert.ToInt64(quality));
                        bitmap.Save(jpeg, codec, parameters);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return this.Write(jpeg.ToArray());
        }

        /// <summary>
        /// The licence check stays in force: this stand-in knows no valid code, so GIF output stays locked.
        /// </summary>
        public void EnableGIF(string licenseCode)
        {
        }

        public bool BMP2GIF(string filename, bool interleaved)
        {
            return false;
        }

        public void AboutBox()
        {
            MessageBox.Show("GaldaRo.WebLink: the stand-in for the native web-link control.", "About WebLink");
        }

        private bool Write(byte[] bytes)
        {
            if (this.body == null)
            {
                return false;
            }
            this.body.Write(bytes, 0, bytes.Length);
            return true;
        }

        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                NameValueCollection query = context.Request.QueryString;
                string[] arguments = new string[query.Count];
                string[] values = new string[query.Count];
                for (int i = 0; i < query.Count; i++)
                {
                    arguments[i] = query.GetKey(i);
                    values[i] = query[i];
                }
                this.response = context.Response;
                this.body = new MemoryStream();
                foreach (_DWebLinkEvents sink in this.sinks)
                {
                    sink.Request(arguments, values);
                }
                this.response.Close(this.body.ToArray(), false);
                this.response = null;
                this.body = null;
            }
        }
    }
}
