/*
 * Runs a registration picker in which the user chooses a community and then one of the entities
 * listed for it. A lazily built table maps each community name to its entity names. ShowEntidades
 * copies one community's names into a panel's buttons, makes that panel the only visible,
 * clickable one and remembers it for UnSelectEntidades. OnEnable clears both selections and hides
 * every panel, and the confirm button stays off until Entidad is assigned. Confirm hands the pair
 * to the PantallaRegistro set through _PantallaRegistro, so that reference must exist before
 * Confirm runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TallaRen.GUI;
using TallaRen.Network.Data;
using System.Collections.Generic;

namespace TallaRen.GUI
{
    public class SelectComunity : MonoBehaviour
    {
        /// <summary>
        /// Backing field of EntidadesPorComunidad; it stays null until the property is first read,
        /// so the table is built once per component instance.
        /// </summary>
        private Dictionary<string, string[]> _entidadesPorComunidad;
        /// <summary>
        /// ShowEntidades looks names up with the exact string it receives, so callers must spell
        /// the community as below, accents and capitals included; an unknown name makes TryGetValue
        /// return a null array.
        /// </summary>
        Dictionary<string, string[]> EntidadesPorComunidad
        {
            get
            {
                if (_entidadesPorComunidad == null)
                {
                    // Dictionary.Add throws on a repeated key, so each community may appear once;
                    // the 18 keys below all differ. Every list starts with "Centros Educativos",
                    // so that label lands on the first button of each panel.
                    _entidadesPorComunidad = new Dictionary<string, string[]>();

                    //1. Andalucía         
                    _entidadesPorComunidad.Add("Andalucía", new string[]
                    {
                        "Centros Educativos",
                        "Federación Autismo Andalucía",
                        "Asociación Ansares",
                        "Asociación Autismo Cádiz",
                        "Asociación Autismo Córdoba",
                        "Asociación Conecta",
                        "Asociación Mírame",
                        "Asociación Provincial de Autismo en Jaén",
                        "Autismo Arcángel",
                        "Autismo Granada",
                        "Autismo Málaga",
                        "Autismo Sevilla",
                        "Fundación Autismo Sur"
                    });

                    // 2. Aragón                                 
                    _entidadesPorComunidad.Add("Aragón", new string[]
                    {
                        "Centros Educativos",
                        "Autismo Aragón",
                        "Autismo Huesca"
                    });

                    // 3. Baleares                                    
                    _entidadesPorComunidad.Add("Baleares", new string[]
                    {
                        "Centros Educativos",
                        "APNAB-GH",
                        "TEA Menorca",
                        "Asperger Baleares"
                    });

                    // 4. Canarias 
                    _entidadesPorComunidad.Add("Canarias", new string[]
                    {
                        "Centros Educativos",
                        "APNALP"
                    });

                    // 5. Castilla la Mancha
                    _entidadesPorComunidad.Add("Castilla la Mancha", new string[]
                    {
                        "Centros Educativos",
                        "Federación Autismo Castilla La Mancha",
                        "Asociación Desarrollo"
                    });


                    // 6. Castilla y León
                    _entidadesPorComunidad.Add("Castilla y León", new string[]
                    {
                        "Centros Educativos",
                        "Federación Autismo Castilla y León",
                        "ARIADNA",
                        "Autismo Ávila",
                        "Autismo Burgos",
                        "Autismo León",
                        "Autismo Palencia",
                        "Autismo Segovia",
                        "Autismo Soria",
                        "Autismo Valladolid",
                        "Autismo Zamora",
                        "Fundación Autismo y TGD",
                        "Fundación Miradas"
                    });


                    //7. Cataluña
                    _entidadesPorComunidad.Add("Cataluña", new string[]
                    {
                        "Centros Educativos",
                        "Federació Autisme Catalunya",
                        "Federació Catalana D’Aautisme (FECA)",
                        "APAFAC",
                        "APRENEM Barcelona",
                        "ASEPAC",
                        "Asociación Aprenem",
                        "CERAC",
                        "Fundació Autisme Mas Casadevall",
                        "Fundació Privada Autisme GURU",
                        "Fundació Privada Congost Autisme",
                        "Fundación Aprenem Maresme",
                        "Fundación Els Xiprers"
                    });

                    //8. Ceuta
                    _entidadesPorComunidad.Add("Ceuta", new string[]
                    {
                        "Centros Educativos",
                        "Autismo Ceuta"
                    });

                    //9. Comunidad de Madrid
                    _entidadesPorComunidad.Add("Comunidad de Madrid", new string[]
                    {
                        "Centros Educativos",
                        "Federación Autismo Madrid",
                        "Aleph-TEA",
                        "Asociación Antares",
                        "Asociación Araya",
                        "Asociación Argadini",
                        "Asociación Cepri",
                        "Asociación Nuevo Horizonte",
                        "Asociación ProTGD",
                        "Astea Henares",
                        "Centro Español del Autismo",
                        "Fundación Aucavi",
                        "Pauta"
                    });


                    //10. Comunidad Foral de Navarra
                    _entidadesPorComunidad.Add("Comunidad Foral de Navarra", new string[]
                    {
                        "Centros Educativos",
                        "Asociación Navarra de Autismo"
                    });


                    //11. Comunidad Valenciana
                    _entidadesPorComunidad.Add("Comunidad Valenciana", new string[]
                    {
                        "Centros Educativos",
                        "APACV",
                        "Fundació Mira'm"
                    });

                    //12. Extremadura
                    _entidadesPorComunidad.Add("Extremadura", new string[]
                    {
                        "Centros Educativos",
                        "APNABA"
                    });

                    //13. Galicia
                    _entidadesPorComunidad.Add("Galicia", new string[]
                    {
                        "Centros Educativos",
                        "Federación Autismo Galicia",
                        "APACAF",
                        "Asociación Aspanaes",
                        "Asociación Os Mecos",
                        "Asociación Raiolas",
                        "Autismo Ourense",
                        "Autismo Vigo",
                        "BATA",
                        "C.E.E. Menela",
                        "Centro Castro Navas",
                        "Fundación Autismo A Coruña",
                        "Fundación Menela"
                    });

                    //14. La Rioja
                    _entidadesPorComunidad.Add("La Rioja", new string[]
                    {
                        "Centros Educativos",
                        "ARPA Autismo Rioja"
                    });


                    //15. Melilla
                    _entidadesPorComunidad.Add("Melilla", new string[]
                    {
                        "Centros Educativos",
                        "Autismo Melilla"
                    });


                    //16. País Vasco
                    _entidadesPorComunidad.Add("País Vasco", new string[]
                    {
                        "Centros Educativos",
                        "APNABI - Autismo Bizkaia",
                        "Asociación Gautena"
                    });

                    //17. Principado de Asturias 
                    _entidadesPorComunidad.Add("Principado de Asturias", new string[]
                    {
                        "Centros Educativos",
                        "Asociación Adansi"
                    });

                    //18. Región de Murcia                           
                    _entidadesPorComunidad.Add("Región de Murcia", new string[]
                    {
                        "Centros Educativos",
                        "Asociación Astrade",
                        "Asteamur",
                        "Aspermur",
                        "Abamur",
                        "Teayecla",
                        "Afapade",
                        "Teayuda",
                        "Autismosomostodos",
                        "Otras asociaciones",
                    });
                }

                return _entidadesPorComunidad;
            }
        }

        /// <summary>
        /// One panel per community. HidePanels uses the same index for this list and for
        /// _comunidades, so the two lists are paired by position and _comunidades needs at least as
        /// many entries.
        /// </summary>
        [SerializeField]
        List<UIPanel> _panelesEntidades;
        /// <summary>
        /// Shared drag area whose target scroll view ShowEntidades switches to the panel on
        /// display, so dragging the background scrolls the visible list.
        /// </summary>
        [SerializeField]
        UIDragScrollView _backgroundEntidades;
        [SerializeField]
        List<ButtonComunity> _comunidades;

        /// <summary>
        /// Both selections are plain strings reset to "" on every enable; only the Entidad setter
        /// touches the confirm button.
        /// </summary>
        string _comunidadSelected;
        string _entidadSelected;

        /// <summary>
        /// Panel last passed to ShowEntidades. It is null until then and is not cleared by
        /// HidePanels or OnEnable, so UnSelectEntidades can act on a panel that is already hidden.
        /// </summary>
        UIPanel _currentPanel;

        /// <summary>
        /// Receives the final choice in Confirm; this class never assigns it, so it has to be set
        /// from outside through _PantallaRegistro.
        /// </summary>
        PantallaRegistro _pantallaRegistro;
        [SerializeField]
        private UIButton _confirmButton;

        #region PROPERTIES
        public string Comunidad
        {
            get
            {
                return _comunidadSelected;
            }
            set
            {
                _comunidadSelected = value;
            }
        }

        /// <summary>
        /// Any assignment, even "", turns the confirm button on; only OnEnable turns it off again.
        /// </summary>
        public string Entidad
        {
            get
            {
                return _entidadSelected;
            }
            set
            {
                _entidadSelected = value;
                _confirmButton.isEnabled = true;
            }
        }

        public PantallaRegistro _PantallaRegistro
        {
            get
            {
                return _pantallaRegistro;
            }
            set
            {
                _pantallaRegistro = value;
            }
        }
        #endregion


        /// <summary>
        /// Runs each time the picker is shown, so a reopened picker starts with no selection, every
        /// panel hidden and confirm disabled.
        /// </summary>
        private void OnEnable()
        {
            _comunidadSelected = "";
            _entidadSelected = "";
            HidePanels();
            _confirmButton.isEnabled = false;
        }

        /// <summary>
        /// For each panel, turns off its colliders and UIButtons so hidden entries cannot take
        /// clicks, then disables and deactivates the panel and paints the community button at the
        /// same index white, which removes any selection tint.
        /// </summary>
        public void HidePanels()
        {
            for (int i = 0; i < _panelesEntidades.Count; ++i)
            {
                _panelesEntidades[i].enabled = true;
                // Without the include-inactive flag only active children are returned, so
                // colliders under inactive children keep their current state.
                BoxCollider[] boxes = _panelesEntidades[i].GetComponentsInChildren<BoxCollider>();
                if (boxes != null)
                {
                    for (int j = 0; j < boxes.Length; j++)
                    {
                        boxes[j].enabled = false;

                        UIButton b = boxes[j].GetComponent<UIButton>();
                        if (b != null)
                        {
                            b.enabled = false;
                        }
                    }
                }
                _panelesEntidades[i].enabled = false;
                _panelesEntidades[i].gameObject.SetActive(false);

                _comunidades[i].GetComponent<UIButton>().defaultColor = Color.white;
                _comunidades[i].GetComponent<UISprite>().color = Color.white;
            }
        }

        /// <summary>
        /// Example: "Aragón" gives three names, so the first three buttons of the panel, inactive
        /// ones included, become "Centros Educativos", "Autismo Aragón" and "Autismo Huesca".
        /// Buttons after the third keep whatever label they had. With only two buttons, the third
        /// name would log "Menos botones que entidades en Aragón" instead.
        /// </summary>
        public void ShowEntidades(UIPanel panel, string comunidad)
        {
            string[] entidades;
            EntidadesPorComunidad.TryGetValue(comunidad, out entidades);
            
            // The true flag includes inactive children, so buttons under hidden objects are also
            // labelled by position.
            UIButton[] buttons = panel.GetComponentsInChildren<UIButton>(true);
            
            for (int i = 0; i < entidades.Length; i++)
            {
                if (i < buttons.Length)
                {
                    if (i < entidades.Length)
                    {
                        buttons[i].GetComponentInChildren<UILabel>(true).text = entidades[i];
                    }
                    else
                    {
                        Debug.LogError("Menos entidades que botones");
                    }    
                }
                else
                {
                    Debug.LogError("Menos botones que entidades en " + comunidad);
                }   
            }

            // The panel is activated before its colliders are gathered because the collider lookup
            // below skips inactive objects and would find nothing while the panel is still hidden.
            panel.gameObject.SetActive(true);
            panel.enabled = true;
            BoxCollider[] boxes = panel.GetComponentsInChildren<BoxCollider>();
            if (boxes != null)
            {
                for (int j = 0; j < boxes.Length; j++)
                {
                    boxes[j].enabled = true;
                    UIButton b = boxes[j].GetComponent<UIButton>();
                    if (b != null)
                    {
                        // Every entity button goes back to white, clearing any tint left from an
                        // earlier choice; each button's object needs a UISprite here.
                        b.defaultColor = Color.white;
                        b.GetComponent<UISprite>().color = Color.white;
                        b.enabled = true;
                    }
                }
            }


            // The other panels are only deactivated; unlike in HidePanels, their colliders and
            // buttons are left enabled.
            for (int i = 0; i < _panelesEntidades.Count; ++i)
            {
                if (_panelesEntidades[i] != panel)
                {
                    _panelesEntidades[i].gameObject.SetActive(false);
                }
            }

            // The table is laid out only after the labels change and the panel is active, so it
            // places the current entries; the panel needs a UITable somewhere below it.
            panel.GetComponentInChildren<UITable>().Reposition();

            _backgroundEntidades.scrollView = panel.GetComponent<UIScrollView>();

            _currentPanel = panel;
        }

        /// <summary>
        /// Paints every active ButtonEntidades in the current panel white except currentEntidad, so
        /// only the chosen entry stays highlighted; it does nothing before any panel has been
        /// shown.
        /// </summary>
        public void UnSelectEntidades(ButtonEntidades currentEntidad)
        {
            if (_currentPanel != null)
            {
                ButtonEntidades[] buttons = _currentPanel.GetComponentsInChildren<ButtonEntidades>();
                for (int i = 0; i < buttons.Length; ++i)
                {
                    if (buttons[i] != currentEntidad)
                    {
                        buttons[i].GetComponent<UIButton>().defaultColor = Color.white;
                        buttons[i].GetComponent<UISprite>().color = Color.white;
                    }
                }
            }
        }

        /// <summary>
        /// The entity goes first and the community second. The selections are not cleared here; the
        /// next OnEnable clears them.
        /// </summary>
        public void Confirm()
        {
            _PantallaRegistro.SetComunidad(_entidadSelected, _comunidadSelected);
            Hide();
        }

        /// <summary>
        /// Deactivating the object means the next activation runs OnEnable and its reset.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
