/*
 * Sorts audio clips into regular, music, ambient and voiceover kinds, or None.
 */
using UnityEngine;

public enum AudioClipType {
	Regular,
	Music,
	Ambient,
	Voiceover,
	None
}
