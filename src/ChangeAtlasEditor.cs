/*
 * Unity component exposing a boolean flag and a GameObject reference as public, inspector-settable
 * fields.
 */
using UnityEngine;

public class ChangeAtlasEditor : MonoBehaviour
{
    public bool dontChange;
    public GameObject currCanvas;

    private void Start()
    {

    }

    private void Update()
    {
    }
}
