/*
 * Tests the two ways handlers reach FastControls events. Event targets saved on a control name a
 * script's method as "Namespace.Class / Method" and bind when the scene plays. Handlers added in
 * code are taken off by the removal methods per object, per instance or all at once. PressAll taps
 * the button, the stick and an empty point in turn, so each recorder logs button, stick and touch
 * in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	public class Listener : MonoBehaviour
	{
		internal List<string> calls = new List<string>();

		public void Pressed( FastControls.ButtonEventArgs args )
		{
			calls.Add( "pressed " + args.eventType );
		}

		public void Pushed( FastControls.ThumbStickEventArgs args )
		{
			calls.Add( "pushed " + args.eventType );
		}
	}

	/// <summary>
	/// A plain class, not a component, whose handlers are subscribed in code; two instances share
	/// one list and are told apart by name.
	/// </summary>
	class Recorder
	{
		internal string name;
		internal List<string> calls;

		public void Button( FastControls.ButtonEventArgs args ){ calls.Add( name + " button" ); }
		public void Stick( FastControls.ThumbStickEventArgs args ){ calls.Add( name + " stick" ); }
		public void Touch( FastControls.TouchEventArgs args ){ calls.Add( name + " touch" ); }

		internal void Subscribe( Scene scene )
		{
			scene.button.OnButtonDown += Button;
			scene.stick.OnStickDown += Stick;
			// OnTouchDown is static, subscribed on the class rather than on scene.controls.
			FastControls.OnTouchDown += Touch;
		}
	}

	public class EventTests
	{
		static void PressAll( Scene scene )
		{
			// Pairs of x, y: the button at the bottom right, the stick at the bottom left, and an
			// empty point in the middle.
			float[] points = { 1728, 192, 192, 192, 960, 700 };
			for( int i = 0; i < points.Length; i += 2 ){
				scene.Mouse( points[ i ], points[ i + 1 ] );
				scene.MouseUp();
			}
		}

		// Plays the scene with two recorders subscribed to the button, the stick and free touches
		static List<string> KeptAndRemoved( Scene scene, out Recorder removed )
		{
			scene.Play();
			List<string> calls = new List<string>();
			new Recorder{ name = "kept", calls = calls }.Subscribe( scene );
			removed = new Recorder{ name = "removed", calls = calls };
			removed.Subscribe( scene );
			return calls;
		}

		static GameObject Target( out Listener listener )
		{
			GameObject target = new GameObject();
			listener = target.AddComponent<Listener>();
			return target;
		}

		[Fact]
		public void SavedTargetsBindAtInitializationAndUnbindWhenDestroyed()
		{
			using Scene scene = new Scene();
			Listener listener;
			GameObject target = Target( out listener );
			// The button target is bound to OnButtonUpInside only, so the tap logs once, on
			// release, while the stick target logs only on OnStickDown.
			scene.button.eventTargets = new[]{ new FastControls.ButtonEventTarget{ gameObject = target, method = "FastControlsTests.Listener / Pressed", eventType = FastControls.ButtonEventType.OnButtonUpInside } };
			scene.stick.eventTargets = new[]{ new FastControls.ThumbStickEventTarget{ gameObject = target, method = "FastControlsTests.Listener / Pushed", eventType = FastControls.ThumbStickEventType.OnStickDown } };
			scene.Play();
			PressAll( scene );
			Assert.Equal( new[]{ "pressed OnButtonUpInside", "pushed OnStickDown" }, listener.calls );

			// Destroy makes the target compare equal to null; afterwards neither event reaches the
			// listener, and the saved target's eventHandler is null.
			UnityEngine.Object.Destroy( target );
			scene.Frame();
			PressAll( scene );
			Assert.Equal( 2, listener.calls.Count );
			Assert.Null( scene.button.eventTargets[ 0 ].eventHandler );
		}

		[Fact]
		public void TargetsThatNameNoPublicMethodOfTheirScriptStayUnbound()
		{
			using Scene scene = new Scene();
			Listener listener;
			GameObject target = Target( out listener );
			// Four ways to miss: no class part, a method that takes thumb-stick arguments rather
			// than button ones, a class name without its namespace, and a third part after the
			// method.
			string[] methods = { "Pressed", "FastControlsTests.Listener / Pushed", "Listener / Pressed", "FastControlsTests.Listener / Pressed / More" };
			scene.button.eventTargets = new FastControls.ButtonEventTarget[ methods.Length ];
			for( int i = 0; i < methods.Length; i++ ){
				scene.button.eventTargets[ i ] = new FastControls.ButtonEventTarget{ gameObject = target, method = methods[ i ] };
			}
			scene.Play();
			PressAll( scene );
			Assert.Empty( listener.calls );
		}

		[Fact]
		public void HandlersAreRemovedForOneObjectOrAll()
		{
			using Scene scene = new Scene();
			Recorder removed;
			List<string> calls = KeptAndRemoved( scene, out removed );

			// Takes off every handler of removed, the one on the static touch event included,
			// while kept's handlers stay.
			FastControls.RemoveAllEventHandlersForObject( removed );
			PressAll( scene );
			Assert.Equal( new[]{ "kept button", "kept stick", "kept touch" }, calls );

			calls.Clear();
			FastControls.RemoveAllEventHandlers();
			PressAll( scene );
			Assert.Empty( calls );
		}

		[Fact]
		public void InstanceRemovesHandlersForAnObjectOrAllOfItsOwn()
		{
			using Scene scene = new Scene();
			Recorder removed;
			List<string> calls = KeptAndRemoved( scene, out removed );

			scene.controls.RemoveEventHandlersForObject( removed );
			PressAll( scene );
			Assert.Equal( new[]{ "kept button", "kept stick", "kept touch" }, calls );

			calls.Clear();
			// Clears even kept's handler on the static OnTouchDown, as the empty list after
			// PressAll shows.
			FastControls.RemoveAllEventHandlersForInstance( scene.controls );
			PressAll( scene );
			Assert.Empty( calls );
		}
	}
}
