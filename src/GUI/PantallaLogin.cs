/*
 * Logs in at startup with the email and password saved in PlayerPrefs, or waits for the server and
 * then shows the Login screen. Login and the automatic login both wait until the network manager
 * reports FinishedServer, then submit the form on this object. The response text is kept in the
 * static loginResponse whatever the outcome, and the credentials are saved only when
 * NetworkManager.CheckResponse accepts the response.
 */
using System.Collections;
using UnityEngine;


namespace TallaRen.GUI
{
    public class PantallaLogin : PantallaController
    {
        const string USER_KEY = "email";
        const string PASS_KEY = "password";
        public static string loginResponse = "";

        [SerializeField] UIInput _email, _password;
        [SerializeField] UILabel _version;
        [SerializeField] NGUIForm _formVersion;

        private void Start()
        {
            // Only the email key is checked; if the password key is missing, GetString returns an
            // empty string.
            if(PlayerPrefs.HasKey(USER_KEY))
            {
                _email.value = PlayerPrefs.GetString(USER_KEY);
                _password.value = PlayerPrefs.GetString(PASS_KEY);
                Debug.Log("TRYING TO LOGIN WITH " + _email);
                Login();
            }
            else
            {
                Debug.Log("LOGIN " + _email);
                StartCoroutine(LoginCoroutine());
            }
        }

        protected override void OnCambioPantalla()
        {
            base.OnCambioPantalla();
            
            // The password field is cleared every time this screen becomes visible.
            if(_panel.enabled)
                _password.value = "";
                
        }

        private IEnumerator LoginCoroutine()
        {
            // wait for server
            while(!_networkManager.FinishedServer) yield return null;
            
            _guiManager.PantallaActual = Pantalla.Login;
        }

        public void SavePrefs()
        {
            PlayerPrefs.SetString(USER_KEY, _email.value);
            PlayerPrefs.SetString(PASS_KEY, _password.value);
            PlayerPrefs.Save();
        }
        public void Login()
        {
            StartCoroutine(LoginCo());
        }

        private IEnumerator LoginCo()
        {
            // wait for server
            while(!_networkManager.FinishedServer) yield return null;

            // Submitting before FinishedServer would send the form with no server to answer it,
            // hence the wait loop above.
            GetComponent<NGUIForm>().Submit(true, new ResponseHandler(LoginResponseCallback));
        }

        private void LoginResponseCallback(Response response, object obj = null)
        {
            loginResponse = response.Text;

            // Saving only on an accepted response means a failed login keeps the previously stored
            // credentials.
            if(NetworkManager.CheckResponse(response))
            {
                SavePrefs();
            }
        }

        public void RecoverPass()
        {
            _guiManager.ShowRecuperarPass();
        }

    }
}
