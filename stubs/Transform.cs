// Part of the plain stand-in for Unity used to build and run the project without Unity.
namespace UnityEngine
{
    // The hierarchy itself is kept on the GameObject, so a Transform can be swapped for a RectTransform.
    public class Transform : Component
    {
        public Vector3 localEulerAngles { get; set; }

        public Transform parent
        {
            get
            {
                GameObject p = gameObject.parentObject;
                return p == null ? null : p.transform;
            }
        }

        // Appends as the last child; null makes it a root.
        public void SetParent(Transform p)
        {
            gameObject.SetParentObject(p == null ? null : p.gameObject);
        }

        public void SetAsLastSibling()
        {
            var list = gameObject.SiblingList;
            list.Remove(gameObject);
            list.Add(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector3 anchoredPosition3D { get; set; }

        // Shares x and y with anchoredPosition3D and keeps its z.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(anchoredPosition3D.x, anchoredPosition3D.y); }
            set { anchoredPosition3D = new Vector3(value.x, value.y, anchoredPosition3D.z); }
        }
    }
}
