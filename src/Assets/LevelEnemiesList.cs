/*
 * Serializable wrapper holding one array of Transforms for Unity's serializer.
 */
using UnityEngine;

[System.Serializable]
public class LevelEnemiesList {
	public Transform[] LevelEnemies;
}
