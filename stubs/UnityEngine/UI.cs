/*
 * Stand-in for Unity's UI, event system, events, scene manager, audio mixer, analytics and the
 * standard blur effect (not Unity's code), written from the calls the game's scripts make. Graphics
 * keep their text, colour and enabled state; the event system keeps the selected object and tells
 * its select handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public struct Navigation
    {
        public enum Mode
        {
            Explicit
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : Behaviour
    {
        public Navigation navigation;

        /// <summary>
        /// Returns the explicit neighbour whatever navigation.mode holds, as do the other three
        /// directions; Unity does this only in Explicit mode and otherwise searches by screen
        /// position.
        /// </summary>
        public Selectable FindSelectableOnUp()
        {
            return navigation.selectOnUp;
        }

        public Selectable FindSelectableOnDown()
        {
            return navigation.selectOnDown;
        }

        public Selectable FindSelectableOnLeft()
        {
            return navigation.selectOnLeft;
        }

        public Selectable FindSelectableOnRight()
        {
            return navigation.selectOnRight;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// <summary>
        /// Nothing in this Button invokes onClick, whereas in Unity a pointer click or a submit on
        /// the button does.
        /// </summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here, unlike Unity, whose event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
    }

    public interface ICancelHandler : IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem currentValue;
        GameObject selected;

        public GameObject firstSelectedGameObject;

        /// <summary>The scene's event system: the last one awoken, or any live one.</summary>
        public static EventSystem current
        {
            get
            {
                if (!currentValue)
                {
                    currentValue = FindObjectOfType<EventSystem>();
                }
                return currentValue;
            }
        }

        void Awake()
        {
            currentValue = this;
        }

        public GameObject currentSelectedGameObject { get { return selected ? selected : null; } }

        public void SetSelectedGameObject(GameObject go)
        {
            if (selected == go)
            {
                return;
            }
            GameObject old = selected;
            selected = go;
            BaseEventData data = new BaseEventData(this);
            if (old)
            {
                foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>())
                {
                    h.OnDeselect(data);
                }
            }
            if (go)
            {
                foreach (ISelectHandler h in go.GetComponents<ISelectHandler>())
                {
                    h.OnSelect(data);
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene(string.Empty);

        public static Scene GetActiveScene()
        {
            return active;
        }

        /// <summary>Loads at the end of this frame, as Unity does.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;

        /// <summary>
        /// Does nothing here, while Unity moves the mixer to this snapshot over timeToReach
        /// seconds.
        /// </summary>
        public void TransitionTo(float timeToReach)
        {
        }
    }

    public class AudioMixer : Object
    {
        /// <summary>
        /// Always gives true and stores nothing, while Unity sets the exposed parameter and gives
        /// false when no exposed parameter has that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            return true;
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        /// <summary>Prints the event on the host's output.</summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("[analytics] " + customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
    }
}

namespace UnityStandardAssets.ImageEffects
{
    using UnityEngine;

    /// <summary>Stand-in for the standard assets' blur effect: only its enabled state.</summary>
    public class Blur : MonoBehaviour
    {
    }
}
