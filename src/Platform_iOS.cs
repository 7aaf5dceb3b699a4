/*
 * Holds one empty static Prepare method, so calling it does nothing.
 */
using UnityEngine;

public class Platform_iOS {

    public static void Prepare()
    {
		
	}
}
