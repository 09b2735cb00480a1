/*
 * Stand-in for Amplify Color's camera effect (not its maker's code): only the blend amount that
 * RaceControl fades between the clear and the rainy look.
 */
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public float BlendAmount;
}
