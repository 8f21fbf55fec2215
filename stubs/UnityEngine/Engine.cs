// Stand-in for the engine's player loop, which the host program drives: one call a frame runs
// LateUpdate on every active, enabled behaviour with Time.deltaTime set.
namespace UnityEngine
{
    public static class Engine
    {
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach(Behaviour behaviour in Object.FindObjectsOfType<Behaviour>())
            {
                if(behaviour.enabled && !behaviour.Destroyed) behaviour.Invoke("LateUpdate");
            }
        }
    }
}
