/*
 * Lists a pending reward for one user email inside a scroll panel, taken from the main screen's
 * reward list. Each time the object is enabled, or UpdateRecompensasDisponibles is called, the old
 * entries are destroyed and rebuilt. A reward qualifies when its EmailUsuario equals Email and it
 * is not yet validated, but the loop stops at the first match, so at most one entry is shown. If
 * nothing qualifies, the panel hides itself through GUIManager; otherwise the images are decoded a
 * frame later by a coroutine. Email should be set before enabling, since OnEnable builds the list
 * at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace TallaRen.GUI
{
    public class RecompensasDisponibles : MonoBehaviour
    {
        [SerializeField]
        private GameObject _recompensaDisponibleLista = null;

        [SerializeField]
        private MenuElement _panel = null;

        /// <summary>
        /// Compared with each reward's EmailUsuario using string Equals, which is ordinal and
        /// case-sensitive.
        /// </summary>
        private string _email = "";

        private GUIManager _guiManager;

        /// <summary>
        /// Holds the entries made by the last rebuild, so the next rebuild can destroy them first.
        /// </summary>
        private List<GameObject> _listaRecompensasDisponibles = new List<GameObject>();



        public string Email
        {
            get
            {
                return this._email;
            }
            set
            {
                this._email = value;
            }
        }

        // ---------------------------------------------------------------------------------------------
        private void Start()
        {
            this._guiManager = Manager<GUIManager>.Instance;
        }
        // ---------------------------------------------------------------------------------------------
        private void OnEnable()
        {
            // In Unity, OnEnable runs before Start on first activation, so the manager is fetched
            // here as well. Without this, the first rebuild would find _guiManager unset.
            this._guiManager = Manager<GUIManager>.Instance;

            this.CrearRecompensasDisponibles();
        }

        // ---------------------------------------------------------------------------------------------
        public void CrearRecompensasDisponibles()
        {
            for (int i = 0; i < this._listaRecompensasDisponibles.Count; i++)
            {
                Destroy(this._listaRecompensasDisponibles[i]);
            }

            this._listaRecompensasDisponibles.Clear();

            // The first entry sits at y = -170 and each later one 110 lower, for example -170,
            // -280, -390. Because of the break below, only the first value is used.
            float offset = -170f;

            List<RecompensaUsuario> recompensas = (this._guiManager.GetPantallaController(Pantalla.Principal) as PrincipalController).ListaRecompensas;

            foreach (RecompensaUsuario recompensa in recompensas)
            {
                Manager<GUIManager>.Log("-_-_-_-_-_-_- " + recompensa.EmailUsuario + ", " + this._email + ", " + recompensas.Count + ", validada = " + recompensa.Validada.ToString());

                // Both conditions must hold: the reward belongs to this email and has not been
                // validated yet.
                if (recompensa.EmailUsuario.Equals(this._email) && recompensa.Validada == false)
                {
                    GameObject newRecompensa = CreateRecompensa(recompensa, this._recompensaDisponibleLista, this._panel.transform, offset);
                    this._listaRecompensasDisponibles.Add(newRecompensa);
                    newRecompensa.GetComponent<UIButton>().enabled = true;
                    offset -= 110f;
                    // Stops after the first matching reward, so the list never holds more than one
                    // entry.
                    break;
                }
            }

            // With no pending reward for this email, the panel hides itself and the image
            // coroutine is never started.
            if (this._listaRecompensasDisponibles.Count <= 0)
            {
                Manager<GUIManager>.Instance.HideRecompensasDisponibles();
                return;
            }

            StartCoroutine(LoadImagesCoroutine());
        }

        // ---------------------------------------------------------------------------------------------
        private GameObject CreateRecompensa(RecompensaUsuario recompensa, GameObject recompensaDisponibleLista, Transform padre, float offset)
        {
            // The copy is parented under the panel and activated explicitly, so the template
            // itself may stay inactive.
            GameObject newRecompensa = Instantiate(recompensaDisponibleLista, padre);
            newRecompensa.SetActive(true);

            GUIRecompensaUsuario guiRecompensa = newRecompensa.GetComponent<GUIRecompensaUsuario>();

            guiRecompensa.Nombre.text = recompensa.NombreRecompensa;

            guiRecompensa.ImagenString = recompensa.ImagenRecompensa;
            guiRecompensa.IdRecompensa = recompensa.IDRecompensa;
            guiRecompensa.EmailUser = recompensa.EmailUsuario;
            guiRecompensa.Fecha = recompensa.Fecha;
            guiRecompensa.Orden = recompensa.Orden;
            // Scale and position are set after parenting, in the panel's local space, using the
            // offset computed by the caller.
            newRecompensa.transform.localScale = Vector3.one;
            newRecompensa.transform.localPosition = new Vector3(0, offset, 0);
            // Pointing each entry's drag handler at this object's UIScrollView lets dragging an
            // entry scroll the list.
            newRecompensa.GetComponent<UIDragScrollView>().scrollView = this.transform.GetComponent<UIScrollView>();

            return newRecompensa;
        }

        // ---------------------------------------------------------------------------------------------
        IEnumerator LoadImagesCoroutine()
        {
            // Waits one frame, so the freshly instantiated entries are in place before their
            // images are decoded.
            yield return null;

            for (int i = 0; i < this._listaRecompensasDisponibles.Count; i++)
            {
                // Each entry decodes the image string that CreateRecompensa stored on its
                // GUIRecompensaUsuario.
                this._listaRecompensasDisponibles[i].GetComponent<ImageDecoder>().RenderImage(this._listaRecompensasDisponibles[i].GetComponent<GUIRecompensaUsuario>().ImagenString);
            }
        }

        // ---------------------------------------------------------------------------------------------
        public void Cancel()
        {
            this._guiManager.HideRecompensasDisponibles();
        }

        public void UpdateRecompensasDisponibles()
        {
            this.CrearRecompensasDisponibles();
        }
    }
}
