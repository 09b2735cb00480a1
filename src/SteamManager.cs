/*
 * An empty component; DisallowMultipleComponent limits each GameObject to one instance.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour {
}
