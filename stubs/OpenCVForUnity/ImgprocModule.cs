// Stand-in for OpenCV for Unity's OpenCVForUnity.ImgprocModule.Imgproc: colour conversion and blur
// done by OpenCvSharp's Cv2.
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.ImgprocModule
{
    public class Imgproc
    {
        public const int COLOR_BGR2GRAY = 6;
        public const int COLOR_RGB2GRAY = 7;

        public static void cvtColor(Mat src, Mat dst, int code)
        {
            OpenCvSharp.Cv2.CvtColor(src._mat, dst._mat, (OpenCvSharp.ColorConversionCodes)code);
        }

        public static void GaussianBlur(Mat src, Mat dst, Size ksize, double sigmaX)
        {
            OpenCvSharp.Cv2.GaussianBlur(src._mat, dst._mat, new OpenCvSharp.Size(ksize.width, ksize.height), sigmaX);
        }
    }
}
