using UnityEngine;

//marks an object whose spell effect sentences are not logged
[System.Serializable]
public class scriptDontLog : MonoBehaviour {
}
