/*
 * Unity component whose Start, Update and unpack methods all do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameWindow : MonoBehaviour {

    public GameWindow() {}

	private void Start() {
        
	}

	private void Update() {
        
    }

    /// <summary>
    /// Ignores its argument.
    /// </summary>
    public void unpack(System.Object obj) {
    }
}
