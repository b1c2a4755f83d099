/*
 * Wraps every HTTP exchange the app makes in Unity coroutines and turns each outcome into a GUI
 * change. The public entry methods store the request context in shared fields: the current and
 * next Pantalla and Vista, the url, and the names and values. They then start one of the Process
 * coroutines. Each coroutine builds its URL from _mainURL, sends a form or a query, stores the
 * body in _lastResponse or _lastResponseNotify, and sets a Finished flag that callers poll. A
 * request succeeds either on an HTTP 2xx status (the Flask path, through CheckResponse) or when
 * the body contains "OK"; failures open a connection or generic error dialog. Requests need
 * _mainURL, which Start resolves first; FinishedServer reports when that is done.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Text;
using SimpleJSON;
using TallaRen;
using TallaRen.GUI;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System;
using System.Net;
using System.Collections.Generic;

namespace TallaRen {
	/// <summary>
	/// Callback run after a successful request; in ManageHandlers the second argument is the obj
	/// given to WebRequestFlask, otherwise null.
	/// </summary>
	public delegate void ResponseHandler(Response response, object arg = null);

	/// <summary>
	/// Pairs the HTTP status code with the body text and hands both to ResponseHandler callbacks.
	/// </summary>
	public class Response {
		int _responseCode;
		string _responseText;
		System.Type _type;

		public Response(int responseCode, string responseText)
		{
			_responseCode	= responseCode;
			_responseText	= responseText;
		}

		public int Code {
			get {
				return _responseCode;
			}
		}

		public string Text {
			get {
				return _responseText;
			}
		}
	}

	public class NetworkManager : Manager<NetworkManager> {
		public const string MAIN_URL = "http://www.app-server.example/";
		public const string PICTOGRAMS = "http://arasaac.org/api/";
		public const string PICTOGRAMS_IPV6 = "http://arasaac.org.sixxs.org/api/";
		public const string CGI_SERVIDOR = "getServidor.cgi";

		/// <summary>
		/// Body of the latest main request, parsed by CheckLastResponse, CheckError, CheckFamiliar
		/// and GetServer; after a Flask success ManageHandlers overwrites it with "JSON".
		/// </summary>
		string _lastResponse = "";
		/// <summary>
		/// Body of the latest notification request, written by ProcessPostMethodNotificaciones
		/// instead of _lastResponse.
		/// </summary>
		string _lastResponseNotify = "";
		string _nombreFichero = "";
		/// <summary>
		/// When false, ProcessWebRequest skips the Carga loading screen and ManageHandlers leaves
		/// the current screen and view in place.
		/// </summary>
		bool _cambiarVista = true;
		string _mainURL;

		Pantalla _pantallaActual;
		Pantalla _siguientePantalla;
		Vista    _vistaActual;
		Vista    _siguienteVista;

		List<string> _lastNames;
		List<string> _lastValues;

		string _lastUrl;
		/// <summary>
		/// Factory that rebuilds the last coroutine with the same arguments; Retry needs a fresh
		/// enumerator because a finished IEnumerator cannot restart.
		/// ProcessPostMethodNotificaciones and ProcessPostMethodServer never set it, so after them
		/// Retry replays the request before.
		/// </summary>
		System.Func<IEnumerator> _lastRequest;
		string _errorTitle;
		string _errorText;
		/// <summary>
		/// Three separate completion flags so polling for a notification or for the server address
		/// does not depend on the main request.
		/// </summary>
		bool _finished;
		bool _finishedNotify;
		bool _finishedServer;
		bool _ipv6;
		/// <summary>
		/// Appended to the host when _ipv6 is true, both in GetServer and in AddSufijoURL.
		/// </summary>
		private string _sufijoIpv6 = ".sixxs.org";


		#region Get&Set
		/// <summary>
		/// The setter ignores Vista.None, so a call that passes no view keeps the previous one. For
		/// example, after Vista.Usuario was set, a PostMethod with the default Vista.None still
		/// navigates to Vista.Usuario.
		/// </summary>
		public Vista SiguienteVista {
			set {
				if(value != Vista.None)
					_siguienteVista = value;
			}
			get {
				return _siguienteVista;
			}
		}

		public string _LastResponse {
			get {
				return _lastResponse;
			}
			set {
				_lastResponse = value;
			}
		}

		public string _LastResponseNotify {
			get {
				return _lastResponseNotify;
			}
			set {
				_lastResponseNotify = value;
			}
		}

		public string NombreFichero {
			get {
				return _nombreFichero;
			}
		}

		/// <summary>
		/// Reset to false when a main request starts and set to true once its reply arrives.
		/// ProcessWebRequest sets it even on failure; login, familiar and GetMethod set it only on
		/// success.
		/// </summary>
		public bool Finished {
			private set {
				_finished = value;
			}
			get {
				return _finished;
			}
		}

		public bool _FinishedNotify {
			set {
				_finishedNotify = value;
			}
			get {
				return _finishedNotify;
			}
		}

		public bool FinishedServer {
			set {
				_finishedServer = value;
			}
			get {
				return _finishedServer;
			}
		}

		public bool _CambiarVista {
			set {
				_cambiarVista = value;
			}
			get {
				return _cambiarVista;
			}
		}

		public string MainUrl {
			get {
				return _mainURL;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Clears the flags and resolves _mainURL before any other request can build its URL.
		/// </summary>
		protected void Start() {
			_ipv6 = false;
			_finishedServer = false;
			StartCoroutine(ProcessPostMethodServer(CGI_SERVIDOR));
		}

		/// <summary>
		/// Takes one of three routes. With neither flag set it goes to ProcessWebRequest on the
		/// /cgi-bin/ path. With familiar only it goes to ProcessPostMethodFamiliar, where responses
		/// are not passed on. With notificaciones set it goes to a non-Flask POST through
		/// ProcessPostMethodNotificaciones, which resets _finishedNotify instead of Finished. The
		/// current screen and view are captured first so ManageHandlers and Cancel know where to
		/// go.
		/// </summary>
		public void PostMethod(string url, List<string> names, List<string> values, Pantalla siguientePantalla, Vista siguienteVista = Vista.None, bool cambiarVista = true, bool notificaciones = false, bool familiar = false, params ResponseHandler[] responses) {
			_siguientePantalla = siguientePantalla;
			_pantallaActual = GUIManager.Instance.PantallaActual;
			SiguienteVista	= siguienteVista;
			_vistaActual 	= GUIManager.Instance.VistaActual;
			_lastUrl	 	= url;
			_lastNames		= names;
			_lastValues		= values;
			_cambiarVista	= cambiarVista;

			if(!notificaciones && !familiar) {
				Finished		= false;
				Debug.Log("@_@ " + url + ", names = " + names + ", values = " + values);
				StartCoroutine(ProcessWebRequest(url, names, values, false, Method.None, null, responses));
			}
			else if(familiar && !notificaciones) {
				Finished		= false;
				StartCoroutine(ProcessPostMethodFamiliar(url, names, values));
			}
			else {
				_finishedNotify = false;
				StartCoroutine(ProcessPostMethodNotificaciones(url, names, values, Method.Post, false, responses));
			}
		}

		/// <summary>
		/// Routes the same way as PostMethod but in Flask mode. The URL uses port 5000, the given
		/// method is used, success is judged by status code, and obj reaches the handlers on the
		/// main route.
		/// </summary>
		public void WebRequestFlask(string url, Method method, List<string> names, List<string> values, Pantalla siguientePantalla, Vista siguienteVista = Vista.None, bool cambiarVista = true, bool notificaciones = false, bool familiar = false, object obj = null, params ResponseHandler[] responses) {
			_siguientePantalla = siguientePantalla;
			_pantallaActual = GUIManager.Instance.PantallaActual;
			SiguienteVista	= siguienteVista;
			_vistaActual 	= GUIManager.Instance.VistaActual;
			_lastUrl	 	= url;
			_lastNames		= names;
			_lastValues		= values;
			_cambiarVista	= cambiarVista;

			if(!notificaciones && !familiar) {
				Finished		= false;
				Debug.Log("@_@ " + url + ", names = " + names + ", values = " + values);
				StartCoroutine(ProcessWebRequest(url, names, values, true, method, obj, responses));
			}
			else if(familiar && !notificaciones) {
				Finished		= false;
				StartCoroutine(ProcessPostMethodFamiliar(url, names, values));
			}
			else {
				_finishedNotify = false;
				StartCoroutine(ProcessPostMethodNotificaciones(url, names, values, method, true, responses));
			}
		}

		/// <summary>
		/// Resets both completion flags, unlike PostMethod, which resets only the one for its
		/// route.
		/// </summary>
		public void PostMethodLogin(string url, List<string> names, List<string> values, Pantalla siguientePantalla, Vista siguienteVista = Vista.None) {
			Finished		= false;
			_finishedNotify = false;
			_siguientePantalla = siguientePantalla;
			_pantallaActual = GUIManager.Instance.PantallaActual;
			SiguienteVista	= siguienteVista;
			_vistaActual 	= GUIManager.Instance.VistaActual;
			_lastUrl	 	= url;
			_lastNames		= names;
			_lastValues		= values;
			StartCoroutine(ProcessPostMethodLogin(url, names, values));
		}

		public void PostMethodServer(string url) {
			_finishedServer = false;
			_finishedNotify = false;
			_lastUrl = url;

			StartCoroutine(ProcessPostMethodServer(url));
		}

		/// <summary>
		/// When rec is true or forcedName is non-empty, ProcessPostMethodImgRec names the file and
		/// runs handlers. Otherwise ProcessPostMethodImg names the file after the user's email hash
		/// and updates the profile picture. Neither route records the current screen.
		/// </summary>
		public void PostMethodImg(string url, List<string> names, List<string> values, byte[] bytes, Vista siguienteVista = Vista.Usuario, bool rec = false, string forcedName = "", params ResponseHandler[] responses) {
			Log("*** " + url + " --- " + siguienteVista);
			_lastUrl = url;
			_lastNames = names;
			_lastValues = values;
			SiguienteVista = siguienteVista;
			if (rec || forcedName.Length > 0)
				StartCoroutine(ProcessPostMethodImgRec(url, names, values, bytes, forcedName, responses));
			else
				StartCoroutine(ProcessPostMethodImg(url, names, values, bytes));
		}

		/// <summary>
		/// Queries the external pictogram API instead of _mainURL, using the IPv6 host when _ipv6
		/// is set.
		/// </summary>
		public void GetMethod(string url, List<string> names, List<string> values, Pantalla siguientePantalla, Vista siguienteVista = Vista.None) {
			Finished		= false;
			_siguientePantalla = siguientePantalla;
			_pantallaActual = GUIManager.Instance.PantallaActual;
			SiguienteVista	= siguienteVista;
			_vistaActual 	= GUIManager.Instance.VistaActual;
			_lastUrl	 	= url;
			_lastNames		= names;
			_lastValues		= values;
			StartCoroutine(ProcessGetMethod(url, names, values));
		}
		#endregion

		#region Buttons methods

		/// <summary>
		/// Requires an earlier coroutine to have set _lastRequest; before that it is null.
		/// </summary>
		public void Retry() {
			GUIManager.Instance.HideErrorConexion();
			StartCoroutine(_lastRequest());
		}

		/// <summary>
		/// With cambiar true, returns to the view saved when the request started if the user was on
		/// Principal, otherwise to Login. With false it only closes the dialogs.
		/// </summary>
		public void Cancel(bool cambiar = true) {
			GUIManager.Instance.HideErrorConexion();
			GUIManager.Instance.HideErrorGenerico();
			if(cambiar) {
				if(_pantallaActual == Pantalla.Principal)
					GUIManager.Instance.VistaActual = _vistaActual;
				else
					GUIManager.Instance.PantallaActual = Pantalla.Login;
			}
		}

		/// <summary>
		/// Removes the stored credentials so the next start does not log in again automatically,
		/// then logs out through the principal controller.
		/// </summary>
		public void ErrorConexion () {
			PlayerPrefs.DeleteKey("email");
			PlayerPrefs.DeleteKey("password");
			(GUIManager.Instance.GetPantallaController(PANTALLAS.PRINCIPAL) as PrincipalController).Logout();
			GUIManager.Instance.HideErrorGenerico();
		}
		#endregion

		/// <summary>
		/// Plain substring test, so "OK" anywhere in the body, even inside a longer word, counts as
		/// success.
		/// </summary>
		private bool CheckLastResponse() {
			return _lastResponse.Contains("OK");
		}

		/// <summary>
		/// Trace: for "ERROR SESION: Usuario no valido." the title steps give "ERROR SESION:" and
		/// then "ERROR SESION". The text steps give the whole phrase, then ": Usuario no valido.",
		/// then " Usuario no valido." with a leading space, since ':' is outside the class. Digits
		/// or ñ end the text early, and with no match both values are empty.
		/// </summary>
		private void CheckError() {
			Match errorTitleMatch	 = new Regex("ERROR [A-ZÁÉÍÓÚ]+:").Match(_lastResponse);
			errorTitleMatch		 = new Regex("ERROR [A-ZÁÉÍÓÚ]+").Match(errorTitleMatch.Value);
			_errorTitle 			 = errorTitleMatch.Value;

			Match match 			 = new Regex("ERROR [A-ZÁÉÍÓÚ]+: [a-zA-Z áéíóúÁÉÍÓÚ.]+").Match(_lastResponse);
			match					 = new Regex(": [a-zA-Z áéíóúÁÉÍÓÚ.]+").Match(match.Value);
			match 					 = new Regex("[a-zA-Z áéíóúÁÉÍÓÚ.]+").Match(match.Value);
			_errorText 				 = match.Value;
		}

		/// <summary>
		/// Peels the first h2 heading step by step: "&lt;h2&gt; Alta hecha&lt;/h2&gt;" gives "&gt;
		/// Alta hecha&lt;", then " Alta hecha", then "Alta hecha" once the leading spaces are
		/// dropped. With no heading it returns an empty string.
		/// </summary>
		private string CheckFamiliar() {
			Match match = new Regex("<h2> .+<\\/h2>").Match(_lastResponse);
			match 		= new Regex("> .+<").Match(match.Value);
			match 		= new Regex("( [^<>]+)").Match(match.Value);
			match 		= new Regex("( .+)").Match(match.Value);
			match 		= new Regex("[^ ].*").Match(match.Value);

			return match.Value;
		}

		#region Coroutines
		/// <summary>
		/// With null names or values it moves straight to the next screen and sends nothing.
		/// Duplicate names make Dictionary.Add throw, and values shorter than names throw on
		/// indexing.
		/// </summary>
		private IEnumerator ProcessWebRequest(string url, List<string> names, List<string> values, bool isFlask = false, Method method = Method.None, object obj = null, params ResponseHandler[] handlers) {
			_lastRequest = () => ProcessWebRequest(url, names, values, isFlask, method, obj, handlers);
			if(names == null || values == null) {
				GUIManager.Instance.PantallaActual = _siguientePantalla;
				yield break;
			}

			if(_cambiarVista)
				GUIManager.Instance.Carga();

			// CGI requests go to /cgi-bin/ on the default port and Flask requests to port 5000 of
			// the same host.
			string completeURL	= _mainURL + "/cgi-bin/" + url;

			if(isFlask)
				completeURL		= _mainURL + ":5000/" + url;

			Debug.Log("Fetching " + completeURL);

			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for(int i = 0; i < names.Count; i++) {
				Debug.Log("#####" + names[i]);
				dictionary.Add(names[i], values[i]);
			}
			UnityWebRequest www = null;

			if(isFlask) {
				switch(method) {
					case Method.Get:
						string completeQuery = completeURL + "?" + DictionaryToQueryString(dictionary);
						Log("FLASK GET ***** " + completeURL);
						www = UnityWebRequest.Get(completeQuery);
					break;
					case Method.Post:
						Log("FLASK POST ***** " + completeURL);
						www = UnityWebRequest.Post(completeURL, dictionary);
					break;
				}
			} else {
				www = UnityWebRequest.Post(completeURL, dictionary);
				www.chunkedTransfer = false;
			}

			yield return www.SendWebRequest();

			// Finished is set before success is checked, so anything polling it wakes on errors
			// too.
			_lastResponse = www.downloadHandler.text;
			Finished = true;

			ManageHandlers(www, isFlask, true, obj, handlers);
			www.Dispose();
		}

		/// <summary>
		/// Flask replies are judged by status code, and non-Flask replies by transport error and
		/// then by the "OK" text. On success the handlers run, and if cambio and _cambiarVista are
		/// both true the app moves to SiguienteVista when on Principal, or else to
		/// _siguientePantalla.
		/// </summary>
		private void ManageHandlers(UnityWebRequest www, bool isFlask, bool cambio, object obj = null, params ResponseHandler[] handlers) {
			if(isFlask) {
				Response response = new Response((int)www.responseCode, www.downloadHandler.text);

				Log("(" + response.Code + " " + response.Text + ")");

				if(CheckResponse(response)) {
					if(handlers != null) {
						// Handlers read the real body from response.Text; _lastResponse only holds
						// the marker "JSON" afterwards.
						_lastResponse = "JSON";
						for(int i = 0; i < handlers.Length; i++) {
							if(obj == null)
								handlers[i](response, null);
							else
								handlers[i](response, obj);
						}
					}
					if(cambio && _cambiarVista) {
						if(_pantallaActual == Pantalla.Principal)
							GUIManager.Instance.VistaActual = SiguienteVista;
						else
							GUIManager.Instance.PantallaActual = _siguientePantalla;
					}
				}
				else {
					// Non-2xx Flask body is read as JSON; "Titulo" becomes the dialog title, and
					// "Error", when present, becomes the message, otherwise the raw body is shown.
					Log(www.url.Split('?')[0] + " (error) ---> " + _lastResponse);
					//La respuesta viene en formato JSON, tal y como hemos acordado
					JSONNode N = JSONNode.Parse(response.Text);
					// El título viene en la respuesta ("Titulo"), así un error de sesión también cierra la sesión
					_errorTitle = N == null ? "" : (string)N["Titulo"];
					if(N != null && N["Error"] != null)
						GUIManager.Instance.ShowErrorGenerico(_errorTitle, N["Error"]);
					else
						GUIManager.Instance.ShowErrorGenerico(_errorTitle, _lastResponse);
				}
			}
			else {
				// Order matters: a transport error is shown before the body is examined, so an
				// empty body after a failed connection never reaches CheckError.
				if(!string.IsNullOrEmpty(www.error)) {
					Debug.Log(www.error);
					GUIManager.Instance.ShowErrorConexion();
				}
				else if(!CheckLastResponse()) {
					Debug.Log(www.url.Split('?')[0] + " (error) ---> " + _lastResponse);
					CheckError();
					GUIManager.Instance.ShowErrorGenerico(_errorTitle, _errorText);
				}
				else {
					Response response = new Response((int)www.responseCode, www.downloadHandler.text);
					if(handlers != null) {
					for(int i = 0; i < handlers.Length; i++) {
							handlers[i](response, null);
						}
					}
					Debug.Log(www.url + " ---> " + _lastResponse);
					if(cambio && _cambiarVista) {
						if(_pantallaActual == Pantalla.Principal)
							GUIManager.Instance.VistaActual = SiguienteVista;
						else
							GUIManager.Instance.PantallaActual = _siguientePantalla;
					}
				}
			}
		}

		/// <summary>
		/// Pulls a host such as "host.example:80" out of "&lt;body&gt;…&lt;/body&gt;" in
		/// _lastResponse and adds the suffix when _ipv6 is set. The final assignment replaces that
		/// result with the TALLAREN_SERVER environment variable or, when it is unset, the fixed
		/// fallback.
		/// </summary>
		private void GetServer() {
			Match match = new Regex("<body>[a-zA-Z0-9:.\\/-]+<\\/body>").Match(_lastResponse);
			match = new Regex(">[a-zA-Z0-9:.\\/-]+<").Match(match.Value);
			match = new Regex("[a-zA-Z0-9:.\\/-]+").Match(match.Value);

			if(_ipv6)
				_mainURL = match.Value + _sufijoIpv6;
			else
				_mainURL = match.Value;
			_mainURL = System.Environment.GetEnvironmentVariable("TALLAREN_SERVER") ?? "http://203.0.113.10";
			Debug.Log("SERVER = " + _mainURL);
		}

		/// <summary>
		/// Escapes values but not keys and joins pairs in the dictionary's enumeration order;
		/// {"a":"x y","b":"1"} gives "a=x%20y&amp;b=1", and an empty dictionary gives "".
		/// </summary>
		private string DictionaryToQueryString(Dictionary<string, string> dict) {
			if (dict.Count == 0)
				return string.Empty;

			StringBuilder resultado = new StringBuilder();
			int index = 0;
			foreach (string key in dict.Keys) {
				// codificamos el String (UTF-8 con %XX, así un espacio, un & o una tilde llegan tal cual)
				string valor = Uri.EscapeDataString(dict[key]);
				resultado.AppendFormat((index == (dict.Count - 1)) ? "{0}={1}" : "{0}={1}&", key, valor);
				index++;
			}
			return resultado.ToString();
		}

		/// <summary>
		/// Sets _ipv6 before fetching, so a later GetServer and GetMethod both use the suffixed
		/// hosts.
		/// </summary>
		private IEnumerator AddSufijoURL(string mainURL, string url) {
			_ipv6 = true;
			Debug.LogError("sufigourl");
			string completeURL = mainURL + _sufijoIpv6 + url;
			WWW www = new WWW(completeURL);
			yield return www;

			_lastResponse = www.text;

			if(!string.IsNullOrEmpty(www.error)) {
				Debug.Log(www.error);
				GUIManager.Instance.ShowErrorConexion();
			}
			else {
				GetServer();
				Debug.Log("SERVER!!!!" + _mainURL);
				_finishedServer = true;
			}
		}

		/// <summary>
		/// Resolves the address with no network round trip and yields once so it can still run as a
		/// coroutine.
		/// </summary>
		private IEnumerator ProcessPostMethodServer(string url) {
			GetServer();
			_finishedServer = true;
			yield return null;
		}

		/// <summary>
		/// On success it sets Finished, saves the login preferences through PantallaLogin and opens
		/// the next screen. A body without "OK" shows the error and forces the Login screen.
		/// </summary>
		private IEnumerator ProcessPostMethodLogin(string url, List<string> names, List<string> values) {
			_lastRequest = () => ProcessPostMethodLogin(url, names, values);
			GUIManager.Instance.Carga();
			string completeURL = _mainURL + "/cgi-bin/" + url;

			completeURL = _mainURL + ":5000/" + url;

			Debug.Log("Fetching " + completeURL);
			WWWForm form = new WWWForm();
			for(int i = 0; i < names.Count; i++) {
				Debug.Log("(" + names[i] + ")");
				form.AddField(names[i], values[i]);
			}

			UnityWebRequest www = UnityWebRequest.Post(completeURL, form);
			www.chunkedTransfer = false;

			yield return www.SendWebRequest();

			_lastResponse = www.downloadHandler.text;
			Debug.Log("*******" + _lastResponse);

			if(!string.IsNullOrEmpty(www.error)) {
				Debug.Log("A");
				Debug.Log(www.error);
				GUIManager.Instance.ShowErrorConexion();
			}
			else if(!CheckLastResponse()) {
				Debug.Log("B");
				CheckError();
				GUIManager.Instance.ShowErrorGenerico(_errorTitle, _errorText);
				GUIManager.Instance.PantallaActual = Pantalla.Login;
			}
			else {
				Debug.Log("C");
				Finished = true;
				(GUIManager.Instance.GetPantallaController(PANTALLAS.LOGIN) as PantallaLogin).SavePrefs();
				GUIManager.Instance.PantallaActual = _siguientePantalla;
			}
			www.Dispose();
		}

		/// <summary>
		/// The success branch reads form["emailUsuario"], so names must contain that key or a
		/// KeyNotFoundException is thrown.
		/// </summary>
		private IEnumerator ProcessPostMethodFamiliar(string url, List<string> names, List<string> values) {
			_lastRequest = () => ProcessPostMethodFamiliar(url, names, values);
			string completeURL = _mainURL + ":5000/" + url;
			Debug.Log("Fetching " + completeURL);
			Dictionary<string, string> form = new Dictionary<string, string>();
			for(int i = 0; i < names.Count; i++) {
				Debug.Log("#####" + names[i]);
				form.Add(names[i], values[i]);
			}

			Log("FLASK POST ***** " + completeURL);
			UnityWebRequest www = UnityWebRequest.Post(completeURL, form);
			www.chunkedTransfer = false;
			yield return www.SendWebRequest();

			_lastResponse = www.downloadHandler.text;

			Debug.LogError(_lastResponse);

			if(!string.IsNullOrEmpty(www.error)) {
				Debug.Log(www.error);
				GUIManager.Instance.ShowErrorConexion();
			}
			else if(!CheckLastResponse()) {
				CheckError();
				GUIManager.Instance.ShowErrorGenerico(_errorTitle, _errorText);
			}
			else {
				Finished		= true;
				string emailFam	= form["emailUsuario"];
				Debug.Log("Email familiar: " + emailFam);
				GUIManager.Instance.ShowAddParentesco(emailFam);
				GUIManager.Instance.HideAddFamiliar();
			}
			www.Dispose();
		}

		/// <summary>
		/// Shows no loading screen, leaves _lastRequest alone and passes cambio false, so a
		/// background notification never moves the user; error dialogs from ManageHandlers can
		/// still appear. The URL always uses port 5000, even when isFlask is false.
		/// </summary>
		private IEnumerator ProcessPostMethodNotificaciones(string url, List<string> names, List<string> values, Method method, bool isFlask, params ResponseHandler[] handlers) {
			string completeURL = _mainURL + "/cgi-bin/" + url;

			completeURL = _mainURL + ":5000/" + url;

			Log("Fetching " + completeURL);
			
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for(int i = 0; i < names.Count; i++) {
				Debug.Log("#####" + names[i]);
				dictionary.Add(names[i], values[i]);
			}
			UnityWebRequest www = null;

			if(isFlask) {
				switch(method) {
					case Method.Get:
						string completeQuery = completeURL + "?" + DictionaryToQueryString(dictionary);
						Log("FLASK GET ***** " + completeURL);
						www = UnityWebRequest.Get(completeQuery);
					break;
					case Method.Post:
						Log("FLASK POST ***** " + completeURL);
						www = UnityWebRequest.Post(completeURL, dictionary);
					break;
				}
			} else {
				www = UnityWebRequest.Post(completeURL, dictionary);
				www.chunkedTransfer = false;
			}

			yield return www.SendWebRequest();

			_lastResponseNotify = www.downloadHandler.text;
			_finishedNotify = true;

			if(!string.IsNullOrEmpty(www.error)) {
				Debug.Log(www.error);
			}
			else {
				Debug.Log(url + " ####### " + www.downloadHandler.text);
			}

			ManageHandlers(www, isFlask, false, null, handlers);
			www.Dispose();
		}

		/// <summary>
		/// Only names[0] is used, as the form field name, and values is not sent. Because the file
		/// name is the hash of the user's email, every upload from that user has the same name.
		/// </summary>
		private IEnumerator ProcessPostMethodImg(string url, List<string> names, List<string> values, byte[] bytes) {
			_lastRequest = () => ProcessPostMethodImg(url, names, values, bytes);
			GUIManager.Instance.Carga();
			string completeURL = _mainURL + "/cgi-bin/" + url;

			completeURL = _mainURL + ":5000/" + url;

			WWWForm form = new WWWForm();
			string nombreFichero = CalculateMD5Hash(SesionManager.Instance._Usuario._Email) + ".jpg";
			form.AddBinaryData(names[0], bytes, nombreFichero);
			Log("oOooOoOOoOoOoooo Uploading " + nombreFichero + " ...");
			UnityWebRequest www = UnityWebRequest.Post(completeURL, form);
			www.chunkedTransfer = false;

			yield return www.SendWebRequest();

			_lastResponse = www.downloadHandler.text;
			if(!string.IsNullOrEmpty(www.error))
				GUIManager.Instance.ShowErrorConexion();
			else if(!CheckLastResponse()) {
				CheckError();
				GUIManager.Instance.ShowErrorGenerico(_errorTitle, _errorText);
			}
			else {
				// Checks SiguienteVista, which may still hold an earlier request's view because
				// its setter skips Vista.None.
				if(SiguienteVista != Vista.None) {
					if(SiguienteVista == Vista.Usuario)
						SesionManager.Instance.UpdateProfileImage(_mainURL + ":5000/pics/" + nombreFichero);
					GUIManager.Instance.VistaActual = SiguienteVista;
				}
			}
			www.Dispose();
		}

		/// <summary>
		/// Lets a caller polling Finished wait for the upload as well.
		/// </summary>
		private IEnumerator ProcessPostMethodImgRec(string url, List<string> names, List<string> values, byte[] bytes, string forcedName = "", params ResponseHandler[] handlers) {
			_lastRequest = () => ProcessPostMethodImgRec(url, names, values, bytes, forcedName, handlers);
			// Whoever waits on Finished (the reward's confirmation) waits for the upload too.
			Finished = false;
			GUIManager.Instance.Carga();
			string completeURL = _mainURL + "/cgi-bin/" + url;

			completeURL = _mainURL + ":5000/" + url;

			WWWForm form = new WWWForm();
			System.Random rnd = new System.Random();
			// A random number from 0 to 49999 is appended before hashing so repeated uploads by
			// the same user usually get different names.
			int numero = rnd.Next(0, 50000);

			string nombreFichero = forcedName;
			if(nombreFichero.Length == 0)
				nombreFichero = CalculateMD5Hash(SesionManager.Instance._Usuario._Email + numero.ToString()) + ".jpg";

			form.AddBinaryData(names[0], bytes, nombreFichero);
			
			// Set before the upload starts; read NombreFichero only after Finished turns true to
			// be sure the file exists on the server.
			_nombreFichero = _mainURL + ":5000/pics/" + nombreFichero;
			UnityWebRequest www = UnityWebRequest.Post(completeURL, form);
			www.chunkedTransfer = false;

			yield return www.SendWebRequest();

			_lastResponse = www.downloadHandler.text;
			Finished = true;
			if(!string.IsNullOrEmpty(www.error)) {
				GUIManager.Instance.ShowErrorConexion();
			}
			else if(!CheckLastResponse()) {
				CheckError();
				GUIManager.Instance.ShowErrorGenerico(_errorTitle, _errorText);
			}
			else {
				if(SiguienteVista != Vista.None) {
					GUIManager.Instance.VistaActual = SiguienteVista;
				}
				// Called with isFlask true, so the handlers also need a 2xx status on top of the
				// "OK" check above.
				ManageHandlers(www, true, false, null, handlers);
			}
			www.Dispose();
		}

		/// <summary>
		/// Returns 32 uppercase hex digits. ASCII encoding turns non-ASCII characters into '?', so
		/// emails differing only in such characters hash alike.
		/// </summary>
		private string CalculateMD5Hash(string input) {
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
			byte[] hash = md5.ComputeHash(inputBytes);

			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < hash.Length; i++)
				sb.Append(hash[i].ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// Names and values are added to the query unescaped, and names must hold at least one
		/// entry. Success only requires no transport error.
		/// </summary>
		private IEnumerator ProcessGetMethod(string url, List<string> names, List<string> values) {
			_lastRequest = () => ProcessGetMethod(url, names, values);
			GUIManager.Instance.Carga();
			string completeURL = (_ipv6 ? PICTOGRAMS_IPV6 : PICTOGRAMS) + url + "?";
			
			completeURL += names[0] + "=" + values[0];
			for(int i = 1; i < names.Count; i++)
				completeURL += "&" + names[i] + "=" + values[i];

			WWW www = new WWW(completeURL);
			yield return www;

			_lastResponse = www.text;

			if(!string.IsNullOrEmpty(www.error))
				GUIManager.Instance.ShowErrorConexion();
			else {
				Debug.Log(www.text);
				Finished		= true;
				if(_pantallaActual == Pantalla.Principal)
					GUIManager.Instance.VistaActual = SiguienteVista;
				else
					GUIManager.Instance.PantallaActual = _siguientePantalla;
			}
		}
		#endregion
		
		/// <summary>
		/// True for status codes 200 to 299 inclusive.
		/// </summary>
		public static bool CheckResponse(Response response) {
			return response.Code >= (int)HttpStatusCode.OK && response.Code < (int)HttpStatusCode.MultipleChoices;
		}
	}
}
