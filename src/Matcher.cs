/*
 * Compares the photo shown in one UITexture against five model images loaded from Resources, using
 * ORB keypoints and a two-nearest-neighbour ratio test. It then shows the model with the most
 * surviving matches in the result UITexture, or clears that texture when no model has any.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.Features2dModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using System.Collections.Generic;
using UnityEngine;


public class Matcher : MonoBehaviour
{
 
    public UITexture fotoUITexture;
    public UITexture resultadoUITexture;
    /// <summary>
    /// Holds the texture made by the previous Match call, so it can be destroyed before a new one
    /// replaces it.
    /// </summary>
    private Texture2D resultTexture;

    public void Match()
    {
        Mat foto = new Mat(fotoUITexture.mainTexture.height, fotoUITexture.mainTexture.width, CvType.CV_8UC3);
        // The photo texture must be a Texture2D; it is converted to a three-channel Mat and
        // flipped around the x axis (flip code 0).
        Utils.texture2DToMat((Texture2D)fotoUITexture.mainTexture, foto, true, 0);

        List< Mat> modelos = new List<Mat>();
        //Abuelo
        Texture2D modelo = Resources.Load("Models/abuelo") as Texture2D;
        // Each model becomes a Mat the size of its texture; a missing resource leaves modelo null,
        // and reading its height then throws.
        Mat modelomat = new Mat(modelo.height, modelo.width, CvType.CV_8UC3);
        Utils.texture2DToMat(modelo, modelomat, true, 0);
        modelos.Add(modelomat);

        //Acabar
        modelo = Resources.Load("Models/acabar") as Texture2D;
        modelomat = new Mat(modelo.height, modelo.width, CvType.CV_8UC3);
        Utils.texture2DToMat(modelo, modelomat, true, 0);
        modelos.Add(modelomat);

        //Aburrido
        modelo = Resources.Load("Models/aburrido") as Texture2D;
        modelomat = new Mat(modelo.height, modelo.width, CvType.CV_8UC3);
        Utils.texture2DToMat(modelo, modelomat, true, 0);
        modelos.Add(modelomat);

        //Abuso 1
        modelo = Resources.Load("Models/abuso_1") as Texture2D;
        modelomat = new Mat(modelo.height, modelo.width, CvType.CV_8UC3);
        Utils.texture2DToMat(modelo, modelomat, true, 0);
        modelos.Add(modelomat);

        //Abuso 2
        modelo = Resources.Load("Models/abuso_2") as Texture2D;
        modelomat = new Mat(modelo.height, modelo.width, CvType.CV_8UC3);
        Utils.texture2DToMat(modelo, modelomat, true, 0);
        modelos.Add(modelomat);


        //Crear los dectectores de puntos
        ORB orb = ORB.create();
        //Crear los detectores de carasteristicas
        ORB orbFeatures = ORB.create();

        //Obtenemos los key points de la muestra
        MatOfKeyPoint puntosFoto= new MatOfKeyPoint();
        //Obtenemos las caracteristicas de la foto
        Mat foto_features = new Mat();

        // Descriptors are computed only for the keypoints found in this step.
        orb.detect(foto, puntosFoto);
        orbFeatures.compute(foto, puntosFoto, foto_features);

        //Foto para almacenar el match con mas puntos
        MatOfKeyPoint puntosFotoTMP;
        Mat features;
        // Starting at zero means a model must have at least one good match to be chosen; with the
        // strict comparison below, the earlier model wins a tie.
        int bestMatchCount = 0;
        Mat bestMatch = new Mat();
        foreach (var fotoOrigen in modelos)
        {
            puntosFotoTMP = new MatOfKeyPoint();
            features = new Mat();

            orb.detect(fotoOrigen, puntosFotoTMP);
            orbFeatures.compute(fotoOrigen, puntosFotoTMP, features);

            Debug.Log(features.ToString());

            int matcherType = 5;
            // A new matcher is created for each model.
            DescriptorMatcher matcher = DescriptorMatcher.create(matcherType);
            List<MatOfDMatch> matches = new List<MatOfDMatch>();
            // Each photo descriptor is the query, and its two nearest model descriptors are
            // returned.
            matcher.knnMatch(foto_features, features, matches, 2);
            //Filtrar las opciones
            List<MatOfDMatch> goodMatches = new List<MatOfDMatch>();
            foreach (var m in matches)
            {
                DMatch[] array = m.toArray();
                // Entries with fewer than two neighbours cannot take the ratio test and are
                // dropped.
                if (array.Length >= 2)
                {
                    // Ratio test: with distances 30 and 50, 30 < 37.5, so the match is kept; with
                    // 40 and 50 it is dropped as ambiguous.
                    if (array[0].distance < 0.75f * array[1].distance)
                    {
                        goodMatches.Add(m);
                    }
                }
            }

            int goodMatchCount = goodMatches.Count;
            if (goodMatchCount > bestMatchCount)
            {
                bestMatchCount = goodMatchCount;
                // Keeps a reference to the model's own Mat, which is the one converted for
                // display.
                bestMatch = fotoOrigen;
            }
        }

        if (resultTexture != null)
            Destroy(resultTexture);
        // With no model chosen there is nothing to show.
        if (bestMatchCount == 0)
        {
            resultadoUITexture.mainTexture = null;
            return;
        }

        // The texture takes the model's size, and the conversion flips the rows back into Unity's
        // orientation.
        resultTexture = new Texture2D(bestMatch.cols(), bestMatch.rows(), TextureFormat.RGBA32, false);
        Utils.matToTexture2D(bestMatch, resultTexture, true, 0, false, false, false);
        resultadoUITexture.mainTexture = resultTexture;
    }
}
