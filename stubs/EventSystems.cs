// Stand-in for Unity's UGUI event system (UnityEngine.EventSystems): the UI raycast under the pointer and mouse clicks on UI.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public int pointerId { get; set; }

        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        private static readonly KeyCode[] mouseButtons = { KeyCode.Mouse0, KeyCode.Mouse1, KeyCode.Mouse2 };

        // The click target of each mouse button while it is held.
        private readonly GameObject[] pressed = new GameObject[3];

        public static EventSystem current { get; private set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }

        // A click is a button pressed and released over the same object; each click handler of that object gets it.
        private void Update()
        {
            for (int i = 0; i < mouseButtons.Length; i++)
            {
                if (Input.GetKeyDown(mouseButtons[i]))
                    pressed[i] = ClickTarget();
                if (!Input.GetKeyUp(mouseButtons[i]))
                    continue;
                GameObject target = pressed[i];
                pressed[i] = null;
                if (target == null || target != ClickTarget())
                    continue;
                var eventData = new PointerEventData(this) { position = Input.mousePosition, button = (PointerEventData.InputButton)i };
                foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
                {
                    if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                        handler.OnPointerClick(eventData);
                }
            }
        }

        // The topmost UI object under the pointer, or the first of its parents, that handles clicks.
        private GameObject ClickTarget()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            if (results.Count == 0)
                return null;
            for (Transform t = results[0].gameObject.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<IPointerClickHandler>() != null)
                    return t.gameObject;
            }
            return null;
        }

        // The active graphics under a Canvas whose rect holds the position, topmost first: the higher sortingOrder
        // of their canvas first, then the one drawn later, that is later in the hierarchy.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic graphic, int sortingOrder, List<int> path)>();
            foreach (Graphic graphic in FindObjectsOfType<Graphic>())
            {
                Canvas canvas = graphic.GetComponentInParent<Canvas>();
                if (canvas == null || !graphic.isActiveAndEnabled)
                    continue;
                RectTransform rect = graphic.rectTransform;
                if (new Rect((Vector2)rect.position - rect.sizeDelta / 2, rect.sizeDelta).Contains(eventData.position))
                    hits.Add((graphic, canvas.sortingOrder, HierarchyPath(graphic.transform)));
            }
            hits.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : CompareHierarchy(b.path, a.path));
            foreach (var hit in hits)
                raycastResults.Add(new RaycastResult { gameObject = hit.graphic.gameObject });
        }

        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }

        // The stand-in draws no highlight of the selected control, so there is no selection to keep.
        public void SetSelectedGameObject(GameObject selected)
        {
        }

        // The sibling indices from the root down to the transform.
        private static List<int> HierarchyPath(Transform transform)
        {
            var path = new List<int>();
            for (Transform t = transform; t != null; t = t.parent)
                path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        // Negative when a comes before b in the hierarchy; a parent comes before its children.
        private static int CompareHierarchy(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            }
            return a.Count.CompareTo(b.Count);
        }
    }
}
