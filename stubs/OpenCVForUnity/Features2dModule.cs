// Stand-in for OpenCV for Unity's OpenCVForUnity.Features2dModule (ORB, DescriptorMatcher): the
// detection, description and matching are done by OpenCvSharp.
using System.Collections.Generic;
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.Features2dModule
{
    public class Feature2D
    {
        private readonly OpenCvSharp.Feature2D _feature2D;

        internal Feature2D(OpenCvSharp.Feature2D feature2D)
        {
            _feature2D = feature2D;
        }

        public void detect(Mat image, MatOfKeyPoint keypoints)
        {
            keypoints._keyPoints = _feature2D.Detect(image._mat);
        }

        /// <summary>Key points for which no descriptor can be computed are removed, as in OpenCV.</summary>
        public void compute(Mat image, MatOfKeyPoint keypoints, Mat descriptors)
        {
            OpenCvSharp.KeyPoint[] keyPoints = keypoints._keyPoints;
            _feature2D.Compute(image._mat, ref keyPoints, descriptors._mat);
            keypoints._keyPoints = keyPoints;
        }
    }

    public class ORB : Feature2D
    {
        private ORB() : base(OpenCvSharp.ORB.Create())
        {
        }

        public static ORB create()
        {
            return new ORB();
        }
    }

    public class DescriptorMatcher
    {
        // OpenCV's matcher types 1..6, by name.
        private static readonly string[] _names = { null, "FlannBased", "BruteForce", "BruteForce-L1", "BruteForce-Hamming", "BruteForce-Hamming(2)", "BruteForce-SL2" };

        private readonly OpenCvSharp.DescriptorMatcher _matcher;

        private DescriptorMatcher(OpenCvSharp.DescriptorMatcher matcher)
        {
            _matcher = matcher;
        }

        public static DescriptorMatcher create(int matcherType)
        {
            return new DescriptorMatcher(OpenCvSharp.DescriptorMatcher.Create(_names[matcherType]));
        }

        /// <summary>Replaces the list's contents with the k best matches of each query descriptor.</summary>
        public void knnMatch(Mat queryDescriptors, Mat trainDescriptors, List<MatOfDMatch> matches, int k)
        {
            matches.Clear();
            if (queryDescriptors._mat.Empty() || trainDescriptors._mat.Empty())
                return;
            foreach (OpenCvSharp.DMatch[] row in _matcher.KnnMatch(queryDescriptors._mat, trainDescriptors._mat, k))
            {
                MatOfDMatch m = new MatOfDMatch();
                m._matches = new DMatch[row.Length];
                for (int i = 0; i < row.Length; i++)
                    m._matches[i] = new DMatch { distance = row[i].Distance };
                matches.Add(m);
            }
        }
    }
}
