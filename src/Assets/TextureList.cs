/*
 * Serializable wrapper holding one array of Texture2D assets for Unity's serializer.
 */
using UnityEngine;

[System.Serializable]
public class TextureList {
	public Texture2D[] textures;
}
