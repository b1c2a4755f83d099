/*
 * Lets the user search pictograms on the server, shows the results as a grid of images inside a
 * scroll panel and hands the chosen one to the current view. Start picks once, by orientation,
 * which landscape or portrait widgets the private fields point to, and every later method works
 * only through those. GetPictogramas clears the panel through Refresh, sends the first search word
 * and receives names in PictogramasCallback. That callback creates one numbered icon per name
 * while the "add" button moves to the next free grid cell. SelectPictograma looks up an icon by
 * that number, and Confirmar or Cancelar return to the views screen and reset everything.
 */
using MovementEffects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TallaRen.GUI
{
    public class PantallaSeleccionPic : ResponsiveController
    {
        [SerializeField] private string _url;
        [SerializeField] private List<string> _names;
        [SerializeField] private List<string> _fields;
        [SerializeField] private GameObject _iconoPictograma;
        [SerializeField] private UITexture _pictogramaLandscape;
        [SerializeField] private UITexture _pictogramaPortrait;
        [SerializeField] private MenuElement _confirmarLand;
        [SerializeField] private MenuElement _confirmarPort;
        [SerializeField] private MenuElement _cancelarLand;
        [SerializeField] private MenuElement _cancelarPort;
        [SerializeField] private GameObject _addTareaLand, _addTareaPort;
        [SerializeField] private GameObject _panelLand, _panelPort;
        [SerializeField] private GameObject _panelLandScene, _panelPortScene;
        [SerializeField] private GameObject _panelLandPrefab, _panelPortPrefab;
        [SerializeField] private UILabel _busquedaLand, _busquedaPort, _tituloLandscape;
        [SerializeField] private UIScrollBar _barraLand, _barraPort;
        [SerializeField] private GameObject _landscape, _portrait;
        [SerializeField] private MenuElement _panelLandscapeSeleccionPic, _panelPortraitSeleccionPic;
        [SerializeField] private int _maxPicsLand, _maxPicsPort;
        [SerializeField] private int _offset;
        private UITexture _pictograma;
        private MenuElement _confirmar, _cancelar;
        private GameObject _addTarea;
        private List<GameObject> _pictogramas = new List<GameObject>();
        private GameObject _panelAct, _panelScene, _panelPrefab, _pictogramaSelected;
        private UILabel _busqueda;
        private MenuElement _panelSeleccionPic;
        private UIScrollBar _barra;
        private int _maxPics;
        private GameObject _padre;
        private int _nPics;
        private float _x, _y;
        private UISprite _spritePic;
        bool _changeImagenTarea = true;

        public bool ChangeImagenTarea { get => _changeImagenTarea; set => _changeImagenTarea = value; }

        void Start()
        {
            //calcular cantidad maxima de pictogramas por fila
            float left = _leftLandPivot.transform.localPosition.x;
            float right = _rightPivot.transform.localPosition.x;

            if (_pantallaLandscape)
            {
                // Icons per row is the width between the two pivots divided by the add button's
                // sprite width, truncated; e.g. left -400, right 400 and a width of 150 give
                // 800/150 = 5.33, so 5. The next line caps it at 5.
                _maxPicsLand = (int)((Math.Abs(right) + Math.Abs(left))/
                _addTareaLand.GetComponentInChildren<UISprite>().width);
                _maxPicsLand = _maxPicsLand > 5 ? 5 : _maxPicsLand;
                _pictograma = _pictogramaLandscape;
                _confirmar = _confirmarLand;
                _cancelar = _cancelarLand;
                _addTarea = _addTareaLand;
                _panelAct = _panelLand;
                _panelScene = _panelLandScene;
                _panelPrefab = _panelLandPrefab;
                _busqueda = _busquedaLand;
                _panelSeleccionPic = _panelLandscapeSeleccionPic;
                _barra = _barraLand;
                _maxPics = _maxPicsLand;
                _padre = _landscape;
                Colocar(_addTarea, 5f, _maxPics * 4);
            }
            else
            {
                _pictograma = _pictogramaPortrait;
                _confirmar = _confirmarPort;
                _cancelar = _cancelarPort;
                _addTarea = _addTareaPort;
                _panelAct = _panelPort;
                _panelScene = _panelPortScene;
                _panelPrefab = _panelPortPrefab;
                _busqueda = _busquedaPort;
                _panelSeleccionPic = _panelPortraitSeleccionPic;
                _barra = _barraPort;
                _maxPics = _maxPicsPort;
                _padre = _portrait;
                Colocar(_addTarea, 1f, _maxPics);
            }
            // The add button's starting position becomes the grid origin; createPictograma lays
            // out from it and Refresh puts the button back there.
            _spritePic = _addTarea.GetComponentInChildren<UISprite>();
            _x = _addTarea.transform.localPosition.x;
            _y = _addTarea.transform.localPosition.y;
            // Confirm stays disabled until SelectPictograma picks an image.
            _confirmar.GetComponent<UIButton>().isEnabled = false;
        }

        protected override void OnCambioPantalla()
        {
            base.OnCambioPantalla();
            // Only the root of the orientation this screen is not using is turned off.
            if (Panel.enabled)
            {
                if (_pantallaLandscape)
                {
                    _portrait.SetActive(false);
                }
                else
                {
                    _landscape.SetActive(false);
                }
            }
        }
        private GameObject createPictograma(Transform padre, GameObject agregarPic)
        {
            //posicionar el nuevo pictograma en el lugar del botón agregarPic y mover éste al lugar sgte
            GameObject nueva = Instantiate(_iconoPictograma, padre);
            // The new icon takes the add button's place, shifted left by half the sprite width.
            int pos = _spritePic.width / 2;
            Vector3 vec = agregarPic.transform.localPosition;
            nueva.transform.localPosition = new Vector3(vec.x - pos, vec.y, vec.z);
            nueva.transform.localScale = Vector3.one;
            nueva.GetComponent<UIDragScrollView>().scrollView = padre.GetComponent<UIScrollView>();

            float y;
            //posicion del botón agregar
            if (_nPics % _maxPics == 0 && _nPics >= _maxPics)
            {
                y = _y - (agregarPic.GetComponentInChildren<UISprite>().height + _offset) * (_nPics/_maxPics);
                agregarPic.transform.localPosition = new Vector3(_x, y, agregarPic.transform.localPosition.z);
                return nueva;
            }

            // Column is _nPics modulo the row size; e.g. width 100, _offset 10, 4 per row and
            // _nPics 6 give x = _x + 110 * 2 and row 1.
            float x = _x + (agregarPic.GetComponentInChildren<UISprite>().width + _offset) * (_nPics % _maxPics);
            if(_nPics / _maxPics > 0)
                y = _y - (agregarPic.GetComponentInChildren<UISprite>().height + _offset) * (_nPics / _maxPics);
            else
            {
                // In this branch _nPics / _maxPics is 0, so the button stays on the first row, at
                // _y.
                y = _y - agregarPic.GetComponentInChildren<UISprite>().height * (_nPics / _maxPics);
            }
                
            agregarPic.transform.localPosition = new Vector3(x, y, agregarPic.transform.localPosition.z);
            return nueva;
        }

        private string QuitarTildes(string cadena)
        {
            // FormD splits an accented letter into its base letter plus combining marks, so
            // dropping NonSpacingMark characters and recomposing turns "Canción" into "cancion"
            // after lowercasing.
            string inputString = cadena.Normalize(NormalizationForm.FormD);

            StringBuilder sb = new StringBuilder();

            for (int ich = 0; ich < inputString.Length; ich++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(inputString[ich]) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(inputString[ich]);
                }
            }
            return sb.ToString().Normalize(NormalizationForm.FormC).ToLower();
        }

        /// <summary>
        /// Llama al servidor Flask a recuperar los pictogramas con la busqueda del usuario.
        /// </summary>
        public void GetPictogramas()
        {
            //Parseamos el mensaje introducido por el cliente y configuramos los names y values para la API del servidor
            string busqueda = _busqueda.text;
            // The search text was read above, before Refresh clears the input, so the query
            // survives the reset.
            Refresh();
            // Takes only the first run of characters that are not hyphen, space, period, comma,
            // semicolon, colon or underscore, so "Perro grande" sends just "perro".
            Regex reg = new Regex("[^- .,;:_]+");
            Match match = reg.Match(busqueda);
            // _fields[0] holds the search term sent with _names to the server.
            _fields[0] = QuitarTildes(match.Value);

            _networkManager.WebRequestFlask(
                                            _url,
                                            Method.Get,
                                            _names,
                                            _fields,
                                            Pantalla.SeleccionPictograma,
                                            Vista.None,
                                            true,
                                            false,
                                            false,
                                            null,
                                            PictogramasCallback);
        }

        private void PictogramasCallback(Response response, object obj = null)
        {
            // A late response is dropped when the user is no longer on this screen or the loading
            // screen.
            if (CheckAbort()) return; //Significa que ha habido un error en la llamada o ha vuelto atrás

            //Si find_pic devuelve al menos 1 pictograma, generamos los iconos correspondientes
            string[] urls = Manager <ParserManager>.Instance.ParsePics(response.Text);
            for(int i=0; i < urls.Length; i++)
            {
                // The count is raised before layout so createPictograma places the button after
                // the new icon; the "numero" label stores the zero-based index SelectPictograma
                // uses later.
                _nPics += 1;
                Transform panel = _panelAct.transform;
                GameObject pictograma = createPictograma(panel, _addTarea);

                // Each image is fetched from the main server URL on port 5000 under "pictogramas/"
                // plus the returned name.
                string path = _networkManager.MainUrl + ":5000/pictogramas/" + urls[i];
                pictograma.transform.Find("url").GetComponent<UILabel>().text = path;
                pictograma.transform.Find("numero").GetComponent<UILabel>().text = (_nPics-1).ToString();
                StartCoroutine(RenderImageCoroutine(pictograma, path));
            }

            //Reseteamos los scrollbar y los valores del panel para evitar errores
            _barra.value = 0;
            // The bar is reset to the top and the scroll view recomputes its bars for the new
            // content size.
            _panelAct.GetComponent<UIScrollView>().UpdateScrollbars();
        }

        private IEnumerator RenderImageCoroutine(GameObject pic, string url)
        {
            // Rendering starts one frame after the icon is created, and only then is the icon
            // added to _pictogramas.
            yield return null;
            
            pic.GetComponent<ImageDecoder>().RenderImage(url, pic.GetComponent<ImageDecoder>()._Imagen);
            _pictogramas.Add(pic);
        }

        /// <summary>
        /// Reinstancia los paneles de selección de pictograma para evitar errores con los scrollbar.
        /// </summary>
        private void InstanciaPaneles()
        {
            // Unity destroys the old panel at the end of the frame; the new instance gets the
            // scrollbar and becomes the selection panel.
            GameObject.Destroy(_panelAct);
            _panelAct = GameObject.Instantiate(_panelPrefab);
            _panelAct.GetComponent<UIScrollView>().verticalScrollBar = _barra;
            _panelSeleccionPic.gameObject.SetActive(false);
            _panelSeleccionPic = _panelAct.GetComponent<MenuElement>();
            _panelAct.transform.parent = _padre.transform;
            _panelAct.transform.localScale = Vector3.one;
            Vector3 vec3 = _panelScene.transform.localPosition;
            vec3.y = -340;
            // The new panel keeps the scene panel's x and z but is always placed at y -340.
            _panelAct.transform.localPosition = vec3;
            _barra.value = 0;
        }
        public override void Refresh()
        {
            base.Refresh();
            InstanciaPaneles();
            //Limpiar barra de busqueda
            _busqueda.GetComponent<UIInput>().value = "";
            //Desactivar el boton confirmar
            _confirmar.GetComponent<UIButton>().isEnabled = false;
            //Vaciar la lista de pictogramas y reinstanciar el panel de seleccion y el boton de agregar
            _nPics = 0;
            _addTarea.transform.localPosition = new Vector3(_x, _y, _addTarea.transform.localPosition.z);
            _pictogramas.Clear();
            // After the old panel is destroyed, its downloaded textures can be freed here.
            Resources.UnloadUnusedAssets();
            // Both orientations' bars are reset, not only the active one.
            _barraLand.barSize = 1;
            _barraPort.barSize = 1;
            _barraLand.value = 0;
            _barraPort.value = 0;
        }

        public void SelectPictograma(string nPic)
        {
            //Se disiende de la imagen seleccionada en las variables reservadas para la vista actual
            if (_pictogramaSelected != null && _pictogramaSelected.GetComponent<GUIPictograma>() != null)
            {

                _pictogramaSelected.GetComponent<GUIPictograma>().IsSelected = false;
            }

            //Se guarda el pictograma que corresponde con el número devuelto en el prefab de selección de pictograma
            //y se añade a las variables reservadas para la vista actual
            _pictogramaSelected = _pictogramas[int.Parse(nPic)];
            _confirmar.GetComponent<UIButton>().isEnabled = true;
            _pictograma.enabled = true;
            // The preview shows the texture already loaded into the chosen icon.
            _pictograma.mainTexture = _pictogramaSelected.GetComponentInChildren<UITexture>().mainTexture;
            _pictogramaSelected.GetComponent<GUIPictograma>().IsSelected = true;

        }
        
        public void Confirmar()
        {
            // The views screen is activated before its view controller receives the pictogram,
            // then the screen changes and Refresh clears this one.
            _guiManager.GetPantallaController(Pantalla.Vistas).gameObject.SetActive(true);
            _guiManager.GetVistaController(_guiManager.VistaActual).ChangePictograma(_pictogramaSelected);
            _confirmar.CambioPantalla();
            _pictograma.enabled = false;
            _confirmar.GetComponent<UIButton>().isEnabled = false;
            Refresh();
        }

        public void Cancelar()
        {
            _cancelar.CambioPantalla();
            _pictograma.enabled = false;
            _confirmar.GetComponent<UIButton>().isEnabled = false;
            _guiManager.GetPantallaController(Pantalla.Vistas).gameObject.SetActive(true);
            Refresh();
            // The current view is told of the return only after this screen has been reset.
            _guiManager.GetVistaController(_guiManager.VistaActual).VolverDesdePantalla();
        }
    }   
}
