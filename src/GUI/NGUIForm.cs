/*
 * Collects the values for one server request and hands them, paired with the configured field
 * names, to the NetworkManager. The request goes either to a Flask route with a method or to a
 * plain URL. Values come from three lists: UI widgets in _fields read at submit time, fixed
 * strings in _fields2, and _fieldsMultiples, which AddField fills and ClearFields empties. Every
 * submit first checks that names and values match in count, and only logs an error if they don't.
 * The NetworkManager also receives the screen and view configured to follow the request.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TallaRen.GUI
{
	public class NGUIForm : MonoBehaviour
	{
    #region Variables
    /// <summary>
    /// _url. Url a la que realizar la petición
    /// </summary>
    [SerializeField]
		private string _url;

    /// <summary>
    /// _names. Lista de campos de la url
    /// </summary>
		[SerializeField]
		private List<string> _names;

    /// <summary>
    /// _siguientePantalla. La siguiente vita a ver en el menu inferior. 
    /// </summary>
    [SerializeField]
    private Pantalla _siguientePantalla;

    /// <summary>
    /// _siguienteVista. Si no lleva siguiente pantalla, entonces, la siguiente vista a mostrar.
    /// </summary>
    [SerializeField]
    private Vista _siguienteVista;

    /// <summary>
    /// _networkManager.
    /// </summary>
    private NetworkManager _networkManager;

    /// <summary>
    /// Chooses WebRequestFlask with _route and _method over the URL-based methods. SubmitPics
    /// always uses _url, and SubmitImage and SubmitImage2 always use _route, whatever this says.
    /// </summary>
    [SerializeField]
    [Header("------ Flask API ------")]
    private bool _usingFlaskAPI;

    /// <summary>
    /// Passed with _route to every WebRequestFlask call.
    /// </summary>
    [SerializeField]
    private Method _method;
    #endregion

    #region Propiedades
    public Vista SiguienteVista
    {
      get
      {
        return _siguienteVista;
      }

      set
      {
        _siguienteVista = value;
      }
    }

    /// <summary>
    /// Values are appended in call order, so callers must add them in the order of _names.
    /// GUIAgenda, for example, adds email, session and then agenda id.
    /// </summary>
    public void AddField(string campo)
    {
      _fieldsMultiples.Add(campo);
    }

    /// <summary>
    /// Returns the list itself, so callers can fill it before SubmitFields2.
    /// </summary>
    public List<string> Fields2
    {
      get
      {
        return _fields2;
      }
    }

    /// <summary>
    /// Must be called between uses, because SubmitN and SubmitImage2 do not empty the list
    /// themselves.
    /// </summary>
    public void ClearFields()
    {
      _fieldsMultiples.Clear();
    }

    public string Route
    {
      get
      {
        return _route;
      }

      set
      {
        _route = value;
      }
    }
    #endregion

    #region Eventos
    /// <summary>
    /// Evento que se lanza al habilitar este elemento.
    /// </summary>
    void OnEnable()
    {
      // SubmitN and SubmitImage2 fetch this again if it is still null when they run.
      _networkManager = Manager<NetworkManager>.Instance;
    }

    public void SubmitFields2(params ResponseHandler[] responses)
    { 
      // Unlike Submit, this passes GUIManager.VistaAnterior in place of _siguienteVista, and false
      // where Submit passes true. Only the Flask request receives the response handlers.
      if (_names.Count == _fields2.Count)
      {
        if (_usingFlaskAPI)
        {
          _networkManager.WebRequestFlask(_route, _method, _names, _fields2, _siguientePantalla, Manager<GUIManager>.Instance.VistaAnterior, false, false, false, null, responses);
        }
        else
        {
          _networkManager.PostMethod(_url, _names, _fields2, _siguientePantalla, Manager<GUIManager>.Instance.VistaAnterior, false, false, false);
        }
      }
      else
      {
        Debug.LogError("Formato erróneo para método Post " + _names.Count + ", " + _fields2.Count);
      }
    }

    public void Submit(bool login = false, params ResponseHandler[] responses)
    {
      List<string> fields = new List<string>();

      // Each widget gives its UIInput value, else its UIPopupList value, else its UILabel text. A
      // null slot adds an empty string. A widget with none of the three adds nothing, which makes
      // the count check below fail.
      for (int i = 0; i < _fields.Count; i++)
      { 
        GameObject obj = _fields[i];

        if (obj == null)
        {
          fields.Add("");
        }
        else
        {
          UIInput uiInput = obj.GetComponent<UIInput>();

          if (uiInput != null)
          {
            fields.Add(uiInput.value);
          }
          else
          {
            UIPopupList uiPopupList = obj.GetComponent<UIPopupList>();

            if (uiPopupList != null)
            {
              fields.Add(uiPopupList.value);
            }
            else
            {
              UILabel uiLabel = obj.GetComponent<UILabel>();

              if (uiLabel != null)
              {
                fields.Add(uiLabel.text);
              }
            }
          }
        }
      }

      if (_names.Count == fields.Count)
      {
        // With Flask the login flag makes no difference to the call. On the URL path it selects
        // PostMethodLogin.
        if (_usingFlaskAPI)
        {
          if (!login)
          {
            _networkManager.WebRequestFlask(_route, _method, _names, fields, _siguientePantalla, _siguienteVista, true, false, false, null, responses);
          }
          else if (login)
          {
            _networkManager.WebRequestFlask(_route, _method, _names, fields, _siguientePantalla, _siguienteVista, true, false, false, null, responses);
          }
        }
        else
        {
          if (!login)
          {
            _networkManager.PostMethod(_url, _names, fields, _siguientePantalla, _siguienteVista);
          }
          else if (login)
          {
            _networkManager.PostMethodLogin(_url, _names, fields, _siguientePantalla, _siguienteVista);
          }
        }
      }
      else
      {
        Debug.LogError("Formato erróneo para método Post " + _names.Count + ", " + fields.Count);
      }
    }

    /// <summary>
    /// Builds the name list by repeating _names n times, with each name suffixed by its index
    /// unless unico is set. For example, _names {a, b} with n = 2 gives a0, b0, a1, b1, then
    /// "total" with value "2". So _fieldsMultiples must already hold 4 values. With unico and n = 1
    /// the names are sent unchanged.
    /// </summary>
    public void SubmitN(int n, bool unico = false, bool cambiarVista = true, bool notificaciones = false, bool familiar = false, object obj = null, params ResponseHandler[] responses)
    {
      List<string> names = new List<string>();

      for (int i = 0; i < n; i++)
      {
        for (int j = 0; j < _names.Count; j++)
        {
          if (!unico)
          {
            names.Add(_names[j] + i.ToString());
          }
          else
          {
            names.Add(_names[j]);
          }
        }
      }

      if (!unico)
      {
        // Añadimos el número de tareas al final.
        names.Add("total");
        // The total goes into _fieldsMultiples itself and stays there until ClearFields.
        _fieldsMultiples.Add(n.ToString());
      }

      // An empty name list is also rejected; n = 0 with unico gives one.
      if (names.Count == _fieldsMultiples.Count && names.Count != 0)
      {
        if (_usingFlaskAPI)
        {
          if (_networkManager == null)
          {
            _networkManager = Manager<NetworkManager>.Instance;
          }

          _networkManager.WebRequestFlask(_route, _method, names, _fieldsMultiples, _siguientePantalla, _siguienteVista, cambiarVista, notificaciones, familiar, obj, responses);
        }
        else
        {
          // Here the response handlers also go to the URL-based request, unlike in Submit.
          _networkManager.PostMethod(_url, names, _fieldsMultiples, _siguientePantalla, _siguienteVista, cambiarVista, notificaciones, familiar, responses);
        }
      }
      else
      {
        Debug.LogError(_url + " Formato erróneo para método Post, names = " + names.Count + ", fields = " + _fieldsMultiples.Count + ", " + name, this);
      }
    }

    /// <summary>
    /// Reads the widgets the same way Submit does, but always sends with GetMethod to _url.
    /// </summary>
    public void SubmitPics()
    {
      List<string> fields = new List<string>();

      foreach (GameObject obj in _fields)
      {
        if (obj == null)
        {
          fields.Add("");
        }
        else
        {
          UIInput uiInput = obj.GetComponent<UIInput>();

          if (uiInput != null)
          {
            fields.Add(uiInput.value);
          }
          else
          {
            UIPopupList uiPopupList = obj.GetComponent<UIPopupList>();

            if (uiPopupList != null)
            {
              fields.Add(uiPopupList.value);
            }
            else
            {
              UILabel uiLabel = obj.GetComponent<UILabel>();

              if (uiLabel != null)
              {
                fields.Add(uiLabel.text);
              }
            }
          }
        }
      }

      if (_names.Count == fields.Count)
      {
        _networkManager.GetMethod(_url, _names, fields, _siguientePantalla, _siguienteVista);
      }
      else
      {
        Debug.LogError("Formato erróneo para método Post");
      }
    }

    public void SubmitImage(byte[] bytes, bool rec = false, string forcedName = "", params ResponseHandler[] responses)
    {
      List<string> fields = new List<string>();

      foreach (GameObject obj in _fields)
      {
        if (obj == null)
        {
          fields.Add("");
        }
        else
        {
          // Only a UITexture on the object or its children counts; an object without one adds
          // nothing. Each texture is renamed to forcedName and that name is sent as its value.
          UITexture uiTexture = obj.GetComponentInChildren<UITexture>();

          if (uiTexture != null)
          {
            Debug.Log("############ " + obj.name, obj);
            uiTexture.mainTexture.name = forcedName;
            fields.Add(uiTexture.mainTexture.name);
            Debug.Log("//////////////////////// " + uiTexture.mainTexture.name);
          }
        }
      }

      if (_names.Count == fields.Count)
      {
        Debug.Log("Submitting image...", this);
        // The image bytes go to _route with _siguienteVista. rec and forcedName are passed on
        // unchanged.
        _networkManager.PostMethodImg(_route, _names, fields, bytes, _siguienteVista, rec, forcedName, responses);
      }
      else
      {
        Debug.LogError("Formato erróneo para método Post");
      }
    }

    /// <summary>
    /// Pairs _names directly with _fieldsMultiples, without the suffixes or total that SubmitN
    /// adds. The list is not cleared afterwards.
    /// </summary>
    public void SubmitImage2(byte[] bytes, bool rec = false, string forcedName = "")
    {
      if(_names.Count == _fieldsMultiples.Count && _names.Count != 0)
      {
        if(_networkManager == null)
        {
          _networkManager = Manager<NetworkManager>.Instance;
        }

        _networkManager.PostMethodImg(_route, _names, _fieldsMultiples, bytes, _siguienteVista, rec, forcedName);
      }
      else
      {
        Debug.LogError("Formato erróneo para método Post");
      }
    }
    #endregion

    #region Campos para los intercambios con API flask.
    /// <summary>
    /// Lista de campos a rellenar.
    /// </summary>
    [SerializeField]
    private List<GameObject> _fields = new List<GameObject>();

    /// <summary>
    /// Lista de campos a rellenar. Para los métodos que no usen gameObjects.
    /// </summary>
    [SerializeField]
    private List<string> _fields2 = new List<string>();

    /// <summary>
    /// Lista de campos a rellenar. Para los métodos que no usen gameObjects y tengan una
    /// cantidad variable de campos.
    /// </summary>
    [SerializeField]
    private List<string> _fieldsMultiples = new List<string>();

    /// <summary>
    /// Ruta del Flask API.
    /// </summary>
    [SerializeField]
    private string _route = "";
    #endregion
  }
}
