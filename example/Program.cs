namespace Example
{
    using System;
    using System.Net;
    using System.Text;
    using AxGaldaRo;
    using GaldaRo;

    public static class Program
    {
        public static void Main(string[] args)
        {
            AxWebLink link = new AxWebLink();
            // Attach has to come before any other use of link, because the wrapper's members throw
            // InvalidActiveXStateException until then. After it, link.Request fires for each
            // incoming request.
            WebLink.Attach(link, new AxWebLinkEventMulticaster(link));
            link.LocalIp = args.Length > 0 ? args[0] : "127.0.0.1";
            link.MapPort = args.Length > 1 ? int.Parse(args[1]) : 8080;
            // e.arguments and e.values are parallel arrays, so values[i] belongs to arguments[i].
            // A query ?a=1&b=2 gives {"a","b"} and {"1","2"}.
            link.Request += (sender, e) => Program.Answer(link, (string[])e.arguments, (string[])e.values);
            // Start's result is only printed. If the port is taken, this prints False and the
            // program still waits for Enter.
            Console.WriteLine("Started on " + link.LocalIp + ":" + link.MapPort + ": " + link.Start() + ". Press Enter to stop.");
            Console.ReadLine();
            link.Stop();
        }

        private static void Answer(AxWebLink link, string[] arguments, string[] values)
        {
            // IndexOf finds the first matching key. Image is tested before file, so
            // ?file=x&image=y sends the JPEG.
            int image = Array.IndexOf(arguments, "image");
            int file = Array.IndexOf(arguments, "file");
            if (image >= 0)
            {
                link.WriteResponseHeader("Content-Type: image/jpeg");
                link.BMP2JPEG(values[image]);
            }
            else if (file >= 0)
            {
                link.WriteFile(values[file]);
            }
            else
            {
                StringBuilder page = new StringBuilder("<html><body><ul>");
                for (int i = 0; i < arguments.Length; i++)
                {
                    // HtmlEncode covers both key and value, so ?x=<b> appears as the text x=<b>
                    // and is not read as a tag.
                    page.Append("<li>" + WebUtility.HtmlEncode(arguments[i] + "=" + values[i]) + "</li>");
                }
                // The header is written before the body, as in the other two branches.
                link.WriteResponseHeader("Content-Type: text/html; charset=utf-8");
                link.WriteString(page.Append("</ul></body></html>").ToString());
            }
        }
    }
}
