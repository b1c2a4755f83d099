/*
 * Extends the NGUI drag-and-drop item so task or subtask rows can be reordered in the current view
 * while its edit mode is on. Dragging raises the row's panel depth and greys it. Each frame the
 * view previews the row's position, and the view's bar scrolls when the pointer nears a screen
 * edge. On drop, depth and white colour return and CambioPosicion receives the row. The Fachada
 * methods make the protected handlers callable from other components.
 */
using UnityEngine;

namespace TallaRen.GUI
{
	public class UIDragDropItemNew : UIDragDropItem
    {
	    #region ATRIBUTES

        /// <summary>
        /// OFFSET_Y is the pixel height of the top and bottom edge zones; OFFSET_X is the width of
        /// the right zone and of the left zone in portrait.
        /// </summary>
        const float OFFSET_Y = 120.0f;
        const float OFFSET_X = 30.0f;
        /// <summary>
        /// Added to the view's _Velocity only for the row's own movement in the edge zones.
        /// </summary>
        const float OFFSETSPEED = 8.8f;
        //El minimo/maximo al que llega el elemento cuando va moviendo por izquierda/derecha
        const float OFFSETCLAMP_Y = 0.6f;
        const float OFFSETCLAMP_X_PORT = 0.6f;
        const float OFFSETCLAMP_X_LAND = 1.4f;

        /// <summary>
        /// View that was current at Start; every later edit-mode check, preview and position change
        /// goes to it, so the item must start while its own view is current.
        /// </summary>
        VistaController _vista;
        /// <summary>
        /// _moviendo is true from StartDragging to OnDragDropEnd and drives the preview and edge
        /// scrolling; _subiendo is set and cleared inside a single Update branch, and OnDragEnd
        /// drops only while it is clear.
        /// </summary>
        bool _subiendo = false;
        bool _moviendo = false;
        UIScrollBar _barra; //Una barra u otra en funcion de si estamos en vista portrait o horizontal
        /// <summary>
        /// True in subtask views, where the row carries GUISubtarea colours instead of GUITarea
        /// ones.
        /// </summary>
        bool _subtarea = false;

        /// <summary>
        /// Left-zone width and horizontal clamp, chosen by orientation in Start: landscape gives 60
        /// and 1.4, portrait gives 30 and 0.6.
        /// </summary>
        float _offset_x = 0;
        float _offset_x_clamp = 0;

        [SerializeField]
        Transform _transform;
		#endregion

        public void FachadaStart() { Start(); }
        protected override void Start()
        {
            if (_transform != null)
            {
                mTrans = _transform;
            }

            // Press-and-hold waits 0.25 seconds. Orientation is read only here, so a rotation
            // after Start keeps the old bar and limits.
            pressAndHoldDelay = 0.25F;
            _vista = Manager<GUIManager>.Instance.GetVistaController(Manager<GUIManager>.Instance.VistaActual);
            _barra = Screen.width > Screen.height? _vista._ScrollBarLand : _vista._ScrollBarPort;
            _offset_x = Screen.width > Screen.height ? OFFSET_X * 2 : OFFSET_X;
            _offset_x_clamp = Screen.width > Screen.height ? OFFSETCLAMP_X_LAND : OFFSETCLAMP_X_PORT;

            if (_vista is VistaSubtarea || _vista is VistaSubtareasHoy)
            {
                _subtarea = true;
            }

            // This override never calls base.Start, so it fetches the button and drag scroll view
            // itself.
            mButton = GetComponent<UIButton>();
            mDragScrollView = GetComponent<UIDragScrollView>();
        }

        public void FachadaOnDragDropEnd() { OnDragDropEnd(); }
        protected override void OnDragDropEnd()
        {
            // Depth returns to 6 from the 10 set in StartDragging.
            mTrans.GetComponent<UIPanel>().depth = 6;

            if (!_subtarea)
            {
                mTrans.GetComponent<GUITarea>().Fondo.color = mTrans.GetComponent<GUITarea>()._ColorBlanco;
            }
            else
            {
                mTrans.GetComponent<GUISubtarea>().Background.color = mTrans.GetComponent<GUISubtarea>().ColorBlanco;
            }

            // The view works out the new order from the dropped transform; _moviendo is cleared
            // afterwards so Update stops previewing.
            _vista.CambioPosicion(mTrans);

            _moviendo = false;
            UIDragDropItem.draggedItems.Remove(this);
        }

        public void FachadaOnDragStart() { OnDragStart(); }
        /// <summary>
        /// Ignores drags outside edit mode, from a non-interactable item, or from another touch.
        /// Horizontal rejects a mostly vertical gesture and Vertical a mostly horizontal one; for
        /// example, totalDelta (3, 10) under Horizontal returns. PressAndHold never starts a drag
        /// here because Update starts it.
        /// </summary>
        protected override void OnDragStart()
        {
            if (!_vista.IsModoEdicionActivated)
            {
                return;
            }

            if (!interactable)
			{
                return;
            }

			if (!base.enabled || mTouch != UICamera.currentTouch)
			{
                return;
            }

			if (restriction != Restriction.None)
            {
                if(restriction == Restriction.Horizontal)
                {
                    Vector2 delta = mTouch.totalDelta;
                    if(Mathf.Abs(delta.x) < Mathf.Abs(delta.y))
                    {
                        return;
                    }
                    
                }
                else if(restriction == Restriction.Vertical)
                {
                    Vector2 delta = mTouch.totalDelta;
                    if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    {
                        return;
                    }
                }
                else if(restriction == Restriction.PressAndHold)
                {
                    return;
                }
            }
			StartDragging();
        }

        public override void StartDragging()
        {
            if (!_vista.IsModoEdicionActivated)
            {
                return;
            }

            if (!interactable)
            {
                return;
            }

            // Set only once the item can be dragged, so the preview in Update runs for a drag.
            _moviendo = true;

            // Setup runs only at the start of a drag: depth 10 draws the row above the others, and
            // its background turns grey.
            if (!mDragging)
            {
                mTrans.GetComponent<UIPanel>().depth = 10;
                if (!_subtarea)
                {
                    mTrans.GetComponent<GUITarea>().Fondo.color = mTrans.GetComponent<GUITarea>()._ColorGris;
                }
                else
                {
                    mTrans.GetComponent<GUISubtarea>().Background.color = mTrans.GetComponent<GUISubtarea>().ColorGris;
                }

                mDragging = true;
                OnDragDropStart();
            }
        }

        public void FachadaOnDragEnd() { OnDragEnd(); }
        /// <summary>
        /// The drop is skipped for the same reasons as in OnDragStart and while _subiendo is set;
        /// otherwise the hovered object goes to StopDragging.
        /// </summary>
        protected override void OnDragEnd()
        {
            if (!_vista.IsModoEdicionActivated)
            {
                return;
            }

            if (!interactable)
            {
                return;
            }

            if (!base.enabled || mTouch != UICamera.currentTouch)
            {
                return;
            }

            if (!_subiendo)
            {
                StopDragging(UICamera.hoveredObject);
            }
        }

        protected override void Update()
        {
            if (!_vista.IsModoEdicionActivated)
            {
                return;
            }

            if (_moviendo)
            {
                _vista.previsualizacion(mTrans);
            }

            // Edge scrolling takes the first matching zone, and only while the bar is visible and
            // its fill direction matches the zone's axis. Top zone: the bar value drops by
            // deltaTime times _Velocity, and the row's world y rises, clamped to 0 to 0.6. At 60
            // fps with _Velocity 1, the bar falls by about 0.0167 and y rises by about 0.163.
            if ((Input.mousePosition.y >= Screen.height - OFFSET_Y) && _moviendo && !Mathf.Approximately(_barra.alpha,0)
                && (_barra.fillDirection == UIProgressBar.FillDirection.BottomToTop || _barra.fillDirection == UIProgressBar.FillDirection.TopToBottom))
            {
                _subiendo = true;
                _barra.value = Mathf.Clamp01(_barra.value - (Time.deltaTime * _vista._Velocity));
                float y = Mathf.Clamp((mTrans.position.y + (Time.deltaTime * (_vista._Velocity + OFFSETSPEED))), 0, OFFSETCLAMP_Y);
                mTrans.position = new Vector3(mTrans.position.x, y, mTrans.position.z);
                _subiendo = false;
            }
            else if (Input.mousePosition.y <= OFFSET_Y && _moviendo && !Mathf.Approximately(_barra.alpha, 0)
                && (_barra.fillDirection == UIProgressBar.FillDirection.BottomToTop || _barra.fillDirection == UIProgressBar.FillDirection.TopToBottom))
            {
                // Bottom zone, pointer y at most 120: the bar value rises, and the row's y falls,
                // clamped to -0.6 to 0.
                _subiendo = true;
                _barra.value = Mathf.Clamp01(_barra.value + (Time.deltaTime * _vista._Velocity));
                float y = Mathf.Clamp((mTrans.position.y - (Time.deltaTime * (_vista._Velocity + OFFSETSPEED))), -OFFSETCLAMP_Y, 0);
                mTrans.position = new Vector3(mTrans.position.x, y, mTrans.position.z);
                _subiendo = false;
            }
            else if (Input.mousePosition.x >= Screen.width - OFFSET_X && _moviendo && !Mathf.Approximately(_barra.alpha, 0)
                && (_barra.fillDirection == UIProgressBar.FillDirection.LeftToRight || _barra.fillDirection == UIProgressBar.FillDirection.RightToLeft))
            {
                // Right zone, pointer x within 30 pixels of the right edge in either orientation:
                // the bar rises, and the row moves right, clamped to 0 to _offset_x_clamp.
                _subiendo = true;
                _barra.value = Mathf.Clamp01(_barra.value + (Time.deltaTime * _vista._Velocity));
                float x = Mathf.Clamp((mTrans.position.x + (Time.deltaTime * (_vista._Velocity + OFFSETSPEED))), 0, _offset_x_clamp);
                Debug.LogWarning("ESTAMOS EN EL BORDE DE LA DERECHA: " + x);
                mTrans.position = new Vector3(x, mTrans.position.y, mTrans.position.z);
                _subiendo = false;
            }
            else if (Input.mousePosition.x <= _offset_x && _moviendo && !Mathf.Approximately(_barra.alpha, 0)
                && (_barra.fillDirection == UIProgressBar.FillDirection.LeftToRight || _barra.fillDirection == UIProgressBar.FillDirection.RightToLeft))
            {
                // Left zone, pointer x at most _offset_x: the bar falls, and the row moves left,
                // clamped to -_offset_x_clamp to 0.
                _subiendo = true;
                _barra.value = Mathf.Clamp01(_barra.value - (Time.deltaTime * _vista._Velocity));
                float x = Mathf.Clamp((mTrans.position.x - (Time.deltaTime * (_vista._Velocity + OFFSETSPEED))), -_offset_x_clamp, 0);
                Debug.LogWarning("ESTAMOS EN EL BORDE DE LA IZQUIERDA: " + x);
                mTrans.position = new Vector3(x, mTrans.position.y, mTrans.position.z);
                _subiendo = false;
            }

            // Once the press outlasts mDragStartTime and the scroll view is not dragging, the
            // row's local position is stored in the view and the drag starts. While the scroll
            // view drags, the start time keeps moving 0.25 seconds ahead, so scrolling never turns
            // into a row drag.
            if (restriction == Restriction.PressAndHold)
            {
                if (mPressed)
                {
                    UIDragScrollView ds = GetComponent<UIDragScrollView>();

                    if (ds != null && ds.scrollView != null)
                    {
                        if (!ds.scrollView.isDragging && !mDragging && mDragStartTime < RealTime.time)
                        {
                            _vista._PosicionInicialMovido = mTrans.localPosition;
                            StartDragging();
                        }
                        else if (ds.scrollView.isDragging)
                        {
                            mDragStartTime = RealTime.time + pressAndHoldDelay;
                        }
                    }
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// The Fachada wrappers only make the protected members public; these overrides just call
        /// base.
        /// </summary>
        public void FachadaOnDisable() { OnDisable(); }
        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public void FachadaOnPress(bool isPressed) { OnPress(isPressed); }
        protected override void OnPress(bool isPressed)
        {
            base.OnPress(isPressed);
        }

        public void FachadaOnClone(GameObject original) { OnClone(original); }
        protected override void OnClone(GameObject original)
        {
            base.OnClone(original);
        }

        public void FachadaOnDrag(Vector2 delta) { OnDrag(delta); }
        protected override void OnDrag(Vector2 delta)
        {
            base.OnDrag(delta);
        }

        public void FachadaOnDragDropStart() { OnDragDropStart(); }
        protected override void OnDragDropStart()
        {
            base.OnDragDropStart();
        }

        public void FachadaOnDragDropMove(Vector2 delta) { OnDragDropMove(delta); }
        protected override void OnDragDropMove(Vector2 delta)
        {
            base.OnDragDropMove(delta);
        }

        public void FachadaOnDragDropRelease(GameObject surface) { OnDragDropRelease(surface); }
        protected override void OnDragDropRelease(GameObject surface)
        {
            base.OnDragDropRelease(surface);
        }

        public void FachadaEnableDragScrollView() { EnableDragScrollView(); }
    }
}
