/*
 * Empty Unity PropertyAttribute used to mark fields; it holds no data.
 */
using UnityEngine;

public class SoundGroupAttribute : PropertyAttribute {
}
