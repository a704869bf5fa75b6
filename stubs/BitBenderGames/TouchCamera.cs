// Stand-in for the Mobile Touch Camera asset (BitBenderGames): the camera controller is a
// Behaviour that is switched on and off; the input controller holds whether the input is on a
// locked area. No touch input exists here, so nothing pans.
using UnityEngine;

namespace BitBenderGames
{
    public class MobileTouchCamera : Behaviour
    {
    }

    public class TouchInputController : MonoBehaviour
    {
        public bool IsInputOnLockedArea { get; set; }
    }
}
