using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    /// <summary>
    /// Common part of the agenda, calendar and reward lists: one row per record of the reply,
    /// filtered by name and newest first; favourite toggles and archived rows wait until Confirm
    /// sends them (favourites first, archive last), and Cancel or Volver undo them.
    /// </summary>
    public abstract class VistaListaRegistros : VistaController
    {
        #region Campos
        [SerializeField] protected TipoLista _tipoVentanaLista;
        [SerializeField] private GameObject _filaLista = null;
        [SerializeField] private GameObject _panelFilas = null;

        /// <summary>
        /// email, sesion. Responde la lista de registros.
        /// </summary>
        [SerializeField] private NGUIForm _formLista = null;

        /// <summary>
        /// Un registro por fila: email, sesion, id. Invierte su favorito.
        /// </summary>
        [SerializeField] private NGUIForm _formFavoritos = null;

        /// <summary>
        /// Un registro por fila: email, sesion, id. Archiva el registro.
        /// </summary>
        [SerializeField] private NGUIForm _formArchivar = null;

        private List<TallaRen.Tabla> _registros = new List<TallaRen.Tabla>();
        private List<GameObject> _filas = new List<GameObject>();
        private List<GameObject> _favoritas = new List<GameObject>();
        private List<GameObject> _archivadas = new List<GameObject>();
        private List<KeyValuePair<NGUIForm, List<GameObject>>> _envios = new List<KeyValuePair<NGUIForm, List<GameObject>>>();

        private const float PRIMERA_FILA = -65f;
        private const float ALTO_FILA = 110f;
        #endregion

        #region Registros
        protected abstract int IdRegistro(TallaRen.Tabla registro);
        protected abstract string NombreRegistro(TallaRen.Tabla registro);
        protected abstract DateTime FechaRegistro(TallaRen.Tabla registro);
        protected abstract void RellenarFila(GameObject fila, TallaRen.Tabla registro);
        protected abstract void InvertirFavorito(GameObject fila);

        /// <summary>
        /// Bottom bar title for this list type.
        /// </summary>
        protected abstract string Titulo { get; }

        /// <summary>
        /// Lists showing the same records, reloaded after a confirmation.
        /// </summary>
        protected abstract Vista[] ListasRelacionadas { get; }

        /// <summary>
        /// Picture URL of a record, or null when its rows have no picture.
        /// </summary>
        protected virtual string ImagenRegistro(TallaRen.Tabla registro) => null;

        /// <summary>
        /// Whether tapping a row picks it (its button is enabled).
        /// </summary>
        protected virtual bool FilasSeleccionables => false;

        protected virtual bool HayCambios => _favoritas.Count > 0 || _archivadas.Count > 0;
        #endregion

        #region Init
        public override void Init()
        {
            base.Init();
            VaciarFilas();
            _formLista.ClearFields();
            _formLista.AddField(_sesionManager._Usuario._Email);
            _formLista.AddField(_sesionManager._Sesion);
            _formLista.SubmitN(1, true, false, false, false, null, new ResponseHandler(InitCallback));
            _formLista.ClearFields();
        }

        /// <summary>
        /// The rows are rebuilt from scratch, so a second reply does not add to the first.
        /// </summary>
        private void InitCallback(Response response, object obj = null)
        {
            VaciarFilas();
            List<TallaRen.Tabla> registros = new List<TallaRen.Tabla>(_parserManager.Parse(response.Text));
            registros.Sort((a, b) => FechaRegistro(b).CompareTo(FechaRegistro(a)));

            foreach (TallaRen.Tabla registro in registros)
            {
                string nombre = NombreRegistro(registro) ?? "";
                if (TextoFiltro.Length > 0 && !QuitarTildes(nombre.ToLower()).Contains(TextoFiltro))
                {
                    continue;
                }

                GameObject fila = Instantiate(_filaLista, _panelFilas.transform);
                fila.SetActive(true);
                fila.transform.localScale = Vector3.one;
                fila.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();
                RellenarFila(fila, registro);
                _filas.Add(fila);
                _registros.Add(registro);
            }

            Recolocar();
            ActivarFilas();
            StartCoroutine(LoadImages());
        }

        /// <summary>
        /// Pictures load one frame later, once the rows exist.
        /// </summary>
        IEnumerator LoadImages()
        {
            yield return null;
            for (int i = 0; i < _filas.Count; i++)
            {
                string url = ImagenRegistro(_registros[i]);
                if (url != null)
                {
                    _filas[i].GetComponentInChildren<ImageDecoder>().RenderImage(url, null);
                }
            }
        }

        /// <summary>
        /// Visible rows stack from the top, 110 apart; archived rows are hidden and skipped.
        /// </summary>
        private void Recolocar()
        {
            float offset = PRIMERA_FILA;
            foreach (GameObject fila in _filas)
            {
                if (fila.activeSelf)
                {
                    fila.transform.localPosition = new Vector3(fila.transform.localPosition.x, offset, fila.transform.localPosition.z);
                    offset -= ALTO_FILA;
                }
            }
        }

        protected void ActivarFilas()
        {
            foreach (GameObject fila in _filas)
            {
                fila.GetComponent<UIButton>().enabled = FilasSeleccionables;
            }
        }

        private void VaciarFilas()
        {
            RevertirCambios();
            foreach (GameObject fila in _filas)
            {
                Destroy(fila);
            }
            _filas.Clear();
            _registros.Clear();
        }
        #endregion

        #region Vista
        public override void OnCambioVista()
        {
            base.OnCambioVista();
            if (Panel.enabled)
            {
                if (!Iniciado)
                {
                    Init();
                    Iniciado = true;
                }

                // Toggles left pending from an earlier visit are undone.
                if (DataChanged)
                {
                    RevertirCambios();
                    DataChanged = false;
                }
                ActivarFilas();

                BarraInferior barra = BarraInferior.GetComponent<BarraInferior>();
                barra.Mostrar(BarraIndex.Volver, true, true);
                barra.Mostrar(BarraIndex.Pictograma, false, true);
                barra.Mostrar(BarraIndex.Nombre, true, false);
                barra.Mostrar(BarraIndex.Cancelar, false, true);
                barra.Mostrar(BarraIndex.Confirmar, false, true);
                barra.Mostrar(BarraIndex.Favorito, false, true);
                barra.Mostrar(BarraIndex.AsignarUsuario, false, true);
                barra.Mostrar(BarraIndex.CrearGrupo, false, true);
                barra.Mostrar(BarraIndex.Compartido, false, true);
                barra.Mostrar(BarraIndex.Refresco, true, true);
                barra.Nombre = Titulo;
            }
        }
        #endregion

        #region Favoritos y archivo
        /// <summary>
        /// The row's star is already flipped. A second toggle of the same row takes it off the
        /// pending list, because it is back in its stored state.
        /// </summary>
        public virtual void Favorite(GameObject fila)
        {
            Alternar(_favoritas, fila);
        }

        protected void Alternar(List<GameObject> pendientes, GameObject fila)
        {
            if (!pendientes.Remove(fila))
            {
                pendientes.Add(fila);
            }
            DataChanged = HayCambios;
        }

        /// <summary>
        /// The row is hidden until Confirm archives it, or Cancel shows it again.
        /// </summary>
        protected void ArchivarFila(GameObject fila)
        {
            if (!_filas.Contains(fila) || _archivadas.Contains(fila))
            {
                return;
            }
            _archivadas.Add(fila);
            fila.SetActive(false);
            Recolocar();
            DataChanged = true;
        }

        /// <summary>
        /// Undoes the pending toggles and shows the archived rows again.
        /// </summary>
        protected virtual void RevertirCambios()
        {
            foreach (GameObject fila in _favoritas)
            {
                InvertirFavorito(fila);
            }
            _favoritas.Clear();
            foreach (GameObject fila in _archivadas)
            {
                fila.SetActive(true);
            }
            _archivadas.Clear();
            Recolocar();
        }

        /// <summary>
        /// One batch request per kind of change, in the order given.
        /// </summary>
        protected virtual void AñadirEnvios(List<KeyValuePair<NGUIForm, List<GameObject>>> envios)
        {
            envios.Add(new KeyValuePair<NGUIForm, List<GameObject>>(_formFavoritos, new List<GameObject>(_favoritas)));
        }
        #endregion

        #region Confirmar
        /// <summary>
        /// Sends the pending batches one after the other; an error stops the chain.
        /// </summary>
        public override void Confirm()
        {
            base.Confirm();
            _envios.Clear();
            AñadirEnvios(_envios);
            _envios.Add(new KeyValuePair<NGUIForm, List<GameObject>>(_formArchivar, new List<GameObject>(_archivadas)));
            SiguienteEnvio();
        }

        private void SiguienteEnvio()
        {
            while (_envios.Count > 0 && _envios[0].Value.Count == 0)
            {
                _envios.RemoveAt(0);
            }
            if (_envios.Count == 0)
            {
                FinConfirmacion(true);
                return;
            }

            NGUIForm form = _envios[0].Key;
            List<GameObject> filas = _envios[0].Value;
            _envios.RemoveAt(0);

            form.ClearFields();
            foreach (GameObject fila in filas)
            {
                form.AddField(_sesionManager._Usuario._Email);
                form.AddField(_sesionManager._Sesion);
                form.AddField(IdRegistro(_registros[_filas.IndexOf(fila)]).ToString());
            }
            form.SubmitN(filas.Count, false, false, false, false, null, new ResponseHandler(EnvioCallback));
            form.ClearFields();
        }

        private void EnvioCallback(Response response, object obj = null)
        {
            if (NetworkManager.CheckResponse(response))
            {
                SiguienteEnvio();
            }
            else
            {
                FinConfirmacion(false);
            }
        }

        /// <summary>
        /// Every list of these records reloads, this one at once.
        /// </summary>
        private void FinConfirmacion(bool correcto)
        {
            _envios.Clear();
            DataChanged = false;
            foreach (Vista vista in ListasRelacionadas)
            {
                VistaController lista = _guiManager.GetVistaController(vista);
                if (lista != null)
                {
                    lista.Iniciado = false;
                }
            }
            Iniciado = true;
            RefrescarVista();

            if (correcto)
            {
                _guiManager.ShowMensajeConfirmacion(Titulo, "Los cambios se han guardado correctamente.");
            }
            else
            {
                _guiManager.ShowErrorGenerico(Titulo, "No se pudo completar la operación.");
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            RevertirCambios();
            DataChanged = false;
        }

        public override void Volver()
        {
            base.Volver();
            RevertirCambios();
            DataChanged = false;
        }
        #endregion
    }
}
