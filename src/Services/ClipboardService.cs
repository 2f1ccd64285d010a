using GalteTix.Models;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GalteTix.Services;

public sealed partial class ClipboardService : IClipboardService
{
    // Lowercase, leading dot - compared against Path.GetExtension lowered.
    private static readonly string[] ImportableExtensions = { ".jpg", ".jpeg", ".png", ".gif" };

    public async Task CopyLocalFileAsync(string filePath)
    {
        // Decoding runs off the UI thread; the same frame feeds both the bitmap and PNG sections.
        var frame = await Task.Run(() => ImageDecoding.DecodeFirstFrame(filePath));

        var data = new DataObject();

        // Files section: apps that accept a real file get the original
        // (full fidelity - animation included).
        data.SetFileDropList(new System.Collections.Specialized.StringCollection { filePath });

        // Bitmap section: a static image for consumers that ignore the other
        // formats. For GIFs this is the first frame only.
        data.SetImage(frame);

        // PNG section: preserves alpha and transparency for apps that ask for PNG.
        if (!ImageDecoding.IsGif(filePath))
        {
            // Not disposed here: the clipboard reads it when the data object is set and flushed below.
            var pngStream = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(frame));
            encoder.Save(pngStream);
            // Rewound so the clipboard reads the PNG from the start rather than from the end of
            // the stream.
            pngStream.Position = 0;
            data.SetData("PNG", pngStream);
        }

        // HTML Format section: the image inlined as a data URI inside a CF_HTML
        // envelope with byte offsets and fragment markers, for rich-text editors.
        var bytes = await File.ReadAllBytesAsync(filePath);
        // The whole file is base64-inlined, so the HTML section grows to about four thirds of the
        // file size.
        var imageHtml = $"<img src=\"data:{GetMimeType(filePath)};base64,{Convert.ToBase64String(bytes)}\">";
        data.SetData(DataFormats.Html, BuildCfHtml(imageHtml));

        await SetClipboardWithRetryAsync(data);
    }

    private static string GetMimeType(string filePath)
    {
        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            _ => "application/octet-stream"
        };
    }

    public ClipboardImportPayload? TryReadImage()
    {
        // Files first - a dragged/selected file carries a real filename. We accept
        // the list only if it holds at least one image, so dragging a text file
        // doesn't discard an image that's also on the clipboard.
        if (Clipboard.ContainsFileDropList())
        {
            var paths = Clipboard.GetFileDropList().Cast<string>()
                .Where(p => !string.IsNullOrWhiteSpace(p)
                            && ImportableExtensions.Contains(Path.GetExtension(p).ToLowerInvariant()))
                .ToList();
            // A list holding only non-image files falls through so other clipboard formats are
            // still tried.
            if (paths.Count > 0)
                return new ClipboardImportPayload { FilePaths = paths };
        }

        // Base64 data URI on the clipboard text (eg. copied off a web page).
        if (Clipboard.ContainsText(TextDataFormat.UnicodeText))
        {
            var match = DataUriRegex().Match(Clipboard.GetText(TextDataFormat.UnicodeText));
            if (match.Success)
            {
                try
                {
                    var data = Convert.FromBase64String(match.Groups["data"].Value);
                    // An unmatched subtype falls back to .png; the regex only admits gif, png, jpg
                    // and jpeg.
                    var extension = match.Groups["mime"].Value.ToLowerInvariant() switch
                    {
                        "gif" => ".gif",
                        "jpeg" or "jpg" => ".jpg",
                        _ => ".png"
                    };
                    return new ClipboardImportPayload { Data = data, Extension = extension };
                }
                catch (FormatException)
                {
                    // Malformed base64 - fall through to other clipboard formats.
                }
            }
        }

        // Raw PNG clipboard format - preferred over the bitmap format because
        // it preserves alpha/transparency from web browsers and image editors.
        if (Clipboard.ContainsData("PNG"))
        {
            var raw = Clipboard.GetData("PNG");
            // The PNG format may come back as a stream or a byte array depending on the source;
            // anything else or empty falls through to the bitmap.
            var bytes = raw switch
            {
                MemoryStream stream => stream.ToArray(),
                byte[] array => array,
                _ => null
            };
            if (bytes is { Length: > 0 })
                return new ClipboardImportPayload { Data = bytes, Extension = ".png" };
        }

        // Bitmap fallback.
        if (Clipboard.ContainsImage() && Clipboard.GetImage() is { } bitmap)
        {
            using var ms = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(ms);
            return new ClipboardImportPayload { Data = ms.ToArray(), Extension = ".png" };
        }

        return null;
    }

    /// <summary>
    /// IgnoreCase lets uppercase MIME subtypes match, which is why the subtype is lowercased
    /// afterwards.
    /// </summary>
    [GeneratedRegex(@"data:image/(?<mime>gif|png|jpe?g);base64,(?<data>[A-Za-z0-9+/=]+)", RegexOptions.IgnoreCase)]
    private static partial Regex DataUriRegex();

    // Windows clipboard ownership is contended - retry briefly.
    private static async Task SetClipboardWithRetryAsync(DataObject data)
    {
        // Up to five tries with 75 ms between them, about 300 ms of waiting at most; the fifth
        // failure is not caught and propagates.
        for (var attempt = 1; attempt <= 5; attempt++)
        {
            try
            {
                // true keeps the data on the clipboard after this process exits.
                Clipboard.SetDataObject(data, true);
                return;
            }
            catch (COMException) when (attempt < 5)
            {
                await Task.Delay(75);
            }
        }
    }

    /// <summary>
    /// Wraps an HTML fragment in the CF_HTML envelope Windows expects: a small
    /// header carrying byte offsets (exact UTF-8 byte counts) and
    /// StartFragment/EndFragment comments around the payload.
    /// </summary>
    private static string BuildCfHtml(string htmlFragment)
    {
        const string StartFragmentMarker = "<!--StartFragment-->";
        const string EndFragmentMarker = "<!--EndFragment-->";

        // 10-digit zero-padded offsets keep the header itself a fixed width, so these
        // measured byte positions stay valid once the real numbers are substituted.
        var tentativeHeader = FormatHeader(0, 0, 0, 0);
        // With D10 every offset is ten digits, so the header length is the same for zeros as for
        // real values.
        var headerLength = Encoding.UTF8.GetByteCount(tentativeHeader);

        var startHtml = headerLength;
        // Offsets are UTF-8 byte counts, not character counts; a non-ASCII character in the
        // fragment would shift them otherwise.
        var startFragment = startHtml + Encoding.UTF8.GetByteCount($"<html><body>{StartFragmentMarker}");
        var endFragment = startFragment + Encoding.UTF8.GetByteCount(htmlFragment);
        var endHtml = endFragment + Encoding.UTF8.GetByteCount($"{EndFragmentMarker}</body></html>");

        return FormatHeader(startHtml, endHtml, startFragment, endFragment)
               + $"<html><body>{StartFragmentMarker}{htmlFragment}{EndFragmentMarker}</body></html>";
    }

    private static string FormatHeader(int startHtml, int endHtml, int startFragment, int endFragment)
    {
        return $"Version:0.9\r\n"
               + $"StartHTML:{startHtml:D10}\r\n"
               + $"EndHTML:{endHtml:D10}\r\n"
               + $"StartFragment:{startFragment:D10}\r\n"
               + $"EndFragment:{endFragment:D10}\r\n";
    }
}
