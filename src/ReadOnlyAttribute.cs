/*
 * Marker attribute with no members, applied to serialized fields such as allowTapTime.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute {
}
