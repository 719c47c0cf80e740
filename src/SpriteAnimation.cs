/*
 * Serializable description of one animation: name for lookup, playback rate, pass count, start
 * flag, and a frame list created on first read so it is never null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ElroBex.Sprite {
	[Serializable]
	public class SpriteAnimation 
	{
		[SerializeField]
		public string name;

		[SerializeField]
		public int fps;

		[SerializeField]
		public int loop;

		[SerializeField]
		public bool initWithThis;

		[SerializeField]
		private List<Texture2D> _frames;
		public List<Texture2D> frames {
			get {
				if(_frames == null) {
					_frames = new List<Texture2D>();
				}
				return _frames;
			} set {
				_frames = value;
			}
		}
	}
}
