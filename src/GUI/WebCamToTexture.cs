/*
 * Shows a live device camera feed on the UITexture of this GameObject and sends a captured frame
 * to the server, ending in the Hoy view with an agenda. Update turns the camera on while
 * GUIManager's current view is VistaEscanear and stops it otherwise. Initialize starts
 * _Initialize, which picks a device, plays it and, after the first frame, lets OnInited size the
 * colour buffer, texture and Mat. Each later frame is copied from webcam to Mat to texture.
 * OnCaptureButtonClick uploads a 256×256 PNG, and the replies chain through SubmitImageCallback,
 * LoadTutorial, CrearAgenda and AgendaCargadaCallback, each posting the next form.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;
using SimpleJSON;

namespace TallaRen.GUI
{
    /// <summary>
    /// WebCamTexture to texture example.
    /// </summary>
    public class WebCamToTexture : MonoBehaviour
    {

        /// <summary>
        /// Set the name of the device to use.
        /// </summary>
        [SerializeField, TooltipAttribute("Set the name of the device to use.")]
        public string requestedDeviceName = null;

        /// <summary>
        /// Set the width of WebCamTexture.
        /// </summary>
        [SerializeField, TooltipAttribute("Set the width of WebCamTexture.")]
        public int requestedWidth = 640;

        /// <summary>
        /// Set the height of WebCamTexture.
        /// </summary>
        [SerializeField, TooltipAttribute("Set the height of WebCamTexture.")]
        public int requestedHeight = 480;

        /// <summary>
        /// Set FPS of WebCamTexture.
        /// </summary>
        [SerializeField, TooltipAttribute("Set FPS of WebCamTexture.")]
        public int requestedFPS = 30;

        /// <summary>
        /// Set whether to use the front facing camera.
        /// </summary>
        [SerializeField, TooltipAttribute("Set whether to use the front facing camera.")]
        public bool requestedIsFrontFacing = false;

        /// <summary>
        /// The texture.
        /// </summary>
        [SerializeField]
        public UITexture target;

        /// <summary>
        /// Posted after a successful image upload with the session email and session; its reply
        /// goes to LoadTutorial.
        /// </summary>
        [SerializeField]
        public NGUIForm _dataForm;

        /// <summary>
        /// Posted by LoadTutorial with the email, the session and the "OK" value of the previous
        /// reply.
        /// </summary>
        [SerializeField]
        public NGUIForm _dataFormTutorial;

        /// <summary>
        /// Posted by CrearAgenda; its reply must parse to an Agenda for the view to switch to Hoy.
        /// </summary>
        [SerializeField]
        public NGUIForm _dataAgendaForm;

        WebCamTexture webCamTexture;
        WebCamDevice webCamDevice;
        /// <summary>
        /// rgbaMat, colors and texture are sized to the webcam frame in OnInited and reused by
        /// Update on every new frame; Dispose frees the Mat and the texture.
        /// </summary>
        Mat rgbaMat;
        Color32[] colors;
        Texture2D texture;


        /// <summary>
        /// isInitWaiting stops a second init coroutine from starting. hasInitDone guards the
        /// buttons' uses of webCamTexture; Update checks that a camera was found.
        /// </summary>
        bool isInitWaiting = false;
        bool hasInitDone = false;

        /// <summary>
        /// Off by default, so Start starts no camera unless this is set true beforehand; Update
        /// keeps it true while VistaEscanear is the current view.
        /// </summary>
        private bool _shouldUseCamera = false;
        public bool ShouldUseCamera { get => _shouldUseCamera; set => _shouldUseCamera = value; }

        /// <summary>
        /// Last seen orientation; Update rotates the image only when this changes.
        /// </summary>
        private DeviceOrientation _lastOrientation;

        // Use this for initialization
        void Start()
        {
            Initialize();
            _lastOrientation = Input.deviceOrientation;
        }

        /// <summary>
        /// Initializes webcam texture.
        /// </summary>
        private void Initialize()
        {
            // Skips while an init coroutine is still waiting for a first frame, and while the
            // camera is not wanted.
            if (isInitWaiting)
                return;

            if (!_shouldUseCamera)
                return;

            StartCoroutine(_Initialize());
        }

        private IEnumerator _Initialize()
        {
            // When re-initialising, for example on a camera switch or on returning to the scan
            // view, the previous WebCamTexture, Mat and Texture2D are released first, so a fresh
            // WebCamTexture is made below.
            if (hasInitDone)
                Dispose();

            isInitWaiting = true;

            // Device choice runs in this order: requestedDeviceName as an index, else as an exact
            // name; then the first device whose facing matches requestedIsFrontFacing; then device
            // 0. For example, "1" with two cameras picks devices[1], while "5" logs the error and
            // falls through to the facing search.
            if (!String.IsNullOrEmpty(requestedDeviceName))
            {
                int requestedDeviceIndex = -1;
                if (Int32.TryParse(requestedDeviceName, out requestedDeviceIndex))
                {
                    if (requestedDeviceIndex >= 0 && requestedDeviceIndex < WebCamTexture.devices.Length)
                    {
                        webCamDevice = WebCamTexture.devices[requestedDeviceIndex];
                        webCamTexture = new WebCamTexture(webCamDevice.name, requestedWidth, requestedHeight, requestedFPS);
                    }
                }
                else
                {
                    for (int cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++)
                    {
                        if (WebCamTexture.devices[cameraIndex].name == requestedDeviceName)
                        {
                            webCamDevice = WebCamTexture.devices[cameraIndex];
                            webCamTexture = new WebCamTexture(webCamDevice.name, requestedWidth, requestedHeight, requestedFPS);
                            break;
                        }
                    }
                }
                if (webCamTexture == null)
                    Debug.LogError("-----------Cannot find camera device " + requestedDeviceName + ".");
            }


            if (webCamTexture == null)
            {
                for (int cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++)
                {
                    if (WebCamTexture.devices[cameraIndex].isFrontFacing == requestedIsFrontFacing)
                    {
                        webCamDevice = WebCamTexture.devices[cameraIndex];
                        webCamTexture = new WebCamTexture(webCamDevice.name, requestedWidth, requestedHeight, requestedFPS);
                        break;
                    }
                }
            }

            if (webCamTexture == null)
            {
                // With no camera at all the coroutine ends with hasInitDone still false, so the
                // buttons and the frame copying in Update do nothing.
                if (WebCamTexture.devices.Length > 0)
                {
                    webCamDevice = WebCamTexture.devices[0];
                    webCamTexture = new WebCamTexture(webCamDevice.name, requestedWidth, requestedHeight, requestedFPS);
                }
                else
                {
                    isInitWaiting = false;
                    yield break;
                }
            }

            // Starts the camera
            webCamTexture.Play();

            // Polls once per frame until the camera delivers its first image, so the sizes
            // OnInited reads come from a delivered frame.
            while (true)
            {
                if (webCamTexture.didUpdateThisFrame)
                {
                    isInitWaiting = false;
                    hasInitDone = true;

                    OnInited();

                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Releases all resource.
        /// </summary>
        private void Dispose()
        {
            isInitWaiting = false;
            hasInitDone = false;

            if (webCamTexture != null)
            {
                webCamTexture.Stop();
                Destroy(webCamTexture);
                webCamTexture = null;
            }
            if (rgbaMat != null)
            {
                rgbaMat.Dispose();
                rgbaMat = null;
            }
            if (texture != null)
            {
                Destroy(texture);
                texture = null;
            }

        }


        /// <summary>
        /// Raises the webcam texture to mat helper inited event.
        /// </summary>
        private void OnInited()
        {
            // Buffers are reallocated only when the frame size differs; colors holds width ×
            // height pixels, for example 640 × 480 = 307200.
            if (colors == null || colors.Length != webCamTexture.width * webCamTexture.height)
                colors = new Color32[webCamTexture.width * webCamTexture.height];

            if (texture == null || texture.width != webCamTexture.width || texture.height != webCamTexture.height)
                texture = new Texture2D(webCamTexture.width, webCamTexture.height, TextureFormat.RGBA32, false);

            rgbaMat = new Mat(webCamTexture.height, webCamTexture.width, CvType.CV_8UC4);

            // The image is shown by the UITexture on this same GameObject, not through the target
            // field.
            gameObject.GetComponent<UITexture>().mainTexture = texture;

            //The scale of vertical and horizontal evenly avoids deformation of the image.
            float width = rgbaMat.width();
            float height = rgbaMat.height();

            float widthScale = Screen.width / width;
            float heightScale = Screen.height / height;

            // Sizes the main camera to the tighter screen axis. For example, a 640×480 frame on a
            // 1920×1080 screen gives scales 3 and 2.25, so the size is 480 / 2 = 240; on 1080×1920
            // the scales are 1.6875 and 4, so the size is 640 × 1920 / 1080 / 2 ≈ 568.9.
            if (widthScale < heightScale)
            {
                Camera.main.orthographicSize = (width * Screen.height / Screen.width) / 2;
            }
            else
            {
                Camera.main.orthographicSize = height / 2;
            }
        }


        // Update is called once per frame
        void Update()
        {
            // The camera follows the current view. Entering VistaEscanear starts it through
            // Initialize; leaving stops the texture but keeps its resources until the next
            // Initialize disposes them.
            if (!_shouldUseCamera && Manager<GUIManager>.Instance.VistaActual == Vista.VistaEscanear)
            {
                _shouldUseCamera = true;
                Initialize();
            }
            else if (_shouldUseCamera && Manager<GUIManager>.Instance.VistaActual != Vista.VistaEscanear)
            {
                if (webCamTexture != null)
                    webCamTexture.Stop();
                _shouldUseCamera = false;
            }

            if (!_shouldUseCamera || webCamTexture == null)
                return;

            var parent = this.transform.GetComponentInParent<UIPanel>();
            Debug.Log(parent.enabled);
            // While the enclosing panel is hidden the feed is paused, and it is played again once
            // the panel is enabled.
            if (parent != null && !parent.enabled)
            {
                webCamTexture.Pause();
                return;
            }
            else if (!webCamTexture.isPlaying)
            {
                webCamTexture.Play();
            }

            // Frames are copied only when a new one has arrived, reusing the preallocated colors
            // buffer.
            if (hasInitDone && webCamTexture.isPlaying && webCamTexture.didUpdateThisFrame)
            {

                Utils.webCamTextureToMat(webCamTexture, rgbaMat, colors);
                Utils.matToTexture2D(rgbaMat, texture, colors);
            }


            if (Input.deviceOrientation != _lastOrientation)
            {
                _lastOrientation = Input.deviceOrientation;
                // Only the two landscape orientations rotate the image, to 0° or 180°; portrait,
                // face-up and the rest keep the current rotation.
                switch (_lastOrientation)
                {
                    case DeviceOrientation.LandscapeLeft:
                        this.transform.localEulerAngles = Vector3.zero;
                        break;
                    case DeviceOrientation.LandscapeRight:
                        this.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                        break;
                }
            }
        }


        void OnDestroy()
        {
            // Releases the camera, the native Mat and the texture when the object is destroyed.
            Dispose();
        }

        /// <summary>
        /// Raises the play button click event.
        /// </summary>
        public void OnPlayButtonClick()
        {
            if (hasInitDone)
                webCamTexture.Play();
        }

        /// <summary>
        /// Raises the stop button click event.
        /// </summary>
        public void OnStopButtonClick()
        {
            if (hasInitDone)
                webCamTexture.Stop();
        }

        /// <summary>
        /// Raises the change camera button click event.
        /// </summary>
        public void OnChangeCameraButtonClick()
        {
            if (hasInitDone)
            {
                // Clearing the name makes _Initialize choose by facing, so toggling
                // requestedIsFrontFacing switches to the other camera; Initialize disposes the
                // running one first.
                this.requestedDeviceName = null;
                this.requestedIsFrontFacing = !requestedIsFrontFacing;

                Initialize();
            }
        }

        public void OnCaptureButtonClick()
        {
            if (hasInitDone)
            {
                // A separate Mat and texture hold the capture, leaving the preview buffers
                // untouched; colors is reused since its length matches the webcam frame.
                Mat captura = new Mat(webCamTexture.height, webCamTexture.width, CvType.CV_8UC4);
                Texture2D t2d = new Texture2D(webCamTexture.width, webCamTexture.height, TextureFormat.RGBA32, false);

                Utils.webCamTextureToMat(webCamTexture, captura, colors);
                Utils.matToTexture2D(captura, t2d, colors);

                // The capture is scaled to 256 × 256 before PNG encoding, whatever the camera's
                // aspect ratio.
                TextureScale.Bilinear(t2d, 256, 256);

                byte[] bytes = t2d.EncodeToPNG();
                captura.Dispose();
                Destroy(t2d);

                NGUIForm dataForm = this.GetComponent<NGUIForm>();
                dataForm.ClearFields();
                // The file name is built from the logged-in user's email, and the reply goes to
                // SubmitImageCallback.
                dataForm.SubmitImage(bytes, true, "pictograma" + Manager<SesionManager>.Instance._Usuario._Email + ".png", new ResponseHandler(SubmitImageCallback));

                dataForm.ClearFields();
            }
        }

        public void SubmitImageCallback(Response response, object obj = null)
        {
            // Only response codes below 400 continue the chain; for any other code nothing further
            // is sent.
            if (response.Code < 400)
            {
                NGUIForm dataForm = this._dataForm;
                dataForm.ClearFields();

                dataForm.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                dataForm.AddField(Manager<SesionManager>.Instance._Sesion);

                dataForm.SubmitN(1, true, false, false, false, null, new ResponseHandler(LoadTutorial));

                dataForm.ClearFields();
            }
        }

        private void LoadTutorial(Response response, object obj = null)
        {
            var responseJSON = JSONNode.Parse(response.Text);
            // The "OK" value is compared with its quotes removed. "NoResult" shows a message and
            // ends the chain; any other value is sent on as the third field.
            if (responseJSON["OK"].ToString().Replace("\"", "").Equals("NoResult"))
            {
                GUIManager.Instance.ShowMensajeNoResultPictograma();
            }
            else
            {
                _dataFormTutorial.ClearFields();
                _dataFormTutorial.AddField(Manager<SesionManager>.Instance._Usuario._Email);
                _dataFormTutorial.AddField(Manager<SesionManager>.Instance._Sesion);
                _dataFormTutorial.AddField(responseJSON["OK"]);
                // "FromTutorial" is passed as the callback object and reaches CrearAgenda as obj.
                _dataFormTutorial.SubmitN(1, true, false, false, false, "FromTutorial", new ResponseHandler(CrearAgenda));

                _dataFormTutorial.ClearFields();
            }
        }

        private void CrearAgenda(Response response, object obj = null)
        {
            var responseJSON = JSONNode.Parse(response.Text);

            _dataAgendaForm.ClearFields();
            _dataAgendaForm.AddField(Manager<SesionManager>.Instance._Usuario._Email);
            _dataAgendaForm.AddField(Manager<SesionManager>.Instance._Sesion);
            _dataAgendaForm.AddField(responseJSON["OK"]);


            Debug.LogError("()()()()()()() " + obj);

            // obj from the tutorial request is handed on unchanged to AgendaCargadaCallback.
            _dataAgendaForm.SubmitN(1, true, false, false, false, obj, new ResponseHandler(AgendaCargadaCallback));

            _dataAgendaForm.ClearFields();
        }

        private void AgendaCargadaCallback(Response response, object obj = null)
        {
            VistaHoy vistaHoy = (VistaHoy)(Manager<GUIManager>.Instance.GetVistaController(Vista.Hoy));

            Tabla[] tablas = Manager<ParserManager>.Instance.Parse(response.Text);

            // Only when the reply parses to at least one record is the first taken as an Agenda
            // and shown in VistaHoy. The views then switch from VistaEscanear to Hoy, and the
            // camera stops.
            if (tablas != null && tablas.Length > 0)
            {
                vistaHoy.MostrarAgenda((Agenda)tablas[0], false);
                Manager<GUIManager>.Instance.VistaAnterior = Vista.VistaEscanear;
                Manager<GUIManager>.Instance.VistaActual = Vista.Hoy;
                StopCamera();
            }

            // Set on VistaHoy whether or not an agenda was shown.
            vistaHoy._fromEscaner = true;
        }

        public void StopCamera()
        {
            // Does nothing until the camera has delivered a first frame.
            if (hasInitDone)
            {
                webCamTexture.Stop();
            }
        }

    }
}
