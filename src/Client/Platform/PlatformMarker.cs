/*
 * Attaches a public platform id string to a scene object.
 */
namespace Poker.Client.Platform
{
    using UnityEngine;
    using Core;

    public class PlatformMarker : MonoBehaviour
    {
        public string PlatformID;
    }
}
