// Stand-in for Unity's canvas renderer, which draws a UI object's graphic; here it draws nothing.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
    }
}
