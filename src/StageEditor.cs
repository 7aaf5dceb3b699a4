/*
 * Unity component that only stores a string and three GameObject references.
 */
using UnityEngine;

public class StageEditor : MonoBehaviour
{

    public string fws;
    public GameObject firstObject;
    public GameObject secondObject;
    public GameObject thirdObject;

}
