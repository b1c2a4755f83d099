/*
 * Shows a list of shared agendas handed in by a caller. ShowAgendasCompartidas destroys the rows
 * from its previous call and clones the row template under the panel once per entry. Each row's
 * GUIAgendaCompartida gets the entry's image, name, both emails and agenda id, and the rows stack
 * downwards. A coroutine renders their images a frame later; Cancel closes the dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace TallaRen.GUI
{
    public class AgendasDisponibles : MonoBehaviour
    {
        [SerializeField]
        private GameObject _agendaDisponibleLista;
        [SerializeField]
        private MenuElement _panel;

        /// <summary>
        /// Only written to the log next to each creator's email; set through Email.
        /// </summary>
        private string _email = "";
        private GUIManager _guiManager;
        private List<GameObject> _listaAgendas = new List<GameObject>();
        /// <summary>
        /// Holds the caller's list itself, since the assignment copies the reference and not the
        /// entries.
        /// </summary>
        private List<AgendaCompartida> _agendas = new List<AgendaCompartida>();

        public string Email { get { return _email; } set { _email = value; } }

        void Start()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        void OnEnable()
        {
            _guiManager = Manager<GUIManager>.Instance;
        }

        public void ShowAgendasCompartidas(List<AgendaCompartida> agendas)
        {
            _agendas = agendas;
            for (int i = 0; i < _listaAgendas.Count; ++i)
            {
                Destroy(_listaAgendas[i]);
            }

            _listaAgendas.Clear();

            // One row per entry in list order, at y = -180, -290, -400 and so on; an empty list
            // leaves the panel empty.
            float offset = -180f;
            foreach (AgendaCompartida agendaComp in agendas)
            {
                Debug.Log(agendaComp._EmailCreador + ", " + _email);
                GameObject fila = CreateAgenda(agendaComp, _agendaDisponibleLista, _panel.transform, offset);
                _listaAgendas.Add(fila);
                fila.GetComponent<UIButton>().enabled = true;
                offset -= 110f;
            }

            StartCoroutine(LoadImagesCoroutine());
        }

        private GameObject CreateAgenda(AgendaCompartida agendaComp, GameObject agendaCompartidaLista, Transform padre, float offset)
        {
            GameObject instance = Instantiate(agendaCompartidaLista, padre);
            instance.SetActive(true);

            GUIAgendaCompartida guiAgendaCompartida = instance.GetComponent<GUIAgendaCompartida>();
            guiAgendaCompartida.ImagenString = agendaComp._Imagen;
            guiAgendaCompartida.Nombre.text = agendaComp._Nombre;
            // The invitee's email goes to EmailUser and the creator's to EmailInviter.
            guiAgendaCompartida.EmailUser = agendaComp._EmailInvitado;
            guiAgendaCompartida.EmailInviter = agendaComp._EmailCreador;
            guiAgendaCompartida.IdAgenda = agendaComp._IdAgenda;

            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = new Vector3(0f, offset, 0f);

            // Rows forward drags to the UIScrollView on this object, so the list scrolls as a
            // whole.
            instance.GetComponent<UIDragScrollView>().scrollView = transform.GetComponent<UIScrollView>();

            return instance;
        }

        IEnumerator LoadImagesCoroutine()
        {
            // Waits one frame so every row exists before images render.
            yield return null;
            for (int i = 0; i < _listaAgendas.Count; ++i)
            {
                _listaAgendas[i].GetComponent<ImageDecoder>().RenderImage(_listaAgendas[i].GetComponent<GUIAgendaCompartida>().ImagenString);
            }
        }

        /// <summary>
        /// _guiManager is assigned in Start and OnEnable, so Cancel relies on the object having
        /// been enabled at least once.
        /// </summary>
        public void Cancel()
        {
            _guiManager.HideAgendasCompartidasDisponibles();
        }
    }
}
