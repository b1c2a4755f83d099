/*
 * On start, converts baseTexture to grayscale, smooths it with a 5x5 Gaussian blur, and shows the
 * result on targetRawImage.
 */
using UnityEngine;
using OpenCVForUnity.UnityUtils;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.Features2dModule;

public class Scanner : MonoBehaviour
{
    public Texture2D baseTexture;

    public UITexture sourceRawImage;
    public UITexture targetRawImage;

    void Start()
    {
        Mat mat = new Mat(baseTexture.height, baseTexture.width, CvType.CV_8UC3);
        Mat resultMat = new Mat();
        Utils.texture2DToMat(baseTexture, mat, true, 0);

        // Working on a copy leaves the converted source Mat unchanged.
        mat.copyTo(resultMat);

        Imgproc.cvtColor(resultMat, resultMat, Imgproc.COLOR_RGB2GRAY);
        // A sigma of 0 lets OpenCV derive the blur strength from the 5x5 kernel size.
        Imgproc.GaussianBlur(resultMat, resultMat, new Size(5, 5), 0);

        //Mostrar
        Texture2D target = new Texture2D(resultMat.width(), resultMat.height(), TextureFormat.RGB24, false);
        // The single-channel result is written into an RGB24 texture of the same size.
        Utils.matToTexture2D(resultMat, target, true, 0, false, false, false);
        targetRawImage.mainTexture = target;
    }

    void Update()
    {

    }
}
