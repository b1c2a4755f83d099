/*
 * Base for components that redo their layout: while enabled they listen to GUIManager's static
 * screen size event. On enable they apply the layout at once and again one frame later.
 */
using UnityEngine;
using System.Collections;

namespace TallaRen.GUI{
	public abstract class DynamicElement : MonoBehaviour {
		private void OnEnable() {
			GUIManager.OnScreenSizeChanged += OnScreenSizeChanged;
			Refresh();
		}
		
		private void OnDisable() {
			GUIManager.OnScreenSizeChanged -= OnScreenSizeChanged;
		}
		
		public void Refresh(){
			OnScreenSizeChanged();
			StartCoroutine(RefreshCoroutine());
		}
		
		private IEnumerator RefreshCoroutine(){
			yield return null;
			OnScreenSizeChanged();
		}
		
		protected abstract void OnScreenSizeChanged();
	}
}
