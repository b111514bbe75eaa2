/*
 * Moves one particle of a particle system by tweening a temporary GameObject with iTween and
 * copying that object's position into the particle on every update. MoveTo must run first, because
 * it stores the system, array, count and index that OnUpdate and HideParticle write back through
 * SetParticles. On completion the listeners fire once, then the helper object destroys itself.
 */
using UnityEngine;
using System.Collections;

namespace Core {
    public class ParticleTweener : MonoBehaviour {
        public event CompleteDelegate CompleteEvent;

        private ParticleSystem pSystem;
        private ParticleSystem.Particle[] particles;
        private int index;
        private int count;

        public static ParticleTweener Create() {

            GameObject go = new GameObject();
        
            return go.AddComponent<ParticleTweener>();
        }

        public void MoveTo(ParticleSystem particleSystem, ParticleSystem.Particle[] particles, int count, int index, Vector3 destination, float time, float delay) {

            // The helper object starts where the particle is, so the tween begins from the
            // particle's current position.
            this.transform.position = particles[index].position;
            this.pSystem = particleSystem;
            this.particles = particles;
            this.index = index;
            this.count = count;

            Hashtable ht = new Hashtable();
            ht["position"] = destination;
            ht["delay"] = delay;
            ht["time"] = time;
            ht["onupdate"] = "OnUpdate";
            ht["oncomplete"] = "OnComplete";
            ht["easetype"] = iTween.EaseType.easeInExpo;
            iTween.MoveTo(gameObject, ht);
        }

        public void OnUpdate() {

            // Particle is a struct, so it is copied out, changed and stored back before
            // SetParticles applies the array.
            ParticleSystem.Particle particle = particles[index];
            particle.position = transform.position;
            particles[index] = particle;
            pSystem.SetParticles(particles, count);
        }

        public void HideParticle() {
            ParticleSystem.Particle particle = particles[index];
            particle.color = new Color32(0, 0, 0, 0);
            particles[index] = particle;
            pSystem.SetParticles(particles, count);
        }

        public void OnComplete() {

            if (CompleteEvent != null) {
                // The event is cleared before it is invoked, so listeners run once and are dropped
                // before the object is destroyed.
                CompleteDelegate temp = CompleteEvent;
                CompleteEvent = null;
                temp(this);
            }

            pSystem = null;
            particles = null;
            Destroy(gameObject);

        }

        public delegate void CompleteDelegate(ParticleTweener particleTweener);
    }
}
