// Stand-in for the Unity PNG reader Pngcs.Unity (not served by any registry here): PNG.Read
// returns a Texture2D of the file's pixels, read with Hjg.Pngcs.
using Hjg.Pngcs;
using UnityEngine;

namespace Pngcs.Unity
{
    public static class PNG
    {
        public static Texture2D Read(string path)
        {
            PngReader reader = FileHelper.CreatePngReader(path);
            try
            {
                ImageInfo info = reader.ImgInfo;
                var texture = new Texture2D(info.Cols, info.Rows);
                var pixels = new Color32[info.Cols * info.Rows];
                int max = (1 << info.BitDepth) - 1;
                for (int row = 0; row < info.Rows; row++)
                {
                    int[] line = reader.ReadRowInt(row).Scanline;
                    for (int col = 0; col < info.Cols; col++)
                    {
                        int at = col * info.Channels;
                        int Channel(int c) => line[at + c] * 255 / max;
                        int gray = info.Greyscale ? Channel(0) : 0;
                        var color = info.Greyscale
                            ? new Color32((byte)gray, (byte)gray, (byte)gray, (byte)(info.Alpha ? Channel(1) : 255))
                            : new Color32((byte)Channel(0), (byte)Channel(1), (byte)Channel(2), (byte)(info.Alpha ? Channel(3) : 255));
                        // Unity's textures start at the bottom row.
                        pixels[(info.Rows - 1 - row) * info.Cols + col] = color;
                    }
                }
                texture.SetPixels32(pixels);
                return texture;
            }
            finally
            {
                reader.End();
            }
        }
    }
}
