// Stand-in for Unity's Animator (UnityEngine): Play starts a state, and a state's normalized time is the game
// time since it started, over a clip of 1 s.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal string state;
        private float startTime;

        // Playing the state that already plays keeps its time.
        public void Play(string stateName)
        {
            if (stateName == state)
                return;
            state = stateName;
            startTime = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { normalizedTime = state == null ? 0f : Time.time - startTime };
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }
}
