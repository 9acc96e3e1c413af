// Stand-in for UnityEngine.UI (engine not available here): graphics keep what is set; Button, ScrollRect and LayoutElement with their events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // Like Unity: also false when a parent CanvasGroup disallows interaction.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual float minWidth { get; set; } = -1;
        public virtual float minHeight { get; set; } = -1;
    }

    // Positions are normalized (0..1 over the scrollable range); velocity is in pixels per second over the
    // range content size minus view size. Inertia decelerates in LateUpdate; onValueChanged fires there when the
    // position moved. No elastic pull-back (positions outside 0..1 stay as set).
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public float decelerationRate = 0.135f;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Setting a position never moves the content in this stub, while Unity moves the content
        /// rect to match.
        /// </summary>
        public Vector2 normalizedPosition { get { return pos; } set { pos = value; } }
        public float horizontalNormalizedPosition { get { return pos.x; } set { pos.x = value; } }
        public float verticalNormalizedPosition { get { return pos.y; } set { pos.y = value; } }
        Vector2 pos, prev;

        public void StopMovement() { velocity = Vector2.zero; }

        float Range(int axis)
        {
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            if (content == null || view == null) return 1f;
            float d = axis == 0 ? content.rect.width - view.rect.width : content.rect.height - view.rect.height;
            return d > 1f ? d : 1f;
        }

        protected virtual void LateUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            Vector2 v = velocity;
            if (v != Vector2.zero)
            {
                if (!inertia) v = Vector2.zero;
                for (int a = 0; a < 2; a++)
                {
                    if (a == 0 ? !horizontal : !vertical) { v[a] = 0; continue; }
                    pos[a] += v[a] * dt / Range(a);
                    v[a] *= Mathf.Pow(decelerationRate, dt);
                    if (Mathf.Abs(v[a]) < 1) v[a] = 0;
                }
                velocity = v;
            }
            if (pos != prev) onValueChanged.Invoke(pos);
            prev = pos;
        }
    }
}
