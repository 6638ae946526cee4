// Stand-in for Unity's navigation (UnityEngine.AI): a NavMeshAgent that walks in a straight line to its
// destination at its speed, with no path finding, and NavMeshObstacle.
using UnityEngine;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; }
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }

        // With no path, the agent's own position.
        public Vector3 destination => hasPath ? target : transform.position;

        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            return true;
        }

        // Moves the agent there and clears its path.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        private void Update()
        {
            if (hasPath && !isStopped && remainingDistance > stoppingDistance)
                transform.position = Vector3.MoveTowards(transform.position, target, System.Math.Min(speed * Time.deltaTime, remainingDistance - stoppingDistance));
        }
    }

    public class NavMeshObstacle : Behaviour { }
}
