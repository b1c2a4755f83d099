/*
 * Loads pictures into NGUI textures in two ways. One is from a URL, with a bundled default picture
 * as fallback. The other is from a user pick made through a desktop file browser or the native
 * picker. Picks arrive asynchronously: CreateImage opens the browser, and either its callback or
 * OnImagePicked sets _imagePath, _texture and _fileSelected, which the selection coroutines poll
 * every frame. A picked pictogram is scaled to 256x256, encoded as PNG and uploaded through the
 * NGUIForm on the same GameObject. A reward picture is scaled to 512x512 and handed to the current
 * view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
 	public class ImageDecoder : MonoBehaviour
 	{
 		#region Variables
 		/// <summary>
 		/// UITexture para el pictograma a pintar.
 		/// </summary>
 		[SerializeField]
 		private UITexture _imagen;

 		/// <summary>
 		/// Pictograma por defecto a mostrar cuando no hay url.
 		/// </summary>
 		[SerializeField]
 		private TextAsset imagenDefecto;

 		/// <summary>
 		/// Path actual de la imagen.
 		/// </summary>
 		private string _imagePath;

 		/// <summary>
 		/// Imagen seleccionada variable.
 		/// </summary>
 		private bool _fileSelected;

 		/// <summary>
 		/// Imagen cargada con url.
 		/// </summary>
 		private Texture2D _texture;
 		#endregion

 		#region Propiedades
 		public UITexture _Imagen
 		{
 			get
 			{
 				return _imagen;
 			}

 			set
 			{
 				_imagen = value;
 			}
 		}

 		public string ImagePath
 		{
 			get
 			{
 				return _imagePath;
 			}
 		}
 		#endregion

    #region Methods
    void OnEnable()
    {
      // The native picker is subscribed only while this component is enabled. _texture is cleared
      // so a pick from before is not reused.
      NativeToolkit.OnImagePicked += OnImagePicked;
      _texture = null;
    }

    void OnDisable()
    {
      NativeToolkit.OnImagePicked -= OnImagePicked;
    }

    public void RenderImage(string url, UITexture imagen = null)
    {
      // A null url does nothing at all. The string "NULL" instead shows the default picture.
      if (url != null)
      {
        StartCoroutine(RenderImageCoroutine(url, imagen));
      }
    }

    private IEnumerator RenderImageCoroutine(string url, UITexture imagen = null)
    {
      if (imagen != null)
      {
        // Both targets are blanked first, so the previous picture does not stay visible during the
        // download.
        imagen.mainTexture = null;
      }

      _imagen.mainTexture = null;
      // LoadImage and LoadImageIntoTexture replace the 4x4 size with the decoded image's size.
      Texture2D texture = new Texture2D(4, 4, TextureFormat.RGB24, false);

      if (url != "NULL")
      {
        using WWW www = new WWW(url);
        yield return www;

        // On a download error the default picture is decoded instead, so a texture is always
        // assigned at the end.
        if (!string.IsNullOrEmpty(www.error))
        {
          Debug.Log("Error cargando: " + url + ", " + www.error);
          texture.LoadImage(imagenDefecto.bytes);
        }
        else
        {
          www.LoadImageIntoTexture(texture);
        }
      }
      else
      {
        texture.LoadImage(imagenDefecto.bytes);
      }

      _imagen.mainTexture = texture;

      if (imagen != null)
      {
        imagen.mainTexture = texture;
      }
    }

    /// <summary>
    /// Downloads the picture at url into destino. On an error the picture stays as it was.
    /// </summary>
    public static IEnumerator CargarEn(string url, UITexture destino)
    {
      using WWW www = new WWW(url);
      yield return www;

      if (!string.IsNullOrEmpty(www.error))
      {
        Debug.Log("Error cargando: " + url + ", " + www.error);
      }
      else
      {
        Texture2D texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
        www.LoadImageIntoTexture(texture);
        destino.mainTexture = texture;
      }
    }

    public void SelectImage(GameObject pictograma = null, VistaController vista = null)
    {
      StartCoroutine(SelectImageCoroutine(pictograma, vista));
    }

    /// <summary>
    /// Waits every frame until either the file browser callback or the native picker sets
    /// _fileSelected. A cancelled browser sets it with a "Cancelled" path, which ends the coroutine.
    /// </summary>
    private IEnumerator SelectImageCoroutine(GameObject pictograma = null, VistaController vista = null)
    {
      CreateImage();

      while (!_fileSelected)
      {
        yield return null;
      }

      // A native pick arrives already decoded. Only file-browser picks, which set _texture to
      // null, are loaded from the path.
      if (_texture == null)
      {
        if (_imagePath.Contains("Cancelled"))
        {
          _fileSelected = false;
          yield break;
        }

        _texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
        Debug.Log("LOADING IMAGE FROM PATH " + _imagePath, this);
        using WWW www = new WWW(_imagePath);
        yield return www;
        // A file that can't be read or isn't an image ends the selection, as a cancel does.
        if (!_texture.LoadImage(www.bytes))
        {
          _fileSelected = false;
          yield break;
        }
        Debug.LogError("IMAGE LOADED " + _texture);
      }

      Debug.Log(pictograma, pictograma);

      if (pictograma != null)
      {
        pictograma.GetComponentInChildren<UITexture>().mainTexture = _texture;
      }

      if (!_imagen.enabled)
      {
        _imagen.enabled = true;
      }

      //Redimensionamos imagen
      TextureScale.Bilinear(_texture, 256, 256);

      // Encoding happens after scaling, so the upload is 256x256 whatever size was picked.
      byte[] bytes = _texture.EncodeToPNG();

      if (pictograma != null)
      {
        Debug.Log("PRE PRE PRE " + pictograma.name + ", " + _texture.name);
      }

      if (pictograma != null && vista != null)
      {
        // The upload name is the session plus a hash of the current UTC time. The pictogram's url
        // label is pointed at that name under the server's pics path on port 5000 before the
        // upload is sent.
        _texture.name = Manager<SesionManager>.Instance._Sesion + System.DateTime.UtcNow.GetHashCode() + ".png";
        pictograma.transform.Find("url").GetComponent<UILabel>().text = Manager<NetworkManager>.Instance.MainUrl + ":5000/pics/" + _texture.name;
        Debug.Log(this);
        GetComponent<NGUIForm>().SubmitImage(bytes, false, _texture.name);
      }
      else
      {
        // Without a target pictogram and view, the forced name is empty, and SubmitImage writes
        // that into its texture fields' names.
        GetComponent<NGUIForm>().SubmitImage(bytes, false, "");
      }

      // A sprite on the image's parent, if there is one, is turned off once a picture is set.
      if (_imagen.transform.parent.GetComponent<UISprite>() != null)
      {
        _imagen.transform.parent.gameObject.GetComponent<UISprite>().enabled = false;
      }
      
      _imagen.mainTexture = _texture;
      // Clearing the flag makes the next selection wait for a new pick.
      _fileSelected = false;

      if (pictograma != null && vista != null)
      {
        // The view is told last, after the pictogram, its url label and the upload have been
        // handled.
        vista.ChangePictograma(pictograma);
      }
    }


    public void SelectImageRecompensa(bool recompensa = true)
    {
      StartCoroutine(SelectImageRecompensaCoroutine(recompensa));
    }

    /// <summary>
    /// Reward variant: the image is scaled to 512x512 with the same bilinear scale used above.
    /// </summary>
    private IEnumerator SelectImageRecompensaCoroutine(bool recompensa)
    {
      CreateImage();

      while (!_fileSelected)
      {
        yield return null;
      }

      // Unlike the pictogram variant, this checks for a cancel and reloads from the path even when
      // the native picker supplied a texture, which replaces that texture.
      if (_imagePath.Contains("Cancelled"))
      {
        _fileSelected = false;
        yield break;
      }

      _texture = new Texture2D(512, 512, TextureFormat.RGB24, false);
      using WWW www = new WWW(_imagePath);
      yield return www;
      if (!_texture.LoadImage(www.bytes))
      {
        _fileSelected = false;
        yield break;
      }
      TextureScale.Bilinear(_texture, 512, 512);
      // Apply sends the scaled pixels to the GPU so the texture shows them.
      _texture.Apply();

      _imagen.mainTexture = _texture;
      _fileSelected = false;

      // Only with recompensa is the reward view told the photo changed. The current view always
      // gets ChangePictograma with the image's parent.
      if (recompensa)
      {
        (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearRecompensa) as VistaRecompensa).CambioFoto();
      }

      Debug.Log(_imagen.transform.parent.name);
      Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual).ChangePictograma(_imagen.transform.parent.gameObject);
    }

    private void OnImagePicked(Texture2D texture, string path)
    {
      _imagePath = "file://" + path;
      _texture = texture;
      _fileSelected = true;
    }

    private void CreateImage()
    {
      FileBrowser.OpenFilePanel
      (
        "Selecciona Imagen",
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
        null,
        null,
        (bool canceled, string filePath) =>
        {
          if (canceled)
          {
            filePath = "Cancelled";
          }

          _imagePath = "file://" + filePath;
          _texture = null;
          _fileSelected = true;
          return;
        }
      );
    }
 		#endregion
 	}
}
