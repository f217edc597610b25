// Stand-in for Unity's UI, events and event system: the state and events of the UI components; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}

	public class UnityEvent<T0, T1>
	{
		readonly List<UnityAction<T0, T1>> calls = new List<UnityAction<T0, T1>>();
		public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in calls.ToArray()) call(arg0, arg1); }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		/// <summary>
		/// This is always null in this stub, while Unity returns the active event system when the
		/// scene has one.
		/// </summary>
		public static EventSystem current => null;
	}

	public class PointerEventData
	{
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => transform;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Selectable : Behaviour
	{
		public Image image => GetComponent<Image>();
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		float current;

		public float value
		{
			get { return current; }
			// Unity clamps the value to the slider's range, 0 to 1 by default, while this stub
			// stores any value.
			set { if (current != value) { current = value; onValueChanged.Invoke(value); } }
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;
		bool on;

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				if (on && group != null) group.TurnOthersOff(this);
				onValueChanged.Invoke(on);
			}
		}
	}

	public class ToggleGroup : Behaviour
	{
		public bool AnyTogglesOn() { return Toggles().Any(t => t.isOn); }

		IEnumerable<Toggle> Toggles() { return GameObject.all.SelectMany(go => go.Components).OfType<Toggle>().Where(t => t.group == this).ToList(); }

		internal void TurnOthersOff(Toggle toggle)
		{
			foreach (Toggle other in Toggles()) if (other != toggle) other.isOn = false;
		}
	}

	public class LayoutGroup : Behaviour { }
	public class GridLayoutGroup : LayoutGroup { public int constraintCount; }
	public class VerticalLayoutGroup : LayoutGroup { }
	public class HorizontalLayoutGroup : LayoutGroup { }

	// Nothing is drawn, so a raycast finds nothing.
	public class GraphicRaycaster : Behaviour
	{
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}
}
