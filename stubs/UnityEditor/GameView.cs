// A plain stand-in for the Unity editor's game view, which Sprite.GetMainGameViewSize() reaches by
// reflection only: the game view is the screen.
using UnityEngine;

namespace UnityEditor {
	class GameView {
		static Vector2 GetSizeOfMainGameView() {
			return new Vector2(Screen.width, Screen.height);
		}
	}
}
