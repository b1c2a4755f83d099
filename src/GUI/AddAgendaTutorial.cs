/*
 * Lists the user's agendas that are not yet tutorials so one can be picked. Each time the object
 * is enabled, LoadAgendas posts the session email and the session value. The reply is parsed into
 * Agenda rows and sorted, and each agenda whose id is not in ListaAgendasYaTutorial gets a row
 * cloned from a template under the panel, stacked downwards. A coroutine renders the row images
 * one frame later. ListaAgendasYaTutorial must be filled before the reply is handled, since the
 * filter reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace TallaRen.GUI
{
    public class AddAgendaTutorial : MonoBehaviour
    {
        [SerializeField]
        private GameObject _agendaTutorialLista;
        [SerializeField]
        private NGUIForm _historialAgendasForm;
        [SerializeField]
        private MenuElement _panel;

        private string _email = "";
        private GUIManager _guiManager;
        /// <summary>
        /// Rows built by the last reply; they are destroyed and rebuilt each time a reply is
        /// handled.
        /// </summary>
        private List<GameObject> _listaAgendasTutorial = new List<GameObject>();
        private List<GUIAgendaTutorial> _listaGUIAgendaTutorial = new List<GUIAgendaTutorial>();
        private List<Agenda> _listaAgendas = new List<Agenda>();
        /// <summary>
        /// Rows for agendas that already have a tutorial; only their GUIAgendaTutorial.Agenda._Id
        /// is read, by IsTutorial.
        /// </summary>
        private List<GameObject> _listaAgendasYaTutorial = new List<GameObject>();

        public List<GameObject> ListaAgendasYaTutorial { get { return _listaAgendasYaTutorial; } set { _listaAgendasYaTutorial = value; } }

        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        void OnEnable()
        {
            _guiManager = Manager<GUIManager>.Instance;
            LoadAgendas();
        }

        public void LoadAgendas()
        {
            _historialAgendasForm.AddField(Manager<TallaRen.SesionManager>.Instance._Usuario._Email);
            _historialAgendasForm.AddField(Manager<TallaRen.SesionManager>.Instance._Sesion);
            _historialAgendasForm.SubmitN(1, true, false, false, false, null, new ResponseHandler(LoadAgendasCallback));
            _historialAgendasForm.ClearFields();
        }

        private void LoadAgendasCallback(Response response, object obj = null)
        {
            // The foreach below casts each parsed Tabla to Agenda, so a row of another type throws
            // InvalidCastException.
            Tabla[] listaAgendasNueva = Manager<ParserManager>.Instance.Parse(response.Text, false);

            // The old rows go before the new ones are built, so repeated loads do not stack
            // duplicate rows.
            for (int i = 0; i < _listaAgendasTutorial.Count; ++i)
            {
                Destroy(_listaAgendasTutorial[i]);
            }

            _listaAgendasTutorial.Clear();
            _listaAgendas.Clear();

            foreach (Agenda agenda in listaAgendasNueva)
            {
                _listaAgendas.Add(agenda);
            }

            Debug.LogError("################## " + _listaAgendas.Count);

            // List.Sort uses Agenda's default comparer; without an IComparable implementation on
            // Agenda it throws InvalidOperationException.
            _listaAgendas.Sort();

            // The first shown row sits at y = -170 and each next one 110 lower (-170, -280, -390).
            // Skipped agendas leave no gap, because the offset moves only when a row is created.
            float offset = -170f;
            foreach (Agenda agenda in _listaAgendas)
            {
                if (!IsTutorial(agenda._Id))
                {
                    GameObject fila = CreateAgenda(agenda, _agendaTutorialLista, _panel.transform, offset);
                    _listaAgendasTutorial.Add(fila);
                    fila.GetComponent<UIButton>().enabled = true;
                    offset -= 110f;
                }
            }

            StartCoroutine(LoadImagesCoroutine());
        }

        private Boolean IsTutorial(int idAgenda)
        {
            for (int i = 0; i < _listaAgendasYaTutorial.Count; i++)
            {
                // Each agenda is checked against every row in the list; any row with the same id
                // counts, duplicates included.
                if (_listaAgendasYaTutorial[i].GetComponent<GUIAgendaTutorial>().Agenda._Id == idAgenda)
                {
                    return true;
                }
            }
            return false;
        }

        private GameObject CreateAgenda(Agenda agenda, GameObject agendaTutorialLista, Transform padre, float offset)
        {
            GameObject instance = Instantiate(agendaTutorialLista, padre);
            instance.SetActive(true);

            GUIAgendaTutorial guiAgendaTutorial = instance.GetComponent<GUIAgendaTutorial>();
            guiAgendaTutorial.Nombre.text = agenda._Nombre;
            guiAgendaTutorial.ImagenString = agenda._Imagen;
            guiAgendaTutorial.Agenda = agenda;

            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = new Vector3(0f, offset, 0f);
            // The line spans the horizontal gap from image to name plus four image widths.
            // Example: image at x = 20 with width 50 and name at x = 100 give 80 + 200 = 280. The
            // cast truncates the gap toward zero.
            guiAgendaTutorial.Linea.width = (int)(guiAgendaTutorial.Nombre.transform.localPosition.x - guiAgendaTutorial.Imagen.transform.localPosition.x) + (guiAgendaTutorial.Imagen.width * 4);

            // Each row forwards drags to the UIScrollView on this same object, so the whole list
            // scrolls together.
            instance.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();

            return instance;
        }

        IEnumerator LoadImagesCoroutine()
        {
            // Started from the reply callback, so images render on the next frame, after every row
            // already exists.
            yield return null;
            for (int i = 0; i < _listaAgendasTutorial.Count; ++i)
            { 
                _listaAgendasTutorial[i].GetComponent<ImageDecoder>().RenderImage(_listaAgendasTutorial[i].GetComponent<GUIAgendaTutorial>().ImagenString);
            }
        }

        public void Cancel()
        {
            _guiManager.HideAgendasToAdd();
        }
    }
}
