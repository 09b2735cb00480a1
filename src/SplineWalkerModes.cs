/*
 * Two enums that choose how a walker repeats its path and how it moves.
 */
using UnityEngine;

public enum SplineWalkerLoopMode {
	Once,
	Loop,
	PingPong
}

public enum SplineWalkerMoveMode {
	distance,
	spline
}
