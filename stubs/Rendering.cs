// Stand-in for the engine's cameras, materials, renderers and particles (UnityEngine). Nothing is
// drawn; the host reads the values. Not the engine itself.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;

        /// <summary>The first live camera tagged MainCamera.</summary>
        public static Camera main => Engine.cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        /// <summary>(0.5, 0.5) is the centre of the view, so it gives the camera's forward ray.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float h = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * 2f;
            var local = new Vector3((position.x - 0.5f) * h * aspect, (position.y - 0.5f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Material : Object { }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] float rate = 10f;
        [NonSerialized] public bool isPlaying;

        public EmissionModule emission => new EmissionModule(this);
        public void Play() => isPlaying = true;

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public float rateOverTime { get => system.rate; set => system.rate = value; }
        }
    }
}
