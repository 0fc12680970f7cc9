/*
 * Unity component whose Start hook runs but does no work.
 */
using UnityEngine;

public class SetRenderLayer : MonoBehaviour {
    void Start () {
	}
}
