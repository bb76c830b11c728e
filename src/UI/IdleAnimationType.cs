using UnityEngine;
using DG.Tweening;

namespace Teltevel.UI
{
    /// <summary>
    /// None turns the idle loop off; the other values pick how the sprite moves.
    /// </summary>
    public enum IdleAnimationType
    {
        None,
        Float,      // Gentle vertical bobbing
        Sway,       // Rotation-based oscillation
        Pulse,      // Scale-based breathing (exaggerated stretch)
        Breathe     // Subtle scale breathing with alternating axis scaling instead of uniform scaling (subtle stretch)
    }
}
