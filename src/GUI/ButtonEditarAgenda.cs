using UnityEngine;
using TallaRen.GUI;

namespace TallaRen.GUI
{
	public class ButtonEditarAgenda : MonoBehaviour
	{
    #region Variables
    /// <summary>
    /// Etiqueta de texto del botón.
    /// </summary>
    [SerializeField]
    private UILabel _label;

    /// <summary>
    /// Fondo del botón.
    /// </summary>
    [SerializeField]
    private UISprite _fondo;

    /// <summary>
    /// Botón asociado a este script.
    /// </summary>
    private UIButton _button;

    /// <summary>
    /// Vista de edición.
    /// </summary>
    [SerializeField]
    private VistaController _vistaEditar;

    /// <summary>
    /// Atributo de si está en modo de edición.
    /// </summary>
    private bool _modoEdicion;

    /// <summary>
    /// Gestor de GUI.
    /// </summary>
    private GUIManager _guiManager;
    #endregion

    #region Propiedades
    /// <summary>
    /// Propiedad para habilitar o no el botón.
    /// </summary>
    public bool EnableButton
    {
      get
      {
        if (_button != null)
        {
          return _button.isEnabled;
        }
        else
        {
          return GetComponent<UIButton>().isEnabled;
        }
      }

      set
      {
        if (_button != null)
        {
          _button.isEnabled = value;
        }
        else
        {
          GetComponent<UIButton>().isEnabled = value;
        }
      }
    }

    public bool ModoEdicion
    {
      get
      {
        return _modoEdicion;
      }

      set
      {
        _modoEdicion = value;

        // The label always reads "Editar" whatever the mode.
        _label.text = "Editar";
      }
    }
    #endregion

    #region Eventos
    public void Editar()
    {
      Manager<GUIManager>.Log("Editar: " + ModoEdicion + ", " + _vistaEditar.DataChanged + ", " + _vistaEditar);

      // Leaving edit mode with unsaved changes asks for cancellation first, except in Hoy.
      if (ModoEdicion && !(_vistaEditar is VistaHoy) && _vistaEditar.DataChanged)
      {
        _guiManager.ShowCancel();
      }
      else
      {
        ModoEdicion = !ModoEdicion;
        _vistaEditar.Editar(ModoEdicion);
      }
    }

    public void SalirEditar()
    {
      ModoEdicion = false;
      _vistaEditar.Editar(false);
    }

    void OnEnable()
    {
      _guiManager = Manager<GUIManager>.Instance;
    }
    #endregion

    #region Metodos
    void Start()
    {
      _button = GetComponent<UIButton>();
    }

    /// <summary>
    /// Método para mostrar u ocultar botón de Edit. Para ello cambiamos su transparencia a 0.
    /// </summary>
    /// <param name="show">Si mostramos u ocultamos el botón.</param>
    public void Show(bool show)
    {
      _fondo.enabled = show;
      _label.enabled = show;
    }
    #endregion
  }
}
