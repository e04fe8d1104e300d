/*
 * Serves as the base for Unity UI overlays built in code. Create builds a screen-space canvas with
 * a scaler and a raycaster, adds a dark, centred holder panel with a vertical layout, and opens
 * it. Opening starts a MelonLoader coroutine that calls the virtual OnGUI each step until the menu
 * is closed. The Create helpers attach panels, text, buttons and spacers as children, so the
 * layout group positions them. Subclasses name the canvas through UIName and can override OnGUI or
 * YieldOnGUI. The Font is shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using MelonLoader;

namespace _7DaysToDie_ExtraMod
{
    public abstract class GUIBase
    {
        public Canvas canvas;
        public RectTransform holder;
        public static Font font;


        /// <summary>
        /// The loop condition of the OnGUI coroutine. Closing sets it false, and the loop ends at
        /// its next check.
        /// </summary>
        private bool runUpdate = true;
        
        /// <summary>
        /// Uses Unity's overloaded null check, so this is false both before Create and after Close
        /// has destroyed the canvas. That is what makes Core rebuild the menu rather than toggle
        /// it.
        /// </summary>
        public bool isValid => canvas != null;

        public Vector2 scale = new Vector2(800, 600);

        public abstract string UIName { get; }
        /// <summary>
        /// Reading or writing requires holder, so Create must run first. Each opening starts a new
        /// OnGUI coroutine, and closing only clears runUpdate.
        /// </summary>
        public bool isOpen { get => holder.gameObject.activeSelf; set { holder.gameObject.SetActive(value); runUpdate = value; if (value) StartCourutine(OnGUIInternal()); } }

        public void Close()
        {
            isOpen = false;
            GameObject.Destroy(canvas.gameObject);
        }

        public void Toggle()
        {
            isOpen = !isOpen;
        }

        public virtual void Create()
        {
            if (font == null)
            {
                // Takes the first Font among all loaded objects. Indexing [0] throws when no Font
                // is loaded.
                font = Resources.FindObjectsOfTypeAll(typeof(Font))[0] as Font;
            }

            canvas = new GameObject("Quavelor-" + UIName).AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.gameObject.AddComponent<CanvasScaler>();
            // ScaleWithScreenSize with Expand keeps the layout fitted to the screen whatever the
            // resolution.
            canvas.gameObject.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvas.gameObject.GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            canvas.gameObject.AddComponent<GraphicRaycaster>();


            // The holder is sized at 80% of scale, so the default 800×600 gives 640×480.
            holder = CreatePanel(canvas.gameObject.transform, "UI Holder", scale).GetComponent<RectTransform>();

            // Children are stretched to the holder's width but keep their own heights, such as the
            // 30-unit buttons, and are stacked with 5-unit gaps.
            VerticalLayoutGroup vertHolder = holder.gameObject.AddComponent<VerticalLayoutGroup>();
            vertHolder.childForceExpandHeight = false;
            vertHolder.childForceExpandWidth = true;
            vertHolder.childControlWidth = true;
            vertHolder.childControlHeight = false;
            vertHolder.spacing = 5;
            vertHolder.padding = new RectOffset(5,5,5,5);

            isOpen = true;
        }

        /// <summary>
        /// Adds an Image with a black tint at 86% opacity behind the panel. The panel is sized at
        /// 0.8 × the given size and placed at the parent's anchor point.
        /// </summary>
        public GameObject CreatePanel(Transform parent, string name, Vector2 scale)
        {
            var panelObject = new GameObject(name);
            panelObject.AddComponent<RectTransform>();
            panelObject.AddComponent<Image>();
            panelObject.transform.SetParent(parent);
            var panelRect = panelObject.GetComponent<RectTransform>();
            panelRect.sizeDelta = scale * 0.8f;
            panelRect.anchoredPosition = new Vector2(0,0);
            panelRect.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.86f);
            return panelObject;
        }

        /// <summary>
        /// The parent must have a RectTransform. With fill, the text stretches over the whole
        /// parent; otherwise it is a strip y tall, anchored along the parent's bottom edge and as
        /// wide as the parent's sizeDelta.
        /// </summary>
        public Text CreateText(Transform parent, string text, Color color, bool fill = false, float y = 30)
        {
            GameObject txtobj = new GameObject($"TXT_{text}");
            var tr = txtobj.AddComponent<RectTransform>();
            if (fill)
            {
                tr.sizeDelta = new Vector2(0, 0);
                tr.anchorMin = new Vector2(0, 0);
                tr.anchorMax = new Vector2(1, 1);
            }
            else
            {
                tr.sizeDelta = new Vector2(parent.GetComponent<RectTransform>().sizeDelta.x, y);
                tr.anchorMin = new Vector2(0, 0);
                tr.anchorMax = new Vector2(1, 0);
            }
            
            
            var txt = txtobj.AddComponent<Text>();
            txt.text = text;
            txt.font = font;
            txt.color = color;
            txt.alignment = TextAnchor.MiddleCenter;
            txtobj.transform.SetParent(parent);
            return txt;
        }

        /// <summary>
        /// Adapts a parameterless callback to the Button overload, which in turn adapts to the
        /// Button-and-Text form that does the building.
        /// </summary>
        public void CreateButton(Transform parent, string text, Action onClick)
        {
            CreateButton(parent, text, (_)=> { onClick(); });
        }

        public void CreateButton(Transform parent, string text, Action<Button> onClick)
        {
            CreateButton(parent, text, (btn, _) => { onClick(btn); });
        }

        public void CreateButton(Transform parent, string text, Action<Button, Text> onClick)
        {
            GameObject btnobj = new GameObject($"Button_{text}");
            // The width is 0 because the parent layout group sets it. The 30-unit height stays,
            // since the holder does not control child height.
            btnobj.AddComponent<RectTransform>().sizeDelta = new Vector2(0, 30);
            btnobj.AddComponent<Image>();
            var btn = btnobj.AddComponent<Button>();
            btnobj.transform.SetParent(parent);

            var label = CreateText(btnobj.transform, text, Color.black, true);
            // The listener passes both the button and its label, so a callback can, for example,
            // change the label's text after a click.
            btn.onClick.AddListener(() => { onClick(btn, label);  });
        }

        public void CreateSpacer(Transform parent, float size)
        {
            var sp = new GameObject("Spacer");
            sp.AddComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            sp.transform.SetParent(parent);
        }

        /// <summary>
        /// Calls OnGUI, then waits for whatever YieldOnGUI yields (one frame by default). runUpdate
        /// is checked before each call, so OnGUI does not run again once the menu is closed.
        /// </summary>
        public IEnumerator OnGUIInternal()
        {
            while (runUpdate)
            {
                OnGUI();
                yield return YieldOnGUI();
            }
        }

        public virtual void OnGUI() { }

        public virtual IEnumerator YieldOnGUI()
        {
            yield return null;
        }
        /// <summary>
        /// Wraps MelonLoader's coroutine runner, because GUIBase is not a MonoBehaviour and cannot
        /// start coroutines itself.
        /// </summary>
        public void StartCourutine(IEnumerator enumerator)
        {
            MelonLoader.MelonCoroutines.Start(enumerator);
        }
        public void StopCourutine(IEnumerator enumerator)
        {
            MelonLoader.MelonCoroutines.Stop(enumerator);
        }
    }
}
