// Stand-in for the Bloom image effect (a camera post-effect from Unity's image-effects package).
// The real effect is not available here: it keeps its settings and draws nothing.
using UnityEngine;

public class Bloom : MonoBehaviour
{
    public bool enableFlare = true;
}
