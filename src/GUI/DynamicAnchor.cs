/*
 * Switches a UIWidget's four absolute anchor offsets between two serialized sets on each screen
 * size change reported through DynamicElement. The Small set is used when GUIManager reports a
 * tablet, and the Big set otherwise.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class DynamicAnchor : DynamicElement {
		[SerializeField]
		private UIWidget _element;

		[SerializeField]
		private int _leftAnchorSmall;

		[SerializeField]
		private int _rightAnchorSmall;

		[SerializeField]
		private int _topAnchorSmall;

		[SerializeField]
		private int _bottomAnchorSmall;

		[SerializeField]
		private int _leftAnchorBig;

		[SerializeField]
		private int _rightAnchorBig;

		[SerializeField]
		private int _topAnchorBig;

		[SerializeField]
		private int _bottomAnchorBig;

		protected override void OnScreenSizeChanged () {
			if(Manager<GUIManager>.Instance.IsTablet){
				_element.leftAnchor.absolute = _leftAnchorSmall;
				_element.rightAnchor.absolute = _rightAnchorSmall;
				_element.topAnchor.absolute = _topAnchorSmall;
				_element.bottomAnchor.absolute = _bottomAnchorSmall;
			}
			else{
				_element.leftAnchor.absolute = _leftAnchorBig;
				_element.rightAnchor.absolute = _rightAnchorBig;
				_element.topAnchor.absolute = _topAnchorBig;
				_element.bottomAnchor.absolute = _bottomAnchorBig;
			}

			// A disabled widget does not run its own update, so its anchors are recalculated here
			// right away with the new offsets.
			if(!_element.enabled){
				_element.UpdateAnchors();
			}
		}
	}
}
