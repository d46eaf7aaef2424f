using System;
using System.Collections.Generic;
using UnityEngine;

// A vertical list that makes an instance of itemView only for the items in view: item i sits i * itemHeight below the
// top, and the content (this object) scrolled up by its local y shows the rows that fall within viewHeight.
public class DelayLoadGrid : MonoBehaviour
{
    public GameObject itemView;
    public float itemHeight = 100f;
    public float viewHeight = 500f;

    private List<GridItem> items = new List<GridItem>();

    public class GridItem
    {
        public string Name;
        public Action<GameObject> OnShow;
        public Func<GameObject, GameObject> OnCreateInstance;
        public Action OnHide;
        public GameObject Instance;
    }

    public void InitializeItems(List<GridItem> listItem)
    {
        items = listItem;
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        float top = transform.localPosition.y;
        for (int i = 0; i < items.Count; i++)
        {
            GridItem item = items[i];
            bool inView = (i + 1) * itemHeight > top && i * itemHeight < top + viewHeight;
            if (inView && item.Instance == null)
            {
                item.Instance = item.OnCreateInstance(itemView);
                item.Instance.name = item.Name;
                item.Instance.transform.SetParent(transform, false);
                item.Instance.transform.localPosition = new Vector3(0f, -i * itemHeight, 0f);
                item.OnShow(item.Instance);
            }
            else if (!inView && item.Instance != null)
            {
                item.OnHide();
                item.Instance = null;
            }
        }
    }
}
