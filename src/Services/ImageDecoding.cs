using System.IO;
using System.Windows.Media.Imaging;

namespace GalteTix.Services;

/// <summary>
/// Decodes the first frame of an image file or buffer. Callers run this on a worker thread, so
/// every bitmap is fully loaded and frozen before it is handed to the UI thread.
/// </summary>
public static class ImageDecoding
{
    public static BitmapSource DecodeFirstFrame(string path, int decodePixelWidth = 0)
    {
        using var stream = File.OpenRead(path);
        return Decode(stream, decodePixelWidth);
    }

    public static BitmapSource DecodeFirstFrameFromBytes(byte[] bytes, int decodePixelWidth)
    {
        using var stream = new MemoryStream(bytes);
        return Decode(stream, decodePixelWidth);
    }

    public static bool IsGif(string path) =>
        string.Equals(Path.GetExtension(path), ".gif", StringComparison.OrdinalIgnoreCase);

    private static BitmapSource Decode(Stream stream, int decodePixelWidth)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads everything now, so the stream can be closed and no file stays locked.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        // Zero keeps the image's own width; a thumbnail width saves memory for large files.
        image.DecodePixelWidth = decodePixelWidth;
        image.EndInit();
        image.Freeze();
        return image;
    }
}
