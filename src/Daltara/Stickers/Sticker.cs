/*
 * Sticker asset holding texture frames with a playback rate, repeat count, position index and
 * sequence flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Daltara.Stickers {

	public class Sticker : ScriptableObject {
		public string Name;
		public int Repetitions;
		public int Fps = 15;
		public int Index;
		public bool Sequence = false;
		public List<Texture2D> Frames;

		/// <summary>
		/// Takes every setting from the given sticker except the index, which comes from i; Frames
		/// is assigned by reference, so both stickers share one list.
		/// </summary>
		public void CopyFrom(Sticker sticker, int i) {
			this.name = sticker.Name;
			this.Name = sticker.Name;
			this.Fps = sticker.Fps;
			this.Repetitions = sticker.Repetitions;
			this.Index = i;
			this.Sequence = sticker.Sequence;
			this.Frames = sticker.Frames;
		}
	}
}
