// Does the engine's part for the scripts in src/: builds the objects, sends Start, then runs the
// fixed steps, printing what the sprite shows.
using System;
using UnityEngine;
using ElroBex.Sprite;

class Program {
	static void Main() {
		GameObject cameraObject = new GameObject();
		cameraObject.transform.position = new Vector3(0, 0, -10);
		Camera.mainCamera = cameraObject.AddComponent<Camera>();
		Camera.mainCamera.pixelWidth = 1024;
		Camera.mainCamera.pixelHeight = 768;
		// With isPlaying true, Start plays the animation marked initWithThis; with it false, Start
		// leaves the sprite idle.
		Application.isPlaying = true;

		GameObject spriteObject = new GameObject();
		Sprite sprite = spriteObject.AddComponent<Sprite>();
		sprite.renderer.sharedMaterial = new Material();
		sprite.spriteAnimations.Add(NewAnimation("walk", 10, 2, 3, 64, 32));
		sprite.spriteAnimations.Add(NewAnimation("jump", 5, 1, 2, 32, 64));
		sprite.spriteAnimations[0].initWithThis = true;
		sprite.onNextFrame = delegate(SpriteAnimation animation) {
			Mesh quad = spriteObject.GetComponent<MeshFilter>().mesh;
			string corners = "";
			foreach(Vector3 corner in quad.vertices) {
				corners += string.Format(" ({0:0.00}, {1:0.00})", corner.x, corner.y);
			}
			Console.WriteLine("{0} frame {1}, quad{2}", animation.name, sprite.currentFrame, corners);
		};
		sprite.onAnimationComplete = delegate(SpriteAnimation animation) {
			Console.WriteLine("{0} complete", animation.name);
		};

		GameObject textObject = new GameObject();
		SpriteText spriteText = textObject.AddComponent<SpriteText>();
		spriteText.text = "Hello, sprite";
		spriteText.size = 24;

		spriteObject.SendMessage("Start");
		textObject.SendMessage("Start");
		// Queued behind walk: walk's two loops of three frames at 10 fps take 0.6 seconds, jump's
		// two frames at 5 fps take 0.4, and the 60 steps below give 1.2 seconds at the default
		// fixed step of 0.02.
		sprite.PlayAnimationQueue("jump");
		for(int step = 0; step < 60; step++) {
			spriteObject.SendMessage("FixedUpdate");
			textObject.SendMessage("FixedUpdate");
		}
		Console.WriteLine("text: {0}", textObject.GetComponent<TextMesh>().text);
	}

	static SpriteAnimation NewAnimation(string name, int fps, int loop, int frameCount, int width, int height) {
		SpriteAnimation animation = new SpriteAnimation();
		animation.name = name;
		animation.fps = fps;
		animation.loop = loop;
		for(int i = 0; i < frameCount; i++) {
			// These are blank frames of the given pixel size, and that size is what sets the quad.
			animation.frames.Add(new Texture2D(width, height));
		}
		return animation;
	}
}
