/*
 * Draws a layer of on-screen thumb sticks and buttons as sprites of one mesh, and turns touch or
 * mouse input into control events and global touch events. Initialize runs from Awake, or lazily
 * from the accessors. It links each control to its owner, resolves atlas names to indices, builds
 * the mesh and adds the instance to a static list. In each Update only the last instance in that
 * list reads input, and ProcessTouch hit-tests every eligible instance, recording in static
 * dictionaries which control or global touch each touch id holds. Setters only raise dirty flags,
 * which LateUpdate consumes before it recomputes stick values and draws the mesh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[AddComponentMenu("")]
public class FastControls : MonoBehaviour
{

	#region Version

	/// <summary>
	/// Returns the version of the assembly that contains this class; only the initialization log
	/// line uses it.
	/// </summary>
	private System.Version GetVersion() {
		return Assembly.GetExecutingAssembly ().GetName ().Version;
	}

	/// <summary>
	/// Reads the product attribute of the executing assembly and returns null when there is none;
	/// string concatenation in the log line then renders the null as nothing.
	/// </summary>
	private string GetProductName() {
		object[] attributes = Assembly.GetExecutingAssembly ().GetCustomAttributes (typeof(AssemblyProductAttribute), false);

		AssemblyProductAttribute productAttribute = null;
		// Only the first attribute is examined; if the as-cast fails, the result is null and
		// control falls through to the null return.
		if (attributes.Length > 0) {
			productAttribute = (attributes [0] as AssemblyProductAttribute);

			if (productAttribute != null) {
				return productAttribute.Product;
			}
		}

		return null;
	}

	#endregion

	#region Publics/Types

	/// <summary>
	/// Limits for the simulated preview resolution; automaticScalingBaseValue is also clamped with
	/// the width pair, whichever dimension it is compared against.
	/// </summary>
	public const int MinSimulatedScreenWidth = 256;
	public const int MaxSimulatedScreenWidth = 8192;
	public const int MinSimulatedScreenHeight = 256;
	public const int MaxSimulatedScreenHeight = 8192;
	/// <summary>
	/// Range enforced by the scale setter and by each AtlasOption's scale setter;
	/// UpdateScreenDimensions writes mScale directly and does not go through this clamp.
	/// </summary>
	public const float MinScale = 0.1f;
	public const float MaxScale = 4.0f;
	/// <summary>
	/// Range for hide transition and centering durations; a duration of zero makes the hidden
	/// setters take their instant path instead of starting a fade.
	/// </summary>
	public const float MinAnimationDuration = 0.0f;
	public const float MaxAnimationDuration = 2.0f;

	// When ScalingDimension.Width is chosen, automaticScalingBaseValue is compared with screen width
	// When ScalingDimension.Height is chosen, automaticScalingBaseValue is compared with screen height
	// When ScalingDimension.MinDimension is chosen, automaticScalingBaseValue is compared with min(screen width, screen height)
	// When ScalingDimension.MaxDimension is chosen, automaticScalingBaseValue is compared with max(screen width, screen height)
	// That width or height value is then used to determine the current scaling factor
	// Finally, that scaling factor is used to apply scaling to all fast controls
	public enum ScalingDimension
	{
		Width,			// compare with screen width
		Height,			// compare with screen height
		MaxDimension,	// compare with max(screen width, screen height)
		MinDimension	// compare with min(screen width, screen height)
	}

	public enum ScalingType
	{
		// Uses 'scale' to set a constant scaling factor. The same value applies indifferently of current resolution.
		ManualScaling,

		// Uses a behaviour similar to Unity3D's CanvasScaler component with ScaleMode set to 'Scale With Screen Size' and
		// ScreenMatchMode set to 'Match Width Or Height' (the primary use case).
		// This scaling will match current resolution with one of the atlas options in order to adapt UI elements to current resolution.
		AutomaticScaling
	}

	/// <summary>
	/// Kinds of global touch event, raised only for touches that began on no control of any
	/// eligible instance.
	/// </summary>
	public enum TouchEventType
	{
		OnTouchDown, 
		OnTouchDragged, 
		OnTouchUp
	}

	/// <summary>
	/// Payload for the static touch events; TouchDown, TouchDragged and TouchUp build a new
	/// instance for each event, so a handler may keep it without it changing later.
	/// </summary>
	public class TouchEventArgs
	{
		/// <summary>
		/// -1 is the same "no touch" marker that the control event args use.
		/// </summary>
		internal int mTouchId = -1;
		internal TouchEventType mEventType;
		internal Vector2 mTouchPosition;
		internal Vector2 mTouchDeltaPosition;

		internal TouchEventArgs( int id, TouchEventType type, Vector2 position, Vector2 deltaPosition )
		{
			mEventType = type;
			mTouchId = id;
			mTouchPosition = position;
			mTouchDeltaPosition = deltaPosition;
		}

		public int touchId
		{
			get{ return mTouchId; } 
		}

		public TouchEventType eventType
		{
			get{ return mEventType; } 
		}

		public Vector2 touchPosition
		{
			get{ return mTouchPosition; } 
		}

		public Vector2 touchDeltaPosition
		{
			get{ return mTouchDeltaPosition; } 
		}
	}

	/// <summary>
	/// Signature for handlers of the static OnTouchDown, OnTouchDragged and OnTouchUp events.
	/// </summary>
	public delegate void TouchEventHandler( TouchEventArgs args );

	/// <summary>
	/// Instant sets alpha directly; AlphaAnimation runs a fade whose length is the configured
	/// duration times the alpha distance still to cover.
	/// </summary>
	public enum HideTransitionType
	{
		Instant,
		AlphaAnimation
	}

	/// <summary>
	/// In the editor, Mouse turns the left mouse button into a single touch with id 99, while
	/// UnityRemote reads Input.touches exactly as on a handheld device.
	/// </summary>
	public enum EditorInputType
	{
		Mouse,
		UnityRemote
	}

	/// <summary>
	/// Screen corner that a control's margins are measured from; GetSpritePosition converts corner
	/// plus margins into the bottom-left pixel of the sprite.
	/// </summary>
	public enum Corner
	{
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight
	}

	/// <summary>
	/// Restricts stick travel to one axis: ThumbStickDragged zeroes the other component of every
	/// move, both before and after the distance limit is applied.
	/// </summary>
	public enum OrientationLock
	{
		None,
		Horizontal,
		Vertical
	}

	/// <summary>
	/// Static sticks are hit-tested against their sprites and stay in place; TouchArea sticks are
	/// hit-tested against a separate rectangle, jump under the finger on press and hide again on
	/// release.
	/// </summary>
	public enum ThumbStickMode
	{
		Static,
		TouchArea
	}

	/// <summary>
	/// Chooses how maxDistance follows from the background radius: Inside subtracts half the stick
	/// width, Center uses the radius alone, Outside adds half the stick width.
	/// </summary>
	public enum ThumbStickMaxDistanceType
	{
		Inside,
		Center,
		Outside
	}

	/// <summary>
	/// Behaviour on release: Instant snaps the stick to the background center, the two animations
	/// glide there over a time scaled by the displacement, and None leaves the stick where it was
	/// let go.
	/// </summary>
	public enum ThumbStickCentering
	{
		Instant,
		LinearAnimation,
		SmoothStepAnimation,
		None
	}

	/// <summary>
	/// OnValuesChanged is raised from LateUpdate whenever the direction or magnitude derived from
	/// the sprite positions changes, not from the touch handlers.
	/// </summary>
	public enum ThumbStickEventType
	{
		OnStickDown,
		OnStickDragged,
		OnStickUp,
		OnValuesChanged
	}

	/// <summary>
	/// Each stick keeps one instance of this in mPreviousEventArgs and mutates it before every
	/// event, so a handler that stores a reference will see later values.
	/// </summary>
	public class ThumbStickEventArgs
	{
		internal int mTouchId = -1;
		internal ThumbStickEventType mEventType;
		internal ThumbStick mEventSender;
		internal Vector2 mTouchPosition;
		internal Vector2 mTouchDeltaPosition;

		internal ThumbStickEventArgs( ThumbStickEventType type, ThumbStick sender, int id, Vector2 position, Vector2 deltaPosition )
		{
			mEventType = type;
			mEventSender = sender;
			mTouchId = id;
			mTouchPosition = position;
			mTouchDeltaPosition = deltaPosition;
		}

		public ThumbStickEventType eventType
		{
			get{ return mEventType; } 
		}

		public ThumbStick eventSender
		{
			get{ return mEventSender; } 
		}

		public int touchId
		{
			get{ return mTouchId; } 
		}

		public Vector2 touchPosition
		{
			get{ return mTouchPosition; } 
		}

		public Vector2 touchDeltaPosition
		{
			get{ return mTouchDeltaPosition; } 
		}
	}

	public delegate void ThumbStickEventHandler( ThumbStickEventArgs args );

	/// <summary>
	/// UpInside or UpOutside is decided by hit-testing the release position against the button;
	/// EndAllTouches always reports UpOutside.
	/// </summary>
	public enum ButtonEventType
	{
		OnButtonDown,
		OnButtonDragged,
		OnButtonUpInside,
		OnButtonUpOutside
	}

	/// <summary>
	/// Reused per button in the same way as the stick args: one mutable instance, with touchId -1
	/// while no touch holds the button.
	/// </summary>
	public class ButtonEventArgs
	{
		internal int mTouchId = -1;
		internal ButtonEventType mEventType;
		internal Button mEventSender;
		internal Vector2 mTouchPosition;
		internal Vector2 mTouchDeltaPosition;

		internal ButtonEventArgs( ButtonEventType type, Button sender, int id, Vector2 position, Vector2 deltaPosition )
		{
			mEventType = type;
			mEventSender = sender;
			mTouchId = id;
			mTouchPosition = position;
			mTouchDeltaPosition = deltaPosition;
		}

		public ButtonEventType eventType
		{
			get{ return mEventType; } 
		}

		public Button eventSender
		{
			get{ return mEventSender; } 
		}

		public int touchId
		{
			get{ return mTouchId; } 
		}

		public Vector2 touchPosition
		{
			get{ return mTouchPosition; } 
		}

		public Vector2 touchDeltaPosition
		{
			get{ return mTouchDeltaPosition; } 
		}
	}

	public delegate void ButtonEventHandler( ButtonEventArgs args );
	
	#endregion
	
	#region Variables/Exposed

	/// <summary>
	/// Array order fixes each stick's iteratorIndex and its pair of mesh sprite slots; UpdateMesh
	/// places all sticks before all buttons.
	/// </summary>
	[SerializeField, HideInInspector]
	protected internal ThumbStick[] mThumbSticks;

	[SerializeField, HideInInspector]
	protected internal Button[] mButtons;

	/// <summary>
	/// Candidates for atlas selection; each pairs an atlas with the scale it was drawn for, and
	/// GetBestAtlasOption and GetNearestAtlasOption search them.
	/// </summary>
	[SerializeField, HideInInspector]
	protected internal AtlasOption[] mAtlasOptions;
	
	/// <summary>
	/// Atlas currently applied to the material; UpdateScreenDimensions replaces it whenever some
	/// option fits the current scale.
	/// </summary>
	[SerializeField, HideInInspector]
	private FastControlsAtlasBase mAtlas;

	[SerializeField, HideInInspector]
	protected bool mHidden = false;

	[SerializeField, HideInInspector]
	private ScalingType mScalingType = ScalingType.ManualScaling;

	[SerializeField, HideInInspector]
	private ScalingDimension mAutomaticScalingDimension = ScalingDimension.MinDimension;

	/// <summary>
	/// Screen extent at which the automatic factor equals 1. With MinDimension, a 2048x1536 screen
	/// gives 1536/1536 = 1.0, and a 1024x768 screen gives 768/1536 = 0.5.
	/// </summary>
	[SerializeField, HideInInspector]
	private int mAutomaticScalingBaseValue = 1536;

	/// <summary>
	/// When true, the automatic factor is replaced by the scale of the nearest atlas option, so
	/// sprites are drawn at the scale their atlas was made for.
	/// </summary>
	[SerializeField, HideInInspector]
	private bool mAutomaticScalingForcePixelPerfect = false;

	[HideInInspector, SerializeField]
	private HideTransitionType mHideTransitionType = HideTransitionType.AlphaAnimation;

	[HideInInspector, SerializeField]
	private float mHideTransitionDuration = 0.5f;

	/// <summary>
	/// Under ManualScaling this is the factor itself; under AutomaticScaling it is overwritten by
	/// every UpdateScreenDimensions call.
	/// </summary>
	[SerializeField, HideInInspector]
	private float mScale = 1.0f;

	/// <summary>
	/// Global alpha multiplied into every sprite's alpha. ProcessTouch considers this instance only
	/// when it is exactly 1, and LateUpdate stops drawing once it reaches 0.
	/// </summary>
	[HideInInspector]
	protected float mAlpha = 1.0f;

	[SerializeField, HideInInspector]
	private EditorInputType mEditorInputType = EditorInputType.Mouse;

	[SerializeField, HideInInspector]
	private bool mUserInteractionEnabled = true;

	[SerializeField, HideInInspector]
	private Shader mShader;

	[SerializeField, HideInInspector]
	private bool mSuppressDebugMessages = false;
	
	/// <summary>
	/// Editor inspector state saved with the component; none of the runtime code here reads it.
	/// </summary>
	[SerializeField, HideInInspector]
	internal protected int editorCurrentSection = 0;
	
	[SerializeField, HideInInspector]
	internal protected int editorOpenThumbStickIndex = -1;
	
	[SerializeField, HideInInspector]
	internal protected int editorOpenButtonIndex = -1;
	
	/// <summary>
	/// Simulated resolution for editor preview; the internal setters clamp it to 256..8192.
	/// </summary>
	[SerializeField, HideInInspector]
	private float mPreviewSimulatedScreenWidth = 2048;

	[SerializeField, HideInInspector]
	private float mPreviewSimulatedScreenHeight = 1536;

	#endregion

	#region Variables/Internals

	// Meshes and materials
	[HideInInspector]
	private Material mMaterial;
	
	/// <summary>
	/// Camera that draws the mesh; Initialize adds an orthographic one when the object has none.
	/// </summary>
	[HideInInspector]
	private Camera mCamera;
	
	[HideInInspector]
	private Transform mTransform;
	
	/// <summary>
	/// Holds two sprites per control, a background plus a stick or icon, at slots assigned by
	/// UpdateMesh.
	/// </summary>
	[HideInInspector]
	internal FastControlsMesh mFastControlsMesh;
	
	// Current buttons/sticks properties
	[HideInInspector]
	private static Dictionary<int,TouchControlRef> mTouchedControls;
	
	/// <summary>
	/// Static, shared by all instances: maps touch ids to TouchState for touches that began on no
	/// control. mTouchedControls maps touch ids to the control that captured them. Entries stay
	/// after release and are reused when the same id returns.
	/// </summary>
	[HideInInspector]
	private static Dictionary<int,TouchState> mTouches;
	
	/// <summary>
	/// Kept in registration order. Update lets only the last entry read input, and ProcessTouch
	/// hit-tests the entries front to back.
	/// </summary>
	[HideInInspector]
	private static List<FastControls> mFastControlsInstances;

	// Meshes and materials
	[HideInInspector]
	private Vector3 mMeshPosition;
	
	// Screen properties
	[HideInInspector]
	private bool mInitialized;
	
	/// <summary>
	/// Screen size as of the last UpdateScreenDimensions call; LateUpdate compares it with Screen
	/// to detect a resize.
	/// </summary>
	[HideInInspector]
	private int mScreenWidth = 0;
	
	[HideInInspector]
	private int mScreenHeight = 0;
	
	/// <summary>
	/// Used to shift the mesh so that its bottom-left pixel origin lines up with an orthographic
	/// camera centred on the transform.
	/// </summary>
	[HideInInspector]
	private int mHalfScreenWidth = 0;
	
	[HideInInspector]
	private int mHalfScreenHeight = 0;

	// Animations
	[HideInInspector]
	private FastControls.ControlsFadeAnimation fadeAnimation;

	//Used to know if the camera passed via script is overriding the camera attached to FastControls or not
	[HideInInspector]
	private bool mCustomCamera = false;

	/// <summary>
	/// Raised by the scaling setters and by Regenerate; the next LateUpdate then runs
	/// UpdateScreenDimensions and rebuilds all geometry.
	/// </summary>
	[HideInInspector]
	private bool mScalingChanged = false;
	#endregion

	#region Variables/Static
	
	/// <summary>
	/// Static, so these handlers outlive any single instance; RemoveEventHandlers on any instance
	/// clears all three.
	/// </summary>
	[HideInInspector]
	private static TouchEventHandler mOnTouchDown;

	[HideInInspector]
	private static TouchEventHandler mOnTouchDragged;

	[HideInInspector]
	private static TouchEventHandler mOnTouchUp;
	
	/// <summary>
	/// Remembers the left button state between frames, so that press, hold and release turn into
	/// Began, Moved or Stationary, and Ended phases for touch id 99.
	/// </summary>
	[HideInInspector]
	private static bool mEditorMouseDown;
	
	/// <summary>
	/// Mouse position from the previous moved frame; the Moved delta is measured against it.
	/// </summary>
	[HideInInspector]
	private static Vector2 mEditorMousePreviousPosition;
	
	#endregion
	
	#region Events

	/// <summary>
	/// Raised for touches that began on no control of any eligible instance, once per touch id.
	/// </summary>
	public static event TouchEventHandler OnTouchDown
	{
		add
		{
			mOnTouchDown += value;
		}
		remove
		{
			mOnTouchDown -= value;
		}
	}
	
	public static event TouchEventHandler OnTouchDragged
	{
		add
		{
			mOnTouchDragged += value;
		}
		remove
		{
			mOnTouchDragged -= value;
		}
	}
	
	public static event TouchEventHandler OnTouchUp
	{
		add
		{
			mOnTouchUp += value;
		}
		remove
		{
			mOnTouchUp -= value;
		}
	}
	
	#endregion

	#region Fields
	
	/// <summary>
	/// Runs Initialize lazily so other components can read controls before Awake has run.
	/// Initialize does nothing outside play mode, so in edit mode the serialized array is returned
	/// as is.
	/// </summary>
	public ThumbStick[] thumbSticks
	{
		get{ 
			if(!mInitialized){
				Initialize();
			}
			return mThumbSticks; 
		} 
	}
	
	public Button[] buttons
	{
		get{ 
			if(!mInitialized){
				Initialize();
			}
			return mButtons; 
		} 
	}
	
	/// <summary>
	/// The setter raises no flag; a new list takes effect at the next UpdateScreenDimensions, for
	/// example after a resize or a scaling change.
	/// </summary>
	public AtlasOption[] atlasOptions
	{
		get{ 
			if(!mInitialized){
				Initialize();
			}
			return mAtlasOptions; 
		}
		set {
			mAtlasOptions = value;
		}
	}
	
	/// <summary>
	/// Atlas indices only mean something for one atlas, so after a swap every index is looked up
	/// again by its stored name.
	/// </summary>
	public FastControlsAtlasBase atlas
	{
		get{ 
			return mAtlas; 
		} 
		set{ 
			if( mAtlas != value ){
				
				mAtlas = value;
				
				// Outside play mode only the field changes; the material and the indices are
				// rebuilt by Initialize when play starts.
				if( Application.isPlaying ){
					
					if( mAtlas != null && mMaterial != null ) {
						mMaterial.mainTexture = mAtlas.atlasTexture;
					}
					
					if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
						for( int i=0; i<mThumbSticks.Length; i++ ) {
							
							// A name missing from the new atlas resolves to -1, and
							// UpdateThumbStickAtlasSourceAndVisibility then hides that sprite.
							mThumbSticks[i].backgroundAtlasSourceIndex = GetIndexByName (mAtlas, mThumbSticks[i].backgroundAtlasSourceName);
							mThumbSticks[i].highlightBackgroundAtlasSourceIndex = GetIndexByName (mAtlas, mThumbSticks[i].highlightBackgroundAtlasSourceName);
							mThumbSticks[i].thumbStickAtlasSourceIndex = GetIndexByName (mAtlas, mThumbSticks[i].thumbStickAtlasSourceName);
							mThumbSticks[i].highlightThumbStickAtlasSourceIndex = GetIndexByName (mAtlas, mThumbSticks[i].highlightThumbStickAtlasSourceName);
							
							// Each index setter already raises the control's atlas flag; this call
							// applies the new texture coordinates at once instead of waiting for
							// LateUpdate.
							UpdateThumbStickAtlasSourceAndVisibility( i );
						}
					}
					
					if( mButtons != null && mButtons.Length > 0 ) {
						for( int i=0; i<mButtons.Length; i++ ) {
							
							mButtons[i].backgroundAtlasSourceIndex = GetIndexByName (mAtlas, mButtons[i].backgroundAtlasSourceName);
							mButtons[i].highlightBackgroundAtlasSourceIndex = GetIndexByName (mAtlas, mButtons[i].highlightBackgroundAtlasSourceName);
							mButtons[i].iconAtlasSourceIndex = GetIndexByName (mAtlas, mButtons[i].iconAtlasSourceName);
							mButtons[i].highlightIconAtlasSourceIndex = GetIndexByName (mAtlas, mButtons[i].highlightIconAtlasSourceName);
							
							UpdateButtonAtlasSourceAndVisibility( i );
						}
					}
				}
			}
		} 
	}
	
	public bool hidden
	{
		get{ 
			return mHidden; 
		} 
		set{ 
			
			if( mHidden != value ){
				mHidden = value;

				if( Application.isPlaying ){

					// Stops any running fade so that two animations never write alpha in the same
					// frame; the new fade starts from whatever alpha the old one reached.
					if (fadeAnimation != null) {
						fadeAnimation.Stop ();
						fadeAnimation = null;
					}

					// For example, a duration of 0.5 and a fade from alpha 0.4 back to 1 lasts 0.5
					// × 0.6 = 0.3 seconds, because ControlsFadeAnimation scales the duration by
					// the alpha distance.
					if (mHideTransitionDuration > 0 && hideTransitionType == FastControls.HideTransitionType.AlphaAnimation) {
						fadeAnimation = new ControlsFadeAnimation (this, mHideTransitionDuration, mHidden == true ? 0.0f : 1.0f);
						fadeAnimation.Start ();

					} else {
						// Instant path, taken for Instant transitions or a zero duration.
						alpha = (value == true ? 0.0f : 1.0f);
					}
				}
			}
		} 
	}
	
	public ScalingType scalingType
	{
		get{ return mScalingType; } 
		set{ 
			// The setter only raises the flag; LateUpdate recomputes the scale, the atlas and the
			// geometry in the same frame.
			mScalingType = value; 

			mScalingChanged = true;
		}
	}
	
	public ScalingDimension automaticScalingDimension
	{
		get{ return mAutomaticScalingDimension; } 
		set{ 
			mAutomaticScalingDimension = value; 

			mScalingChanged = true;
		}
	}
	
	public int automaticScalingBaseValue
	{
		get{ return mAutomaticScalingBaseValue; } 
		set{ 
			// Always clamped with the width limits of 256..8192, whichever dimension is compared.
			mAutomaticScalingBaseValue = Mathf.Clamp( value, MinSimulatedScreenWidth, MaxSimulatedScreenWidth );

			mScalingChanged = true; 
		}
	}
	
	public bool automaticScalingForcePixelPerfect
	{
		get{ return mAutomaticScalingForcePixelPerfect; } 
		set{ mAutomaticScalingForcePixelPerfect = value; 

			mScalingChanged = true;
		}
	}
	
	public HideTransitionType hideTransitionType
	{
		get{ return mHideTransitionType; } 
		set{ mHideTransitionType = value; }
	}
	
	public float hideTransitionDuration
	{
		get{ return mHideTransitionDuration; } 
		set{ mHideTransitionDuration = Mathf.Clamp( value, FastControls.MinAnimationDuration, FastControls.MaxAnimationDuration ); }
	}
	
	public EditorInputType editorInputType
	{
		get{ return mEditorInputType; } 
		set{ mEditorInputType = value; }
	}
	
	public Shader shader
	{
		get{ return mShader; } 
		set{ mShader = value; }
	}
	
	public float scale
	{
		get{ return mScale; } 
		// Under AutomaticScaling this value is overwritten at the next UpdateScreenDimensions,
		// because GetScalingFactor ignores mScale in that mode.
		set{ mScale = Mathf.Clamp( value, FastControls.MinScale, FastControls.MaxScale ); 

			mScalingChanged = true;
		}
	}
	
	public bool userInteractionEnabled
	{
		get{ return mUserInteractionEnabled; } 
		set{ mUserInteractionEnabled = value; }
	}

	public bool suppressDebugMessages
	{
		get{ return mSuppressDebugMessages; } 
		set{ mSuppressDebugMessages = value; }
	}
	
	internal float previewSimulatedScreenWidth
	{
		get{ return mPreviewSimulatedScreenWidth; } 
		set{ mPreviewSimulatedScreenWidth = Mathf.Clamp( value, MinSimulatedScreenWidth, MaxSimulatedScreenWidth ); }
	}
	
	internal float previewSimulatedScreenHeight
	{
		get{ return mPreviewSimulatedScreenHeight; } 
		set{ mPreviewSimulatedScreenHeight = Mathf.Clamp( value, MinSimulatedScreenHeight, MaxSimulatedScreenHeight ); }
	}
	
	internal float alpha
	{
		get{ 
			return mAlpha; 
		} 
		set{ 
			mAlpha = value;
			
			// At zero, every control is flagged for an atlas and visibility pass and LateUpdate
			// stops drawing the mesh. Any other value flags a colour pass, because every sprite
			// alpha is multiplied by this one.
			if( mAlpha == 0 ) {
				if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
					foreach( ThumbStick t in mThumbSticks ) {
						t.atlasSourceOrVisibilityChanged = true;
					}
				}
				if( mButtons != null && mButtons.Length > 0 ) {
					foreach( Button b in mButtons ) {
						b.atlasSourceOrVisibilityChanged = true;
					}
				}
				
			} else {
				if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
					foreach( ThumbStick t in mThumbSticks ) {
						t.colorChanged = true;
					}
				}
				if( mButtons != null && mButtons.Length > 0 ) {
					foreach( Button b in mButtons ) {
						b.colorChanged = true;
					}
				}
			}
		} 
	}
	
	#endregion

	#region Public methods/Start-Destroy
	
	/// <summary>
	/// Initializing in Awake lets other components use thumbSticks, buttons and the lookups from
	/// their own Start.
	/// </summary>
	void Awake() 
	{
		Initialize();
	}
	
	void Start() 
	{
		// Applies only when the camera was added by Initialize and a separate main camera exists.
		// Turning clearing off makes the controls render over the main camera's image instead of
		// erasing it.
		if( mCamera != null && !mCustomCamera && Camera.main != null && Camera.main != mCamera ){
			mCamera.clearFlags = CameraClearFlags.Nothing;
		}
	}
	
	/// <summary>
	/// Runs once, and only in play mode. The order matters: controls are linked to their owner
	/// before the mesh exists, and UpdateScreenDimensions, which assigns sprite indices and builds
	/// geometry, comes after the mesh is created.
	/// </summary>
	public void Initialize() 
	{	
		if( mInitialized == false && Application.isPlaying ){
			
			// Initialize touch references
			mCamera = GetComponent<Camera>();
			
			// A new camera gets depth 100 so it renders after lower-depth cameras. It is
			// orthographic, and UpdateScreenDimensions sets its size to half the screen height so
			// that one unit equals one pixel.
			if( mCamera == null ){
				mCamera = gameObject.AddComponent<Camera>();
				
				mCamera.depth = 100;
				mCamera.clearFlags = CameraClearFlags.SolidColor;
				mCamera.orthographic = true;
				
				// An object left on the default layer is moved to layer 31, and the new camera
				// culls everything else, so it does not render the default-layer scene again.
				if( gameObject.layer == 0 ){
					gameObject.layer = 31;
					mCamera.cullingMask = 1 << 31;
				}

				// mCustomCamera false means the camera was created here; Start may then change its
				// clear flags, while an attached camera is left untouched.
				mCustomCamera = false;
				
			} else {
				mCustomCamera = true;
			}
			
			// The transform position is read each LateUpdate to place the mesh.
			mTransform = GetComponent<Transform>();
			
			// Initial values
			alpha = ( mHidden == true ? 0.0f : 1.0f );
			
			// Initialize controls
			if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
				// For each stick: record its array index and owner, which touch routing and
				// hit-testing use; create the reusable event args with touch id -1, meaning not
				// held; resolve atlas names to indices; and reset the per-run animation state.
				for( int i=0; i<mThumbSticks.Length; i++ ) {
					mThumbSticks[i].iteratorIndex = i;
					mThumbSticks[i].parent = this;
					mThumbSticks[i].mPreviousEventArgs = new ThumbStickEventArgs(
						ThumbStickEventType.OnStickDown,
						mThumbSticks[i],
						-1,	
						Vector2.zero,
						Vector2.zero
					);
					
					mThumbSticks[i].backgroundAtlasSourceIndex = GetIndexByName (mAtlas, mThumbSticks[i].backgroundAtlasSourceName);
					mThumbSticks[i].highlightBackgroundAtlasSourceIndex = GetIndexByName(mAtlas, mThumbSticks[i].highlightBackgroundAtlasSourceName );
					mThumbSticks[i].thumbStickAtlasSourceIndex = GetIndexByName(mAtlas, mThumbSticks[i].thumbStickAtlasSourceName );
					mThumbSticks[i].highlightThumbStickAtlasSourceIndex = GetIndexByName(mAtlas, mThumbSticks[i].highlightThumbStickAtlasSourceName );
					
					// The centering animation is bound to this array index, not to the stick
					// object, so the index must stay in step with the array.
					mThumbSticks[i].centeringAnimation = new ThumbStickCenteringAnimation( i, this );
					mThumbSticks[i].fadeAnimation = null;
					
					// Per-control alpha starts fully on or fully off; no fade runs at startup.
					mThumbSticks[i].alpha = ( mThumbSticks[i].hidden == true ? 0.0f : 1.0f );

					// Screen dimensions are not cached yet at this point; UpdateMesh calls
					// UpdateHitArea again once the screen size and scale are known.
					mThumbSticks[i].UpdateHitArea();
					// Clears delegates from any earlier run before the inspector-configured
					// targets are bound below, so the same handler is not subscribed twice.
					mThumbSticks[i].RemoveEventHandlers();
					
					// Set events for editor inspector if event names were previously de-serialized
					if( mThumbSticks[i].eventTargets != null && mThumbSticks[i].eventTargets.Length > 0 ) {
						for( int j=0; j<mThumbSticks[i].eventTargets.Length; j++ ) {
							
							if( mThumbSticks[i].eventTargets[j].method != null && 
								mThumbSticks[i].eventTargets[j].gameObject != null && 
								mThumbSticks[i].eventTargets[j].eventHandler == null ) {
								
								// The stored method string has the form "Script / Method"; it must
								// split into exactly two non-empty parts, or the target is
								// skipped. For example, "Mover / OnStick" gives the script "Mover"
								// and the method "OnStick".
								string[] methodAndScript = mThumbSticks[i].eventTargets[j].method.Split( new string[]{" / "}, System.StringSplitOptions.RemoveEmptyEntries );
								
								if( methodAndScript.Length == 2 ) {
									string method = methodAndScript[ 1 ];
									string script = methodAndScript[ 0 ];
									
									// DelegateWithName returns null when no public instance method
									// with that name and argument type exists on the named
									// component, so the target then stays unbound.
									mThumbSticks[i].eventTargets[j].eventHandler = (ThumbStickEventHandler)DelegateWithName(
										mThumbSticks[i].eventTargets[j].gameObject, 
										typeof( ThumbStickEventArgs ),
										typeof( ThumbStickEventHandler ), 
										method, 
										script );
									
									if( mThumbSticks[i].eventTargets[j].eventHandler != null ) {
										// The delegate kept in eventHandler is what
										// CleanDraggedEvents later unsubscribes, once the target's
										// GameObject has been destroyed.
										switch( mThumbSticks[i].eventTargets[j].eventType ) {
										
											case ThumbStickEventType.OnStickDown:
												mThumbSticks[i].OnStickDown += mThumbSticks[i].eventTargets[j].eventHandler;
												break;
												
											case ThumbStickEventType.OnStickDragged:
												mThumbSticks[i].OnStickDragged += mThumbSticks[i].eventTargets[j].eventHandler;
												break;
												
											case ThumbStickEventType.OnStickUp:
												mThumbSticks[i].OnStickUp += mThumbSticks[i].eventTargets[j].eventHandler;
												break;
												
											case ThumbStickEventType.OnValuesChanged:
												mThumbSticks[i].OnValuesChanged += mThumbSticks[i].eventTargets[j].eventHandler;
												break;
										}
									}
								}
							}
						}
					}
				}
			}
			
			// Buttons are wired the same way as sticks, but have no centering animation and no
			// separate hit area.
			if( mButtons != null && mButtons.Length > 0 ) {
				for( int i=0; i<mButtons.Length; i++ ) {
					mButtons[i].iteratorIndex = i;
					mButtons[i].parent = this;
					mButtons[i].mPreviousEventArgs = new ButtonEventArgs(
						ButtonEventType.OnButtonDown,
						mButtons[i],
						-1,
						Vector2.zero,
						Vector2.zero
						);
					
					mButtons[i].backgroundAtlasSourceIndex = GetIndexByName (mAtlas, mButtons[i].backgroundAtlasSourceName);
					mButtons[i].highlightBackgroundAtlasSourceIndex = GetIndexByName(mAtlas, mButtons[i].highlightBackgroundAtlasSourceName );
					mButtons[i].iconAtlasSourceIndex = GetIndexByName(mAtlas, mButtons[i].iconAtlasSourceName );
					mButtons[i].highlightIconAtlasSourceIndex = GetIndexByName(mAtlas, mButtons[i].highlightIconAtlasSourceName );
					
					mButtons[i].fadeAnimation = null;
					
					mButtons[i].alpha = ( mButtons[i].hidden == true ? 0.0f : 1.0f ); 
					
					mButtons[i].RemoveEventHandlers();
					
					// Set events for editor inspector if event names were previously de-serialized
					if( mButtons[i].eventTargets != null && mButtons[i].eventTargets.Length > 0 ) {
						for( int j=0; j<mButtons[i].eventTargets.Length; j++ ) {
							
							if( mButtons[i].eventTargets[j].method != null && 
								mButtons[i].eventTargets[j].gameObject != null && 
								mButtons[i].eventTargets[j].eventHandler == null ) {
								
								// Same "Script / Method" format and two-part rule as for thumb
								// stick targets.
								string[] methodAndScript = mButtons[i].eventTargets[j].method.Split( new string[]{" / "}, System.StringSplitOptions.RemoveEmptyEntries );
								
								if( methodAndScript.Length == 2 ) {
									string method = methodAndScript[ 1 ];
									string script = methodAndScript[ 0 ];
									
									mButtons[i].eventTargets[j].eventHandler = (ButtonEventHandler)DelegateWithName(
										mButtons[i].eventTargets[j].gameObject, 
										typeof( ButtonEventArgs ),
										typeof( ButtonEventHandler ), 
										method, 
										script );
									
									if( mButtons[i].eventTargets[j].eventHandler != null ) {
										switch( mButtons[i].eventTargets[j].eventType ) {
											
											case ButtonEventType.OnButtonDown:
												mButtons[i].OnButtonDown += mButtons[i].eventTargets[j].eventHandler;
												break;
												
											case ButtonEventType.OnButtonUpInside:
												mButtons[i].OnButtonUpInside += mButtons[i].eventTargets[j].eventHandler;
												break;
												
											case ButtonEventType.OnButtonUpOutside:
												mButtons[i].OnButtonUpOutside += mButtons[i].eventTargets[j].eventHandler;
												break;
												
											case ButtonEventType.OnButtonDragged:
												mButtons[i].OnButtonDragged += mButtons[i].eventTargets[j].eventHandler;
												break;
										}
									}
								}
							}
						}
					}
				}
			}
			
			// Initialize lists
			if( mTouchedControls == null ){
				// The static collections are created by the first instance that initializes and
				// are reused by every later one.
				mTouchedControls = new Dictionary<int, TouchControlRef>();
			}
			
			if( mTouches == null ){
				mTouches = new Dictionary<int, TouchState>();
			}
			
			if( mFastControlsInstances == null ){
				mFastControlsInstances = new List<FastControls>();
			}
			
			// Registration order decides input ownership in Update; the most recently initialized
			// or re-enabled instance sits at the end.
			if( mFastControlsInstances != null && mFastControlsInstances.Contains( this ) == false ){
				mFastControlsInstances.Add( this );
			}
			
			// Initialize mesh
			int thumbStickTotalSprites = mThumbSticks.Length * 2;
			// Two sprites per control, so for example 2 sticks and 3 buttons need 10 slots.
			// UpdateMesh must hand out exactly this many indices.
			int buttonTotalSprites = mButtons.Length * 2;
			int totalSprites = thumbStickTotalSprites + buttonTotalSprites;
			
			mFastControlsMesh = new FastControlsMesh( totalSprites );
			
			// Prepare palette/material for renderer
			if( shader != null ){
				// Without a shader no material exists, and LateUpdate's draw condition fails on
				// every frame.
				mMaterial = new Material( shader );
			}
			
			if( mAtlas != null && mMaterial != null ) {
				mMaterial.mainTexture = mAtlas.atlasTexture;
			}
			
			// Update sprite vertices
			UpdateScreenDimensions();
			
			// Do a data update
			MeshInstanceCreated( mFastControlsMesh.mesh );
			
			// Log
			if( Debug.isDebugBuild && suppressDebugMessages == false ) {
				// Logs only in debug builds, and only when debug messages are not suppressed.
				Debug.Log( GetProductName() + " " + GetVersion().ToString() + " instance initialized." );
			}
			
			// Set last, so a failure earlier in the method leaves the instance uninitialized;
			// Update and LateUpdate return early until this flag is set.
			mInitialized = true;
		}
	}

	/// <summary>
	/// Re-registers the instance at the end of the list, so a re-enabled instance takes over input.
	/// Before the first Initialize the list may not exist yet, and Initialize registers the
	/// instance instead.
	/// </summary>
	void OnEnable() 
	{
		if( mFastControlsInstances != null && mFastControlsInstances.Contains( this ) == false ) {
			mFastControlsInstances.Add( this );
		}
	}
	
	/// <summary>
	/// An unregistered instance neither reads input nor is hit-tested by other instances.
	/// </summary>
	void OnDisable() 
	{
		if( mFastControlsInstances != null && mFastControlsInstances.Contains( this ) == true ) {
			mFastControlsInstances.Remove( this );
		}
	}
	
	/// <summary>
	/// Removing the handlers also clears the static global touch handlers, because
	/// RemoveEventHandlers clears them for every instance.
	/// </summary>
	void OnDestroy() 
	{
		if( mFastControlsInstances != null && mFastControlsInstances.Contains( this ) == true ) {
			mFastControlsInstances.Remove( this );
		}
		
		RemoveAllEventHandlersForInstance( this );
	}
	
	#endregion
	
	#region Public methods/Events
	
	/// <summary>
	/// Clears the handlers of every registered instance; disabled instances are not in the list and
	/// keep theirs.
	/// </summary>
	public static void RemoveAllEventHandlers()
	{
		if( mFastControlsInstances != null ) {
			
			foreach( FastControls t in mFastControlsInstances ) {
				if( t != null ) {
					t.RemoveEventHandlers();
				}
			}
		}
	}
	
	public static void RemoveAllEventHandlersForInstance( FastControls instance )
	{
		if( instance != null ) {
			instance.RemoveEventHandlers(); 
		}
	}
	
	/// <summary>
	/// Removes only delegates whose Target is obj, across every registered instance and the static
	/// touch events; static methods have a null Target and match only when obj is null.
	/// </summary>
	public static void RemoveAllEventHandlersForObject( object obj )
	{
		if( mFastControlsInstances != null ) {
			
			foreach( FastControls t in mFastControlsInstances ) {
				if( t != null ) {
					t.RemoveEventHandlersForObject( obj );
				}
			}
		}
	}
	
	/// <summary>
	/// Called every Update. When an inspector target's GameObject has been destroyed, Unity's null
	/// comparison is true, so its bound delegate is unsubscribed and forgotten and never invoked on
	/// a dead component.
	/// </summary>
	private void CleanDraggedEvents()
	{
		// Support removal of events for elements that don't exist with serialized values
		if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
			for( int i=0; i<mThumbSticks.Length; i++ ) {
				
				if( mThumbSticks[i].eventTargets != null && mThumbSticks[i].eventTargets.Length > 0 ) {
					for( int j=0; j<mThumbSticks[i].eventTargets.Length; j++ ) {
						
						// Only targets that were bound are touched; targets whose object is
						// missing and that never bound a handler have nothing to remove.
						if( mThumbSticks[i].eventTargets[j].gameObject == null && 
							mThumbSticks[i].eventTargets[j].eventHandler != null ) {
							
							switch( mThumbSticks[i].eventTargets[j].eventType ) {
							
								case ThumbStickEventType.OnStickDown:
									mThumbSticks[i].OnStickDown -= mThumbSticks[i].eventTargets[j].eventHandler;
									break;
									
								case ThumbStickEventType.OnStickDragged:
									mThumbSticks[i].OnStickDragged -= mThumbSticks[i].eventTargets[j].eventHandler;
									break;
									
								case ThumbStickEventType.OnValuesChanged:
									mThumbSticks[i].OnValuesChanged -= mThumbSticks[i].eventTargets[j].eventHandler;
									break;
									
								case ThumbStickEventType.OnStickUp:
									mThumbSticks[i].OnStickUp -= mThumbSticks[i].eventTargets[j].eventHandler;
									break;
							}
							
							mThumbSticks[i].eventTargets[j].eventHandler = null;
						}
					}
				}
			}
		}
		
		if( mButtons != null && mButtons.Length > 0 ) {
			for( int i=0; i<mButtons.Length; i++ ) {
				
				if( mButtons[i].eventTargets != null && mButtons[i].eventTargets.Length > 0 ) {
					for( int j=0; j<mButtons[i].eventTargets.Length; j++ ) {
						
						if( mButtons[i].eventTargets[j].gameObject == null && 
							mButtons[i].eventTargets[j].eventHandler != null ) {
							
							switch( mButtons[i].eventTargets[j].eventType ) {
								
								case ButtonEventType.OnButtonDown:
									mButtons[i].OnButtonDown -= mButtons[i].eventTargets[j].eventHandler;
									break;
									
								case ButtonEventType.OnButtonUpInside:
									mButtons[i].OnButtonUpInside -= mButtons[i].eventTargets[j].eventHandler;
									break;
									
								case ButtonEventType.OnButtonUpOutside:
									mButtons[i].OnButtonUpOutside -= mButtons[i].eventTargets[j].eventHandler;
									break;
									
								case ButtonEventType.OnButtonDragged:
									mButtons[i].OnButtonDragged -= mButtons[i].eventTargets[j].eventHandler;
									break;
							}
							
							mButtons[i].eventTargets[j].eventHandler = null;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// These fields are static, so this clears global touch handlers registered by anyone, not just
	/// by this instance's users.
	/// </summary>
	private void RemoveTouchEventHandlers()
	{
		mOnTouchDown = null;
		mOnTouchDragged = null;
		mOnTouchUp = null;
	}
	
	private void RemoveTouchEventHandlersForObject( object obj )
	{
		// GetInvocationList returns a snapshot array, so removing matching delegates while walking
		// it does not disturb the loop.
		Delegate[] invocList = null;
		
		if( mOnTouchDown != null ) {
			invocList = mOnTouchDown.GetInvocationList();
			if( invocList != null && invocList.Length > 0 ) {
				for( int i=invocList.Length-1; i>=0; i-- ) {
					if( invocList[i].Target == obj ) {
						mOnTouchDown -= (TouchEventHandler)invocList[i];
					}
				}
			}
		}
		
		if( mOnTouchUp != null ) {
			invocList = mOnTouchUp.GetInvocationList();
			if( invocList != null && invocList.Length > 0 ) {
				for( int i=invocList.Length-1; i>=0; i-- ) {
					if( invocList[i].Target == obj ) {
						mOnTouchUp -= (TouchEventHandler)invocList[i];
					}
				}
			}
		}
		
		if( mOnTouchDragged != null ) {
			invocList = mOnTouchDragged.GetInvocationList();
			if( invocList != null && invocList.Length > 0 ) {
				for( int i=invocList.Length-1; i>=0; i-- ) {
					if( invocList[i].Target == obj ) {
						mOnTouchDragged -= (TouchEventHandler)invocList[i];
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Clears every control's events on this instance and also the static touch events shared by
	/// all instances.
	/// </summary>
	public void RemoveEventHandlers()
	{
		if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
			foreach( ThumbStick t in mThumbSticks ) {
				t.RemoveEventHandlers();
			}
		}
		
		if( mButtons != null && mButtons.Length > 0 ) {
			foreach( Button b in mButtons ) {
				b.RemoveEventHandlers();
			}
		}
		
		RemoveTouchEventHandlers();
	}
	
	/// <summary>
	/// The per-object variant of RemoveEventHandlers, applied to sticks, buttons and the static
	/// touch events.
	/// </summary>
	public void RemoveEventHandlersForObject( object obj )
	{
		if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
			foreach( ThumbStick t in mThumbSticks ) {
				t.RemoveEventHandlersForObject( obj );
			}
		}
		
		if( mButtons != null && mButtons.Length > 0 ) {
			foreach( Button b in mButtons ) {
				b.RemoveEventHandlersForObject( obj );
			}
		}
		
		RemoveTouchEventHandlersForObject( obj );
	}
	
	#endregion

	#region Methods/Updating

	/// <summary>
	/// Returns until Initialize has completed, since the static collections and the mesh do not
	/// exist before then.
	/// </summary>
	void Update() 
	{	
		if( mInitialized == false ){
			return;
		}
		
		// Runs on every instance, even those that do not own input this frame.
		CleanDraggedEvents();

		//For multi-scene support, we only want to handle input from the top-most FastControls instance
		//NOTE first FastControls instance in the list has a lower depth than the last one
		if (mFastControlsInstances.Count > 0 && mFastControlsInstances [mFastControlsInstances.Count - 1] == this) {

			// Update touch/mouse
			if (SystemInfo.deviceType == DeviceType.Handheld || (Application.isEditor == true && Application.isPlaying == true && mEditorInputType == EditorInputType.UnityRemote)) {

				// Use mobile platforms input standard (touch)
				if (Input.touches != null) {
					// With no touches at all this frame, every held control and global touch is
					// released, so a touch lost without an Ended phase does not leave a control
					// stuck down.
					if (Input.touches.Length > 0) {
						foreach (Touch t in Input.touches) {
							// Every touch goes through ProcessTouch, whatever its phase;
							// Stationary and the other unhandled phases have no effect there.
							ProcessTouch (t.phase, t.deltaPosition, t.position, t.deltaTime, t.fingerId, t.tapCount);
						}
					} else {
						EndAllTouches ();
					}
				}
			} else {

				// Emulates touch events with mouse
				if (mEditorMouseDown) {
					// Held button: a changed position becomes a Moved phase measured from the last
					// position, and an unchanged one becomes Stationary, which ProcessTouch
					// ignores.
					if (Input.GetMouseButton (0)) {
						Vector2 mousePosition = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
						Vector2 deltaPosition = mousePosition - mEditorMousePreviousPosition;

						if (deltaPosition.magnitude > 0) {
							mEditorMousePreviousPosition = mousePosition;
							ProcessTouch (TouchPhase.Moved, deltaPosition, mousePosition, 0.0f, 99, 1);
						} else {
							ProcessTouch (TouchPhase.Stationary, Vector2.zero, mousePosition, 0.0f, 99, 1);
						}
					} else {
						// The button was released since the last frame: the release is reported as
						// Ended at the current mouse position.
						Vector2 mousePosition = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);
						mEditorMouseDown = false;
						ProcessTouch (TouchPhase.Ended, Vector2.zero, mousePosition, 0.0f, 99, 1);
					}
				} else {
					if (Input.GetMouseButton (0)) {
						Vector2 mousePosition = new Vector2 (Input.mousePosition.x, Input.mousePosition.y);

						// The delta passed with Began is not read by ProcessTouch's Began branch.
						Vector2 deltaPos = mousePosition;

						mEditorMousePreviousPosition = mousePosition;
						mEditorMouseDown = true;
						ProcessTouch (TouchPhase.Began, deltaPos, mousePosition, 0.0f, 99, 1);
					} else {
						// No button is held and none was held: EndAllTouches releases anything
						// still marked as held.
						EndAllTouches ();
					}
				}

			}
		}
	}

	/// <summary>
	/// Captures the touch for the stick, shows the stick, centres a TouchArea stick under the
	/// finger, applies the highlight, fires OnStickDown, and then runs a drag pass so the stick
	/// reaches the touch point in the same frame.
	/// </summary>
	private void ThumbStickDown( int index, int touchId, ref Vector2 position )
	{
		// The reference object for a known id is reused rather than replaced.
		if( mTouchedControls.ContainsKey( touchId ) == true ){
			mTouchedControls[ touchId ].touchControl = mThumbSticks[ index ];
			
		} else {
			mTouchedControls[ touchId ] = new TouchControlRef( mThumbSticks[ index ] );
		}
		
		// TouchArea sticks are hidden between touches by ThumbStickUp, so a press reveals them;
		// with an AlphaAnimation transition they fade in.
		if( mThumbSticks[ index ].hidden == true ){
			mThumbSticks[ index ].hidden = false;
		}
		
		// Moves the control by the offset from the background centre to the touch. Move divides by
		// the scale, so a touch 40 px right of centre at scale 2 raises a BottomLeft margin by 20
		// unscaled units.
		if( mThumbSticks[ index ].mode == ThumbStickMode.TouchArea ){
			
			Vector2 spriteCenter;
			mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].backgroundSpriteIndex, out spriteCenter );

			Vector2 deltaXY = position - spriteCenter;
			// Move only changes margins and raises the size flag; the sprites move when LateUpdate
			// rebuilds them, and until then ThumbStickDragged skips moving the stick.
			mThumbSticks[ index ].Move( (int)deltaXY.x, (int)deltaXY.y );
			
		} else if( mThumbSticks[ index ].mode == ThumbStickMode.Static && mThumbSticks[ index ].showBackgroundOnlyOnTouch == true ) {
			
			// Restore visibility for background
			mFastControlsMesh.SetSpriteHidden( mThumbSticks[ index ].backgroundSpriteIndex, false );
		}
		
		// A touch id of 0 or more marks the stick as held for isDown, and stops ProcessTouch from
		// letting another touch capture it.
		mThumbSticks[ index ].mPreviousEventArgs.mEventType = ThumbStickEventType.OnStickDown;
		mThumbSticks[ index ].mPreviousEventArgs.mTouchId = touchId;
		mThumbSticks[ index ].mPreviousEventArgs.mTouchPosition = position;
		mThumbSticks[ index ].mPreviousEventArgs.mTouchDeltaPosition.x = 0;
		mThumbSticks[ index ].mPreviousEventArgs.mTouchDeltaPosition.y = 0;
		
		// Stop current animation if any is playing
		mThumbSticks[ index ].centeringAnimation.Stop();
		
		// Alpha byte = tint alpha × 255 × control alpha × global alpha; for example 1 × 255 × 0.5
		// × 1 gives 127.
		if( mThumbSticks[ index ].highlightTintBackground == true ){
			mFastControlsMesh.SetSpriteColor( mThumbSticks[ index ].backgroundSpriteIndex, 
			                                 (byte)(mThumbSticks[ index ].backgroundHighlightTint.r * 255),
			                                 (byte)(mThumbSticks[ index ].backgroundHighlightTint.g * 255),
			                                 (byte)(mThumbSticks[ index ].backgroundHighlightTint.b * 255),
			                                 (byte)(mThumbSticks[ index ].backgroundHighlightTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
		}

		Vector2 textureOffset;
		Vector2 textureTiling;
		// The highlight texture is applied only when its atlas index resolved; the cheap index
		// test runs before the lookup.
		if( mThumbSticks[ index ].highlightBackgroundAtlasSourceIndex >= 0 //This condition first (fail fast)
			&& GetTexCoordsByIndex( mAtlas, mThumbSticks[ index ].highlightBackgroundAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
				mFastControlsMesh.SetSpriteTextureCoordinates( mThumbSticks[index].backgroundSpriteIndex, ref textureOffset, ref textureTiling );
		}
		
		if( mThumbSticks[ index ].highlightTintThumbStick == true ){
			mFastControlsMesh.SetSpriteColor( mThumbSticks[ index ].thumbStickSpriteIndex, 
			                                 (byte)(mThumbSticks[ index ].thumbStickHighlightTint.r * 255),
			                                 (byte)(mThumbSticks[ index ].thumbStickHighlightTint.g * 255),
			                                 (byte)(mThumbSticks[ index ].thumbStickHighlightTint.b * 255),
			                                 (byte)(mThumbSticks[ index ].thumbStickHighlightTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
		}

		if( mThumbSticks[ index ].highlightThumbStickAtlasSourceIndex >= 0 //This condition first (fail fast)
			&& GetTexCoordsByIndex( mAtlas, mThumbSticks[ index ].highlightThumbStickAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
				mFastControlsMesh.SetSpriteTextureCoordinates( mThumbSticks[index].thumbStickSpriteIndex, ref textureOffset, ref textureTiling );
		}

		// Trigger event
		mThumbSticks[ index ].ExecuteOnStickDown();
		
		// Trigger drag evaluation
		Vector2 positionDelta = Vector2.zero;
		// A zero delta is passed because this drag pass is driven by the press itself, not by
		// motion.
		ThumbStickDragged( mThumbSticks[ index ].iteratorIndex, touchId, ref position, ref positionDelta );
	}
	
	/// <summary>
	/// Acts only when the touch id is known, and releases the stick's visuals, centering and
	/// visibility before firing OnStickUp.
	/// </summary>
	private void ThumbStickUp( int index, int touchId, ref Vector2 position )
	{
		if( mTouchedControls.ContainsKey( touchId ) == true ){
			mTouchedControls[ touchId ].touchControl = null;
			
			// Touch id -1 marks the stick as released, which makes isDown false and lets a new
			// touch capture it.
			mThumbSticks[ index ].mPreviousEventArgs.mEventType = ThumbStickEventType.OnStickUp;
			mThumbSticks[ index ].mPreviousEventArgs.mTouchId = -1;
			mThumbSticks[ index ].mPreviousEventArgs.mTouchPosition = position;
			mThumbSticks[ index ].mPreviousEventArgs.mTouchDeltaPosition.x = 0;
			mThumbSticks[ index ].mPreviousEventArgs.mTouchDeltaPosition.y = 0;
			
			// Restore original color/transform if needed
			if( mThumbSticks[ index ].highlightTintBackground == true ){
				mFastControlsMesh.SetSpriteColor( mThumbSticks[ index ].backgroundSpriteIndex, 
				                                 (byte)(mThumbSticks[ index ].backgroundTint.r * 255),
				                                 (byte)(mThumbSticks[ index ].backgroundTint.g * 255),
				                                 (byte)(mThumbSticks[ index ].backgroundTint.b * 255),
				                                 (byte)(mThumbSticks[ index ].backgroundTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
			}
			
			Vector2 textureOffset;
			Vector2 textureTiling;
			// The normal background texture is restored only when a highlight texture could have
			// been applied on press, judged by the highlight index.
			if( mThumbSticks[ index ].highlightBackgroundAtlasSourceIndex >= 0 //this first (fail fast)
				&& GetTexCoordsByIndex( mAtlas, mThumbSticks[ index ].backgroundAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
					mFastControlsMesh.SetSpriteTextureCoordinates( mThumbSticks[index].backgroundSpriteIndex, ref textureOffset, ref textureTiling );
			}
			
			if( mThumbSticks[ index ].highlightTintThumbStick == true ){
				mFastControlsMesh.SetSpriteColor( mThumbSticks[ index ].thumbStickSpriteIndex, 
				                                 (byte)(mThumbSticks[ index ].thumbStickTint.r * 255),
				                                 (byte)(mThumbSticks[ index ].thumbStickTint.g * 255),
				                                 (byte)(mThumbSticks[ index ].thumbStickTint.b * 255),
				                                 (byte)(mThumbSticks[ index ].thumbStickTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
			}

			if( mThumbSticks[ index ].highlightThumbStickAtlasSourceIndex >= 0 //this first (fail fast)
				&& GetTexCoordsByIndex( mAtlas, mThumbSticks[ index ].thumbStickAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
					mFastControlsMesh.SetSpriteTextureCoordinates( mThumbSticks[index].thumbStickSpriteIndex, ref textureOffset, ref textureTiling );
			}

			// Animated centering runs only when the stick is displaced and the duration is
			// positive; anything else falls back to an instant snap, unless centering is None.
			// With None, the stick stays offset and keeps reporting its magnitude.
			if( ( mThumbSticks[ index ].centeringType == ThumbStickCentering.LinearAnimation || mThumbSticks[ index ].centeringType == ThumbStickCentering.SmoothStepAnimation )
				&& mThumbSticks[ index ].normalizedMagnitude > 0 && mThumbSticks[ index ].centeringAnimationDuration > 0 ){
				
				mThumbSticks[ index ].centeringAnimation.Start();
				
			} else if( mThumbSticks[ index ].centeringType != ThumbStickCentering.None ){
				
				// Instant centering, also used where no animation is performed
				Vector2 backgroundCenter;
				// Snaps the stick by moving its sprite by the gap between the two sprite centres.
				mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].backgroundSpriteIndex, out backgroundCenter );
				
				Vector2 stickCenter;
				mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].thumbStickSpriteIndex, out stickCenter );
				
				Vector2 centeringDelta = backgroundCenter - stickCenter;
				mFastControlsMesh.MoveSpriteVertices( mThumbSticks[ index ].thumbStickSpriteIndex, ref centeringDelta );
			}
			
			// TouchArea sticks hide again until the next press; a Static stick that shows its
			// background only on touch hides just the background sprite.
			if( mThumbSticks[ index ].mode == ThumbStickMode.TouchArea ){
				
				mThumbSticks[ index ].hidden = true;
				
			} else if( mThumbSticks[ index ].mode == ThumbStickMode.Static && mThumbSticks[ index ].showBackgroundOnlyOnTouch == true ) {
				
				// Set background visible only on touch
				mFastControlsMesh.SetSpriteHidden( mThumbSticks[ index ].backgroundSpriteIndex, true );
			}
			
			// Fired after the visuals are restored, so a handler sees the released state in isDown
			// and in the args.
			mThumbSticks[ index ].ExecuteOnStickUp();
		}
	}
	
	/// <summary>
	/// Fires OnStickDragged first and then moves the stick sprite toward the touch. Nothing is
	/// moved while a size or position change is pending, because the background sprite keeps old
	/// vertices until LateUpdate rebuilds it.
	/// </summary>
	private void ThumbStickDragged( int index, int touchId, ref Vector2 position, ref Vector2 deltaPosition )
	{
		mThumbSticks[ index ].mPreviousEventArgs.mEventType = ThumbStickEventType.OnStickDragged;
		mThumbSticks[ index ].mPreviousEventArgs.mTouchPosition = position;
		mThumbSticks[ index ].mPreviousEventArgs.mTouchDeltaPosition = deltaPosition;
		
		mThumbSticks[ index ].ExecuteOnStickDragged();

		if (!mThumbSticks [index].sizeOrPositionChanged) {

			Vector2 spriteCenterPos;
			mFastControlsMesh.GetSpriteCenter (mThumbSticks [index].backgroundSpriteIndex, out spriteCenterPos);
			
			Vector2 spriteStickPos;
			mFastControlsMesh.GetSpriteCenter (mThumbSticks [index].thumbStickSpriteIndex, out spriteStickPos);
			
			Vector2 currentPosition = position;
			
			// diffVec is measured from the background centre and decides the limit; newPosition,
			// measured from the current stick centre, is the move applied to the stick sprite.
			Vector2 diffVec = currentPosition - spriteCenterPos;
			float dragDistance = diffVec.magnitude;
			
			// Unscaled maximum turned into pixels. For example, a 256 background and a 64 stick
			// with Inside give 128 − 32 = 96, which is 48 px at scale 0.5.
			float maxDistance = mThumbSticks [index].maxDistance * mThumbSticks [index].parent.scale;
			
			float distanceDelta = dragDistance - maxDistance;
			
			Vector2 newPosition = currentPosition - spriteStickPos;

			// Check orientation lock
			if (mThumbSticks [index].orientationLock == OrientationLock.Horizontal) {
				// The lock is applied to the move itself, so the stick slides along one axis from
				// its current position.
				newPosition.y = 0;
				
			} else if (mThumbSticks [index].orientationLock == OrientationLock.Vertical) {
				newPosition.x = 0;
			}

			// When the touch is beyond the maximum, the move is pulled back along the
			// centre-to-touch direction by the overshoot. With the stick centred and a touch 100
			// px right with a maximum of 96, the move is (100,0) − (1,0)×4 = (96,0).
			if (mThumbSticks [index].limitStickDragDistance == true) {

				// Check if the thumbstick is going out the area where it's drawn.
				// If so, position it within maximum distance available.
				if (distanceDelta > 0) {

					// The correction can reintroduce the locked axis, so the lock is applied a
					// second time.
					newPosition -= (diffVec.normalized * distanceDelta);

					// Check orientation lock
					if (mThumbSticks [index].orientationLock == OrientationLock.Horizontal) {
						newPosition.y = 0;

					} else if (mThumbSticks [index].orientationLock == OrientationLock.Vertical) {
						newPosition.x = 0;
					}
				}

				mFastControlsMesh.MoveSpriteVertices (mThumbSticks [index].thumbStickSpriteIndex, ref newPosition);

			} else {

				// Without a limit, dragBackground with the touch at or beyond the maximum moves
				// the whole control by the stick move; otherwise the stick follows the finger
				// freely, even outside its background.
				if (mThumbSticks [index].dragBackground == true && distanceDelta >= 0) {
					mThumbSticks [index].Move ((int)newPosition.x, (int)newPosition.y);

				} else {
					mFastControlsMesh.MoveSpriteVertices (mThumbSticks [index].thumbStickSpriteIndex, ref newPosition);
				}
			}
		}
	}
	
	/// <summary>
	/// Called every LateUpdate. It derives direction and magnitude from the sprite positions, so
	/// dragging, centering and value placement are all reported the same way, and it fires
	/// OnValuesChanged only when a value changed.
	/// </summary>
	private void UpdateThumbStickProperties( int index )
	{
		// Skipped when either sprite index is negative.
		if( mThumbSticks[ index ].backgroundSpriteIndex >= 0 && mThumbSticks[ index ].thumbStickSpriteIndex >= 0 ) {
			
			Vector2 spriteCenterPos;
			mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].backgroundSpriteIndex, out spriteCenterPos );
			
			Vector2 spriteStickPos;
			mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].thumbStickSpriteIndex, out spriteStickPos );
			
			Vector2 diffVec = spriteStickPos - spriteCenterPos;
			Vector2 direction = diffVec.normalized;
			float distance = diffVec.magnitude;
			
			// Ignore stick centered values
			if( distance < 2.0f ){
				// Offsets under 2 px count as centred, which absorbs rounding in the sprite
				// positions.
				direction = Vector2.zero;
				distance = 0.0f;
			}
			
			// Check properties changed, to dispatch OnValuesChanged event handler
			bool valuesChanged = false;
			
			// Update direction and distance
			if( direction.x != mThumbSticks[ index ].direction.x || direction.y != mThumbSticks[ index ].direction.y ){
				// Direction is compared component by component, so any change at all counts,
				// however small.
				mThumbSticks[ index ].direction = direction;
				valuesChanged = true;
			}
			
			float maxDistance = mThumbSticks[ index ].maxDistance * mThumbSticks[ index ].parent.scale;

			float normalizedMagnitude = 0.0f;
			if( distance > 0.0f ){
				// Half a pixel is added to make up for rounding, and the result is capped at 1.
				// With a maximum of 48, a distance of 47.5 gives 1.0 and a distance of 24 gives
				// 24.5/48 ≈ 0.51.
				normalizedMagnitude = Mathf.Min( (distance + 0.5f) / maxDistance, 1.0f );
			}
			
			// Update magnitude
			if( normalizedMagnitude != mThumbSticks[ index ].normalizedMagnitude ){
				mThumbSticks[ index ].normalizedMagnitude = normalizedMagnitude;
				
				// magnitude is the normalized value passed through the curve when useCurve is set,
				// and a copy of it otherwise.
				if( mThumbSticks[ index ].useCurve == true ){
					mThumbSticks[ index ].magnitude = mThumbSticks[ index ].curve.Evaluate( mThumbSticks[ index ].normalizedMagnitude );
				} else {
					mThumbSticks[ index ].magnitude = mThumbSticks[ index ].normalizedMagnitude;
				}
				
				valuesChanged = true;
			}
			
			// Dispatch OnValuesChanged event handler if needed
			if( valuesChanged == true ){
				// Only the event type is changed; position and delta still hold the values from
				// the stick's last event.
				mThumbSticks[ index ].mPreviousEventArgs.mEventType = ThumbStickEventType.OnValuesChanged;
				mThumbSticks[ index ].ExecuteOnValuesChanged();
			}
		}
	}
	
	/// <summary>
	/// Does the reverse of UpdateThumbStickProperties. It places the stick at centre + direction ×
	/// scale × maxDistance × normalizedMagnitude, so a displaced stick keeps its value after a
	/// rebuild. For example, direction (1,0), maxDistance 96, magnitude 0.5 and scale 1 put it 48
	/// px right of centre.
	/// </summary>
	private void SetThumbStickPositionByValue( int index )
	{
		float distance = mThumbSticks[ index ].parent.scale * mThumbSticks[ index ].maxDistance * mThumbSticks[ index ].normalizedMagnitude;
		
		Vector2 spriteCenterPos;
		mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].backgroundSpriteIndex, out spriteCenterPos );
		
		Vector2 newCenterPos = spriteCenterPos + mThumbSticks[ index ].direction * distance;
		
		Vector2 spriteStickPos;
		mFastControlsMesh.GetSpriteCenter( mThumbSticks[ index ].thumbStickSpriteIndex, out spriteStickPos );
		
		Vector2 newStickPos = newCenterPos - spriteStickPos;
		
		mFastControlsMesh.MoveSpriteVertices( mThumbSticks[index].thumbStickSpriteIndex, ref newStickPos );
	}
	
	/// <summary>
	/// Captures the touch for the button, fills the reusable args, applies the highlight tint and
	/// texture, and then fires OnButtonDown.
	/// </summary>
	private void ButtonDown( int index, int touchId, ref Vector2 position )
	{
		if( mTouchedControls.ContainsKey( touchId ) == true ){
			mTouchedControls[ touchId ].touchControl = mButtons[ index ];
			
		} else {
			mTouchedControls[ touchId ] = new TouchControlRef( mButtons[ index ] );
		}
		
		mButtons[ index ].mPreviousEventArgs.mEventType = ButtonEventType.OnButtonDown;
		mButtons[ index ].mPreviousEventArgs.mTouchId = touchId;
		mButtons[ index ].mPreviousEventArgs.mTouchPosition = position;
		mButtons[ index ].mPreviousEventArgs.mTouchDeltaPosition.x = 0;
		mButtons[ index ].mPreviousEventArgs.mTouchDeltaPosition.y = 0;
		
		if( mButtons[ index ].highlightTintBackground == true ){
			mFastControlsMesh.SetSpriteColor( mButtons[ index ].backgroundSpriteIndex, 
			                                  (byte)(mButtons[ index ].backgroundHighlightTint.r * 255),
			                                  (byte)(mButtons[ index ].backgroundHighlightTint.g * 255),
			                                  (byte)(mButtons[ index ].backgroundHighlightTint.b * 255),
			                                  (byte)(mButtons[ index ].backgroundHighlightTint.a * 255 * mButtons[ index ].mAlpha * mAlpha));
		}

		Vector2 textureOffset;
		Vector2 textureTiling;
		if( mButtons[ index ].highlightBackgroundAtlasSourceIndex >= 0 //this first (fail fast)
			&& GetTexCoordsByIndex( mAtlas, mButtons[ index ].highlightBackgroundAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
				mFastControlsMesh.SetSpriteTextureCoordinates( mButtons[index].backgroundSpriteIndex, ref textureOffset, ref textureTiling );
		}

		if( mButtons[ index ].highlightTintIcon == true ){
			mFastControlsMesh.SetSpriteColor( mButtons[ index ].iconSpriteIndex, 
			                                  (byte)(mButtons[ index ].iconHighlightTint.r * 255),
			                                  (byte)(mButtons[ index ].iconHighlightTint.g * 255),
			                                  (byte)(mButtons[ index ].iconHighlightTint.b * 255),
			                                  (byte)(mButtons[ index ].iconHighlightTint.a * 255 * mButtons[ index ].mAlpha * mAlpha));
		}

		if( mButtons[ index ].highlightIconAtlasSourceIndex >= 0 //this first (fail fast)
			&& GetTexCoordsByIndex( mAtlas, mButtons[ index ].highlightIconAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
				mFastControlsMesh.SetSpriteTextureCoordinates( mButtons[index].iconSpriteIndex, ref textureOffset, ref textureTiling );
		}
		
		mButtons[ index ].ExecuteOnButtonDown();
	}
	
	/// <summary>
	/// Reports every move of the capturing touch, even after it has left the button; only the
	/// release decides inside or outside.
	/// </summary>
	private void ButtonMoved( int index, ref Vector2 position, ref Vector2 deltaPosition )
	{
		mButtons[ index ].mPreviousEventArgs.mEventType = ButtonEventType.OnButtonDragged;
		mButtons[ index ].mPreviousEventArgs.mTouchPosition = position;
		mButtons[ index ].mPreviousEventArgs.mTouchDeltaPosition = deltaPosition;
		
		mButtons[ index ].ExecuteOnButtonDragged();
	}
	
	/// <summary>
	/// Acts only while the touch reference still holds a control, so a repeated release for the
	/// same id does nothing.
	/// </summary>
	private void ButtonUp( int index, int touchId, ref Vector2 position, bool upInside )
	{
		if( mTouchedControls.ContainsKey( touchId ) == true && mTouchedControls[ touchId ].touchControl != null ){
			mTouchedControls[ touchId ].touchControl = null;
			
			// Touch id -1 both records the release and frees the button for the next touch.
			mButtons[ index ].mPreviousEventArgs.mEventType = ( upInside == true ? ButtonEventType.OnButtonUpInside : ButtonEventType.OnButtonUpOutside );
			mButtons[ index ].mPreviousEventArgs.mTouchId = -1;
			mButtons[ index ].mPreviousEventArgs.mTouchPosition = position;
			mButtons[ index ].mPreviousEventArgs.mTouchDeltaPosition.x = 0;
			mButtons[ index ].mPreviousEventArgs.mTouchDeltaPosition.y = 0;
			
			// Restore original color if needed
			if( mButtons[ index ].highlightTintBackground == true ){
				mFastControlsMesh.SetSpriteColor( mButtons[ index ].backgroundSpriteIndex, 
				                                 (byte)(mButtons[ index ].backgroundTint.r * 255),
				                                 (byte)(mButtons[ index ].backgroundTint.g * 255),
				                                 (byte)(mButtons[ index ].backgroundTint.b * 255),
				                                 (byte)(mButtons[ index ].backgroundTint.a * 255 * mButtons[ index ].mAlpha * mAlpha));
			}

			Vector2 textureOffset;
			Vector2 textureTiling;
			// The normal texture is restored only when a highlight texture could have been applied
			// on press, matching the check in ButtonDown.
			if( mButtons[ index ].highlightBackgroundAtlasSourceIndex >= 0 //this first (fail fast)
				&& GetTexCoordsByIndex( mAtlas, mButtons[ index ].backgroundAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
					mFastControlsMesh.SetSpriteTextureCoordinates( mButtons[index].backgroundSpriteIndex, ref textureOffset, ref textureTiling );
			}

			if( mButtons[ index ].highlightTintIcon == true ){
				mFastControlsMesh.SetSpriteColor( mButtons[ index ].iconSpriteIndex, 
				                                 (byte)(mButtons[ index ].iconTint.r * 255),
				                                 (byte)(mButtons[ index ].iconTint.g * 255),
				                                 (byte)(mButtons[ index ].iconTint.b * 255),
				                                 (byte)(mButtons[ index ].iconTint.a * 255 * mButtons[ index ].mAlpha * mAlpha));
			}

			if( mButtons[ index ].highlightIconAtlasSourceIndex >= 0 //this first (fail fast)
				&& GetTexCoordsByIndex( mAtlas, mButtons[ index ].iconAtlasSourceIndex, out textureOffset, out textureTiling ) == true ){
					mFastControlsMesh.SetSpriteTextureCoordinates( mButtons[index].iconSpriteIndex, ref textureOffset, ref textureTiling );
			}
			
			if( upInside == true ) {
				mButtons[ index ].ExecuteOnButtonUpInside();
				
			} else {
				mButtons[ index ].ExecuteOnButtonUpOutside();
			}
		}
	}
	
	/// <summary>
	/// Marks a global touch as down and raises OnTouchDown with a new args object and a zero delta.
	/// </summary>
	private static void TouchDown( int touchId, ref Vector2 position )
	{
		if( mTouches.ContainsKey( touchId ) == true ){
			mTouches[ touchId ].down = true;
			
		} else {
			mTouches[ touchId ] = new TouchState( true );
		}
		
		if( mOnTouchDown != null ){
			mOnTouchDown( new TouchEventArgs( touchId, TouchEventType.OnTouchDown, position, Vector2.zero ) );
		}
	}
	
	private static void TouchDragged( int touchId, ref Vector2 position, ref Vector2 deltaMovement )
	{
		// Drags are raised only while the touch is marked down, so a touch that ended earlier
		// raises no more drag events.
		if( mTouches.ContainsKey( touchId ) == true && mTouches[ touchId ].down == true && mOnTouchDragged != null ) {
			mOnTouchDragged( new TouchEventArgs( touchId, TouchEventType.OnTouchDragged, position, deltaMovement ) );
		}
	}
	
	private static void TouchUp( int touchId, ref Vector2 position )
	{
		// The entry stays in the dictionary with down set to false, and TouchDown reuses it when
		// the id returns.
		if( mTouches.ContainsKey( touchId ) == true && mTouches[ touchId ].down == true ){
			mTouches[ touchId ].down = false;
			
			if( mOnTouchUp != null ){
				mOnTouchUp( new TouchEventArgs( touchId, TouchEventType.OnTouchUp, position, Vector2.zero ) );
			}
		}
	}
	
	/// <summary>
	/// Routes one touch phase. On Began, the first button and then the first stick that is free and
	/// hit, in instance order, captures the touch; if none is hit, it becomes a global touch. Later
	/// phases go to whichever of the two holds the id.
	/// </summary>
	private void ProcessTouch( TouchPhase phase, Vector2 deltaPosition, Vector2 position, float deltaTime, int touchId, int tapCount )
	{
		if( phase == TouchPhase.Began ){
			
			// Iterate through active FastControls instances
			foreach( FastControls f in mFastControlsInstances ) {
				
				// An instance that is disabled, has interaction turned off, or is partly faded is
				// skipped completely.
				if( f.enabled == true && f.userInteractionEnabled == true && f.mAlpha == 1.0f ) {
					
					// Check touched controls for Button
					for( int i=0; i<f.mButtons.Length; i++ ){
						if( f.mButtons[ i ].isTouchable == true ){
							// A touch id of -1 means no touch holds the control, so a second
							// finger cannot take a button or stick that is already pressed.
							if( f.mButtons[ i ].mPreviousEventArgs.mTouchId == -1 && f.mButtons[ i ].HitTest( ref position ) == true ){
								f.ButtonDown( i, touchId, ref position );
								return;
							}
						}
					}
					
					// Check then for ThumbStick
					for( int i=0; i<f.mThumbSticks.Length; i++ ){
						if( f.mThumbSticks[ i ].isTouchable == true ){
							if( f.mThumbSticks[ i ].mPreviousEventArgs.mTouchId == -1 && f.mThumbSticks[ i ].HitTest( ref position ) == true ){
								f.ThumbStickDown( i, touchId, ref position );
								return;
							}
						}
					}
				}
			}
			
			// Fire Input event
			TouchDown( touchId, ref position );
			
		} else if( phase == TouchPhase.Ended || phase == TouchPhase.Canceled ){
			
			TouchState touchState = null;
			// The global touch map is checked first; a touch that began on a control never gets a
			// down entry there.
			if( mTouches.TryGetValue( touchId, out touchState ) && touchState != null && touchState.down == true ){
				
				// Stop tracking touch through input
				TouchUp( touchId, ref position );
				
			} else {
				
				TouchControlRef touchControlRef = null;
				if( mTouchedControls.TryGetValue( touchId, out touchControlRef ) && touchControlRef != null && touchControlRef.touchControl != null ){
					
					// The event goes to the control's own parent, which may be a different
					// instance from the one reading input.
					if( touchControlRef.touchControl.GetType() == typeof( Button ) ){
						FastControls parent = touchControlRef.touchControl.parent;
						
						// Acts only if this touch id is still the one recorded as holding the
						// button.
						if( parent.mButtons[ touchControlRef.touchControl.iteratorIndex ].mPreviousEventArgs.mTouchId == touchId ){
							// Inside or outside is decided by the background sprite plus its
							// extended hit margins at the release point.
							bool upInside = touchControlRef.touchControl.HitTest( ref position );
							parent.ButtonUp( touchControlRef.touchControl.iteratorIndex, touchId, ref position, upInside );
						}
						
					} else if( touchControlRef.touchControl.GetType() == typeof( ThumbStick ) ){
						FastControls parent = touchControlRef.touchControl.parent;
						
						// Same holder check as for buttons, so a stale id cannot release a stick
						// that another touch now holds.
						if( parent.mThumbSticks[ touchControlRef.touchControl.iteratorIndex ].mPreviousEventArgs.mTouchId == touchId ){
							parent.ThumbStickUp( touchControlRef.touchControl.iteratorIndex, touchId, ref position );
						}
					}
				}
			}
			
		} else if( phase == TouchPhase.Moved ) {
			
			TouchState touchState = null;
			// As for Ended, global touches are checked before captured controls.
			if( mTouches.TryGetValue( touchId, out touchState ) && touchState != null && touchState.down == true ){
				
				// Fire Input event
				TouchDragged( touchId, ref position, ref deltaPosition );

			} else {
				
				TouchControlRef touchControlRef = null;
				if( mTouchedControls.TryGetValue( touchId, out touchControlRef ) && touchControlRef != null && touchControlRef.touchControl != null ){
					
					if( touchControlRef.touchControl.GetType() == typeof( Button ) ){
						FastControls parent = touchControlRef.touchControl.parent;
						
						parent.ButtonMoved( touchControlRef.touchControl.iteratorIndex, ref position, ref deltaPosition );
						
					} else if( touchControlRef.touchControl.GetType() == typeof( ThumbStick ) ){
						
						FastControls parent = touchControlRef.touchControl.parent;
						parent.ThumbStickDragged( touchControlRef.touchControl.iteratorIndex, touchId, ref position, ref deltaPosition );
					}
				}
			}
		}
	}
	
	private void EndAllTouches()
	{
		// Releases every captured control at the screen's top-right corner. Buttons therefore
		// report UpOutside, whatever the finger position was.
		if( mTouchedControls != null && mTouchedControls.Count > 0 ) {
			foreach( int k in mTouchedControls.Keys ) {
				TouchControlRef tcr = mTouchedControls[ k ];
				if( tcr != null && tcr.touchControl != null ) {
					
					if( tcr.touchControl.GetType() == typeof( Button ) ) {
						// ButtonUp and ThumbStickUp only clear the reference object's field, so
						// the dictionary keys being iterated are not changed.
						Vector2 position = new Vector2( Screen.width, Screen.height );
						tcr.touchControl.parent.ButtonUp( tcr.touchControl.iteratorIndex, k, ref position, false );
					
					} else if( tcr.touchControl.GetType() == typeof( ThumbStick ) ) {
						Vector2 position = new Vector2( Screen.width, Screen.height );
						tcr.touchControl.parent.ThumbStickUp( tcr.touchControl.iteratorIndex, k, ref position );
					}
				}
			}
		}
		
		if( mTouches != null && mTouches.Count > 0 ) {
			// TouchUp changes only the TouchState object's flag, so the key iteration is
			// unaffected; touches that are already up are skipped inside TouchUp.
			foreach( int touchId in mTouches.Keys ) {
				Vector2 position = new Vector2( Screen.width, Screen.height );
				TouchUp( touchId, ref position );
			}
		}
	}
	
	internal void Regenerate()
	{
		// Flags a full rebuild of scale, atlas and geometry, plus every per-control flag, for the
		// next LateUpdate.
		mScalingChanged = true;

		if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
			foreach( ThumbStick t in mThumbSticks ) {
				t.atlasSourceOrVisibilityChanged = true;
				t.colorChanged = true;
				t.sizeOrPositionChanged = true;
			}
		}
		if( mButtons != null && mButtons.Length > 0 ) {
			foreach( Button b in mButtons ) {
				b.atlasSourceOrVisibilityChanged = true;
				b.colorChanged = true;
				b.sizeOrPositionChanged = true;
			}
		}
	}
	
	/// <summary>
	/// Runs after every Update has delivered input, so this frame's visuals reflect this frame's
	/// events. It rebuilds or flushes the mesh, advances animations, applies pending control
	/// changes, refreshes stick values and draws.
	/// </summary>
	private void LateUpdate() 
	{	
		if( mInitialized == false ){
			return;
		}
		
		// Check screen size
		if( mScreenWidth != Screen.width || mScreenHeight != Screen.height || mScalingChanged ){
			// A resize or scaling change triggers a full rebuild, which includes UpdateMesh and
			// its flush of the mesh data.
			UpdateScreenDimensions();
			
		} else {
			// Do a data update if needed
			mFastControlsMesh.UpdateIfNeeded();
		}
		
		// Update animations
		if( fadeAnimation != null ) {
			// The global fade runs before the controls, so colour passes later in this frame use
			// the new global alpha.
			fadeAnimation.Update();
		}
		
		if( mThumbSticks != null ) {
			for( int i=0; i<mThumbSticks.Length; i++ ){
				// Centering runs before the dirty-flag passes, so a size rebuild in the same frame
				// sees the stick's animated position.
				mThumbSticks[i].centeringAnimation.Update();
				
				if( mThumbSticks[ i ].fadeAnimation != null ){
					mThumbSticks[ i ].fadeAnimation.Update();
				}
				
				if( mThumbSticks[ i ].atlasSourceOrVisibilityChanged ){
					UpdateThumbStickAtlasSourceAndVisibility( i );
					mThumbSticks[ i ].atlasSourceOrVisibilityChanged = false;
				}
				
				// Clearing this flag lets ThumbStickDragged move the stick again.
				if( mThumbSticks[ i ].sizeOrPositionChanged ){
					UpdateThumbStickSizeAndPosition( i );
					mThumbSticks[ i ].sizeOrPositionChanged = false;
				}
				
				if( mThumbSticks[ i ].colorChanged ){
					UpdateThumbStickColor( i );
					mThumbSticks[ i ].colorChanged = false;
				}
				
				// Runs every frame, whether or not a flag was set, so OnValuesChanged also follows
				// the centering animation.
				UpdateThumbStickProperties( i );
			}
		}
		
		if( mButtons != null ) {
			for( int i=0; i<mButtons.Length; i++ ){
				
				if( mButtons[ i ].fadeAnimation != null ){
					mButtons[ i ].fadeAnimation.Update();
				}
				
				if( mButtons[ i ].atlasSourceOrVisibilityChanged ){
					UpdateButtonAtlasSourceAndVisibility( i );
					mButtons[ i ].atlasSourceOrVisibilityChanged = false;
				}
				
				if( mButtons[ i ].sizeOrPositionChanged ){
					UpdateButtonSizeAndPosition( i );
					mButtons[ i ].sizeOrPositionChanged = false;
				}
				
				if( mButtons[ i ].colorChanged ){
					UpdateButtonColor( i );
					mButtons[ i ].colorChanged = false;
				}
			}
		}
		
		// Draw mesh
		if( mAlpha > 0 && mFastControlsMesh != null && mFastControlsMesh.mesh != null && mMaterial != null ){
			
			// Mesh vertices are screen pixels from the bottom-left, so shifting by half the screen
			// centres them on the transform. A 1920x1080 screen gives an offset of (−960, −540).
			mMeshPosition.x = mTransform.position.x - mHalfScreenWidth;
			mMeshPosition.y = mTransform.position.y - mHalfScreenHeight;
			// One unit further along z than the transform.
			mMeshPosition.z = mTransform.position.z + 1.0f;
			
			// DrawMesh queues the mesh for this frame only, so it must be called every frame; it
			// renders on this object's layer in this camera.
			Graphics.DrawMesh( mFastControlsMesh.mesh, mMeshPosition, Quaternion.identity, mMaterial, gameObject.layer, mCamera );
		}
	}
	#endregion

	#region Methods/Private-Internal
			
	/// <summary>
	/// Gives the bottom-left pixel of a box with the given size and margins from a corner. TopRight
	/// on 1920x1080 with 64 margins and a 256 box gives x = 1920 − 64 − 256 = 1600 and y = 1080 −
	/// 64 − 256 = 760.
	/// </summary>
	internal void GetSpritePosition( Corner corner, float horizontalMargin, float verticalMargin, float width, float height, out int x, out int y ) 
	{	
		switch( corner ){
			
		default:
		case Corner.BottomLeft:
			x = Mathf.RoundToInt( horizontalMargin );
			y = Mathf.RoundToInt( verticalMargin );
			break;
			
		case Corner.BottomRight:		
			x = Mathf.RoundToInt( mScreenWidth - horizontalMargin - width );
			y = Mathf.RoundToInt( verticalMargin );
			break;
			
		case Corner.TopLeft:
			x = Mathf.RoundToInt( horizontalMargin );
			y = Mathf.RoundToInt( mScreenHeight - verticalMargin - height );
			break;
			
		case Corner.TopRight:
			x = Mathf.RoundToInt( mScreenWidth - horizontalMargin - width );
			y = Mathf.RoundToInt( mScreenHeight - verticalMargin - height );
			break;
		}
	}
	
	/// <summary>
	/// The background is laid out as a square with side backgroundWidth × scale; backgroundHeight
	/// is not used for sticks.
	/// </summary>
	private void UpdateThumbStickSizeAndPosition( int i ) 
	{
		if( mFastControlsMesh != null ){
			
			int spriteX, spriteY;
			
			// Background
			float bgWidth = mThumbSticks[ i ].backgroundWidth * mScale;
			
			GetSpritePosition( mThumbSticks[i].origin, 
			                   mThumbSticks[i].horizontalMargin * mScale, 
			                   mThumbSticks[i].verticalMargin * mScale, 
			                   bgWidth, 
			                   bgWidth, 
			                   out spriteX, 
			                   out spriteY );
			
			
			mFastControlsMesh.SetSpriteVertices( mThumbSticks[ i ].backgroundSpriteIndex, 
			                                     spriteX, spriteX + bgWidth, 
			                                     spriteY, spriteY + bgWidth );
			
			// A displaced stick keeps its value through the rebuild; otherwise the stick is
			// centred in the new background.
			if( mThumbSticks[ i ].normalizedMagnitude > 0 ) {
				
				// Thumbstick isn't being reset, set it's position based on current values
				SetThumbStickPositionByValue( i );
				
			} else {
				
				// Reset thumbstick to sprite center
				float thumbStickWidth = mThumbSticks[ i ].thumbStickWidth * mScale;
				// For example, a 256 background and a 64 stick at scale 1 give an offset of 128 −
				// 32 = 96 on both axes.
				int thumbStickOffset = Mathf.RoundToInt( bgWidth / 2.0f - thumbStickWidth / 2.0f );
				
				spriteX += thumbStickOffset;
				spriteY += thumbStickOffset;
				
				mFastControlsMesh.SetSpriteVertices( mThumbSticks[ i ].thumbStickSpriteIndex, 
				                                     spriteX, spriteX + thumbStickWidth,
				                                     spriteY, spriteY + thumbStickWidth );
			}
		}
	}
	
	private void UpdateThumbStickAtlasSourceAndVisibility( int i ) 
	{
		if( mFastControlsMesh != null ){
			
			// Background
			Vector2 textureOffset;
			Vector2 textureTiling;
			// A sprite is hidden when its atlas index does not resolve; otherwise its hidden state
			// follows the control's alpha.
			if( GetTexCoordsByIndex( mAtlas, mThumbSticks[ i ].backgroundAtlasSourceIndex, out textureOffset, out textureTiling ) ){
				
				mFastControlsMesh.SetSpriteTextureCoordinates( mThumbSticks [i].backgroundSpriteIndex, ref textureOffset, ref textureTiling );
				
				if( mThumbSticks[ i ].isVisible ){
					
					// A Static stick that shows its background only on touch keeps the background
					// hidden unless a touch holds the stick.
					if( mThumbSticks[ i ].mode == ThumbStickMode.Static && mThumbSticks[ i ].showBackgroundOnlyOnTouch ){
						
						if( mThumbSticks[i].isDown == true ){
							mFastControlsMesh.SetSpriteHidden( mThumbSticks [i].backgroundSpriteIndex, !mThumbSticks[ i ].isVisible );
							
						} else {
							mFastControlsMesh.SetSpriteHidden( mThumbSticks [i].backgroundSpriteIndex, true );
						}
						
					} else {
						mFastControlsMesh.SetSpriteHidden( mThumbSticks [i].backgroundSpriteIndex, !mThumbSticks[ i ].isVisible );
					}
				}
				
			} else {
				mFastControlsMesh.SetSpriteHidden( mThumbSticks [i].backgroundSpriteIndex, true );
			}
			
			// Thumb stick
			if( GetTexCoordsByIndex( mAtlas, mThumbSticks[ i ].thumbStickAtlasSourceIndex, out textureOffset, out textureTiling ) ){
				// The stick sprite is hidden whenever the control's alpha is zero.
				mFastControlsMesh.SetSpriteTextureCoordinates( mThumbSticks [i].thumbStickSpriteIndex, ref textureOffset, ref textureTiling );
				mFastControlsMesh.SetSpriteHidden( mThumbSticks [i].thumbStickSpriteIndex, !mThumbSticks[ i ].isVisible );
				
			} else {
				mFastControlsMesh.SetSpriteHidden( mThumbSticks [i].thumbStickSpriteIndex, true );
			}
		}
	}
	
	/// <summary>
	/// Uses the highlight tint while the stick is held and the normal tint otherwise; alpha is tint
	/// alpha × 255 × control alpha × global alpha.
	/// </summary>
	private void UpdateThumbStickColor( int index ) 
	{
		if( mFastControlsMesh != null ){
			
			// Background
			if( mThumbSticks[ index ].highlightTintBackground == true && mThumbSticks[ index ].isDown == true ){
				mFastControlsMesh.SetSpriteColor( mThumbSticks [index].backgroundSpriteIndex, 
				                                  (byte)(mThumbSticks[ index ].backgroundHighlightTint.r * 255),
				                                  (byte)(mThumbSticks[ index ].backgroundHighlightTint.g * 255),
				                                  (byte)(mThumbSticks[ index ].backgroundHighlightTint.b * 255),
				                                  (byte)(mThumbSticks[ index ].backgroundHighlightTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
				
			} else {
				mFastControlsMesh.SetSpriteColor( mThumbSticks [index].backgroundSpriteIndex, 
				                                  (byte)(mThumbSticks[ index ].backgroundTint.r * 255),
				                                  (byte)(mThumbSticks[ index ].backgroundTint.g * 255),
				                                  (byte)(mThumbSticks[ index ].backgroundTint.b * 255),
				                                  (byte)(mThumbSticks[ index ].backgroundTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
			}
			
			// Thumb stick
			if( mThumbSticks[ index ].highlightTintThumbStick == true && mThumbSticks[ index ].isDown == true ){
				mFastControlsMesh.SetSpriteColor( mThumbSticks [index].thumbStickSpriteIndex, 
				                                  (byte)(mThumbSticks[ index ].thumbStickHighlightTint.r * 255),
				                                  (byte)(mThumbSticks[ index ].thumbStickHighlightTint.g * 255),
				                                  (byte)(mThumbSticks[ index ].thumbStickHighlightTint.b * 255),
				                                  (byte)(mThumbSticks[ index ].thumbStickHighlightTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
				
			} else {
				mFastControlsMesh.SetSpriteColor( mThumbSticks [index].thumbStickSpriteIndex, 
				                                  (byte)(mThumbSticks[ index ].thumbStickTint.r * 255),
				                                  (byte)(mThumbSticks[ index ].thumbStickTint.g * 255),
				                                  (byte)(mThumbSticks[ index ].thumbStickTint.b * 255),
				                                  (byte)(mThumbSticks[ index ].thumbStickTint.a * 255 * mThumbSticks[ index ].mAlpha * mAlpha ) );
			}
		}
	}
	
	private void UpdateButtonSizeAndPosition( int i ) 
	{
		if( mFastControlsMesh != null ){
			
			int spriteX, spriteY;
			
			// Background
			float bgWidth = mButtons[ i ].backgroundWidth * mScale;
			// Buttons use both dimensions, unlike sticks.
			float bgHeight = mButtons[ i ].backgroundHeight * mScale;
			
			GetSpritePosition( mButtons[i].origin, 
			                   mButtons[i].horizontalMargin * mScale, 
			                   mButtons[i].verticalMargin * mScale, 
			                   bgWidth, 
			                   bgHeight, 
			                   out spriteX, 
			                   out spriteY );
			
			
			mFastControlsMesh.SetSpriteVertices( mButtons[ i ].backgroundSpriteIndex, 
			                                     spriteX, spriteX + bgWidth, 
			                                     spriteY, spriteY + bgHeight );
			
			// Icon
			float iconWidth = mButtons[ i ].iconWidth * mScale;
			float iconHeight = mButtons[ i ].iconHeight * mScale;
			
			// Centres the icon in the background; iconOffsetX moves it right, while iconOffsetY is
			// subtracted so positive values move it down. A 256x128 background, a 64x64 icon and
			// offsets (0,10) at scale 1 give (96, 32 − 10 = 22).
			int iconOffsetX = Mathf.RoundToInt( bgWidth / 2.0f - iconWidth / 2.0f + mButtons [i].iconOffsetX * mScale );
			int iconOffsetY = Mathf.RoundToInt( bgHeight / 2.0f - iconHeight / 2.0f - mButtons [i].iconOffsetY * mScale );
			
			spriteX += iconOffsetX;
			spriteY += iconOffsetY;
			
			mFastControlsMesh.SetSpriteVertices( mButtons[ i ].iconSpriteIndex, 
			                                     spriteX, spriteX + iconWidth,
			                                     spriteY, spriteY + iconHeight );
		}
	}
	
	private void UpdateButtonAtlasSourceAndVisibility( int i ) 
	{
		if( mFastControlsMesh != null ){
			
			// Background
			Vector2 textureOffset;
			Vector2 textureTiling;
			// Same rule as for sticks: an index that does not resolve hides the sprite, otherwise
			// the control's alpha decides.
			if( GetTexCoordsByIndex( mAtlas, mButtons[ i ].backgroundAtlasSourceIndex, out textureOffset, out textureTiling ) ){
				mFastControlsMesh.SetSpriteTextureCoordinates( mButtons [i].backgroundSpriteIndex, ref textureOffset, ref textureTiling );
				mFastControlsMesh.SetSpriteHidden( mButtons [i].backgroundSpriteIndex, !mButtons[ i ].isVisible );
			
			} else {
				mFastControlsMesh.SetSpriteHidden( mButtons [i].backgroundSpriteIndex, true );
			}
			
			// Icon
			if( GetTexCoordsByIndex( mAtlas, mButtons[ i ].iconAtlasSourceIndex, out textureOffset, out textureTiling ) ){
				mFastControlsMesh.SetSpriteTextureCoordinates( mButtons [i].iconSpriteIndex, ref textureOffset, ref textureTiling );
				mFastControlsMesh.SetSpriteHidden( mButtons [i].iconSpriteIndex, !mButtons[ i ].isVisible );
				
			} else {
				mFastControlsMesh.SetSpriteHidden( mButtons [i].iconSpriteIndex, true );
			}
		}
	}
	
	private void UpdateButtonColor( int index ) 
	{
		if( mFastControlsMesh != null ){
			
			// Background
			if( mButtons[ index ].highlightTintBackground == true && mButtons[ index ].isDown == true ){
				mFastControlsMesh.SetSpriteColor( mButtons [index].backgroundSpriteIndex, 
				                                  (byte)(mButtons[ index ].backgroundHighlightTint.r * 255),
				                                  (byte)(mButtons[ index ].backgroundHighlightTint.g * 255),
				                                  (byte)(mButtons[ index ].backgroundHighlightTint.b * 255),
				                                  (byte)(mButtons[ index ].backgroundHighlightTint.a * 255 * mButtons[ index ].mAlpha * mAlpha ) );
				
			} else {
				mFastControlsMesh.SetSpriteColor( mButtons [index].backgroundSpriteIndex, 
				                                  (byte)(mButtons[ index ].backgroundTint.r * 255),
				                                  (byte)(mButtons[ index ].backgroundTint.g * 255),
				                                  (byte)(mButtons[ index ].backgroundTint.b * 255),
				                                  (byte)(mButtons[ index ].backgroundTint.a * 255 * mButtons[ index ].mAlpha * mAlpha ) );
			}
			
			// Icon
			if( mButtons[ index ].highlightTintIcon == true && mButtons[ index ].isDown == true ){
				mFastControlsMesh.SetSpriteColor( mButtons [index].iconSpriteIndex, 
				                                  (byte)(mButtons[ index ].iconHighlightTint.r * 255),
				                                  (byte)(mButtons[ index ].iconHighlightTint.g * 255),
				                                  (byte)(mButtons[ index ].iconHighlightTint.b * 255),
				                                  (byte)(mButtons[ index ].iconHighlightTint.a * 255 * mButtons[ index ].mAlpha * mAlpha ) );
				
			} else {
				mFastControlsMesh.SetSpriteColor( mButtons [index].iconSpriteIndex, 
				                                  (byte)(mButtons[ index ].iconTint.r * 255),
				                                  (byte)(mButtons[ index ].iconTint.g * 255),
				                                  (byte)(mButtons[ index ].iconTint.b * 255),
				                                  (byte)(mButtons[ index ].iconTint.a * 255 * mButtons[ index ].mAlpha * mAlpha ) );
			}
		}
	}
	
	/// <summary>
	/// Assigns sprite slots and then lays out every control in full. Stick i gets slots 2i and
	/// 2i+1, and buttons follow all sticks: with 2 sticks, the first button gets slots 4 and 5.
	/// </summary>
	private void UpdateMesh() 
	{
		int spriteIndex = 0;

		if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
			for( int i=0; i<mThumbSticks.Length; i++ ) {
				mThumbSticks[ i ].backgroundSpriteIndex = spriteIndex++;
				mThumbSticks[ i ].thumbStickSpriteIndex = spriteIndex++;
				
				UpdateThumbStickSizeAndPosition( i );
				UpdateThumbStickAtlasSourceAndVisibility( i );
				UpdateThumbStickColor( i );
				
				// Places a displaced stick again by value after its colour and visibility are set.
				if( mThumbSticks[ i ].normalizedMagnitude > 0 ) {
					SetThumbStickPositionByValue( i );
				}
				
				// The hit area is recomputed from the current screen size and scale.
				mThumbSticks[ i ].UpdateHitArea();
			}
		}
		
		if( mButtons != null && mButtons.Length > 0 ) {
			for( int i=0; i<mButtons.Length; i++ ) {
				mButtons[ i ].backgroundSpriteIndex = spriteIndex++;
				mButtons[ i ].iconSpriteIndex = spriteIndex++;
				
				UpdateButtonSizeAndPosition( i );
				UpdateButtonAtlasSourceAndVisibility( i );
				UpdateButtonColor( i );
			}
		}
		
		// Pushes the pending sprite data to the mesh; the bounds that follow are set explicitly to
		// the screen size.
		mFastControlsMesh.UpdateIfNeeded();
		
		// Bounds of sprite in mesh
		mFastControlsMesh.mesh.bounds = new Bounds( Vector3.zero, new Vector3( mScreenWidth, mScreenHeight, 10 ) );
	}
	
	/// <summary>
	/// Caches the screen size, derives the scale, may swap the atlas, fits the camera and rebuilds
	/// the mesh. It runs at initialization and whenever the screen size or a scaling setting
	/// changes.
	/// </summary>
	private void UpdateScreenDimensions()
	{		
		// Size related parameters
		mScreenWidth = Screen.width;
		mScreenHeight = Screen.height;

		mHalfScreenWidth = Mathf.RoundToInt( mScreenWidth / 2.0f );
		mHalfScreenHeight = Mathf.RoundToInt( mScreenHeight / 2.0f );

		// Written to the field directly, so the setter's clamp and flag are bypassed; under
		// ManualScaling the value comes back unchanged.
		mScale = GetScalingFactor (mScreenWidth, mScreenHeight);
		
		// Reset flag
		mScalingChanged = false;

		// Atlas setup
		FastControlsAtlasBase newAtlas = GetBestAtlas (mScale);
		// When no option is at least as large as the scale, or none exist, the current atlas
		// stays.
		if (newAtlas != null) {
			atlas = newAtlas;
		}

		// Setup camera if available
		if( mCamera != null && mCamera.orthographic == true ){
			// A size of half the screen height makes one world unit one pixel; only orthographic
			// cameras are adjusted.
			mCamera.orthographicSize = mHalfScreenHeight;
		}
		
		// Do a data update
		UpdateMesh();
	}
	
	/// <summary>
	/// Returns the first stick whose name matches exactly, using ordinal comparison, or null when
	/// none does.
	/// </summary>
	public ThumbStick GetThumbStickByName( string name )
	{
		if( mInitialized == false ){
			Initialize();
		}
		
		if( mThumbSticks != null && mThumbSticks.Length > 0 ) {
			for( int i=0; i<mThumbSticks.Length; i++ ){
				
				if( mThumbSticks[i].name.Equals( name ) ){
					return mThumbSticks[i];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the first button whose name matches exactly, or null when none does; it initializes
	/// lazily, like the accessors.
	/// </summary>
	public Button GetButtonByName( string name )
	{
		if( mInitialized == false ){
			Initialize();
		}
		
		if( mButtons != null && mButtons.Length > 0 ) {
			for( int i=0; i<mButtons.Length; i++ ){
				
				if( mButtons[i].name.Equals( name ) ){
					return mButtons[i];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Finds the component whose full type name, including its namespace, equals scriptName. It
	/// then takes the first public instance method with the given name and exactly one parameter of
	/// parameterType. With throwOnBindFailure false, CreateDelegate returns null instead of
	/// throwing when the method does not fit the delegate.
	/// </summary>
	private Delegate DelegateWithName( GameObject gameObject, Type parameterType, Type delegateType, string methodName, string scriptName )
	{	
		if( gameObject != null ){
			
			MonoBehaviour[] components = gameObject.GetComponents<MonoBehaviour>();
			
			for( int j=0, k=components.Length; j<k; j++ ) {
				
				MonoBehaviour component = components[ j ];
				if( component != null && component.GetType().ToString().Equals( scriptName ) ) {
					
					MethodInfo[] methods = component.GetType().GetMethods( BindingFlags.Public | BindingFlags.Instance );
					
					foreach( MethodInfo m in methods ) {
						
						ParameterInfo[] parameters = m.GetParameters();
						
						if( parameters != null && parameters.Length == 1 && parameters[ 0 ].ParameterType == parameterType ) {
							
							if( methodName.Equals( m.Name ) ) {
								
								Delegate d = Delegate.CreateDelegate( delegateType, components[ j ], m, false );
								
								return d;
							}
						}
					}
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the index of the first atlas item with exactly this name, or −1 when the name or
	/// atlas is missing or no item matches.
	/// </summary>
	internal static int GetIndexByName( FastControlsAtlasBase atlasBase, String name ) 
	{	
		if( name != null && atlasBase != null && atlasBase.atlasItems != null ) {
			for( int i=0; i<atlasBase.atlasItems.Length; i++ ) {
				
				if( atlasBase.atlasItems[i].name.Equals( name ) ){
					return i;
				}
			}
		}
		
		return -1;
	}

	/// <summary>
	/// When the index is out of range, the out values are zero offset and unit tiling and the
	/// result is false; callers then hide the sprite.
	/// </summary>
	internal static bool GetTexCoordsByIndex( FastControlsAtlasBase atlasBase, int i, out Vector2 textureOffset, out Vector2 textureTiling ) 
	{
		if( atlasBase != null && atlasBase.atlasItems != null && i >= 0 && i < atlasBase.atlasItems.Length ) {
			textureOffset = atlasBase.atlasItems[ i ].textureOffset;
			textureTiling = atlasBase.atlasItems[ i ].textureTiling;
			return true;
		}
		
		textureOffset = Vector2.zero;
		textureTiling = Vector2.one;
		return false;
	}
	
	internal static bool GetTexCoordsByName( FastControlsAtlasBase atlasBase, String name, out Vector2 textureOffset, out Vector2 textureTiling ) 
	{	
		return GetTexCoordsByIndex( atlasBase, GetIndexByName( atlasBase, name ), out textureOffset, out textureTiling );
	}
	
	/// <summary>
	/// The reverse of GetIndexByName, returning null for an index outside the item range.
	/// </summary>
	internal static String GetNameByIndex( FastControlsAtlasBase atlasBase, int i ) 
	{
		if( atlasBase != null && atlasBase.atlasItems != null && i >= 0 && i < atlasBase.atlasItems.Length ) {
			return atlasBase.atlasItems[i].name;
		}
		
		return null;
	}

	#endregion
	
	#region Methods/Virtuals
	
	/// <summary>
	/// Hook called once from Initialize after the mesh has been built and laid out; the base
	/// version does nothing.
	/// </summary>
	protected virtual void MeshInstanceCreated( Mesh mesh ) 
	{		
	}

	#endregion

	#region Methods/Scaling

	/// <summary>
	/// Picks the option with the smallest absolute scale difference, preferring the larger scale on
	/// a tie. With options 0.5 and 1.0 and a factor of 0.75, both are 0.25 away, so 1.0 is chosen.
	/// </summary>
	internal AtlasOption GetNearestAtlasOption( float scale )
	{
		int nearestIndex = -1;
		float nearestDistance = float.MaxValue;

		if( mAtlasOptions != null && mAtlasOptions.Length > 0 ) {
			for( int i=0; i<mAtlasOptions.Length; i++ ) {
				
				float distance = Mathf.Abs( mAtlasOptions[ i ].scale - scale );
				
				// The first option always passes this test, so nearestIndex is set before any tie
				// comparison reads it.
				if( distance <= nearestDistance ) {
					if( distance == nearestDistance ) {
						
						// On a tie, prefer the larger atlas
						if( mAtlasOptions[ i ].scale > mAtlasOptions[ nearestIndex ].scale ) {
							nearestIndex = i;
						}
						
					} else {
						nearestIndex = i;
						nearestDistance = distance;
					}
				}
			}
		}

		if( nearestIndex >= 0 ) {
			return mAtlasOptions[ nearestIndex ];
		}

		return null;
	}

	/// <summary>
	/// Picks the smallest option scale that is still at least the requested one. With options 0.5,
	/// 1 and 2, a request of 1.2 gives 2 and a request of 2.5 gives null; on equal scales the first
	/// wins.
	/// </summary>
	internal AtlasOption GetBestAtlasOption( float scale )
	{
		int bestIndex = -1;

		if( mAtlasOptions != null && mAtlasOptions.Length > 0 ) {
			for( int i=0; i<mAtlasOptions.Length; i++ ) {
				
				// Smallest atlas that is at least as large as the requested scale
				if( mAtlasOptions[ i ].scale >= scale ) {
					if( bestIndex >= 0 ) {
						if( mAtlasOptions[ i ].scale < mAtlasOptions[ bestIndex ].scale ) {
							bestIndex = i;
						}
						
					} else {
						bestIndex = i;
					}
				}
			}
		}

		if( bestIndex >= 0 ) {
			return mAtlasOptions[ bestIndex ];
		}

		return null;
	}

	internal FastControlsAtlasBase GetBestAtlas( float scale )
	{
		// Returns null when no option qualifies, and the caller then keeps its current atlas.
		AtlasOption option = GetBestAtlasOption( scale );
		
		if( option != null ) {
			return option.atlas;
		}

		return null;
	}

	/// <summary>
	/// Under AutomaticScaling, divides the chosen screen extent by the base value. With a 1920x1080
	/// screen and a base of 1536, MinDimension gives 0.703 and MaxDimension gives 1.25. Under
	/// ManualScaling, mScale is returned unchanged.
	/// </summary>
	internal float GetScalingFactor( int width, int height )
	{
		if( mScalingType == ScalingType.AutomaticScaling ) {
			
			float factor = 1.0f;
			
			if( automaticScalingDimension == ScalingDimension.Width ) {
				factor = (float)width / (float)automaticScalingBaseValue;
				
			} else if( automaticScalingDimension == ScalingDimension.Height ) {
				factor = (float)height / (float)automaticScalingBaseValue;
				
			} else if( automaticScalingDimension == ScalingDimension.MinDimension ) {
				factor = (float)Mathf.Min( width, height ) / (float)automaticScalingBaseValue;
				
			} else if( automaticScalingDimension == ScalingDimension.MaxDimension ) {
				factor = (float)Mathf.Max( width, height ) / (float)automaticScalingBaseValue;
			}

			// Snap to the scale of the nearest atlas option
			if( mAutomaticScalingForcePixelPerfect ) {
				// Pixel-perfect mode snaps the factor to the nearest option's scale; with no
				// options the raw factor is kept.
				AtlasOption nearest = GetNearestAtlasOption( factor );
				
				if( nearest != null ) {
					return nearest.scale;
				}
			}

			return factor;
		}

		return mScale;
	}

	#endregion
	
	#region MethodsInner/Animations
	
	/// <summary>
	/// Advances normalized time by Time.deltaTime / duration and calls OnAnimate on each active
	/// Update. On the step that reaches 1, time is clamped to 1 and OnAnimate runs before OnStop.
	/// Start resets time before OnStart, so subclasses may set the duration there.
	/// </summary>
	internal class ControlAnimation
	{
		protected bool mActive = false;
		internal float mAnimationDuration;
		protected float mNormalizedTime;
		
		public void Start()
		{
			mActive = true;
			mNormalizedTime = 0;
			OnStart();
		}
		
		public void Stop()
		{
			mActive = false;
		}
		
		public void Update()
		{
			if( mActive ){
				// Runs only while active; Stop freezes the animation where it is, without a final
				// OnAnimate.
				mNormalizedTime += Time.deltaTime / mAnimationDuration;
				
				if( mNormalizedTime >= 1.0f ) {
					mActive = false;
					mNormalizedTime = 1.0f;
					OnAnimate();
					OnStop();
				} else {
					OnAnimate();
				}
			}
		}
		
		public virtual void OnStart()
		{
		}
		
		public virtual void OnStop()
		{
		}
		
		public virtual void OnAnimate()
		{
		}
	}
	
	/// <summary>
	/// Glides the stick sprite from its release point back to the background centre, for the stick
	/// at a fixed array index.
	/// </summary>
	internal class ThumbStickCenteringAnimation : ControlAnimation
	{
		private FastControls mFastControls;
		private int mIndex = -1;

		private Vector2 mBackgroundCenterPosition = Vector2.zero;
		private Vector2 mThumbStickCenterPosition = Vector2.zero;
		private Vector2 mThumbStickStartPosition = Vector2.zero;
		private Vector2 mNewPosition = Vector2.zero;
		private Vector2 mDeltaMovement = Vector2.zero;
		
		public ThumbStickCenteringAnimation( int index, FastControls controls ) 
		{
			mIndex = index;
			mFastControls = controls;
		}
		
		public override void OnStart()
		{
			mFastControls.mFastControlsMesh.GetSpriteCenter( mFastControls.mThumbSticks[ mIndex ].thumbStickSpriteIndex, out mThumbStickStartPosition );
			// The duration is proportional to the displacement: a normalized magnitude of 0.5 with
			// a duration of 0.25 s lasts 0.125 s.
			mAnimationDuration = mFastControls.mThumbSticks[ mIndex ].normalizedMagnitude * mFastControls.mThumbSticks[ mIndex ].centeringAnimationDuration;
		}
		
		public override void OnAnimate()
		{
			mFastControls.mFastControlsMesh.GetSpriteCenter( mFastControls.mThumbSticks[ mIndex ].backgroundSpriteIndex, out mBackgroundCenterPosition ); 
			mFastControls.mFastControlsMesh.GetSpriteCenter( mFastControls.mThumbSticks[ mIndex ].thumbStickSpriteIndex, out mThumbStickCenterPosition ); 

			if( mFastControls.mThumbSticks[ mIndex ].centeringType == ThumbStickCentering.SmoothStepAnimation ){
				// The target is the background centre, read again on each step. The move is taken
				// from the stick's current centre, so other changes to the stick in between are
				// absorbed rather than added up.
				mNewPosition = Vector2.Lerp( mThumbStickStartPosition, mBackgroundCenterPosition, Mathf.SmoothStep( 0.0f, 1.0f, mNormalizedTime ) );
				
			} else {
				mNewPosition = Vector2.Lerp( mThumbStickStartPosition, mBackgroundCenterPosition, mNormalizedTime );
			}
			
			mDeltaMovement = mNewPosition - mThumbStickCenterPosition;
			mFastControls.mFastControlsMesh.MoveSpriteVertices( mFastControls.mThumbSticks[ mIndex ].thumbStickSpriteIndex, ref mDeltaMovement );
		}
	}
	
	/// <summary>
	/// Fades one control's alpha from its value at construction to a target; each alpha assignment
	/// raises the control's colour flag.
	/// </summary>
	internal class FadeAnimation : ControlAnimation
	{
		private TouchControl mTouchControl;
		private float mSourceAlpha;
		private float mTargetAlpha;
		
		public FadeAnimation( TouchControl control, float animationDuration, float targetAlpha ) 
		{
			mTouchControl = control;
			mSourceAlpha = mTouchControl.mAlpha;
			mTargetAlpha = targetAlpha;
			
			// The duration is scaled by the distance to cover: fading from 0.5 to 0 with 0.33 s
			// takes 0.165 s.
			mAnimationDuration = animationDuration * Mathf.Abs( mTargetAlpha - mSourceAlpha );
		}
		
		public override void OnAnimate()
		{
			mTouchControl.alpha = Mathf.Lerp( mSourceAlpha, mTargetAlpha, mNormalizedTime );
		}
	}

	#endregion

	#region MethodsInner/Fast Controls

	/// <summary>
	/// The same fade applied to the global alpha, whose setter flags every control's colour or
	/// visibility.
	/// </summary>
	internal class ControlsFadeAnimation : ControlAnimation
	{
		private FastControls mFastControls;
		private float mSourceAlpha;
		private float mTargetAlpha;
		
		public ControlsFadeAnimation( FastControls controls, float animationDuration, float targetAlpha ) 
		{
			mFastControls = controls;
			mTargetAlpha = targetAlpha;
			mSourceAlpha = mFastControls.mAlpha;
			
			// Scaled like the control fade: from 1 to 0 it takes the full duration.
			mAnimationDuration = animationDuration * Mathf.Abs( mTargetAlpha - mSourceAlpha );
		}
		
		public override void OnAnimate()
		{
			mFastControls.alpha = Mathf.Lerp( mSourceAlpha, mTargetAlpha, mNormalizedTime );
		}
	}

	#endregion

	#region Variables/Inner Classes

	/// <summary>
	/// Pairs an atlas with the UI scale it was drawn for; the scale is clamped to 0.1..4.
	/// </summary>
	[Serializable]
	public class AtlasOption
	{
		[HideInInspector]
		public FastControlsAtlasBase atlas;
		
		[SerializeField, HideInInspector]
		private float mScale = 1.0f;
		
		public float scale
		{
			get{ return mScale; } 
			set{ 
				mScale = Mathf.Clamp( value, FastControls.MinScale, FastControls.MaxScale ); 
			}
		}
	}

	/// <summary>
	/// Binding set up in the inspector: a target object and a "Script / Method" string, resolved by
	/// Initialize.
	/// </summary>
	[Serializable]
	internal class TouchEventTarget
	{
		public GameObject gameObject;
		public string method;
	}

	/// <summary>
	/// eventType selects which stick event the resolved handler joins; eventHandler keeps the bound
	/// delegate so it can be removed later.
	/// </summary>
	[Serializable]
	internal class ThumbStickEventTarget : TouchEventTarget
	{
		public ThumbStickEventType eventType;
		internal ThumbStickEventHandler eventHandler;
	}

	/// <summary>
	/// Same as the stick target, but for button events.
	/// </summary>
	[Serializable]
	internal class ButtonEventTarget : TouchEventTarget
	{
		public ButtonEventType eventType;
		internal ButtonEventHandler eventHandler;
	}

    /// <summary>
    /// State shared by buttons and sticks. Margins, sizes and hit extensions are unscaled units,
    /// multiplied by the owner's scale at layout time. The NonSerialized fields are rebuilt by
    /// Initialize and UpdateMesh on each run.
    /// </summary>
    [Serializable]
    public class TouchControl
    {
		[SerializeField, HideInInspector]
		protected Corner mOrigin = Corner.BottomLeft;

		/// <summary>
		/// Extra unscaled pixels added around the background on each side when hit-testing; they
		/// are scaled and rounded in HitTest.
		/// </summary>
		[SerializeField, HideInInspector]
		protected int mExtendedHitAreaOnLeft = 0;

		[SerializeField, HideInInspector]
		protected int mExtendedHitAreaOnRight = 0;
		
		[SerializeField, HideInInspector]
		protected int mExtendedHitAreaOnTop = 0;

		[SerializeField, HideInInspector]
		protected int mExtendedHitAreaOnBottom = 0;

		/// <summary>
		/// For Static sticks only: hit-test the stick sprite instead of the background.
		/// </summary>
		[SerializeField, HideInInspector]
		protected bool mRequireStickHit = false;

		[SerializeField, HideInInspector]
		protected bool mShowBackgroundOnlyOnTouch = false;

		[SerializeField, HideInInspector]
		protected bool mHidden = false;

		[SerializeField, HideInInspector]
		private string mName = "Default";
		
		[SerializeField, HideInInspector]
		private string mBackgroundAtlasSourceName;

		[SerializeField, HideInInspector]
		protected string mHighlightBackgroundAtlasSourceName;
		
		[SerializeField, HideInInspector]
		protected int mHorizontalMargin = 64;
		
		[SerializeField, HideInInspector]
		protected int mVerticalMargin = 64;
		
		[SerializeField, HideInInspector]
		protected int mBackgroundWidth = 256;
		
		[SerializeField, HideInInspector]
		protected int mBackgroundHeight = 256;
		
		[SerializeField, HideInInspector]
		private Color mBackgroundTint = Color.white;
		
		[SerializeField, HideInInspector]
		private bool mHighlightTintBackground = true;
		
		[SerializeField, HideInInspector]
		private Color mBackgroundHighlightTint = Color.white;
		
		[SerializeField, HideInInspector]
		protected bool mUserInteractionEnabled = true;

		[HideInInspector, SerializeField]
		private HideTransitionType mHideTransitionType = HideTransitionType.AlphaAnimation;

		[HideInInspector, SerializeField]
		private float mHideTransitionDuration = 0.33f;
		
		/// <summary>
		/// Resolved from the stored names by Initialize and the atlas setter; −1 hides the sprite.
		/// </summary>
		[NonSerialized, HideInInspector]
		protected int mBackgroundAtlasSourceIndex = -1;

		[NonSerialized, HideInInspector]
		private int mHighlightBackgroundAtlasSourceIndex = -1;
		
		/// <summary>
		/// Assigned by UpdateMesh; the value is only meaningful after the first layout.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal int backgroundSpriteIndex;
		
		/// <summary>
		/// Dirty flags that LateUpdate consumes and clears, one pass per flag.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal bool sizeOrPositionChanged;
		
		[NonSerialized, HideInInspector]
		internal bool atlasSourceOrVisibilityChanged;
		
		[NonSerialized, HideInInspector]
		internal bool colorChanged;

		/// <summary>
		/// Position in the owner's array, used to route touch events back to the control.
		/// </summary>
		[NonSerialized, HideInInspector]
		private int mIteratorIndex = -1;

		/// <summary>
		/// Per-control alpha, multiplied with the owner's alpha in every sprite colour.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal float mAlpha = 1.0f;

		[NonSerialized, HideInInspector]
		internal FastControls parent;

		[NonSerialized, HideInInspector]
		internal FastControls.FadeAnimation fadeAnimation;

		/// <summary>
		/// Only settable outside play mode; GetThumbStickByName and GetButtonByName search by it.
		/// </summary>
		public string name
		{
			get{ return mName; } 
			internal set{ 
				if( Application.isPlaying == false ){
					mName = value; 
				}
			}
		}
		
		public Corner origin
		{
			get{ return mOrigin; } 
			set{ mOrigin = value; 
				
				sizeOrPositionChanged = true;
			}
		}
		
		public int horizontalMargin
		{
			get{ return mHorizontalMargin; } 
			set{ mHorizontalMargin = value; 
				
				sizeOrPositionChanged = true;
			}
		}
		
		public int verticalMargin
		{
			get{ return mVerticalMargin; } 
			set{ mVerticalMargin = value; 
				
				sizeOrPositionChanged = true;
			}
		}

		public int extendedHitAreaOnLeft
		{
			get{ return mExtendedHitAreaOnLeft; } 
			set{ mExtendedHitAreaOnLeft = value; }
		}

		public int extendedHitAreaOnRight
		{
			get{ return mExtendedHitAreaOnRight; } 
			set{ mExtendedHitAreaOnRight = value; }
		}

		public int extendedHitAreaOnTop
		{
			get{ return mExtendedHitAreaOnTop; } 
			set{ mExtendedHitAreaOnTop = value; }
		}

		public int extendedHitAreaOnBottom
		{
			get{ return mExtendedHitAreaOnBottom; } 
			set{ mExtendedHitAreaOnBottom = value; }
		}

		public void Move( int xDelta, int yDelta )
		{
			Move( xDelta, yDelta, true );
		}
		
		/// <summary>
		/// Turns a pixel move into margin changes. With scale 0.5, Move(10, 0) on a BottomRight
		/// control becomes 20 units and lowers the margin by 20, since that margin counts from the
		/// right edge.
		/// </summary>
		public void Move( int xDelta, int yDelta, bool applyScale )
		{	
			// Scaling is skipped at exactly 1.0 and when the control has no owner.
			if( applyScale == true && parent != null && parent.mScale != 1.0f ){
				
				float invScale = 1.0f / parent.mScale;
				xDelta = Mathf.RoundToInt( xDelta * invScale );
				yDelta = Mathf.RoundToInt( yDelta * invScale );
			}
			
			if( mOrigin == Corner.BottomLeft || mOrigin == Corner.TopLeft ){
				
				mHorizontalMargin += xDelta;
				
			} else {
				
				mHorizontalMargin -= xDelta;
			}
			
			// Top origins measure the vertical margin downward from the top edge, so an upward
			// move shrinks it.
			if( mOrigin == Corner.TopLeft || mOrigin == Corner.TopRight ){
				
				mVerticalMargin -= yDelta;
				
			} else {
				
				mVerticalMargin += yDelta;
			}
			
			sizeOrPositionChanged = true;
		}
		
		public int backgroundWidth
		{
			get{ return mBackgroundWidth; } 
			set{ mBackgroundWidth = value; 

				sizeOrPositionChanged = true;
			}
		}
		
		public int backgroundHeight
		{
			get{ return mBackgroundHeight; } 
			set{ mBackgroundHeight = value; 

				sizeOrPositionChanged = true;
			}
		}
		
		public Color backgroundTint
		{
			get{ return mBackgroundTint; } 
			set{ mBackgroundTint = value; 

				colorChanged = true;
			}
		}

		public bool highlightTintBackground
		{
			get{ return mHighlightTintBackground; } 
			set{ mHighlightTintBackground = value; }
		}
		
		public Color backgroundHighlightTint
		{
			get{ return mBackgroundHighlightTint; } 
			set{ mBackgroundHighlightTint = value; 

				colorChanged = true;
			}
		}

		public bool userInteractionEnabled
		{
			get{ return mUserInteractionEnabled; } 
			set{ mUserInteractionEnabled = value; }
		}
		
		public bool requireStickHit
		{
			get{ return mRequireStickHit; } 
			set{ mRequireStickHit = value; }
		}

		public bool showBackgroundOnlyOnTouch
		{
			get{ return mShowBackgroundOnlyOnTouch; } 
			set{ 
				mShowBackgroundOnlyOnTouch = value;

				atlasSourceOrVisibilityChanged = true;
			}
		}
		
		public bool hidden
		{
			get{ 
				return mHidden; 
			} 
			set{ 
				
				if( mHidden != value ){
					mHidden = value;
					
					if( Application.isPlaying == true ){
						
						// Replaces any running fade so that only one animation writes this
						// control's alpha.
						if( fadeAnimation != null ) {
							fadeAnimation.Stop();
							fadeAnimation = null;
						}

						// The fade starts from the current alpha, so reversing part-way through
						// takes proportionally less time.
						if (mHideTransitionDuration > 0 && hideTransitionType == FastControls.HideTransitionType.AlphaAnimation) {
							fadeAnimation = new FastControls.FadeAnimation (this, mHideTransitionDuration, mHidden == true ? 0.0f : 1.0f);
							fadeAnimation.Start ();
							
						} else {
							alpha = (value == true ? 0.0f : 1.0f);
						}

						// Flags a visibility pass so the sprites' hidden state is rechecked
						// against the new alpha.
						atlasSourceOrVisibilityChanged = true;
					}
				}
			} 
		}

		internal string backgroundAtlasSourceName
		{
			get{ return mBackgroundAtlasSourceName; } 
			set{ mBackgroundAtlasSourceName = value; }
		}

		internal string highlightBackgroundAtlasSourceName
		{
			get{ return mHighlightBackgroundAtlasSourceName; } 
			set{ mHighlightBackgroundAtlasSourceName = value; }
		}

		public HideTransitionType hideTransitionType
		{
			get{ return mHideTransitionType; } 
			set{ mHideTransitionType = value; }
		}
		
		public float hideTransitionDuration
		{
			get{ return mHideTransitionDuration; } 
			set{ mHideTransitionDuration = Mathf.Clamp( value, FastControls.MinAnimationDuration, FastControls.MaxAnimationDuration ); }
		}
		
		public int backgroundAtlasSourceIndex
		{
			get{ return mBackgroundAtlasSourceIndex; } 
			set{ mBackgroundAtlasSourceIndex = value; 
				
				atlasSourceOrVisibilityChanged = true;
			}
		}

		public int highlightBackgroundAtlasSourceIndex
		{
			get{ return mHighlightBackgroundAtlasSourceIndex; } 
			set{ mHighlightBackgroundAtlasSourceIndex = value; 
				
				atlasSourceOrVisibilityChanged = true;
			}
		}

		internal int iteratorIndex
		{
			get{ return mIteratorIndex; } 
			set{ mIteratorIndex = value; }
		}
		
		internal float alpha
		{
			get{ 
				return mAlpha; 
			} 
			set{ 
				mAlpha = value;
				colorChanged = true;
			} 
		}

		/// <summary>
		/// Any alpha above zero counts as visible, including partway through a fade.
		/// </summary>
		internal bool isVisible
		{
			get{ 
				return ( mAlpha > 0.0f ); 
			} 
		}

		/// <summary>
		/// Only a fully opaque control with interaction enabled can be pressed, so a control fading
		/// in or out ignores touches.
		/// </summary>
		internal bool isTouchable
		{
			get{ 
				return ( mAlpha == 1.0f && mUserInteractionEnabled == true ); 
			} 
		}
		
		/// <summary>
		/// Tests the background sprite, widened by each extended margin times the owner's scale,
		/// rounded to whole pixels.
		/// </summary>
		internal bool HitTest( ref Vector2 position )
		{
			return parent.mFastControlsMesh.SpriteHitTest( backgroundSpriteIndex, ref position, 
			                                              Mathf.RoundToInt( mExtendedHitAreaOnLeft * parent.scale ), 
			                                              Mathf.RoundToInt( mExtendedHitAreaOnRight * parent.scale ), 
			                                              Mathf.RoundToInt( mExtendedHitAreaOnBottom * parent.scale ), 
			                                              Mathf.RoundToInt( mExtendedHitAreaOnTop * parent.scale ) );
		}
	}
	
	[Serializable]
	public class ThumbStick : TouchControl
	{
		[SerializeField, HideInInspector]
		private bool mUseCurve = false;

		[HideInInspector, SerializeField]
		private ThumbStickMode mMode = ThumbStickMode.Static;

		[HideInInspector, SerializeField]
		private ThumbStickCentering mCenteringType = ThumbStickCentering.Instant;

		[SerializeField, HideInInspector]
		private OrientationLock mOrientationLock = OrientationLock.None;

		[HideInInspector, SerializeField]
		private ThumbStickMaxDistanceType mStickMaxDistance = ThumbStickMaxDistanceType.Inside;

		/// <summary>
		/// Unscaled amount added to the radius in maxDistance; it may be negative.
		/// </summary>
		[SerializeField, HideInInspector]
		private int mStickMaxDistanceOffset = 0;
		
		[SerializeField, HideInInspector]
		private bool mDragBackground = false;
		
		[SerializeField, HideInInspector]
		private string mThumbStickAtlasSourceName;

		[HideInInspector, SerializeField]
		private string mHighlightThumbStickAtlasSourceName;

		/// <summary>
		/// Inspector bindings; Initialize turns them into delegates and CleanDraggedEvents drops
		/// them once their object is gone.
		/// </summary>
		[SerializeField, HideInInspector]
		internal ThumbStickEventTarget[] eventTargets;
		
		/// <summary>
		/// Single reusable args object: touchId 0 or above means held, −1 means free.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal ThumbStickEventArgs mPreviousEventArgs;
		
		/// <summary>
		/// Screen-pixel rectangle used to hit-test TouchArea sticks; UpdateHitArea computes it.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal Rect mHitAreaRect;
		
		[NonSerialized, HideInInspector]
		internal int thumbStickSpriteIndex;
		
		[NonSerialized, HideInInspector]
		private float mMagnitude = 0.0f;
		
		/// <summary>
		/// Kept between 0 and 1. UpdateThumbStickProperties writes it; the centering animation and
		/// value placement read it.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal float normalizedMagnitude = 0.0f;
		
		[NonSerialized, HideInInspector]
		internal ThumbStickCenteringAnimation centeringAnimation;
		
		[NonSerialized, HideInInspector]
		private Vector2 mDirection = Vector2.zero;

		[SerializeField, HideInInspector]
		private int mHitAreaHorizontalMargin = -1;

		[SerializeField, HideInInspector]
		private int mHitAreaVerticalMargin = -1;

		[SerializeField, HideInInspector]
		private int mHitAreaWidth = -1;

		[SerializeField, HideInInspector]
		private int mHitAreaHeight = -1;
		
		[SerializeField, HideInInspector]
		private int mThumbStickWidth = 64;
		
		[SerializeField, HideInInspector]
		private Color mThumbStickTint = Color.white;
		
		[SerializeField, HideInInspector]
		private AnimationCurve mCurve = new AnimationCurve();
		
		[SerializeField, HideInInspector]
		private float mCenteringAnimationDuration = 0.25f;

		[SerializeField, HideInInspector]
		private bool mLimitStickDragDistance = true;

		[SerializeField, HideInInspector]
		private bool mHighlightTintThumbStick = true;

		[SerializeField, HideInInspector]
		private Color mThumbStickHighlightTint = Color.white;

		[NonSerialized, HideInInspector]
		private int mThumbStickAtlasSourceIndex = -1;

		[NonSerialized, HideInInspector]
		private int mHighlightThumbStickAtlasSourceIndex = -1;

		[NonSerialized, HideInInspector]
		private ThumbStickEventHandler mOnStickDown;

		[NonSerialized, HideInInspector]
		private ThumbStickEventHandler mOnStickDragged;

		[NonSerialized, HideInInspector]
		private ThumbStickEventHandler mOnValuesChanged;

		[NonSerialized, HideInInspector]
		private ThumbStickEventHandler mOnStickUp;

		[HideInInspector]
		public event ThumbStickEventHandler OnStickDown
		{
			add
			{
				mOnStickDown += value;
			}
			remove
			{
				mOnStickDown -= value;
			}
		}

		[HideInInspector]
		public event ThumbStickEventHandler OnStickDragged
		{
			add
			{
				mOnStickDragged += value;
			}
			remove
			{
				mOnStickDragged -= value;
			}
		}

		[HideInInspector]
		public event ThumbStickEventHandler OnValuesChanged
		{
			add
			{
				mOnValuesChanged += value;
			}
			remove
			{
				mOnValuesChanged -= value;
			}
		}

		[HideInInspector]
		public event ThumbStickEventHandler OnStickUp
		{
			add
			{
				mOnStickUp += value;
			}
			remove
			{
				mOnStickUp -= value;
			}
		}
		
		/// <summary>
		/// Each hit-area setter recomputes the rectangle at once, but only in play mode and once
		/// the stick has an owner.
		/// </summary>
		public int hitAreaHorizontalMargin
		{
			get{ return mHitAreaHorizontalMargin; } 
			set{ mHitAreaHorizontalMargin = value; 
				
				UpdateHitArea();
			}
		}
		
		public int hitAreaVerticalMargin
		{
			get{ return mHitAreaVerticalMargin; } 
			set{ mHitAreaVerticalMargin = value; 
				
				UpdateHitArea();
			}
		}
		
		public int hitAreaWidth
		{
			get{ return mHitAreaWidth; } 
			set{ mHitAreaWidth = value;

				UpdateHitArea();
			}
		}
		
		public int hitAreaHeight
		{
			get{ return mHitAreaHeight; } 
			set{ mHitAreaHeight = value;

				UpdateHitArea();
			}
		}
		
		public int thumbStickWidth
		{
			get{ return mThumbStickWidth; } 
			set{ mThumbStickWidth = value; 

				sizeOrPositionChanged = true;
			}
		}
		
		public Color thumbStickTint
		{
			get{ return mThumbStickTint; } 
			set{ mThumbStickTint = value; 

				colorChanged = true;
			}
		}
		
		public bool useCurve
		{
			get{ return mUseCurve; } 
			set{ mUseCurve = value; }
		}
		
		public AnimationCurve curve
		{
			get{ return mCurve; } 
			set{ mCurve = value; }
		}

		public ThumbStickMode mode
		{
			get{ return mMode; } 
			set{ mMode = value; }
		}
		
		public ThumbStickCentering centeringType
		{
			get{ return mCenteringType; } 
			set{ mCenteringType = value; }
		}
		
		/// <summary>
		/// Clamped to 0..2 s; zero makes ThumbStickUp snap instead of animate.
		/// </summary>
		public float centeringAnimationDuration
		{
			get{ return mCenteringAnimationDuration; } 
			set{ mCenteringAnimationDuration = Mathf.Clamp( value, FastControls.MinAnimationDuration, FastControls.MaxAnimationDuration ); }
		}
		
		public OrientationLock orientationLock
		{
			get{ return mOrientationLock; } 
			set{ 
				mOrientationLock = value;
			}
		}
		
		public ThumbStickMaxDistanceType stickMaxDistance
		{
			get{ return mStickMaxDistance; } 
			set{ mStickMaxDistance = value; }
		}
		
		public int stickMaxDistanceOffset
		{
			get{ return mStickMaxDistanceOffset; } 
			set{ mStickMaxDistanceOffset = value; }
		}

		public bool limitStickDragDistance
		{
			get{ return mLimitStickDragDistance; } 
			set{ mLimitStickDragDistance = value; }
		}
		
		public bool dragBackground
		{
			get{ return mDragBackground; } 
			set{ mDragBackground = value; }
		}
		
		internal string thumbStickAtlasSourceName
		{
			get{ return mThumbStickAtlasSourceName; } 
			set{ mThumbStickAtlasSourceName = value; }
		}

		internal string highlightThumbStickAtlasSourceName
		{
			get{ return mHighlightThumbStickAtlasSourceName; } 
			set{ mHighlightThumbStickAtlasSourceName = value; }
		}
		
		public bool highlightTintThumbStick
		{
			get{ return mHighlightTintThumbStick; } 
			set{ mHighlightTintThumbStick = value; }
		}
		
		public Color thumbStickHighlightTint
		{
			get{ return mThumbStickHighlightTint; } 
			set{ mThumbStickHighlightTint = value; 
				
				colorChanged = true;
			}
		}
		
		/// <summary>
		/// Unscaled maximum travel. A 256 background and a 64 stick give 128 − 32 = 96 for Inside,
		/// 128 for Center and 160 for Outside, before the offset is added.
		/// </summary>
		internal float maxDistance
		{
			get
			{
				float radius = mBackgroundWidth / 2.0f;
				
				if( stickMaxDistance == ThumbStickMaxDistanceType.Inside ){
					radius -= ( mThumbStickWidth / 2.0f );
					
				} else if( stickMaxDistance == ThumbStickMaxDistanceType.Outside ){
					radius += ( mThumbStickWidth / 2.0f );
				}

				radius += stickMaxDistanceOffset;

				return radius;
			}
		}
		
		internal bool HitTest( ref Vector2 position )
		{	
			// Static sticks test a sprite, either the stick or the background with its extended
			// margins; TouchArea sticks test the rectangle, edges included.
			if( mode == ThumbStickMode.Static ){
				
				if( mRequireStickHit == true ) {
					return parent.mFastControlsMesh.SpriteHitTest( thumbStickSpriteIndex, ref position,
					                                              Mathf.RoundToInt( mExtendedHitAreaOnLeft * parent.scale ), 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnRight * parent.scale ), 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnBottom * parent.scale ), 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnTop * parent.scale ) );
					
				} else {
					return parent.mFastControlsMesh.SpriteHitTest( backgroundSpriteIndex, ref position, 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnLeft * parent.scale ), 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnRight * parent.scale ), 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnBottom * parent.scale ), 
					                                              Mathf.RoundToInt( mExtendedHitAreaOnTop * parent.scale ) );
				}
				
			} else {
				
				if( position.x >= mHitAreaRect.xMin &&
				    position.x <= mHitAreaRect.xMax &&
				    position.y >= mHitAreaRect.yMin &&
				    position.y <= mHitAreaRect.yMax ) {
					return true;
				}
			}
			
			return false;
		}
		
		public ThumbStickEventArgs previousEventArgs
		{
			get{ return mPreviousEventArgs; } 
		}
		
		public int thumbStickAtlasSourceIndex
		{
			get{ return mThumbStickAtlasSourceIndex; } 
			set{ mThumbStickAtlasSourceIndex = value; 

				atlasSourceOrVisibilityChanged = true;
			}
		}

		public int highlightThumbStickAtlasSourceIndex
		{
			get{ return mHighlightThumbStickAtlasSourceIndex; } 
			set{ mHighlightThumbStickAtlasSourceIndex = value; 
				
				atlasSourceOrVisibilityChanged = true;
			}
		}
		
		public Vector2 direction
		{
			get{ return mDirection; } 
			internal set{ mDirection = value; }
		}
		
		public float magnitude
		{
			get{ return mMagnitude; } 
			internal set{ mMagnitude = value; }
		}
		
		/// <summary>
		/// Every handler receives the same shared args object, filled in just before the call.
		/// </summary>
		internal void ExecuteOnStickDown()
		{
			if( mOnStickDown != null ){
				mOnStickDown( mPreviousEventArgs );
			}
		}
		
		internal void ExecuteOnStickUp()
		{
			if( mOnStickUp != null ){
				mOnStickUp( mPreviousEventArgs );
			}
		}
		
		internal void ExecuteOnStickDragged()
		{
			if( mOnStickDragged != null ){
				mOnStickDragged( mPreviousEventArgs );
			}
		}

		internal void ExecuteOnValuesChanged()
		{
			if( mOnValuesChanged != null){
				mOnValuesChanged( mPreviousEventArgs );
			}
		}

		/// <summary>
		/// Walks a snapshot of each invocation list and removes only delegates whose Target is obj.
		/// </summary>
		public void RemoveEventHandlersForObject( object obj )
		{
			Delegate[] invocList = null;
			
			if( mOnStickDown != null ) {
				invocList = mOnStickDown.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnStickDown -= (ThumbStickEventHandler)(invocList[i]);
						}
					}
				}
			}
			
			if( mOnStickUp != null ) {
				invocList = mOnStickUp.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnStickUp -= (ThumbStickEventHandler)(invocList[i]);
						}
					}
				}
			}
			
			if( mOnStickDragged != null ) {
				invocList = mOnStickDragged.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnStickDragged -= (ThumbStickEventHandler)(invocList[i]);
						}
					}
				}
			}
			
			if( mOnValuesChanged != null ) {
				invocList = mOnValuesChanged.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnValuesChanged -= (ThumbStickEventHandler)(invocList[i]);
						}
					}
				}
			}
		}
		
		public void RemoveEventHandlers()
		{
			mOnStickDown = null;
			mOnStickUp = null;
			mOnStickDragged = null;
			mOnValuesChanged = null;
		}

		/// <summary>
		/// True while a touch id is recorded as holding the stick.
		/// </summary>
		public bool isDown
		{
			get{ return ( mPreviousEventArgs.mTouchId >= 0 ); } 
		}

		/// <summary>
		/// TouchArea sticks stay touchable while hidden, because they are hidden between touches
		/// and must still accept the press that shows them.
		/// </summary>
		internal bool isTouchable
		{
			get{ 
				if( mode == ThumbStickMode.Static ){
					return ( mAlpha == 1.0f && mUserInteractionEnabled == true );
					
				} else {
					return mUserInteractionEnabled;
				}
			} 
		}

		/// <summary>
		/// Example: hitAreaWidth 512 at scale 0.5 gives 256 px; the position comes from the stick's
		/// origin and hit-area margins.
		/// </summary>
		internal void UpdateHitArea()
		{
			if( Application.isPlaying == true && parent != null ){

				int spriteX, spriteY; 
				int width = Mathf.RoundToInt( mHitAreaWidth * parent.scale );
				int height = Mathf.RoundToInt( mHitAreaHeight * parent.scale );
				
				parent.GetSpritePosition( origin, 
				                          mHitAreaHorizontalMargin * parent.scale, 
				                         	mHitAreaVerticalMargin * parent.scale, 
				                          width, 
				                          height, 
				                          out spriteX, out spriteY );
				
				mHitAreaRect = new Rect( spriteX, spriteY, width, height );
			}
		}

	}
	
	[Serializable]
	public class Button : TouchControl
	{
		[SerializeField, HideInInspector]
		private string mIconAtlasSourceName;

		[SerializeField, HideInInspector]
		private string mHighlightIconAtlasSourceName;

		/// <summary>
		/// iconOffsetX moves the icon right and iconOffsetY moves it down, both scaled, as laid out
		/// by UpdateButtonSizeAndPosition.
		/// </summary>
		[SerializeField, HideInInspector]
		private int mIconOffsetX = 0;
		
		[SerializeField, HideInInspector]
		private int mIconOffsetY = 0;
		
		[SerializeField, HideInInspector]
		private int mIconWidth = 64;
		
		[SerializeField, HideInInspector]
		private Color mIconTint = Color.white;
		
		[SerializeField, HideInInspector]
		private int mIconHeight = 64;

		/// <summary>
		/// Off by default, unlike the background highlight.
		/// </summary>
		[SerializeField, HideInInspector]
		private bool mHighlightTintIcon = false;
		
		[SerializeField, HideInInspector]
		private Color mIconHighlightTint = Color.white;

		[SerializeField, HideInInspector]
		internal ButtonEventTarget[] eventTargets;

		/// <summary>
		/// Reusable args: touchId −1 when free and the capturing id while pressed.
		/// </summary>
		[NonSerialized, HideInInspector]
		internal ButtonEventArgs mPreviousEventArgs;
		
		[NonSerialized, HideInInspector]
		private int mIconAtlasSourceIndex = -1;

		[NonSerialized, HideInInspector]
		private int mHighlightIconAtlasSourceIndex = -1;

		[NonSerialized, HideInInspector]
		internal int iconSpriteIndex;

		[NonSerialized, HideInInspector]
		private ButtonEventHandler mOnButtonDown;

		[NonSerialized, HideInInspector]
		private ButtonEventHandler mOnButtonUpInside;

		[NonSerialized, HideInInspector]
		private ButtonEventHandler mOnButtonUpOutside;

		[NonSerialized, HideInInspector]
		private ButtonEventHandler mOnButtonDragged;

		public event ButtonEventHandler OnButtonDown
		{
			add
			{
				mOnButtonDown += value;
			}
			remove
			{
				mOnButtonDown -= value;
			}
		}

		public event ButtonEventHandler OnButtonUpInside
		{
			add
			{
				mOnButtonUpInside += value;
			}
			remove
			{
				mOnButtonUpInside -= value;
			}
		}

		public event ButtonEventHandler OnButtonUpOutside
		{
			add
			{
				mOnButtonUpOutside += value;
			}
			remove
			{
				mOnButtonUpOutside -= value;
			}
		}
		
		public event ButtonEventHandler OnButtonDragged
		{
			add
			{
				mOnButtonDragged += value;
			}
			remove
			{
				mOnButtonDragged -= value;
			}
		}
		
		internal string iconAtlasSourceName
		{
			get{ return mIconAtlasSourceName; } 
			set{ mIconAtlasSourceName = value; }
		}

		internal string highlightIconAtlasSourceName
		{
			get{ return mHighlightIconAtlasSourceName; } 
			set{ mHighlightIconAtlasSourceName = value; }
		}
		
		public int iconWidth
		{
			get{ return mIconWidth; } 
			set{ mIconWidth = value; 

				sizeOrPositionChanged = true;
			}
		}
		
		public Color iconTint
		{
			get{ return mIconTint; } 
			set{ mIconTint = value; 
				
				colorChanged = true;
			}
		}
		
		public int iconHeight
		{
			get{ return mIconHeight; } 
			set{ mIconHeight = value;

				sizeOrPositionChanged = true;
			}
		}
		
		public int iconOffsetX
		{
			get{ return mIconOffsetX; } 
			set{ mIconOffsetX = value; 

				sizeOrPositionChanged = true;
			}
		}
		
		public int iconOffsetY
		{
			get{ return mIconOffsetY; } 
			set{ mIconOffsetY = value; 

				sizeOrPositionChanged = true;
			}
		}

		public bool highlightTintIcon
		{
			get{ return mHighlightTintIcon; } 
			set{ mHighlightTintIcon = value; }
		}
		
		public Color iconHighlightTint
		{
			get{ return mIconHighlightTint; } 
			set{ mIconHighlightTint = value; 
				
				colorChanged = true;
			}
		}
		
		public int iconAtlasSourceIndex
		{
			get{ return mIconAtlasSourceIndex; }
			set{ mIconAtlasSourceIndex = value; 
				
				atlasSourceOrVisibilityChanged = true;
			}
		}

		public int highlightIconAtlasSourceIndex
		{
			get{ return mHighlightIconAtlasSourceIndex; } 
			set{ mHighlightIconAtlasSourceIndex = value; 
				
				atlasSourceOrVisibilityChanged = true;
			}
		}

		public ButtonEventArgs previousEventArgs
		{
			get{ return mPreviousEventArgs; } 
		}

		internal void ExecuteOnButtonDown()
		{
			if( mOnButtonDown != null ){
				mOnButtonDown( mPreviousEventArgs );
			}
		}
		
		internal void ExecuteOnButtonUpInside()
		{
			if( mOnButtonUpInside != null ){
				mOnButtonUpInside( mPreviousEventArgs );
			}
		}
		
		internal void ExecuteOnButtonUpOutside()
		{
			if( mOnButtonUpOutside != null ){
				mOnButtonUpOutside( mPreviousEventArgs );
			}
		}
		
		internal void ExecuteOnButtonDragged()
		{
			if( mOnButtonDragged != null ){
				mOnButtonDragged( mPreviousEventArgs );
			}
		}

		public void RemoveEventHandlersForObject( object obj )
		{
			Delegate[] invocList = null;
			
			if( mOnButtonDown != null ) {
				invocList = mOnButtonDown.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnButtonDown -= (ButtonEventHandler)(invocList[i]);
						}
					}
				}
			}
			
			if( mOnButtonUpInside != null ) {
				invocList = mOnButtonUpInside.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnButtonUpInside -= (ButtonEventHandler)(invocList[i]);
						}
					}
				}
			}
			
			if( mOnButtonUpOutside != null ) {
				invocList = mOnButtonUpOutside.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnButtonUpOutside -= (ButtonEventHandler)(invocList[i]);
						}
					}
				}
			}
			
			if( mOnButtonDragged != null ) {
				invocList = mOnButtonDragged.GetInvocationList();
				if( invocList != null && invocList.Length > 0 ) {
					for( int i=invocList.Length-1; i>=0; i-- ) {
						if( invocList[ i ].Target == obj ) {
							mOnButtonDragged -= (ButtonEventHandler)(invocList[i]);
						}
					}
				}
			}
		}
		
		public void RemoveEventHandlers()
		{
			mOnButtonDown = null;
			mOnButtonUpInside = null;
			mOnButtonUpOutside = null;
			mOnButtonDragged = null;
		}

		/// <summary>
		/// True while a touch id is recorded as holding the button.
		/// </summary>
		public bool isDown
		{
			get{ return ( mPreviousEventArgs.mTouchId >= 0 ); } 
		}
	}
	
	/// <summary>
	/// Mutable holder kept per touch id; touchControl becomes null on release, and the holder is
	/// reused if that id captures a control again.
	/// </summary>
	private class TouchControlRef
	{
		public TouchControl touchControl;
		
		public TouchControlRef( TouchControl ctrl )
		{
			touchControl = ctrl;
		}
	}
	
	/// <summary>
	/// Down flag for a global touch; cleared on release while the entry stays in the map.
	/// </summary>
	private class TouchState
	{
		public bool down = false;
		
		public TouchState( bool d )
		{
			down = d;
		}
	}
	#endregion

}
