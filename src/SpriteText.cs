/*
 * Forwards font, text, size and anchoring to the TextMesh on the same object, fetching that
 * component anew on every access.
 */
using UnityEngine;

namespace ElroBex.Sprite {
	[RequireComponent (typeof(TextMesh))]
	[RequireComponent(typeof(MeshRenderer))]
	public class SpriteText : MonoBehaviour
	{
		public TextAnchor anchor {
			get {
				return textMesh.anchor;
			} set {
				textMesh.anchor = value;
			}
		}
		
		public TextAlignment alignment {
			get {
				return textMesh.alignment;
			} set {
				textMesh.alignment = value;
			}
		}
		
		private TextMesh textMesh {
			get {
				return gameObject.GetComponent<TextMesh>();
			}
		}
		
		public Font font {
			get {
				return textMesh.font;
			} set {
				textMesh.font = value;
			}
		}
		
		public string text {
			get {
				return textMesh.text;
			} set {
				textMesh.text = value;
			}
		}
		
		public int size {
			get {
				return textMesh.fontSize;
			} set {
				// Each size write also fixes characterSize at 0.15, so later scaling comes from
				// fontSize.
				textMesh.characterSize = 0.15f;
				textMesh.fontSize = value;
			}
		}
	}
}
