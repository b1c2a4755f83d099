// Stand-in for OpenCV for Unity's OpenCVForUnity.CoreModule (Mat, MatOfKeyPoint, MatOfDMatch, DMatch,
// CvType, Size): thin wrappers that hand the work on to OpenCvSharp.
using System;

namespace OpenCVForUnity.CoreModule
{
    public static class CvType
    {
        public const int CV_8UC3 = 16;
        public const int CV_8UC4 = 24;
    }

    public class Mat : IDisposable
    {
        internal OpenCvSharp.Mat _mat;

        public Mat()
        {
            _mat = new OpenCvSharp.Mat();
        }

        public Mat(int rows, int cols, int type)
        {
            _mat = new OpenCvSharp.Mat(rows, cols, new OpenCvSharp.MatType(type));
        }

        public int rows()
        {
            return _mat.Rows;
        }

        public int cols()
        {
            return _mat.Cols;
        }

        public int width()
        {
            return _mat.Cols;
        }

        public int height()
        {
            return _mat.Rows;
        }

        public void copyTo(Mat m)
        {
            _mat.CopyTo(m._mat);
        }

        public void Dispose()
        {
            _mat.Dispose();
        }

        public override string ToString()
        {
            return _mat.ToString();
        }
    }

    /// <summary>Key points found by a detector; kept as OpenCvSharp key points.</summary>
    public class MatOfKeyPoint : Mat
    {
        internal OpenCvSharp.KeyPoint[] _keyPoints = new OpenCvSharp.KeyPoint[0];
    }

    /// <summary>The k best matches of one query descriptor.</summary>
    public class MatOfDMatch : Mat
    {
        internal DMatch[] _matches = new DMatch[0];

        public DMatch[] toArray()
        {
            return (DMatch[])_matches.Clone();
        }
    }

    public class DMatch
    {
        public float distance;
    }

    public class Size
    {
        public double width;
        public double height;

        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
