/*
 * Holds one empty static Prepare method, so calling it does nothing.
 */
using UnityEngine;

public class Platform
{
    public static void Prepare()
    {
		
    }
}
