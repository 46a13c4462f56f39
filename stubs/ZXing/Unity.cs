// Stand-in for ZXing's Unity binding (not the library's code): BarcodeReader and BarcodeWriter on
// Unity's Color32[] pixels, handing on to ZXing.Net's generic reader and writer. Pixel rows run
// bottom-up, as in a Unity texture.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric
    {
        public Result Decode(Color32[] rawColor32, int width, int height)
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = rawColor32[(height - 1 - y) * width + x];
                    int k = (y * width + x) * 4;
                    bytes[k] = c.r; bytes[k + 1] = c.g; bytes[k + 2] = c.b; bytes[k + 3] = c.a;
                }
            return Decode(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }

    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }

        class Color32Renderer : IBarcodeRenderer<Color32[]>
        {
            /// <summary>
            /// The colours are fixed to opaque black on opaque white here; ZXing's own Color32
            /// renderer takes its foreground and background as settable properties.
            /// </summary>
            static readonly Color32 dark = new Color32(0, 0, 0, 255), light = new Color32(255, 255, 255, 255);
            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);
            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                var pixels = new Color32[matrix.Width * matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        pixels[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? dark : light;
                return pixels;
            }
        }
    }
}
