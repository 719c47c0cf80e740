/*
 * Draws an animated texture on a quad built at runtime. The quad is sized so that one texture
 * pixel covers one screen pixel at the object's depth, or is scaled against a reference width.
 * Playback starts through PlayAnimation, the preview image or the aligment setter, and each goes
 * through InternalPlayAnim. That method resets the counters, measures world units per pixel with
 * SetCamera, rebuilds the mesh and assigns the first frame. FixedUpdate then advances frames at
 * the animation's fps, counts loops, fires the two callbacks and starts the next queued animation.
 * currentAnimation is the state that the setters, the mesh builder and the tick all read.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

namespace ElroBex.Sprite {
	[SerializeField]
	public enum SpriteAligment {

		TOP_LEFT,
		TOP_CENTER,
		TOP_RIGHT,
		
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		
		BOTTON_LEFT,
		BOTTON_CENTER,
		BOTTON_RIGHT
	}

	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	public class Sprite : MonoBehaviour
	{
		/// <summary>
		/// Called once when an animation with a positive loop count finishes its last pass, before
		/// the next queued animation starts.
		/// </summary>
		public delegate void OnAnimationComplete(SpriteAnimation animation);
		public OnAnimationComplete onAnimationComplete;
		
		/// <summary>
		/// Called on every frame advance, including the wrap to frame 0 and the tick that completes
		/// the animation, before the texture changes.
		/// </summary>
		public delegate void OnNextFrame(SpriteAnimation animation);
		public OnNextFrame onNextFrame;

		[SerializeField]
		private bool _pixelPerfect = true;
		/// <summary>
		/// Setting true copies the game view width into workingWidth every time, so scale is 1 if
		/// pixel-perfect is later turned off at that screen size; the mesh can be rebuilt twice in
		/// one set.
		/// </summary>
		public bool pixelPerfect {
			get {
				return _pixelPerfect;
			} set {
				bool oldVal = _pixelPerfect;
				_pixelPerfect = value;
				if(value != oldVal) {
					UpdatePlaneMesh();
				}
				if(value) {
					Vector2 size = GetMainGameViewSize();
					workingWidth = (int)size.x;
				}
			}
		}

		[SerializeField]
		private int _workingWidth = 1024;
		/// <summary>
		/// Reference screen width for non-pixel-perfect scaling: with workingWidth 1024 and a
		/// 2048-wide view, scale is 2 and the quad doubles.
		/// </summary>
		public int workingWidth {
			set {
				_workingWidth = value;
				UpdatePlaneMesh();
			} get {
				return _workingWidth;
			}
		}

		[SerializeField]
		private Vector2 _pixelOffSet = Vector2.zero;
		/// <summary>
		/// Offset in screen pixels, converted with the same per-pixel factor and scale as the quad;
		/// (10, 0) at 0.01 units per pixel and scale 2 moves it 0.2 units right.
		/// </summary>
		public Vector2 pixelOffSet {
			set {
				_pixelOffSet = value;
				UpdatePlaneMesh();
			} get {
				return _pixelOffSet;
			}
		}

		[SerializeField]
		private SpriteAligment _aligment = SpriteAligment.MIDDLE_CENTER;
		/// <summary>
		/// Changing it restarts the current animation from frame 0 with loop count and timer reset,
		/// because InternalPlayAnim is the path that rebuilds the mesh.
		/// </summary>
		public SpriteAligment aligment {
			get {
				return _aligment;
			} set {
				_aligment = value;
				if(currentAnimation != null) {
					InternalPlayAnim(currentAnimation);
				}
			}
		}

		public Camera renderCamera;
		/// <summary>
		/// World length of one screen pixel at the sprite's depth, set by SetCamera; mesh size and
		/// offset are multiplied by it.
		/// </summary>
		private float worldUnitsPerScreenPixel;
		/// <summary>
		/// Completed passes of the current animation, compared with its loop value and reset by
		/// InternalPlayAnim.
		/// </summary>
		private int loopCount = 0;
		private bool _isPlaying = false;

		private List<SpriteAnimation> _animationsToPlay;
		public bool isPlaying {
			get {
				return _isPlaying;
			}
		}

		/// <summary>
		/// Animations waiting to start when the current one completes; InternalPlayAnim plays and
		/// removes the first entry.
		/// </summary>
		private List<SpriteAnimation> animationsToPlay {
			get {
				if(_animationsToPlay == null) {
					_animationsToPlay = new List<SpriteAnimation>();
				}
				return _animationsToPlay;
			}
		}

		[SerializeField]
		private Texture2D _previewImage;
		public Texture2D previewImage
		{
			get
			{
				return _previewImage;
			}
			set
			{
				Texture2D oldVal = _previewImage;
				// Only a different non-null texture starts playback, as a one-frame animation with
				// fps 0, whose frame delay 1/0 is float infinity, so FixedUpdate never advances
				// it.
				if(value != oldVal && value != null) {
					currentAnimation = new SpriteAnimation();
					currentAnimation.frames.Add(value);
					currentAnimation.fps = 0;
					currentAnimation.name = "reload_preview_image";
					InternalPlayAnim(currentAnimation);
				}
				_previewImage = value;
			}
		}

		[SerializeField]
		private List<SpriteAnimation> _animations;
		public List<SpriteAnimation> spriteAnimations {
			get {
				if(_animations == null) {
					_animations = new List<SpriteAnimation>();
				}
				return _animations;
			}
		}
		
		private SpriteAnimation currentAnimation;
		
		private int _currentFrame;
		public int currentFrame {
			get {
				return _currentFrame;
			} set {
				// Out-of-range values are clamped: with 5 frames, 7 becomes 4 and -2 becomes 0.
				// Nothing happens without an animation or frames, and the frame timer keeps
				// running.
				if(currentAnimation != null && currentAnimation.frames.Count > 0) {
					int newFrame = value;
					if(newFrame < 0) {
						newFrame = 0;
					}
					if(newFrame >= currentAnimation.frames.Count) {
						newFrame = currentAnimation.frames.Count - 1;
					}
					_currentFrame = newFrame;
					UpdateTexture();
				}
			}
		}
		
		private float elapsedTime;
		void Start () {
			if(Application.isPlaying) {
				// Each flagged animation goes through PlayAnimation, which clears the queue and
				// restarts playback, so each later call replaces the earlier one.
				if(spriteAnimations != null && spriteAnimations.Count > 0) {
					for(int i=0; i<spriteAnimations.Count; i++) {
						if(spriteAnimations[i].initWithThis) {
							PlayAnimation(spriteAnimations[i].name);
						}
					}
				}
			}
		}
		
		private void SetCamera( Camera camera ) {
			// The plane faces the camera's forward axis, so the distance is the sprite's depth in
			// front of the camera. Two screen points one pixel apart vertically at that depth give
			// world units per pixel, for example 10 / 1000 = 0.01 for an orthographic size 5 on a
			// 1000-pixel-high screen.
			Plane plane = new Plane(camera.transform.forward, camera.transform.position);
			float distance = plane.GetDistanceToPoint( transform.position );
			
			worldUnitsPerScreenPixel = Vector3.Distance(camera.ScreenToWorldPoint(new Vector3(0, 1, distance)), camera.ScreenToWorldPoint(new Vector3(0, 0, distance)));
		}
		
		void UpdateTexture() {
			// Writes to the shared material, so every renderer using that material shows the same
			// frame.
			renderer.sharedMaterial.mainTexture = currentAnimation.frames[_currentFrame];
		}

		/// <summary>
		/// Keeps elapsedTime, so Resume continues the current frame's remaining delay.
		/// </summary>
		public void Pause() {
			_isPlaying = false;
		}

		public void Resume() {
			_isPlaying = true;
		}
		
		void FixedUpdate ()
		{
			if(currentAnimation != null) {
				if(_isPlaying) {
					bool animationComplete = false;
					// Frames advance at most once per fixed step. With fps 10 and a 0.02 step, a
					// frame changes every fifth step, and subtracting the delay keeps the
					// remainder.
					float delay = 1f / currentAnimation.fps;
					elapsedTime += Time.fixedDeltaTime;
					if(elapsedTime >= delay)
					{
						elapsedTime -= delay;
						int currentFrameBeforeInc = _currentFrame;
						_currentFrame++;
						if(_currentFrame >= currentAnimation.frames.Count)
						{
							// A positive loop counts passes, so with loop 3 the third wrap
							// completes the animation. Zero or negative loops forever and never
							// completes.
							if(currentAnimation.loop > 0) {
								if(++loopCount >= currentAnimation.loop) {
									animationComplete = true;
								} else {
									_currentFrame = 0;
								}
							} else {
								_currentFrame = 0;
							}
						}
						
						if(onNextFrame != null) {
							onNextFrame(currentAnimation);
						}
						// On completion the texture is not changed, so the last frame stays on
						// screen.
						if(!animationComplete)
						{
							// A one-frame animation wraps from 0 back to 0, so the texture is not
							// reassigned.
							if(currentFrameBeforeInc != _currentFrame) {
								UpdateTexture();
							}
						}
						else
						{
							if(onAnimationComplete != null) {
								onAnimationComplete(currentAnimation);
							}
							// Queued animations start only here, after the callback, so a queue
							// behind an endlessly looping animation waits.
							if(animationsToPlay.Count > 0) {
								InternalPlayAnim(animationsToPlay[0]);
							} else if(_currentFrame >= currentAnimation.frames.Count) {
								// Unless onAnimationComplete started another animation, clearing the
								// current animation stops FixedUpdate and makes the aligment setter do nothing.
								currentAnimation = null;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the queue even when no name matches. In that case the current animation keeps
		/// playing and false is returned. On a match, the first animation with that name starts.
		/// </summary>
		public bool PlayAnimation(string animationName) {
			_animationsToPlay = new List<SpriteAnimation>();
			for(int i=0; i<spriteAnimations.Count; i++) {
				if(spriteAnimations[i].name == animationName)
				{
					animationsToPlay.Add(spriteAnimations[i]);
					InternalPlayAnim(_animationsToPlay[0]);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Appends the first name match without starting it; it plays after the current animation
		/// completes.
		/// </summary>
		public bool PlayAnimationQueue(string animationName) {
			for(int i=0; i<spriteAnimations.Count; i++) {
				if(spriteAnimations[i].name == animationName)
				{
					animationsToPlay.Add(spriteAnimations[i]);
					return true;
				}
			}
			return false;
		}

		public SpriteAnimation GetCurrentAnimation() {
			return currentAnimation;
		}
		
		private void InternalPlayAnim (SpriteAnimation anim)
		{
			// Removed first so a started queued animation is not replayed from the queue.
			// SetCamera must precede CreatePoly because the mesh size uses
			// worldUnitsPerScreenPixel.
			animationsToPlay.Remove(anim);
			loopCount = 0;
			currentAnimation = anim;
			_currentFrame = 0;
			elapsedTime = 0;
			if(renderCamera == null) {
				renderCamera = Camera.mainCamera;
			}
			SetCamera(renderCamera);
			CreatePoly();
			UpdateTexture();
			_isPlaying = true;
		}
	 
		private void CreatePoly()
		{
			if(gameObject.GetComponent<MeshFilter>() == null) {
				gameObject.AddComponent<MeshFilter>();
			}
			if(gameObject.GetComponent<MeshRenderer>() == null) {
				gameObject.AddComponent<MeshRenderer>();
			}
			// Colour is reset on the shared material each time an animation starts.
			renderer.sharedMaterial.color = new Color(0.5f,0.5f,0.5f, 1);
			// UpdatePlaneMesh already assigns its mesh to the filter; a null result here clears
			// the filter's mesh.
			GetComponent<MeshFilter>().mesh = UpdatePlaneMesh();
		}

		private Mesh UpdatePlaneMesh()
		{
			// With nothing playing, a preview image becomes a one-frame animation.
			// InternalPlayAnim re-enters this method through CreatePoly, and the outer call then
			// builds the mesh again.
			if(currentAnimation == null && previewImage != null) {
				currentAnimation = new SpriteAnimation();
				currentAnimation.frames.Add(previewImage);
				currentAnimation.fps = 0;
				currentAnimation.name = "reload_preview_image";
				InternalPlayAnim(currentAnimation);
			}
			if(currentAnimation == null) {
				return null;
			}
			// A null frame returns without touching the filter, except through CreatePoly, which
			// assigns that null.
			if (currentAnimation.frames[_currentFrame] == null) {
				return null;
			}
			// A 64x32 texture at 0.01 units per pixel gives a 0.64 by 0.32 quad before scaling.
			float sizeX = currentAnimation.frames[_currentFrame].width * worldUnitsPerScreenPixel;
			float sizeY = currentAnimation.frames[_currentFrame].height * worldUnitsPerScreenPixel;
			
			Mesh mesh = new Mesh();
			
			//Middle Align
			float half = 0.5f;
			float full = 1f;
			float none = 0f;

			//Change when non pixel perfect
			float scale = 1f;
			// When not pixel-perfect, size and offset scale with the game view width against
			// workingWidth.
			if(!pixelPerfect) {
				Vector2 screenSize = GetMainGameViewSize();
				scale = screenSize.x / _workingWidth;
			}
			Vector2 worldOffset = new Vector2(pixelOffSet.x * worldUnitsPerScreenPixel * scale, pixelOffSet.y * worldUnitsPerScreenPixel * scale);
			
			
			// Every branch orders vertices top-right, bottom-right, top-left, bottom-left to match
			// the uv and triangle arrays below; centred, a 0.64-wide quad spans x from -0.32 to
			// 0.32.
			Vector3[] vertices = new Vector3[4];
			// half, full and none are fractions of the size (0.5, 1, 0) on each side of the
			// origin; MIDDLE_LEFT puts 1 width to +x and 0 to -x.
			if(aligment == SpriteAligment.MIDDLE_CENTER) {
				vertices[0] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.MIDDLE_LEFT) {
				vertices[0] = new Vector3(worldOffset.x + full * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + full * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + none* -1 * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + none * -1 * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.MIDDLE_RIGHT) {
				vertices[0] = new Vector3(worldOffset.x + none * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + none * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + full * -1 * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + full * -1 * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.BOTTON_CENTER) {
				// Bottom alignments put the bottom edge on the origin, so y runs from 0 up to
				// sizeY.
				vertices[0] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + full * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + none * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + full * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + none * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.BOTTON_LEFT) {
				vertices[0] = new Vector3(worldOffset.x + full * sizeX * scale, worldOffset.y + full * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + full * sizeX * scale, worldOffset.y + none * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + none* -1 * sizeX * scale, worldOffset.y + full * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + none * -1 * sizeX * scale, worldOffset.y + none * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.BOTTON_RIGHT) {
				vertices[0] = new Vector3(worldOffset.x + none * sizeX * scale, worldOffset.y + full * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + none * sizeX * scale, worldOffset.y + none * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + full * -1 * sizeX * scale, worldOffset.y + full * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + full * -1 * sizeX * scale, worldOffset.y + none * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.TOP_CENTER) {
				// Top alignments put the top edge on the origin, so y runs from 0 down to -sizeY.
				vertices[0] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + none * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + full * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + none * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + full * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.TOP_LEFT) {
				vertices[0] = new Vector3(worldOffset.x + full * sizeX * scale, worldOffset.y + none * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + full * sizeX * scale, worldOffset.y + full * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + none* -1 * sizeX * scale, worldOffset.y + none * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + none * -1 * sizeX * scale, worldOffset.y + full * -1 * sizeY * scale, 0);
			} else if(aligment == SpriteAligment.TOP_RIGHT) {
				vertices[0] = new Vector3(worldOffset.x + none * sizeX * scale, worldOffset.y + none * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + none * sizeX * scale, worldOffset.y + full * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + full * -1 * sizeX * scale, worldOffset.y + none * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + full * -1 * sizeX * scale, worldOffset.y + full * -1 * sizeY * scale, 0);
			} else {
				// Any value outside the nine named alignments is drawn centred.
				vertices[0] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[1] = new Vector3(worldOffset.x + half * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
				vertices[2] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + half * sizeY * scale, 0);
				vertices[3] = new Vector3(worldOffset.x + half * -1 * sizeX * scale, worldOffset.y + half * -1 * sizeY * scale, 0);
			}
			
			Vector2[] uv = new Vector2[4];
			uv[0] = new Vector2(1, 1);
			uv[1] = new Vector2(1, 0);
			uv[2] = new Vector2(0, 1);
			uv[3] = new Vector2(0, 0);
			
			// Triangles (0,1,2) and (2,1,3) wind clockwise seen looking along +z, the side Unity
			// renders as front.
			int[] tri = new int[6];
			tri[0] = 0;
			tri[1] = 1;
			tri[2] = 2;
			tri[3] = 2;
			tri[4] = 1;
			tri[5] = 3;
			
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = tri;
			// Assigned here too, so setters that call this directly update the shown quad.
			GetComponent<MeshFilter>().mesh = mesh;
			
			return mesh;
		}
		
		/// <summary>
		/// Reads the editor game view size through reflection on a non-public UnityEditor method;
		/// a built player, which has no UnityEditor assembly, reads the screen size.
		/// </summary>
		public static Vector2 GetMainGameViewSize() {
			System.Type gameViewType = System.Type.GetType("UnityEditor.GameView,UnityEditor");
			if(gameViewType == null) {
				return new Vector2(Screen.width, Screen.height);
			}
			System.Reflection.MethodInfo getSizeOfMainGameView = gameViewType.GetMethod("GetSizeOfMainGameView", 
			                                                                            BindingFlags.NonPublic | 
			                                                                            BindingFlags.Static);
			return (Vector2)getSizeOfMainGameView.Invoke(null,null);
		}
	}
}
