/*
 * Drives a screen for creating a reward. The user names it, picks an image from a pictogram
 * gallery or as a photo, may mark it as a favourite, and confirms. Confirm first uploads a chosen
 * photo as a 256 by 256 PNG. A coroutine then waits for the network manager, submits the reward
 * fields and reads the returned ID. When the screen was opened through AsignarTarea, the new
 * reward's ID, texture and name go onto the task's GUITarea and the view goes back. Refresh resets
 * the form after confirming, cancelling or going back.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TallaRen.GUI
{
    public class VistaRecompensa : VistaController
    {

        [SerializeField]
        private UILabel _nombreRecompensa;

        [SerializeField]
        private UISprite _iconoImagen;

        [SerializeField]
        private UITexture _imagen;

        [SerializeField]
        private UIButton _selectPictograma;

        [SerializeField]
        private UIButton _selectFoto;

        [SerializeField]
        private GameObject _fav;

        [SerializeField]
        private UISprite _favorito;


        /// <summary>
        /// True when _imagen holds a photo picked through SelectFoto and CambioFoto rather than a
        /// gallery pictogram. It decides whether Confirm uploads the image and whether ConfirmAux
        /// replaces _urlPic with the uploaded file name.
        /// </summary>
        private bool _fotoSelected = false;

        private string _urlPic;
        /// <summary>
        /// Filled by ParseId from the server's answer to the create request.
        /// </summary>
        private int _idRecompensa;

        /// <summary>
        /// These are snapshots of the name and texture taken in Confirm, because Refresh clears the
        /// widgets before they are handed to the task.
        /// </summary>
        private string _nombreRecompensaText;
        private Texture _imagenRecompensa;
        /// <summary>
        /// Set by AsignarTarea and read only when SelectRecompensa is true.
        /// </summary>
        private GameObject _tareaAsignar;

        public GameObject TareaAsignar { get { Debug.Log(_tareaAsignar.GetComponent<GUITarea>() != null); return _tareaAsignar; } }

        /// <summary>
        /// Propiedad que indica si un pictograma se ha marcado como favorito.
        /// </summary>
        public bool IsFavorito
        {
            // The favourite state is stored only as the visibility of the star sprite, so it has
            // no separate field.
            get { return _favorito.enabled; }

            set { _favorito.enabled = value; }
        }

        public bool FotoSelected
        {
            get { return _fotoSelected; }

            set { _fotoSelected = value; }
        }

        public void Favorite()
        {
            IsFavorito = !IsFavorito;
        }

        public string URLPic
        {
            get { return _urlPic; }
            set
            {
                _urlPic = value;
            }
        }

        public override void OnCambioVista()
        {
            base.OnCambioVista();
            if (Panel.enabled)
            {
                // In portrait, the image widgets shrink to 150 by 150 and the two select buttons
                // are scaled down.
                if (!_pantallaLandscape)
                {
                    this._iconoImagen.width = 150; this._iconoImagen.height = 150;
                    this._imagen.width = 150; this._imagen.height = 150;
                    this._selectFoto.transform.localScale = new Vector3(0.4f, 0.5f, 1);
                    this._selectPictograma.transform.localScale = new Vector3(0.4f, 0.5f, 1);

                }

                //BOTON VOLVER
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true, true);
                //BOTON PICTOGRAMA
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false, true);
                //BOTON NOMBRE
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, false);
                //BOTON CANCELAR
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, DataChanged, true);
                //BOTON CONFIRMAR crear recompensa --> Si se cambia el nombre o has seleccionado una imagen
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, DataChanged, true);
                //FAVORITO
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false, true);
                //ASIGNAR USUARIO
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false, true);
                //CREAR GRUPO
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false, true);
                //COMPARTIDO
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false, true);
                //REFRESCAR
                this.BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false, true);

                // Sets the title shown in the bottom bar.
                this.BarraInferior.GetComponent<BarraInferior>().Nombre = "Crear Recompensa";
            }
        }

        /// <summary>
        ///  Deja el objeto en blanco
        /// </summary>
        private void Refresh()
        {
            // Poner el nombre por defecto
            _nombreRecompensa.text = "Sin nombre";
            // Clears the UIInput value as well as the label, so old text does not come back in the
            // input field.
            _nombreRecompensa.GetComponent<UIInput>().value = "";

            // Desmarcado por defecto
            IsFavorito = false;

            // Imagen a null y activo el icono del pictograma
            Debug.Log("Pongo la imagen a false");

            // Hides the texture and shows the placeholder icon again. It also drops the url and
            // the photo flag, so the next reward starts blank.
            _imagen.enabled = false;
            _imagen.mainTexture = null;
            _iconoImagen.enabled = true;
            _urlPic = null;
            _fotoSelected = false;

            // With DataChanged false, the next OnCambioVista hides the Cancel and Confirm buttons.
            DataChanged = false;
        }

        /// <summary>
        /// Lanza la vista de selección de un pictograma de la galería del usuario.
        /// </summary>
        public void SelectPictogram()
        {
            // Remembers the image container, so ChangePictograma knows where to put the picked
            // pictogram.
            _PictogramaCambiar = _imagen.transform.parent.gameObject;
            _selectPictograma.GetComponent<MenuElement>().CambioPantalla();
            _guiManager.GetPantallaController(Pantalla.Vistas).gameObject.SetActive(false);
            // A gallery pick replaces any earlier photo, so Confirm will not upload one.
            _fotoSelected = false;
        }

        
        public void SelectFoto()
        {
            _PictogramaCambiar = _imagen.transform.parent.gameObject;
            // Passes the image container and this view to the ImageDecoder.
            _imagen.GetComponent<ImageDecoder>().SelectImage(_PictogramaCambiar, this);
        }

        public void CambioFoto()
        {
            // Marks the image as a photo and the form as changed, then shows the texture in place
            // of the icon.
            _fotoSelected = true;
            DataChanged = true;

            _imagen.enabled = true;
            _iconoImagen.enabled = false;
        }

        /// <summary>
        /// Solicitar al NetworkManager la creación de una nueva recompensa.
        /// </summary>        
        public override void Confirm()
        {
            base.Confirm();
            // Takes the snapshot now, because ConfirmAux calls Refresh, which nulls the texture
            // and resets the label.
            if (SelectRecompensa)
            {
                this._nombreRecompensaText = _nombreRecompensa.text;
                this._imagenRecompensa = this._imagen.mainTexture;
            }
            if (_fotoSelected)
            {
                Texture2D downloadedTex = _imagen.mainTexture as Texture2D;
                // The texture is resized to 256 by 256 before PNG encoding, so the upload size is
                // fixed whatever the source resolution.
                TextureScale.Bilinear(downloadedTex, 256, 256);
                byte[] pngBytes = downloadedTex.EncodeToPNG();
                _imagen.GetComponent<NGUIForm>().SubmitImage(pngBytes, true, "");
            }

            // The submission runs as a coroutine because it must wait for the network manager to
            // be idle, for example after the photo upload.
            StartCoroutine(ConfirmAux());

            //Actualizar las listas del historial de recompensas y las favoritas
            (Manager<GUIManager>.Instance.GetVistaController(Vista.HistorialRecompensas) as VistaListaRecompensa).Iniciado = false;
            (Manager<GUIManager>.Instance.GetVistaController(Vista.FavoritosRecompensa) as VistaListaRecompensa).Iniciado = false;
        }

        private IEnumerator ConfirmAux()
        {
            // Polls once per frame until the previous request, such as the photo upload, has
            // finished.
            while (!_networkManager.Finished)
            {
                yield return null;
            }
            NGUIForm form = this.GetComponent<NGUIForm>();
            // Fields are added in this order: email, session, name, image url, favourite flag. The
            // flag is sent as "True" or "False".
            form.AddField(_sesionManager._Usuario._Email);
            form.AddField(_sesionManager._Sesion);
            form.AddField(_nombreRecompensa.text);
            if (_fotoSelected)
                _urlPic = _networkManager.NombreFichero;
            form.AddField(_urlPic);
            form.AddField(IsFavorito.ToString());
            form.SubmitN(1, true, !SelectRecompensa, false, false, null);
            form.ClearFields();

            // Waits for this submission to finish before _LastResponse is read.
            while (!_networkManager.Finished)
            {
                yield return null;
            }

            // Stores the new reward's ID before Refresh resets the form.
            ParseId(_networkManager._LastResponse);
            Refresh();
            if (SelectRecompensa)
            {
                // Hands the ID and the snapshots to the task, leaves selection mode, marks the Hoy
                // view as changed and goes back.
                _tareaAsignar.GetComponent<GUITarea>()._IDRecompensa = this._idRecompensa;
                _tareaAsignar.GetComponent<GUITarea>().RecompensaTexture = this._imagenRecompensa;
                _tareaAsignar.GetComponent<GUITarea>().RecompensaName = this._nombreRecompensaText;
                SelectRecompensa = false;
                (_guiManager.GetVistaController(Vista.Hoy) as VistaHoy).DataChanged = true;
                _guiManager.Back();
            }
            // The success message appears only if the response text contains the substring "OK"
            // anywhere.
            if (_networkManager._LastResponse.Contains("OK"))
            {
                string cabecera = "Recompensa creada";
                string cuerpo = "La recompensa se ha creado correctamente";
                _guiManager.ShowMensajeConfirmacion(cabecera, cuerpo);
            }
        }

        protected override void ParseId(string cadena, bool lista = false)
        { base.ParseId(cadena, lista);
            // Every "ID:" followed by digits is matched, and the last match wins. For "ID:12
            // ID:34", _idRecompensa becomes 34. With no match, the previous value is kept.
            Regex rx = new Regex("ID:\\d+");
            foreach (Match match in rx.Matches(cadena))
            {
                Match sm = new Regex(@"\d+").Match(match.Value);
                _idRecompensa = int.Parse(sm.Value);
            }
        }

        public override void ChangePictograma(GameObject pic)
        {
            GameObject picBuffer = null;
            // pic may be the pictogram object itself or a parent with a "Pictograma" child. The
            // texture comes from that object, but the url always comes from pic's own "url" child.
            if (pic.name == "Pictograma")
            {
                picBuffer = pic;
            }
            else
            {
                picBuffer = pic.transform.Find("Pictograma").gameObject;
            }
            Debug.Log(pic + ", " + _PictogramaCambiar, pic);
            _PictogramaCambiar.GetComponentInChildren<UITexture>().mainTexture = picBuffer.GetComponentInChildren<UITexture>().mainTexture;
            // Hides the placeholder sprite on the container and enables its "Imagen" texture, so
            // the copied pictogram becomes visible.
            _PictogramaCambiar.GetComponent<UISprite>().enabled = false;
            URLPic = pic.transform.Find("url").GetComponent<UILabel>().text;
            _PictogramaCambiar.transform.Find("Imagen").GetComponent<UITexture>().enabled = true;

            DataChanged = true;
        }
        public void AsignarTarea(GameObject tarea)
        {
            // Puts the screen in selection mode, so ConfirmAux assigns the created reward to this
            // task.
            _tareaAsignar = tarea;
            this.SelectRecompensa = true;
        }

        public override void Cancel()
        {
            base.Cancel();
            // Resets the form after the base cancel logic has run.
            Refresh();
        }

        public override void Volver()
        {
            base.Volver();
            // Going back also discards whatever was entered.
            Refresh();
        }
    }
}
