// Stand-in for the TextureScale helper script: rescales a texture's pixels in place with bilinear
// filtering (the same texture is then encoded by the callers).
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int width = tex.width;
        int height = tex.height;
        Color[] source = tex.GetPixels();
        Color[] result = new Color[newWidth * newHeight];

        for (int y = 0; y < newHeight; y++)
        {
            // Maps each new pixel's centre back onto the source and runs on one thread, unlike the
            // common TextureScale script, which steps by (height-1)/newHeight and splits rows
            // across threads.
            float sy = System.Math.Clamp((y + 0.5f) * height / newHeight - 0.5f, 0f, height - 1);
            int y0 = (int)sy;
            int y1 = System.Math.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sx = System.Math.Clamp((x + 0.5f) * width / newWidth - 0.5f, 0f, width - 1);
                int x0 = (int)sx;
                int x1 = System.Math.Min(x0 + 1, width - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], sx - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], sx - x0);
                result[y * newWidth + x] = Color.Lerp(bottom, top, sy - y0);
            }
        }

        tex.Resize(newWidth, newHeight);
        tex.SetPixels(result);
        tex.Apply();
    }
}
