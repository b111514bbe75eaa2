/*
 * Empty MonoBehaviour that ResourceManager adds to new GameObjects to run its loading coroutines.
 */
using UnityEngine;

namespace Core
{
    public class ResourceLoader : MonoBehaviour
    {
        public ResourceLoader()
        {

        }
    }
}
