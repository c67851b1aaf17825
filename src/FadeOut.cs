/*
 * Declares a scale and a Space setting; its Start and Update do nothing.
 */
using UnityEngine;

public class FadeOut : MonoBehaviour 
{

    public Vector3 scale;
    public Space space = Space.Self;
    // Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
