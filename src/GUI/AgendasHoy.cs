/*
 * Shows a list of agendas handed in by a caller. Each ShowAgendasHoy call replaces the rows built
 * by the previous one with one row per agenda, and each row's GUIAgendaHoy gets the agenda's
 * image, name and id. A coroutine renders the images a frame later, and Cancel closes the list
 * through HideAgendasHoy.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace TallaRen.GUI
{
    public class AgendasHoy : MonoBehaviour
    {
        [SerializeField]
        private GameObject _agendaHoyLista;
        [SerializeField]
        private MenuElement _panel;

        private string _email = "";
        private GUIManager _guiManager;
        private List<GameObject> _listaAgendas = new List<GameObject>();
        /// <summary>
        /// Keeps the caller's list by reference; the entries are not copied.
        /// </summary>
        private List<Agenda> _agendas = new List<Agenda>();

        public string Email { get { return _email; } set { _email = value; } }

        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        void OnEnable()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        public void ShowAgendasHoy(List<Agenda> agendas)
        {
            _agendas = agendas;
            for (int i = 0; i < _listaAgendas.Count; ++i)
            {
                Destroy(_listaAgendas[i]);
            }

            _listaAgendas.Clear();

            // Rows go at y = -180, -290, -400 and so on, in list order; an empty list builds no
            // rows.
            float offset = -180f;
            foreach (Agenda agenda in agendas)
            {
                // Only use of _email in this class.
                Debug.Log(agenda._Creador + ", " + _email);
                GameObject fila = CreateAgenda(agenda, _agendaHoyLista, _panel.transform, offset);
                _listaAgendas.Add(fila);
                fila.GetComponent<UIButton>().enabled = true;
                offset -= 110f;
            }

            StartCoroutine(LoadImagesCoroutine());
        }

        private GameObject CreateAgenda(Agenda agenda, GameObject agendaHoyLista, Transform padre, float offset)
        {
            GameObject instance = Instantiate(agendaHoyLista, padre);
            instance.SetActive(true);

            GUIAgendaHoy guiAgenda = instance.GetComponent<GUIAgendaHoy>();
            guiAgenda.ImagenString = agenda._Imagen;
            guiAgenda.Nombre.text = agenda._Nombre;
            // Only the id, name and image reach the row; the Agenda object itself is not stored on
            // it.
            guiAgenda.IdAgenda = agenda._Id;

            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = new Vector3(0f, offset, 0f);

            instance.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();

            return instance;
        }

        IEnumerator LoadImagesCoroutine()
        {
            yield return null;
            for (int i = 0; i < _listaAgendas.Count; ++i)
            {
                // Runs one frame after the rows are built, once every row exists.
                _listaAgendas[i].GetComponent<ImageDecoder>().RenderImage(_listaAgendas[i].GetComponent<GUIAgendaHoy>().ImagenString);
            }
        }

        public void Cancel()
        {
            _guiManager.HideAgendasHoy();
        }
    }
}
