/*
 * Stand-in for TextMeshPro's font asset (TextMeshProFont); fonts draw nothing here, so it holds
 * nothing.
 */
using UnityEngine;

namespace TMPro
{
	public class TextMeshProFont : ScriptableObject
	{
	}
}
