// Stand-in for OpenCV for Unity's OpenCVForUnity.UnityUtils.Utils: copies pixels between the engine's
// textures and Mats, with OpenCvSharp doing the flips and colour conversions. Unity's pixel arrays run
// bottom row first, OpenCV's top row first: the rows are copied as they are and, when flip is set,
// flipped with flipCode (0 = upside down, which makes the Mat upright; > 0 mirrored; < 0 both), as
// OpenCV for Unity does. Mats hold 8-bit gray, RGB or RGBA pixels and must be the texture's size.
using System;
using System.Runtime.InteropServices;
using OpenCVForUnity.CoreModule;
using OpenCvSharp;
using UnityEngine;
using Mat = OpenCVForUnity.CoreModule.Mat;

namespace OpenCVForUnity.UnityUtils
{
    public static class Utils
    {
        public static void texture2DToMat(Texture2D texture2D, Mat mat, bool flip = true, int flipCode = 0)
        {
            PixelsToMat(texture2D.GetPixels32(), texture2D.width, texture2D.height, mat, flip, flipCode);
        }

        /// <summary>The current camera frame is read into bufferColors and from there into the Mat.</summary>
        public static void webCamTextureToMat(WebCamTexture webCamTexture, Mat mat, Color32[] bufferColors, bool flip = true, int flipCode = 0)
        {
            Color32[] pixels = webCamTexture.GetPixels32(bufferColors);
            PixelsToMat(pixels, webCamTexture.width, webCamTexture.height, mat, flip, flipCode);
        }

        public static void matToTexture2D(Mat mat, Texture2D texture2D, Color32[] pixels, bool flip = true, int flipCode = 0, bool flipAfter = false, bool updateMipmaps = false, bool makeNoLongerReadable = false)
        {
            Color32[] colors = MatToPixels(mat, texture2D.width, texture2D.height, flip, flipCode);
            if (pixels != null && pixels.Length == colors.Length)
            {
                Array.Copy(colors, pixels, colors.Length);
                colors = pixels;
            }
            texture2D.SetPixels32(colors);
            texture2D.Apply();
        }

        /// <summary>The Mat itself is never flipped here, so flipAfter has nothing to undo.</summary>
        public static void matToTexture2D(Mat mat, Texture2D texture2D, bool flip = true, int flipCode = 0, bool flipAfter = false, bool updateMipmaps = false, bool makeNoLongerReadable = false)
        {
            matToTexture2D(mat, texture2D, null, flip, flipCode, flipAfter, updateMipmaps, makeNoLongerReadable);
        }

        private static void PixelsToMat(Color32[] pixels, int width, int height, Mat mat, bool flip, int flipCode)
        {
            if (mat.cols() != width || mat.rows() != height)
                throw new ArgumentException("The Mat object has to be of the same size");
            byte[] bytes = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                bytes[4 * i] = pixels[i].r;
                bytes[4 * i + 1] = pixels[i].g;
                bytes[4 * i + 2] = pixels[i].b;
                bytes[4 * i + 3] = pixels[i].a;
            }
            using (OpenCvSharp.Mat rgba = new OpenCvSharp.Mat(height, width, MatType.CV_8UC4))
            {
                if (bytes.Length > 0)
                    Marshal.Copy(bytes, 0, rgba.Data, bytes.Length);
                if (flip)
                    Cv2.Flip(rgba, rgba, (FlipMode)flipCode);
                switch ((int)mat._mat.Type())
                {
                    case CvType.CV_8UC4:
                        rgba.CopyTo(mat._mat);
                        break;
                    case CvType.CV_8UC3:
                        Cv2.CvtColor(rgba, mat._mat, ColorConversionCodes.RGBA2RGB);
                        break;
                    case 0: // CV_8UC1
                        Cv2.CvtColor(rgba, mat._mat, ColorConversionCodes.RGBA2GRAY);
                        break;
                    default:
                        throw new ArgumentException("The Mat has to be of type CV_8UC1, CV_8UC3 or CV_8UC4");
                }
            }
        }

        private static Color32[] MatToPixels(Mat mat, int width, int height, bool flip, int flipCode)
        {
            if (mat.cols() != width || mat.rows() != height)
                throw new ArgumentException("The Texture2D object has to be of the same size");
            Color32[] colors = new Color32[width * height];
            if (colors.Length == 0)
                return colors;
            using (OpenCvSharp.Mat rgba = new OpenCvSharp.Mat())
            {
                switch ((int)mat._mat.Type())
                {
                    case CvType.CV_8UC4:
                        mat._mat.CopyTo(rgba);
                        break;
                    case CvType.CV_8UC3:
                        Cv2.CvtColor(mat._mat, rgba, ColorConversionCodes.RGB2RGBA);
                        break;
                    case 0: // CV_8UC1
                        Cv2.CvtColor(mat._mat, rgba, ColorConversionCodes.GRAY2RGBA);
                        break;
                    default:
                        throw new ArgumentException("The Mat has to be of type CV_8UC1, CV_8UC3 or CV_8UC4");
                }
                if (flip)
                    Cv2.Flip(rgba, rgba, (FlipMode)flipCode);
                byte[] bytes = new byte[colors.Length * 4];
                Marshal.Copy(rgba.Data, bytes, 0, bytes.Length);
                for (int i = 0; i < colors.Length; i++)
                    colors[i] = new Color32(bytes[4 * i], bytes[4 * i + 1], bytes[4 * i + 2], bytes[4 * i + 3]);
            }
            return colors;
        }
    }
}
