// Stand-in for Unity's event system: the host moves and clicks a pointer at a screen point; the
// topmost enabled graphic there that takes raycasts is hit, and the pointer handlers on it or its
// parents get the enter, exit and click events.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public class EventSystem
    {
        public static readonly EventSystem current = new EventSystem();
        private GameObject _hovered;

        public void MovePointer(Vector2 screenPosition)
        {
            var data = new PointerEventData { position = screenPosition };
            GameObject hit = Raycast(screenPosition);
            if(hit == _hovered) return;
            if(_hovered != null) Handler<IPointerExitHandler>(_hovered)?.OnPointerExit(data);
            _hovered = hit;
            if(hit != null) Handler<IPointerEnterHandler>(hit)?.OnPointerEnter(data);
        }

        public void Click(Vector2 screenPosition)
        {
            MovePointer(screenPosition);
            if(_hovered != null) Handler<IPointerClickHandler>(_hovered)?.OnPointerClick(new PointerEventData { position = screenPosition });
        }

        private static T Handler<T>(GameObject target) where T : class
        {
            for(Transform t = target.transform; t != null; t = t.parent)
            {
                T handler = t.gameObject.GetComponent<T>();
                if(handler != null) return handler;
            }
            return null;
        }

        // Later siblings draw over earlier ones, so the last hit in drawing order is on top.
        private static GameObject Raycast(Vector2 point)
        {
            GameObject top = null;
            foreach(GameObject root in GameObject.Live.Where(g => g.transform.parent == null).ToArray())
            {
                foreach(GameObject go in DrawOrder(root.transform))
                {
                    Graphic graphic = go.GetComponent<Graphic>();
                    if(graphic != null && graphic.enabled && graphic.raycastTarget && go.activeInHierarchy
                        && go.transform is RectTransform rect && rect.Contains(point))
                    {
                        top = go;
                    }
                }
            }
            return top;
        }

        private static IEnumerable<GameObject> DrawOrder(Transform t)
        {
            yield return t.gameObject;
            foreach(Transform child in t.Children.ToArray())
            {
                foreach(GameObject go in DrawOrder(child)) yield return go;
            }
        }
    }
}
