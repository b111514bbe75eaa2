/*
 * Empty component that carries no data or behaviour of its own.
 */
using UnityEngine;

namespace Core {
	public class RendererLayer : MonoBehaviour {
	}
}
