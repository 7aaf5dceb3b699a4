/*
 * Static helpers that add a click or enable handler to a UI listener component, found either on a
 * given GameObject or by child name and tag through GameObjectEx.FindComponent. When the component
 * is missing, they log an error and return without throwing.
 */
using UnityEngine;

namespace Melvezo {
	public class HandlerH {
		public static void OnClick( UIEventListener.VoidDelegate handler, GameObject go ) {
			var listener = go.GetComponent<UIEventListener>();
			if( null == listener ) {
				Debug.LogError( "HandlerH: Can't find the UIEventListener(" + go.name + ")" );
				return;
			}
			// Handlers are added with +=, so calling this twice with the same delegate makes it
			// fire twice per click.
			listener.onClick += handler;
		}

		public static void OnClick( UIEventListener.VoidDelegate handler, string nameOfChild, string tag, bool includeInactive = false ) {
			var listener = GameObjectEx.FindComponent< UIEventListener >( nameOfChild, tag, includeInactive );
			if( null == listener ) {
				Debug.LogError( "HandlerH: Can't find the UIEventListener(" + nameOfChild + " / " + tag + ")" );
				return;
			}
			listener.onClick += handler;
		}
		public static void OnEnabled( UIELayer.EnableDelegate handler, string nameOfChild, string tag, bool includeInactive = false ) {
			var listener = GameObjectEx.FindComponent<UIELayer>( nameOfChild, tag, includeInactive );
			if( null == listener ) {
				Debug.LogError( "HandlerH: Can't find the UIELayer(" + nameOfChild + " / " + tag + ")" );
				return;
			}
			listener.onEnableDelegate += handler;
		}
	}
}
