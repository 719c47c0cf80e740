using System;
using System.Collections.Generic;
using UnityEngine;
using ElroBex.Sprite;
using Xunit;

// The stand-in's statics are shared, so every test stays in this one class, one collection.
public class SpriteTests {
	// A camera at z -10 and a sprite at z 5: 15 units deep, where one of 768 screen pixels is this.
	static readonly float unit = 2 * 15 * (float)Math.Tan(Math.PI / 6) / 768;

	/// <summary>
	/// xUnit builds a new instance for each test, so this runs before every test and puts back the
	/// camera, play mode and step length that an earlier test may have changed.
	/// </summary>
	public SpriteTests() {
		GameObject cameraObject = new GameObject();
		cameraObject.transform.position = new Vector3(0, 0, -10);
		Camera.mainCamera = cameraObject.AddComponent<Camera>();
		// The tests leave out the editor stand-in, so the sprite reads the screen (the camera's size), as in a built player.
		Camera.mainCamera.pixelWidth = 1024;
		Camera.mainCamera.pixelHeight = 768;
		Application.isPlaying = true;
		// Four frames a second take two fixed steps a frame, with no rounding.
		Time.fixedDeltaTime = 0.125f;
	}

	/// <summary>
	/// At z 5 the sprite sits 15 units in front of the camera, the depth that unit assumes; walk
	/// has three frames and two loops, jump has two frames and one loop, all at 4 fps with 64 by 32
	/// pixel frames.
	/// </summary>
	static Sprite NewSprite() {
		GameObject spriteObject = new GameObject();
		spriteObject.transform.position = new Vector3(0, 0, 5);
		Sprite sprite = spriteObject.AddComponent<Sprite>();
		sprite.renderer.sharedMaterial = new Material();
		sprite.spriteAnimations.Add(NewAnimation("walk", 3, 2));
		sprite.spriteAnimations.Add(NewAnimation("jump", 2, 1));
		return sprite;
	}

	static SpriteAnimation NewAnimation(string name, int frameCount, int loop) {
		SpriteAnimation animation = new SpriteAnimation();
		animation.name = name;
		animation.fps = 4;
		animation.loop = loop;
		for(int i = 0; i < frameCount; i++) {
			animation.frames.Add(new Texture2D(64, 32));
		}
		return animation;
	}

	static void Step(Sprite sprite, int steps) {
		for(int i = 0; i < steps; i++) {
			sprite.gameObject.SendMessage("FixedUpdate");
		}
	}

	static Texture Shown(Sprite sprite) {
		return sprite.renderer.sharedMaterial.mainTexture;
	}

	// Corners in screen pixels: 0 is +x+y, 1 is +x-y, 2 is -x+y, 3 is -x-y.
	static void AssertQuad(Sprite sprite, double left, double right, double bottom, double top) {
		Vector3[] vertices = sprite.GetComponent<MeshFilter>().mesh.vertices;
		// Holds the x and y of each vertex in vertex order; for MIDDLE_CENTER, vertex 0 is at (32,
		// 16) pixels, about (0.722, 0.361) world units, and is checked to three decimals.
		double[] expected = { right, top, right, bottom, left, top, left, bottom };
		for(int i = 0; i < 4; i++) {
			Assert.Equal(expected[2 * i] * unit, vertices[i].x, 3);
			Assert.Equal(expected[2 * i + 1] * unit, vertices[i].y, 3);
		}
	}

	[Fact]
	public void PlayAdvancesFramesAndCompletesAfterItsLoops() {
		Sprite sprite = NewSprite();
		SpriteAnimation walk = sprite.spriteAnimations[0];
		List<string> completed = new List<string>();
		int nextFrames = 0;
		sprite.onNextFrame = delegate(SpriteAnimation animation) { nextFrames++; };
		sprite.onAnimationComplete = delegate(SpriteAnimation animation) { completed.Add(animation.name); };
		Assert.False(sprite.PlayAnimation("run"));
		Assert.True(sprite.PlayAnimation("walk"));
		Assert.Equal(0, sprite.currentFrame);
		Assert.Same(walk.frames[0], Shown(sprite));
		// At 4 fps a frame lasts 0.25 seconds, which is two steps of 0.125, so one step leaves
		// frame 0 and the second moves to frame 1.
		Step(sprite, 1);
		Assert.Equal(0, sprite.currentFrame);
		Step(sprite, 1);
		Assert.Equal(1, sprite.currentFrame);
		Assert.Same(walk.frames[1], Shown(sprite));
		// Three frames twice over: six advances, twelve steps.
		Step(sprite, 9);
		Assert.Empty(completed);
		Assert.Same(walk, sprite.GetCurrentAnimation());
		Step(sprite, 1);
		Assert.Equal(new[] { "walk" }, completed);
		Assert.Equal(6, nextFrames);
		Assert.Null(sprite.GetCurrentAnimation());

		// With loop 0 the animation does not complete: twenty advances later it is still current
		// and no new completion is reported.
		walk.loop = 0;
		sprite.PlayAnimation("walk");
		Step(sprite, 40);
		Assert.Single(completed);
		Assert.Same(walk, sprite.GetCurrentAnimation());
	}

	[Fact]
	public void QueuedAnimationFollowsUntilPlayDropsTheQueue() {
		Sprite sprite = NewSprite();
		sprite.spriteAnimations[0].loop = 1;
		sprite.PlayAnimation("walk");
		Assert.False(sprite.PlayAnimationQueue("run"));
		Assert.True(sprite.PlayAnimationQueue("jump"));
		// With one loop, walk ends after three advances, which is six steps, and the queued jump
		// takes over from its first frame.
		Step(sprite, 6);
		Assert.Same(sprite.spriteAnimations[1], sprite.GetCurrentAnimation());
		Assert.Equal(0, sprite.currentFrame);

		sprite.PlayAnimationQueue("jump");
		// Playing after queuing drops the queue, so nothing follows walk when it ends.
		sprite.PlayAnimation("walk");
		Step(sprite, 6);
		Assert.Null(sprite.GetCurrentAnimation());

		// An animation started on completion plays on.
		sprite.onAnimationComplete = delegate(SpriteAnimation animation) { sprite.PlayAnimation("jump"); };
		sprite.PlayAnimation("walk");
		Step(sprite, 6);
		Assert.Same(sprite.spriteAnimations[1], sprite.GetCurrentAnimation());
	}

	[Fact]
	public void PauseHoldsTheFrameUntilResume() {
		Sprite sprite = NewSprite();
		sprite.PlayAnimation("walk");
		Assert.True(sprite.isPlaying);
		sprite.Pause();
		Assert.False(sprite.isPlaying);
		// Paused steps add no time: frame 0 holds, and after Resume two steps are still needed to
		// reach frame 1.
		Step(sprite, 4);
		Assert.Equal(0, sprite.currentFrame);
		sprite.Resume();
		Assert.True(sprite.isPlaying);
		Step(sprite, 2);
		Assert.Equal(1, sprite.currentFrame);
	}

	[Fact]
	public void StartPlaysTheMarkedAnimationInPlayModeOnly() {
		Sprite sprite = NewSprite();
		sprite.spriteAnimations[1].initWithThis = true;
		// Outside play mode, Start leaves the marked animation unplayed; the same Start in play
		// mode plays it.
		Application.isPlaying = false;
		sprite.gameObject.SendMessage("Start");
		Assert.Null(sprite.GetCurrentAnimation());
		Application.isPlaying = true;
		sprite.gameObject.SendMessage("Start");
		Assert.Same(sprite.spriteAnimations[1], sprite.GetCurrentAnimation());
	}

	[Theory]
	[InlineData(SpriteAligment.TOP_LEFT, 0, 64, -32, 0)]
	[InlineData(SpriteAligment.TOP_CENTER, -32, 32, -32, 0)]
	[InlineData(SpriteAligment.TOP_RIGHT, -64, 0, -32, 0)]
	[InlineData(SpriteAligment.MIDDLE_LEFT, 0, 64, -16, 16)]
	[InlineData(SpriteAligment.MIDDLE_CENTER, -32, 32, -16, 16)]
	[InlineData(SpriteAligment.MIDDLE_RIGHT, -64, 0, -16, 16)]
	[InlineData(SpriteAligment.BOTTON_LEFT, 0, 64, 0, 32)]
	[InlineData(SpriteAligment.BOTTON_CENTER, -32, 32, 0, 32)]
	[InlineData(SpriteAligment.BOTTON_RIGHT, -64, 0, 0, 32)]
	public void AlignmentPlacesTheQuadOfTheFramePixels(SpriteAligment aligment, double left, double right, double bottom, double top) {
		// Moving to frame 1 first lets currentFrame 0 show the restart. Each row puts the named
		// corner or edge midpoint of the 64 by 32 frame at the sprite's position, so TOP_LEFT
		// spans x 0 to 64 and y -32 to 0.
		Sprite sprite = NewSprite();
		sprite.PlayAnimation("walk");
		Step(sprite, 2);
		// A new alignment restarts the animation, so the quad is rebuilt.
		sprite.aligment = aligment;
		Assert.Equal(0, sprite.currentFrame);
		AssertQuad(sprite, left, right, bottom, top);
	}

	[Fact]
	public void PixelOffsetMovesAndWorkingWidthScalesTheQuad() {
		Sprite sprite = NewSprite();
		sprite.pixelOffSet = new Vector2(10, -20);
		sprite.PlayAnimation("walk");
		// Centered, the 64 by 32 quad spans -32 to 32 and -16 to 16; the offset (10, -20) moves it
		// to -22 to 42 and -36 to -4.
		AssertQuad(sprite, -22, 42, -36, -4);
		// The game view is 1024 pixels wide: a working width of 512 doubles quad and offset.
		sprite.pixelPerfect = false;
		sprite.workingWidth = 512;
		AssertQuad(sprite, -44, 84, -72, -8);
		sprite.PlayAnimation("walk");
		AssertQuad(sprite, -44, 84, -72, -8);
	}

	[Fact]
	public void NewPixelOffsetMovesTheQuadWhilePlaying() {
		Sprite sprite = NewSprite();
		sprite.PlayAnimation("walk");
		sprite.pixelOffSet = new Vector2(100, 0);
		// Centered at -32 to 32, shifted by 100, the quad spans 68 to 132 without a new
		// PlayAnimation.
		AssertQuad(sprite, 68, 132, -16, 16);
	}

	[Fact]
	public void PreviewImageIsAOneFrameAnimationThatNeverAdvances() {
		Sprite sprite = NewSprite();
		Texture2D image = new Texture2D(16, 8);
		// The 16 by 8 image becomes the only frame of the current animation, so the quad spans -8
		// to 8 and -4 to 4.
		sprite.previewImage = image;
		SpriteAnimation preview = sprite.GetCurrentAnimation();
		Assert.Equal(new[] { image }, preview.frames);
		Assert.Same(image, Shown(sprite));
		AssertQuad(sprite, -8, 8, -4, 4);
		Step(sprite, 40);
		Assert.Equal(0, sprite.currentFrame);
		sprite.previewImage = null;
		Assert.Same(preview, sprite.GetCurrentAnimation());
	}

	[Fact]
	public void CurrentFrameClampsToTheFrames() {
		Sprite sprite = NewSprite();
		SpriteAnimation walk = sprite.spriteAnimations[0];
		sprite.PlayAnimation("walk");
		sprite.currentFrame = 1;
		Assert.Same(walk.frames[1], Shown(sprite));
		// With three frames, 9 clamps to the last index, 2, and -1 clamps to 0; the shown texture
		// follows the clamped frame.
		sprite.currentFrame = 9;
		Assert.Equal(2, sprite.currentFrame);
		Assert.Same(walk.frames[2], Shown(sprite));
		sprite.currentFrame = -1;
		Assert.Equal(0, sprite.currentFrame);
		Assert.Same(walk.frames[0], Shown(sprite));
	}

	[Fact]
	public void SpriteTextSetsTheTextMesh() {
		GameObject textObject = new GameObject();
		SpriteText spriteText = textObject.AddComponent<SpriteText>();
		TextMesh textMesh = textObject.GetComponent<TextMesh>();
		Font font = new Font();
		// characterSize starts at 1, so the 0.15 asserted below shows that setting size to 30
		// wrote it.
		textMesh.characterSize = 1;
		spriteText.text = "Hello";
		spriteText.font = font;
		spriteText.anchor = TextAnchor.LowerRight;
		spriteText.alignment = TextAlignment.Right;
		spriteText.size = 30;
		Assert.Equal("Hello", textMesh.text);
		Assert.Same(font, textMesh.font);
		Assert.Equal(TextAnchor.LowerRight, textMesh.anchor);
		Assert.Equal(TextAlignment.Right, textMesh.alignment);
		Assert.Equal(30, textMesh.fontSize);
		Assert.Equal(0.15f, textMesh.characterSize);
	}
}
