// Stand-in for NGUI's UIEventListener: delegates run when the matching UI event (SendMessage from UICamera) reaches the object.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    void OnClick() { if (onClick != null) onClick(gameObject); }

}
