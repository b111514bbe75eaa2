/*
 * MonoBehaviour whose Start and Update methods are empty.
 */
using UnityEngine;


public class Shared : MonoBehaviour
{
	void Start ()
    {
	}
	void Update ()
    {
	}
}
