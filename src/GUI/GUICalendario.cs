/*
 * A row in a calendar list, bound to one Calendario. The favourite state is the enabled flag of
 * the favourite sprite. Favorite and Archivar both resolve the controller of the current view as a
 * VistaListaCalendario and pass the row back to it. ShowCalendar loads the calendar into the
 * create-calendar view and then switches views through the eye button.
 */
using UnityEngine;

namespace TallaRen.GUI
{
    public class GUICalendario : MonoBehaviour {

        [SerializeField]
        private UILabel _nombre;
        [SerializeField]
        private UILabel _fecha;
        [SerializeField]
        private GameObject _fav;
        [SerializeField]
        private UISprite _favorito;
        [SerializeField]
        private UISprite _ojo;
        [SerializeField]
        private UISprite _linea;
        [SerializeField]
        private UISprite _archivarIcon;
        [SerializeField]
        private bool _favChanged; //Si ha cambiado de estado su favorito y hay que actualizar
        private bool _historial = true; //Si esta en la pantalla historial o favorito

        private Calendario _calendario;

        public UILabel _Nombre { get { return _nombre; } }

        public UILabel _Fecha { get { return _fecha; } }

        /// <summary>
        /// There is no separate field for this: reading IsFavorito reads the sprite's enabled flag
        /// and writing it shows or hides the star, so the state and the visual cannot differ.
        /// </summary>
        public bool IsFavorito
        {
            get
            {
                return _favorito.enabled;
            }
            set
            {
                _favorito.enabled = value;
            }
        }

        public bool IsHistorial
        {
            get
            {
                return _historial;
            }
            set
            {
                _historial = value;
            }
        }

        public bool FavChanged
        {
            get
            {
                return _favChanged;
            }
            set
            {
                _favChanged = value;
            }
        }

        public void Favorite()
        {
            // The flag is flipped before the controller is notified, so the controller sees the
            // new value when it reads this row from the game object it receives.
            IsFavorito = !IsFavorito;
            (Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaCalendario).Favorite(gameObject);
        }

        public void ShowCalendar()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Vista.CrearCalendario) as VistaCalendario).MostrarCalendario(_calendario);
            // The calendar controller gets the Calendario before the eye button's MenuElement
            // changes the view.
            _ojo.GetComponent<MenuElement>().CambioVista();
        }

        public UISprite Linea
        {
            get { return _linea; }
        }

        public UISprite Ojo
        {
            get { return _ojo; }
        }

        public UISprite ArchivarIcon
        {
            get { return _archivarIcon; }
        }

        public GameObject Fav
        {
            get { return _fav; }
        }

        public Calendario _Calendario
        {
            get { return _calendario; }
            set
            {
                _calendario = value;
            }
        }

        /// <summary>
        /// Archives through whichever view is current at the time, so that view's controller must
        /// be a VistaListaCalendario.
        /// </summary>
        public void Archivar()
        {
            (Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual) as VistaListaCalendario).Archivar(this);
        }
    }
}
