/*
 * Holds target strings, starting with a single empty entry.
 */
using UnityEngine;
using Melvezo;

namespace Melvezo {

public class ConfigView : MonoBehaviour {
    public string[] Targets = new string[]{ string.Empty }; 
}

}
