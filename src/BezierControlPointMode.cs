/*
 * An enum of control-point modes; the member order sets their stored ordinals.
 */
using UnityEngine;

public enum BezierControlPointMode {
	Free,
	Aligned,
	Mirrored
}
