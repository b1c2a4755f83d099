/*
 * Edits the subtasks of one task as a grid of draggable icons, kept in separate landscape and
 * portrait panels, with an add button that is moved to the next free cell. nuevaTarea and
 * AddSubtarea create icons through createTarea, which puts each icon where the button was and then
 * moves the button on; RemoveTarea destroys one icon and lays the rest out again with Refresh.
 * Each orientation keeps parallel lists of live icons, preview icons and fixed slot positions. The
 * drag handlers previsualizacion and CambioPosicion find the nearest slot, shift the icons between
 * it and the start slot, and re-sort by each icon's Orden so list index matches slot index.
 * Confirm writes the icons' subtasks in that order into TareaAsignar, and Cancel and Volver only
 * clear. The single counter _nTareas drives all grid arithmetic, so it has to match the number of
 * icons being laid out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI {
    public class VistaSubtarea : VistaController {
        GUITarea _tareaAsignar;
        /// <summary>
        /// The task whose subtask list Confirm replaces; it must be set before Confirm runs, which
        /// dereferences it without a check.
        /// </summary>
        public GUITarea TareaAsignar { get => _tareaAsignar; set => _tareaAsignar = value; }

        /// <summary>
        /// Template cloned for each subtask icon; createTarea activates every clone, so the
        /// template itself can stay inactive.
        /// </summary>
        [SerializeField]
        private GameObject _iconoTarea;
        /// <summary>
        /// The add buttons; their x at RefreshPivots becomes the grid origin, and they are moved to
        /// the next free cell after every add or removal.
        /// </summary>
        [SerializeField]
        private GameObject _nuevaTareaLand;
        [SerializeField]
        private GameObject _nuevaTareaPort;
        [SerializeField]
        private GameObject _panelLandscape;
        [SerializeField]
        private GameObject _panelPortrait;
        /// <summary>
        /// Overwritten in RefreshPivots from the pivot span, so the inspector value only matters
        /// until then; _maxTareasPort keeps its inspector value and must be positive because it is
        /// used as a divisor.
        /// </summary>
        [SerializeField]
        private int _maxTareasLand;
        [SerializeField]
        private int _maxTareasPort;
        /// <summary>
        /// Gap in local units added to a sprite's width or height between neighbouring cells.
        /// </summary>
        [SerializeField]
        private int _offset;

        /// <summary>
        /// Hold the same icons as the live lists, but previsualizacion reorders only these during a
        /// drag, while CambioPosicion reorders the live lists on drop.
        /// </summary>
        private List<GameObject> listaTareasPrevPort = new List<GameObject>();
        private List<GameObject> listaTareasPrevLand = new List<GameObject>();

        /// <summary>
        /// One slot position per icon, recorded from each new icon at creation; entries are only
        /// appended, removed from the end or cleared, so index i stays the i-th grid cell, and the
        /// drag code finds slots by comparing against these vectors.
        /// </summary>
        private List<Vector3> listaTareasTransPort = new List<Vector3>();
        private List<Vector3> listaTareasTransLand = new List<Vector3>();

        /// <summary>
        /// Live icons in display order; Confirm reads this order, and RemoveTarea uses the same
        /// index here and in the preview list.
        /// </summary>
        private List<GameObject> listaTareasPort = new List<GameObject>();
        private List<GameObject> listaTareasLand = new List<GameObject>();

        private List<GUISubtarea> listaSubtareas = new List<GUISubtarea>();

        /// <summary>
        /// Subtasks of icons removed since the last clear; Confirm forwards those with a positive
        /// _Id to the agenda view.
        /// </summary>
        private List<Subtarea> _eliminadas = new List<Subtarea>();

        /// <summary>
        /// Raised before createTarea runs and lowered before Refresh, so inside both it already
        /// counts the icons after the change.
        /// </summary>
        private int _nTareas;

        /// <summary>
        /// Top row y in local units for each panel; RefreshPivots sets both back to 190 and takes
        /// the x origins from the add buttons.
        /// </summary>
        private float _yPort = 190;
        private float _yLand = 190;
        private float _xPort;
        private float _xLand;

        /// <summary>
        /// Computes the grid size and origins; OnCambioVista repeats this each time the panel is
        /// shown.
        /// </summary>
        void Start() {
            RefreshPivots();
        }
        /// <summary>
        /// Fits as many add-button widths as the sum of the two pivots' absolute x values, capped
        /// at 4. Example: pivots at -400 and 350 with a width of 160 give 750 / 160 = 4.68,
        /// truncated to 4. If the result is 0, the later % and / by it throw.
        /// </summary>
        void RefreshPivots() {
            float leftLandPivotPos = _leftLandPivot.transform.localPosition.x;
            float rightPivotPos = _rightPivot.transform.localPosition.x;
            _maxTareasLand = (int)((System.Math.Abs(rightPivotPos) + System.Math.Abs(leftLandPivotPos)) / _nuevaTareaLand.GetComponentInChildren<UISprite>().width);
            _maxTareasLand = _maxTareasLand > 4 ? 4 : _maxTareasLand;

            // Colocar runs before the origins are read, so _xLand and _xPort take the buttons'
            // positions after it.
            Colocar(_nuevaTareaLand, 1, _maxTareasLand);
            Colocar(_nuevaTareaPort, 1, _maxTareasPort);
            
            _xLand = _nuevaTareaLand.transform.localPosition.x;
            _yLand = 190;
            _xPort = _nuevaTareaPort.transform.localPosition.x;
            _yPort = 190;
            StartCoroutine(ResetScrollBar());
        }
        /// <summary>
        /// Waits one frame with yield return null, then scrolls the landscape view back to its
        /// start and puts the add button's parent at its local origin.
        /// </summary>
        IEnumerator ResetScrollBar() {
            yield return null;
            _scrollBarLand.value = 0;
            _nuevaTareaLand.transform.parent.transform.localPosition = Vector3.zero;

        }

        /// <summary>
        /// Creates an empty subtask icon and sets DataChanged, which OnCambioVista reads to show
        /// Cancelar and Confirmar. _nTareas is raised first because createTarea computes the
        /// button's next cell from the count including the new icon.
        /// </summary>
        public void nuevaTarea()
        {
            DataChanged = true;
            _nTareas++;
            GameObject tarea = null;
            if (_pantallaLandscape) {
                tarea = createTarea(_panelLandscape.transform, _nuevaTareaLand, _maxTareasLand, this._xLand, _yLand);
                listaTareasLand.Add(tarea);
                listaTareasPrevLand.Add(tarea);
                // The icon's position at creation is stored as its slot; since each new icon takes
                // the next free cell, list index and slot stay in step.
                listaTareasTransLand.Add(new Vector3(tarea.transform.localPosition.x, tarea.transform.localPosition.y, tarea.transform.localPosition.z));
                listaSubtareas.Add(tarea.GetComponent<GUISubtarea>());
            }
            else {
                tarea = createTarea(_panelPortrait.transform, _nuevaTareaPort, _maxTareasPort, this._xPort, _yPort);
                listaTareasPort.Add(tarea);
                listaTareasPrevPort.Add(tarea);
                listaTareasTransPort.Add(new Vector3(tarea.transform.localPosition.x, tarea.transform.localPosition.y, tarea.transform.localPosition.z));
                listaSubtareas.Add(tarea.GetComponent<GUISubtarea>());
            }
        }

        /// <summary>
        /// Like nuevaTarea, but wraps the given subtask, or a new one when sub is null, and leaves
        /// DataChanged alone, so adding through here does not by itself enable Cancelar and
        /// Confirmar; returns the new icon's GUISubtarea.
        /// </summary>
        public GUISubtarea AddSubtarea(Subtarea sub = null) {
            _nTareas++;
            GameObject tarea = null;
            if (_pantallaLandscape) {
                tarea = createTarea(_panelLandscape.transform, _nuevaTareaLand, _maxTareasLand, this._xLand, _yLand, sub);
                listaTareasLand.Add(tarea);
                listaTareasPrevLand.Add(tarea);
                listaTareasTransLand.Add(new Vector3(tarea.transform.localPosition.x, tarea.transform.localPosition.y, tarea.transform.localPosition.z));
                listaSubtareas.Add(tarea.GetComponent<GUISubtarea>());
            }
            else {
                tarea = createTarea(_panelPortrait.transform, _nuevaTareaPort, _maxTareasPort, this._xPort, _yPort, sub);
                listaTareasPort.Add(tarea);
                listaTareasPrevPort.Add(tarea);
                listaTareasTransPort.Add(new Vector3(tarea.transform.localPosition.x, tarea.transform.localPosition.y, tarea.transform.localPosition.z));
                listaSubtareas.Add(tarea.GetComponent<GUISubtarea>());
            }
            if (tarea != null) {
                return tarea.GetComponent<GUISubtarea>();
            }
            return null;
            
        }



        /// <summary>
        /// Clones the icon template into padre at the add button's current cell, wires its drag to
        /// this object's UIScrollView, gives it a subtask and then moves the button on. maxTareas
        /// must be positive, as it is used with % and /.
        /// </summary>
        GameObject createTarea(Transform padre, GameObject agregarTarea, int maxTareas, float xOrigen, float yOrigen, Subtarea sub = null)
        {
            GameObject tarea = Instantiate(_iconoTarea, padre);
            tarea.SetActive(true);
            Vector3 posicion = agregarTarea.transform.localPosition;
            int gridSize = agregarTarea.GetComponent<UISprite>().width / 2;
            // The icon sits half a button width left of the button's x, and Refresh subtracts the
            // same half width, so icons placed either way line up.
            tarea.transform.localPosition = new Vector3(posicion.x - gridSize, posicion.y, posicion.z);
            tarea.transform.localScale = Vector3.one;
            tarea.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();
            tarea.GetComponent<GUISubtarea>().SetUIDrags(transform.GetComponent<UIScrollView>());

            if (sub == null)
                tarea.GetComponent<GUISubtarea>()._Subtarea = new Subtarea();
            else
                tarea.GetComponent<GUISubtarea>()._Subtarea = sub;

            // Move the add button to the next free cell. With _nTareas already counting the new
            // task, its zero-based slot is _nTareas. Example: max 4, sprite 150x150, _offset 10,
            // xOrigen -300, yOrigen 190. When _nTareas is 5, the column is 1 and the row is 1, so x = -300 +
            // 160 = -140 and y = 190 - 160 = 30. When _nTareas is 4, the button starts row 1 at x
            // -300, y 30.
            if (_nTareas % maxTareas == 0 && _nTareas >= maxTareas)
            {
                // Column 0 of a new row: x returns to the origin and the row index is _nTareas /
                // maxTareas.
                float y = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>().height + _offset) * (_nTareas / maxTareas);
                agregarTarea.transform.localPosition = new Vector3(xOrigen, y, agregarTarea.transform.localPosition.z);
            }
            else
            {
                float x = xOrigen + (agregarTarea.GetComponentInChildren<UISprite>().width + _offset) * (_nTareas % maxTareas);
                float y;
                // On row 0 the multiplier is 0, so y is yOrigen; only later rows add _offset to
                // the row height.
                if (_nTareas / maxTareas > 0)
                {
                    y = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>().height + _offset) * (_nTareas / maxTareas);
                }
                else
                {
                    y = yOrigen - agregarTarea.GetComponentInChildren<UISprite>().height * (_nTareas / maxTareas);
                }
                agregarTarea.transform.localPosition = new Vector3(x, y, agregarTarea.transform.localPosition.z);
            }
            // Orden is zero-based: the icon created when _nTareas becomes 3 gets Orden 2, which
            // matches its slot index in the lists.
            tarea.GetComponent<GUISubtarea>().Orden = _nTareas - 1;
            return tarea;
        }

        /// <summary>
        /// When shown, rebuilds the grid origins and clears the icons unless the previous view is
        /// CrearAgenda, then shows Volver, and shows Cancelar and Confirmar only when DataChanged.
        /// When hidden, clears the icons unless the view now current is CrearAgenda, Tablon or
        /// Carga, in which case they are kept.
        /// </summary>
        public override void OnCambioVista(){
            base.OnCambioVista();
            if(Panel.enabled) {
                GetComponent<CheckOrientation>().Reset();
                RefreshPivots();
                if ((Vista)Manager<GUIManager>.Instance.PreviousView.Peek() != Vista.CrearAgenda) {
                    RemoveTareas();
                }
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, DataChanged, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, DataChanged, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false, true);
                return;
            }
            else {
                Vista vista = Manager<GUIManager>.Instance.VistaActual;
                if(vista != Vista.CrearAgenda && vista != Vista.Tablon && vista != Vista.Carga) {
                    RemoveTareas();
                }
            }

        }

        /// <summary>
        /// Hides the panel of the orientation not in use and leaves the current one as it is.
        /// </summary>
        public override void VolverDesdePantalla()
        {
            if (_pantallaLandscape)
            {
                _panelPortrait.SetActive(false);
            }
            else
            {
                _panelLandscape.SetActive(false);
            }
        }

        /// <summary>
        /// Re-lays out listaTareas after a removal: index i goes to column i % maxTareas and row i
        /// / maxTareas, shifted left by half the button width. Example: max 4, width and height
        /// 150, _offset 10, xOrigen -300, yOrigen 190 and a half width of 75 put index 5 at x =
        /// -300 + 160 - 75 = -215 and y = 190 - 160 = 30.
        /// </summary>
        void Refresh(List<GameObject> listaTareas, GameObject agregarTarea, int maxTareas, float xOrigen, float yOrigen)
        {
            int indice = 0;
            float x, y;
            int gridSize = (agregarTarea.GetComponent<UISprite>().width / 2) ;
            foreach (GameObject tarea in listaTareas)
            {
                if (indice % maxTareas == 0 && indice >= maxTareas)
                {
                    y = yOrigen - (tarea.GetComponentInChildren<UISprite>().height + _offset) * (indice / maxTareas);
                    tarea.transform.localPosition = new Vector3(xOrigen - gridSize, y, tarea.transform.localPosition.z);
                }
                else
                {
                    x = xOrigen + (tarea.GetComponentInChildren<UISprite>().width + _offset) * (indice % maxTareas);
                    if (indice / maxTareas > 0)
                    {
                        y = yOrigen - (tarea.GetComponentInChildren<UISprite>().height + _offset) * (indice / maxTareas);
                    }
                    else
                    {
                        y = yOrigen - tarea.GetComponentInChildren<UISprite>().height * (indice / maxTareas);
                    }
                    tarea.transform.localPosition = new Vector3(x - gridSize, y, tarea.transform.localPosition.z);
                }
                // Orden only ever drops by one here, which fits a single removal: with Orden 0, 2,
                // 3 left after removing index 1, the icons at indices 1 and 2 get Orden 1 and 2.
                if(tarea.GetComponent<GUISubtarea>().Orden != indice)
                    tarea.GetComponent<GUISubtarea>().Orden--;
                indice++;
            }
            // RemoveTarea has already lowered _nTareas, so the button moves back to the cell just
            // past the last icon.
            if (_nTareas % maxTareas == 0 && _nTareas >= maxTareas)
            {
                y = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>().height + _offset) * (_nTareas / maxTareas);
                agregarTarea.transform.localPosition = new Vector3(xOrigen, y, agregarTarea.transform.localPosition.z);
            }
            else
            {
                x = xOrigen + (agregarTarea.GetComponentInChildren<UISprite>().width + _offset) * (_nTareas % maxTareas);
                if (_nTareas / maxTareas > 0)
                {
                    y = yOrigen - (agregarTarea.GetComponentInChildren<UISprite>().height + _offset) * (_nTareas / maxTareas);
                }
                else
                {
                    y = yOrigen -agregarTarea.GetComponentInChildren<UISprite>().height*(_nTareas/maxTareas);
                }
                agregarTarea.transform.localPosition = new Vector3(x, y, agregarTarea.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Live reorder while trans is dragged: it works on the preview lists only and moves the
        /// other icons, never the dragged one. The start slot equals _PosicionInicialMovido and the
        /// target is the slot nearest the dragged icon; at the end _PosicionInicialMovido becomes
        /// that target, so the next call measures from there.
        /// </summary>
        public override void previsualizacion(Transform trans)
        {
            base.previsualizacion(trans);
            List<GameObject> listaTareasActual = _pantallaLandscape ? listaTareasPrevLand : listaTareasPrevPort;
            List<Vector3> listaTareasTransform = _pantallaLandscape ? listaTareasTransLand : listaTareasTransPort;
            GameObject mover = null;
            float distancia;
            Vector3 posicionFinal;
            int posInicial = 0;
            int posFinal= 0;
            int j = 0;
            float min = 99999;
            // Linear search with Vector3 ==, which in Unity compares within a small tolerance; if
            // no slot matches, the index runs past the end and the list throws.
            while (_PosicionInicialMovido != listaTareasTransform[j])
            { j++; }
            posInicial = j;
            foreach(GameObject tarea in listaTareasActual)
            {
                Debug.Log(tarea + ", length = " + listaTareasActual.Count);
                if (tarea.transform == trans)
                {
                    mover = tarea;
                }
            }
            // Target used if no slot is closer than 99999 units; the search below then needs this
            // exact position to be a slot.
            posicionFinal = new Vector3(mover.transform.localPosition.x, mover.transform.localPosition.y, mover.transform.localPosition.z);
            foreach(Vector3 posicion in listaTareasTransform)
            {
                distancia = Vector3.Distance(trans.localPosition, posicion);
                if(distancia < min)
                {
                    min = distancia;
                    posicionFinal = posicion;
                }
            }
            j = 0;
            while (posicionFinal != listaTareasTransform[j])
            { j++; }
            posFinal = j;

            // Relies on the preview list being sorted by Orden with Orden equal to slot index, so
            // listaTareasActual[k] is the icon in slot k.
            if (posInicial - posFinal != 0)
            {
                int diff = posInicial - posFinal;
                if (diff == -1) // Caso de moverse 1 hacia adelante
                {
                    // The neighbour takes the start slot and the dragged icon's old Orden, which
                    // swaps the two.
                    listaTareasActual[posFinal].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posFinal].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                }
                else if (diff == 1) // Caso de moverse 1 hacia atrás
                {
                    listaTareasActual[posFinal].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posFinal].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                }
                else if (diff > 0)
                {
                    listaTareasActual[posInicial - 1].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posInicial - 1].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                    for (int i = posInicial - 2; i > posFinal - 1; i--)
                    {
                        listaTareasActual[i].transform.localPosition = listaTareasTransform[i + 1];
                        listaTareasActual[i].GetComponent<GUISubtarea>().Orden = i + 1;
                    }
                }
                else
                {
                    // Moved forward by more than one, the mirror case: icons posInicial + 1 to
                    // posFinal each shift one slot back and take Orden i - 1.
                    listaTareasActual[posInicial + 1].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posInicial + 1].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                    for (int i = posInicial + 2; i < posFinal + 1; i++)
                    {
                        listaTareasActual[i].transform.localPosition = listaTareasTransform[i - 1];
                        listaTareasActual[i].GetComponent<GUISubtarea>().Orden = i - 1;
                    }
                }
            }
            // Re-sorting keeps list index equal to slot for the next call.
            listaTareasPorOrdenPrev();
            _PosicionInicialMovido = posicionFinal;
        }

        /// <summary>
        /// Drop handler: the same slot search and shifting as previsualizacion, but on the live
        /// lists. It also snaps the dragged icon onto the target slot and marks the view as
        /// changed, and it leaves _PosicionInicialMovido unchanged.
        /// </summary>
        public override void CambioPosicion(Transform trans)
        {
            base.CambioPosicion(trans);
            DataChanged = true;
            List<GameObject> listaTareasActual = _pantallaLandscape ? listaTareasLand : listaTareasPort;
            List<Vector3> listaTareasTransform = _pantallaLandscape ? listaTareasTransLand : listaTareasTransPort;
            GameObject mover = null;
            float distancia;
            Vector3 posicionFinal;
            int posInicial = 0;
            int posFinal = 0;
            int j = 0;
            float min = 99999;
            while(_PosicionInicialMovido != listaTareasTransform[j])
            { j++; }
            posInicial = j;
            foreach(GameObject tarea in listaTareasActual)
            {
                if (tarea.transform == trans)
                {
                    mover = tarea;
                }
            }
            posicionFinal = new Vector3(mover.transform.localPosition.x, mover.transform.localPosition.y, mover.transform.localPosition.z);
            foreach(Vector3 posicion in listaTareasTransform)
            {
                distancia = Vector3.Distance(trans.localPosition, posicion);
                if(distancia < min)
                {
                    min = distancia;
                    posicionFinal = posicion;
                }
            }
            j = 0;
            while (posicionFinal != listaTareasTransform[j])
            { j++; }
            posFinal = j;
            // Unlike in the preview, the dragged icon is placed exactly on its slot here.
            mover.transform.localPosition = posicionFinal;
            if (posInicial - posFinal != 0)
            {
                int diff = posInicial - posFinal;
                if (diff == -1) // Caso de moverse 1 hacia adelante
                {
                    listaTareasActual[posFinal].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posFinal].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                }
                else if (diff == 1) // Caso de moverse 1 hacia atrás
                {
                    listaTareasActual[posFinal].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posFinal].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                }
                else if (diff > 0)
                {
                    listaTareasActual[posInicial - 1].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posInicial - 1].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                    for(int i = posInicial - 2; i > posFinal - 1; i--)
                    {
                        listaTareasActual[i].transform.localPosition = listaTareasTransform[i+1];
                        listaTareasActual[i].GetComponent<GUISubtarea>().Orden = i + 1;
                    }
                }
                else
                {
                    listaTareasActual[posInicial + 1].transform.localPosition = _PosicionInicialMovido;
                    listaTareasActual[posInicial + 1].GetComponent<GUISubtarea>().Orden = mover.GetComponent<GUISubtarea>().Orden;
                    mover.GetComponent<GUISubtarea>().Orden = posFinal;
                    for (int i = posInicial + 2; i < posFinal + 1; i++)
                    {
                        listaTareasActual[i].transform.localPosition = listaTareasTransform[i - 1];
                        listaTareasActual[i].GetComponent<GUISubtarea>().Orden = i - 1;
                    }
                }
            }
            listaTareasPorOrden();
        }


        /// <summary>
        /// Bubble sort of the current orientation's live list by ascending Orden; the strict &gt;
        /// keeps icons with equal Orden in their order. It is needed after any Orden change,
        /// because the drag code reads list index as slot and Confirm reads list order.
        /// </summary>
        public override void listaTareasPorOrden()
        {
            base.listaTareasPorOrden();
            List<GameObject> actualList = _pantallaLandscape ? listaTareasLand : listaTareasPort;
            int n = actualList.Count;
            for (int j = n - 1; j > 0; j--)
            {
                for (int k = 0; k <= j - 1; k++)
                {
                    if (actualList[k].GetComponent<GUISubtarea>().Orden > actualList[k + 1].GetComponent<GUISubtarea>().Orden)
                    {
                        GameObject tmp = actualList[k];
                        actualList[k] = actualList[k + 1];
                        actualList[k + 1] = tmp;
                    }
                }
            }
        }

        /// <summary>
        /// The same bubble sort on the preview list, used by previsualizacion.
        /// </summary>
        public override void listaTareasPorOrdenPrev()
        {
            base.listaTareasPorOrdenPrev();
            List<GameObject> actualList = _pantallaLandscape ? listaTareasPrevLand : listaTareasPrevPort;
            int n = actualList.Count;
            for (int j = n - 1; j > 0; j--)
            {
                for (int k = 0; k <= j - 1; k++)
                {
                    if (actualList[k].GetComponent<GUISubtarea>().Orden > actualList[k + 1].GetComponent<GUISubtarea>().Orden)
                    {
                        GameObject tmp = actualList[k];
                        actualList[k] = actualList[k + 1];
                        actualList[k + 1] = tmp;
                    }
                }
            }
        }
        /// <summary>
        /// Removes index nTarea from both the live and the preview list of the current orientation,
        /// so the two are expected to hold the same icon there. The last slot position is dropped
        /// rather than the one at nTarea, because slots are grid cells and the grid shrinks from
        /// its end; Refresh then moves the remaining icons into the first cells.
        /// </summary>
        public void RemoveTarea(int nTarea)
        {
            _nTareas--;
            if(_pantallaLandscape)
            {
                GameObject tarea = listaTareasLand[nTarea];
                // The subtask is kept so that Confirm can report it as deleted.
                _eliminadas.Add(tarea.GetComponent<GUISubtarea>()._Subtarea);
                listaTareasLand.RemoveAt(nTarea);
                listaTareasPrevLand.RemoveAt(nTarea);
                listaTareasTransLand.RemoveAt(listaTareasTransLand.Count - 1);
                Destroy(tarea);
                Refresh(listaTareasLand, _nuevaTareaLand, _maxTareasLand, _xLand, _yLand);
                // With no icons left the view counts as unchanged, even though _eliminadas may
                // still hold removed subtasks.
                if(listaTareasLand.Count == 0)
                    DataChanged = false;
            }
            else
            {
                GameObject tarea = listaTareasPort[nTarea];
                _eliminadas.Add(tarea.GetComponent<GUISubtarea>()._Subtarea);
                listaTareasPort.RemoveAt(nTarea);
                listaTareasPrevPort.RemoveAt(nTarea);
                listaTareasTransPort.RemoveAt(listaTareasTransPort.Count - 1);
                Destroy(tarea);
                Refresh(listaTareasPort, _nuevaTareaPort, _maxTareasPort, _xPort, _yPort);
                if (listaTareasPort.Count == 0)
                    DataChanged = false;
            }
        }

        /// <summary>
        /// Destroys every icon in both orientations, empties all lists including _eliminadas,
        /// resets the count and clears DataChanged; the current orientation's add button goes back
        /// to its origin.
        /// </summary>
        public void RemoveTareas()
        {
            IsModoEdicionActivated = true;
            _nTareas = 0;
            if (_pantallaLandscape)
            {
                // The current orientation's task objects are destroyed here, the other one's below.
                _nuevaTareaLand.transform.localPosition = new Vector3(_xLand, _yLand, _nuevaTareaLand.transform.localPosition.z);
                for (int i = 0; i < listaTareasLand.Count; i++)
                {
                    Destroy(listaTareasLand[i]);
                }
                listaTareasLand.Clear();
            }
            else
            {
                _nuevaTareaPort.transform.localPosition = new Vector3(_xPort, _yPort, _nuevaTareaPort.transform.localPosition.z);
                for (int i = 0; i < listaTareasPort.Count; i++)
                {
                    Destroy(listaTareasPort[i]);
                }
                listaTareasPort.Clear();
            }
            // Tasks made before a rotation are in the other orientation's list.
            for (int i = 0; i < listaTareasPort.Count; i++)
            {
                Destroy(listaTareasPort[i]);
            }
            for (int i = 0; i < listaTareasLand.Count; i++)
            {
                Destroy(listaTareasLand[i]);
            }
            listaSubtareas.Clear();
            listaTareasPrevPort.Clear();
            listaTareasPrevLand.Clear();
            listaTareasTransPort.Clear();
            listaTareasTransLand.Clear();
            listaTareasPort.Clear();
            listaTareasLand.Clear();
            _eliminadas.Clear();
            DataChanged = false;
        }

        /// <summary>
        /// Copies the chosen pictogram's texture onto _PictogramaCambiar, which must be set
        /// beforehand, and stores the pictogram's url on the GUISubtarea of its parent. pic is
        /// either the Pictograma object itself or an object with a child of that name;
        /// Transform.Find returns null when the child is missing, so the chained calls then throw.
        /// </summary>
        public override void ChangePictograma(GameObject pic)
        {
            GameObject pictograma = null;
            if(pic.name == "Pictograma")
            {
                pictograma = pic;
            }
            else
            {
                pictograma = pic.transform.Find("Pictograma").gameObject;
            }
            Debug.Log("A " + _PictogramaCambiar);
            Debug.Log("B " + _PictogramaCambiar.GetComponentInChildren<UITexture>());
            Debug.Log("C " + _PictogramaCambiar.GetComponentInChildren<UITexture>().mainTexture);
            Debug.Log("D " + pictograma);
            Debug.Log("E " + pictograma.GetComponentInChildren<UITexture>());
            Debug.Log("F " + pictograma.GetComponentInChildren<UITexture>().mainTexture);

            _PictogramaCambiar.GetComponentInChildren<UITexture>().mainTexture = pictograma.GetComponentInChildren<UITexture>().mainTexture;
            // The UISprite on _PictogramaCambiar is turned off and the texture on its Imagen child
            // turned on, so the copied texture is what shows.
            _PictogramaCambiar.GetComponent<UISprite>().enabled = false;
            // The url label is looked up under pic, not under pictograma, so pic needs a child
            // named url in both cases.
            _PictogramaCambiar.transform.parent.gameObject.GetComponent<GUISubtarea>().UrlPictograma = pic.transform.Find("url").GetComponent<UILabel>().text;
            _PictogramaCambiar.transform.Find("Imagen").GetComponent<UITexture>().enabled = true;
        }

        /// <summary>
        /// Replaces the assigned task's subtasks with those of the current orientation's icons in
        /// list order, calling ModifyTarea(false) on each first, and sets _NumeroSubtareas to
        /// match. RemoveTareas has to come after the copy and after _eliminadas is read, because it
        /// clears both the icons and that list; then the agenda view is marked changed and the
        /// manager goes back.
        /// </summary>
        public override void Confirm()
        {
            base.Confirm();
            
            if (_pantallaLandscape)
            {
                Debug.Log("*** " + _tareaAsignar, _tareaAsignar);
                
                _tareaAsignar.Subtareas.Clear();
                foreach(GameObject tarea in listaTareasLand)
                {
                    tarea.GetComponent<GUISubtarea>().ModifyTarea(false);
                    Debug.LogError("confirm subtarea: " + tarea.GetComponent<GUISubtarea>()._Subtarea._Nombre);

                    _tareaAsignar.Subtareas.Add(tarea.GetComponent<GUISubtarea>()._Subtarea);
                }
                _tareaAsignar._Tarea._NumeroSubtareas = _tareaAsignar.Subtareas.Count;
            }
            else
            {
                _tareaAsignar.Subtareas.Clear();
                foreach(GameObject tarea in listaTareasPort)
                {
                    tarea.GetComponent<GUISubtarea>().ModifyTarea(false);
                    _tareaAsignar.Subtareas.Add(tarea.GetComponent<GUISubtarea>()._Subtarea);
                }
                _tareaAsignar._Tarea._NumeroSubtareas = _tareaAsignar.Subtareas.Count;
            }

            VistaAgenda vistaAgenda = _guiManager.GetVistaController(Vista.CrearAgenda) as VistaAgenda;

            for (int i = 0; i < _eliminadas.Count; i++)
            {
                // Only removed subtasks with a positive _Id are handed to the agenda view; the
                // rest are dropped here.
                if (_eliminadas[i]._Id > 0)
                {
                    vistaAgenda.AddSubtareaEliminada(_eliminadas[i]);
                }
            }

            RemoveTareas();
            _tareaAsignar.GetComponent<GUITarea>().ButtonSubtareas = false;
            vistaAgenda.DataChanged = true;
            _guiManager.Back();
        }

        /// <summary>
        /// Discards the edits: only the icons and lists are cleared, and TareaAsignar's Subtareas
        /// are left as they were.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            RemoveTareas();
        }

        /// <summary>
        /// Leaving through Volver clears everything in the same way as Cancel.
        /// </summary>
        public override void Volver()
        {
            base.Volver();
            RemoveTareas();
        }
    }
}
