/*
 * An empty class whose constructor does nothing; it holds no state and has no behaviour.
 */
using System.Xml.Serialization;
using UnityEngine;

public class RebuildInitiator
{
    public RebuildInitiator()
    {
    }
}
