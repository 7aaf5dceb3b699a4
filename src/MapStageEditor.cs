using UnityEngine;

public class MapStageEditor : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes it; scene-saved values override this false.
    /// </summary>
    public bool fcn = false;
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
}
