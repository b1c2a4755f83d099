/*
 * Countdown timer view. The user sets minutes and seconds with step buttons, and Comenzar turns
 * them into a total in seconds and starts a per-frame coroutine. That coroutine rewrites the
 * labels and shrinks a progress bar whose color blends from the start color toward the end color.
 * OnCambioVista has to run first, since it copies the landscape or portrait widgets into the
 * working fields every other method uses. Cancelar, or the remaining time dropping below one
 * second, calls RestaurarCronometro, which resets the display to 00:00 and the buttons to idle,
 * while _enCurso carries the running state across view changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TallaRen.GUI
{
    public class VistaCronometro : VistaController
    {
        [Header("----Labels de tiempo----")]
        [SerializeField]
        private UILabel _minutosLand;
        [SerializeField] 
        private UILabel _minutosPort;
        [SerializeField]
        private UILabel _segundosLand;
        [SerializeField]
        private UILabel _segundosPort;

        /// <summary>
        /// Working references for the current orientation, assigned in OnCambioVista from the Land
        /// or Port fields and null until that first runs.
        /// </summary>
        private UILabel _minutos;
        private UILabel _segundos;

        [Header("----Botones y cronometro----")]
        [SerializeField]
        private GameObject _botonComenzarLand;
        [SerializeField]
        private GameObject _botonComenzarPort;
        [SerializeField]
        private GameObject _botonCancelarLand;
        [SerializeField] 
        private GameObject _botonCancelarPort;
        [SerializeField] 
        private List<GameObject> _botonesControlLand;
        [SerializeField] 
        private List<GameObject> _botonesControlPort;
        [SerializeField]
        private GameObject _cronometroLandscape;
        [SerializeField] 
        private GameObject _cronometroPortrait;

        private GameObject _botonComenzar;
        private GameObject _botonCancelar;
        private List<GameObject> _botonesControl;
        private GameObject _cronometro;

        [Header("----Barra de progreso----")]
        [SerializeField]
        private GameObject _barraLandscape;
        [SerializeField]
        private GameObject _barraPortrait;
        [SerializeField] 
        private UIScrollBar _barraUIScrollBarLand;
        [SerializeField]
        private UIScrollBar _barraUIScrollBarPort;
        [SerializeField]
        private UISprite _barraForegroundUISpriteLand;
        [SerializeField]
        private UISprite _barraForegroundUISpritePort;

        private GameObject _barraProgreso;
        private UIScrollBar _barraUIScrollBar;
        private UISprite _barraForegroundUISprite;
        [SerializeField]
        private Color _colorInicio;
        [SerializeField]
        private Color _colorFin;

        /// <summary>
        /// Countdown length fixed by Comenzar, e.g. 02:30 gives 150; it is also the basis of the
        /// bar's fill ratio.
        /// </summary>
        private int _segundosTotales;

        /// <summary>
        /// True from a Comenzar that starts a countdown until RestaurarCronometro; decides whether
        /// Comenzar or Cancelar is shown when the view reappears.
        /// </summary>
        private bool _enCurso;

        public override void OnCambioVista()
        {
            base.OnCambioVista();

            if (Panel.enabled)
            {
                // While this view is visible the bottom bar shows only Volver and the name, and
                // every other listed entry is hidden.
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Volver, true);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Pictograma, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Nombre, true, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Cancelar, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Confirmar, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Favorito, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.AsignarUsuario, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.CrearGrupo, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Compartido, false);
                BarraInferior.GetComponent<BarraInferior>().Mostrar(BarraIndex.Refresco, false);

                BarraInferior.GetComponent<BarraInferior>().Nombre = "Cronómetro";
            }

            // The working fields are rebound on every view change, including when this view is
            // being hidden, so the orientation in force at that moment wins.
            if (_pantallaLandscape)
            {
                _minutos = _minutosLand;
                _segundos = _segundosLand;

                _botonCancelar = _botonCancelarLand;
                _botonComenzar = _botonComenzarLand;
                _botonesControl = _botonesControlLand;
                _cronometro = _cronometroLandscape;
                _barraProgreso = _barraLandscape;

                _barraUIScrollBar = _barraUIScrollBarLand;
                _barraForegroundUISprite = _barraForegroundUISpriteLand;

                Colocar(_cronometro, 2f, 5f);
                Colocar(_barraProgreso, 4f, 5f);
            }
            else
            {
                _minutos = _minutosPort;
                _segundos = _segundosPort;

                _botonCancelar = _botonCancelarPort;
                _botonComenzar = _botonComenzarPort;
                _botonesControl = _botonesControlPort;
                _cronometro = _cronometroPortrait;
                _barraProgreso = _barraPortrait;

                _barraUIScrollBar = _barraUIScrollBarPort;
                _barraForegroundUISprite = _barraForegroundUISpritePort;

                Colocar(_cronometro, 12f, 30f);
                Colocar(_barraProgreso, 24f, 30f);
            }
            Colocar(_botonComenzar, 1f, 2f);
            Colocar(_botonCancelar, 1f, 2f);

            // Button states follow _enCurso, so coming back to a running countdown shows Cancelar
            // instead of Comenzar.
            if (Panel.enabled)
            {
                if (!_enCurso)
                {
                    _botonCancelar.SetActive(false);
                    _botonComenzar.SetActive(true);
                }
                else
                {
                    _botonCancelar.SetActive(true);
                    _botonComenzar.SetActive(false);
                }
            }

            // Each view change resets the bar to full and the start color; while a countdown runs,
            // the next frame's update overwrites this.
            _barraForegroundUISprite.color = _colorInicio;
            _barraUIScrollBar.barSize = 1f;
        }

        /// <summary>
        /// Each of the four step methods parses its label, moves it by one, wraps within 0 to 59
        /// and pads to two digits: "09" goes to "10" and "59" wraps to "00"; int.Parse throws if
        /// the label text is not an integer.
        /// </summary>
        public void AumentarMinuto()
        {
            var cantidad = int.Parse(_minutos.text);
            cantidad++;
            if (cantidad > 59)
            {
                _minutos.text = "00";
            }
            else if (cantidad < 10)
            {
                _minutos.text = "0" + cantidad.ToString();
            }
            else
            {
                _minutos.text = cantidad.ToString();
            }
        }

        public void DisminuirMinuto()
        {
            // Going below zero wraps to the top: "00" becomes -1 and is written as "59".
            var cantidad = int.Parse(_minutos.text);
            cantidad--;

            if (cantidad < 0)
            {
                _minutos.text = "59";
            }
            else if (cantidad < 10)
            {
                _minutos.text = "0" + cantidad.ToString();
            }
            else
            {
                _minutos.text = cantidad.ToString();
            }
        }

        /// <summary>
        /// Same wrap and padding as AumentarMinuto, applied to the seconds label.
        /// </summary>
        public void AumentarSegundo()
        {
          var cantidad = int.Parse(_segundos.text);
            cantidad++;
            if (cantidad > 59)
            {
                _segundos.text = "00";
            }
            else if (cantidad < 10)
            {
                _segundos.text = "0" + cantidad.ToString();
            }
            else
            {
                _segundos.text = cantidad.ToString();
            }

        }

        /// <summary>
        /// Mirrors DisminuirMinuto on the seconds label, so "00" wraps to "59".
        /// </summary>
        public void DisminuirSegundo()
        {

            var cantidad = int.Parse(_segundos.text);
            cantidad--;

            if (cantidad < 0)
            {
                _segundos.text = "59";
            }
            else if (cantidad < 10)
            {
                _segundos.text = "0" + cantidad.ToString();
            }
            else
            {
                _segundos.text = cantidad.ToString();
            }
        }

        public void Comenzar()
        {
            var segundosElegidos = int.Parse(_segundos.text);
            var minutosElegidos = int.Parse(_minutos.text);
            // E.g. 02:30 gives 2 * 60 + 30 = 150; the largest reachable value is 59:59, which is
            // 3599 seconds.
            _segundosTotales = minutosElegidos * 60 + segundosElegidos;

            _barraUIScrollBar.barSize = 1f;

            // A total of zero starts nothing; while a countdown runs the step buttons are hidden,
            // so the chosen time cannot change mid-countdown.
            if (_segundosTotales > 0)
            {
                _botonCancelar.SetActive(true);
                _botonComenzar.SetActive(false);

                foreach (var boton in _botonesControl)
                {
                    boton.SetActive(false);
                }

                _enCurso = true;
                StartCoroutine(ActivarCrono());
            }
        }

        public void Cancelar()
        {
            // StopAllCoroutines ends the countdown but also any other coroutine started on this
            // component, including the base class's pending filter refresh or delayed refresh.
            StopAllCoroutines();
            RestaurarCronometro();
        }

        private void ActualizarCronometro(float tiempoActual)
        {
            // Truncates the remaining float time: 149.4 gives 2 minutes and 29 seconds, shown as
            // "02" and "29".
            var minutos = (int) (tiempoActual/60);
            var segundos = (int) (tiempoActual%60);

            if (minutos < 10)
            {
                _minutos.text = "0" + minutos.ToString();
            }
            else
            {
                _minutos.text = minutos.ToString();
            }

            if (segundos < 10)
            {
                _segundos.text = "0" + segundos.ToString();
            }
            else
            {
                _segundos.text = segundos.ToString();
            }

            // Maps remaining time from 1 to the total onto 0 to 1: with 150 total and 75.5 left,
            // (75.5 - 1) / 149 = 0.5. With a total of 1, the coroutine restores before ever
            // calling this once any frame time has passed.
            var barSize = (tiempoActual - 1) / (_segundosTotales - 1);

            _barraUIScrollBar.barSize = barSize;

            // A full bar gets _colorInicio and an empty one _colorFin; at 0.5 the color is halfway
            // between them.
            _barraForegroundUISprite.color = Color.Lerp(_colorFin, _colorInicio, barSize);

        }

        /// <summary>
        /// Returns the view to idle: 00:00, a full bar in the start color, step buttons visible,
        /// Comenzar shown and Cancelar hidden.
        /// </summary>
        private void RestaurarCronometro()
        {
            Debug.LogWarning("Restaura");
            _minutos.text = "00";
            _segundos.text = "00";

            _barraUIScrollBar.barSize = 1f;
            _barraForegroundUISprite.color = _colorInicio;

            foreach (var boton in _botonesControl)
            {
                boton.SetActive(true);
            }
            _enCurso = false;
            Debug.LogWarning("Cancela");
            _botonCancelar.SetActive(false);
            _botonComenzar.SetActive(true);
        }

        private IEnumerator ActivarCrono()
        {
            var amount = 0f;
            Debug.LogWarning("Activa");

            while (true)
            {
                // Accumulates scaled frame time, so a Time.timeScale of zero halts the countdown.
                amount += Time.deltaTime;

                var tiempoActual = _segundosTotales - amount;

                // Stops below one second rather than at zero: with 150 total the run ends once
                // more than 149 seconds have passed, so the last value shown is 00:01 before the
                // reset to 00:00.
                if (tiempoActual < 1)
                {
                    Debug.LogWarning("Menor que 1");
                    RestaurarCronometro();
                    yield break;
                }
                ActualizarCronometro(tiempoActual);

                yield return null;
            }
        }

    }
}
