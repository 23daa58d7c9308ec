// Stand-in for ZXing's Unity build: a BarcodeWriter giving Unity Color32 pixels, over the ZXing.Net package's BarcodeWriter<T>.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }
    }

    /// <summary>Black modules on white, rows laid out bottom-up as Texture2D.SetPixels32 takes them.</summary>
    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) { return Render(matrix, format, content, null); }

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            Color32[] pixels = new Color32[matrix.Width * matrix.Height];
            Color32 black = new Color32(0, 0, 0, 255), white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    pixels[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? black : white;
            return pixels;
        }
    }
}
