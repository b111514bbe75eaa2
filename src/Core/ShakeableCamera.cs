/*
 * Marks the camera of the recruit scene that the drop pods' landings may shake. The pods keep a
 * reference to it; nothing shakes it yet, so it carries no behaviour of its own.
 */
using UnityEngine;

namespace Core
{
	public class ShakeableCamera : MonoBehaviour
	{
	}
}
