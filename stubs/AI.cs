// Stand-in for the engine's navigation (UnityEngine.AI) and the AI Navigation package
// (Unity.AI.Navigation): no navmesh is baked. An agent stays on the level it stands on: it walks
// on level ground at its own height toward its destination, and distances are measured on that level.
using UnityEngine;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Gives the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool isStopped;
        bool hasDestination;
        Vector3 destination;

        public bool pathPending => false;
        public float remainingDistance => hasDestination ? OnLevel().magnitude : 0f;

        //From the agent to its destination, on the agent's level.
        Vector3 OnLevel()
        {
            Vector3 to = destination - transform.position;
            return new Vector3(to.x, 0f, to.z);
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            return true;
        }

        /// <summary>Walks on its level toward the destination at speed, turned to where it walks.</summary>
        internal void Step(float dt)
        {
            if (!isActiveAndEnabled || isStopped || !hasDestination) return;
            Vector3 to = OnLevel();
            float step = speed * dt;
            transform.position += to.magnitude <= step ? to : to.normalized * step;
            if (to != Vector3.zero) transform.rotation = Quaternion.LookRotation(to);
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        public bool built { get; private set; }

        /// <summary>Marks the surface built; nothing is baked.</summary>
        public void BuildNavMesh() => built = true;
    }
}
