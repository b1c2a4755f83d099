/*
 * Swaps the Transforms that a UIWidget's four anchors follow on each screen size change reported
 * through DynamicElement. The Small targets are used when GUIManager reports a tablet, and the Big
 * targets otherwise.
 */
using UnityEngine;

namespace TallaRen.GUI{
	public class DynamicAnchorTarget : DynamicElement {
		/// <summary>
		/// Each of the eight Transforms is assigned as it is, so an empty slot leaves that side of
		/// the widget with no target.
		/// </summary>
		[SerializeField]
		private UIWidget _element;

		[SerializeField]
		private Transform _leftAnchorSmall;

		[SerializeField]
		private Transform _rightAnchorSmall;

		[SerializeField]
		private Transform _topAnchorSmall;

		[SerializeField]
		private Transform _bottomAnchorSmall;

		[SerializeField]
		private Transform _leftAnchorBig;

		[SerializeField]
		private Transform _rightAnchorBig;

		[SerializeField]
		private Transform _topAnchorBig;

		[SerializeField]
		private Transform _bottomAnchorBig;

		protected override void OnScreenSizeChanged () {
			if(Manager<GUIManager>.Instance.IsTablet){
				_element.leftAnchor.target = _leftAnchorSmall;
				_element.rightAnchor.target = _rightAnchorSmall;
				_element.topAnchor.target = _topAnchorSmall;
				_element.bottomAnchor.target = _bottomAnchorSmall;
			}
			else{
				_element.leftAnchor.target = _leftAnchorBig;
				_element.rightAnchor.target = _rightAnchorBig;
				_element.topAnchor.target = _topAnchorBig;
				_element.bottomAnchor.target = _bottomAnchorBig;
			}
		}
	}
}
