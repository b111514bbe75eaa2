/*
 * Spins its GameObject every frame by a per-axis speed in degrees per second. Start fixes that
 * speed once, either as the set Speed or as a random fraction of it.
 */
using UnityEngine;

namespace Crosstales.BadWord
{
    /// <summary>Simple component to rotate GameObjects.</summary>
    public class Rotator : MonoBehaviour
    {
        #region Variables

        /// <summary>Speed and direction of the rotation.</summary>
        public Vector3 Speed;

        /// <summary>Active random speed.</summary>
        public bool RandomSpeed;

        /// <summary>Active rotation (default: true).</summary>
        public bool Active = true;

        // cached transform
        private Transform tf;

        /// <summary>
        /// The speed actually used. It is fixed in Start, so changing Speed or RandomSpeed later
        /// has no effect.
        /// </summary>
        private Vector3 speed;

        #endregion


        #region MonoBehaviour methods

        // Use this for initialization
        void Start()
        {
            tf = gameObject.transform;

            if (RandomSpeed)
            {
                // Each axis gets a random value between 0 and that axis of Speed, e.g. a Speed.y
                // of 90 gives anything from 0 to 90.
                speed.x = Random.Range(0f, Speed.x);
                speed.y = Random.Range(0f, Speed.y);
                speed.z = Random.Range(0f, Speed.z);
            }
            else
            {
                speed = Speed;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (Active)
            {
                // Scaling by Time.deltaTime makes the speed per second regardless of frame rate,
                // e.g. 90 on y turns a quarter circle each second.
                tf.Rotate(speed.x * Time.deltaTime, speed.y * Time.deltaTime, speed.z * Time.deltaTime);
            }
        }

        #endregion
    }
}
