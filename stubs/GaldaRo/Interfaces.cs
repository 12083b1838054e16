// Stand-in for the interop assembly made from the native web-link ActiveX control's type library,
// which cannot be had here: the two interfaces with the members that AxGaldaRo.AxWebLink calls.
namespace GaldaRo
{
    using System.Runtime.InteropServices;

    public interface _DWebLink
    {
        string LocalIp { get; set; }

        int MapPort { get; set; }

        void Stop();

        bool Start();

        bool WriteFile(string filename);

        bool WriteString(string text);

        bool BMP2GIF(string filename, bool interleaved);

        bool WriteResponseHeader(string header);

        bool BMP2JPEG(string filename, [Optional] object quality, [Optional] object progressive);

        void EnableGIF(string licenseCode);

        void AboutBox();
    }

    public interface _DWebLinkEvents
    {
        void Request(object arguments, object values);
    }
}
