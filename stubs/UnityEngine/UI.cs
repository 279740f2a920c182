// Stand-in for the Unity engine's UI (UnityEngine.UI): graphics keep what is set on them (texts, sprites, textures,
// colours, fill), controls answer a host's taps (OnPointerClick) and keep their state (Toggle.isOn, InputField.text,
// ScrollRect positions) with their events. Nothing is drawn; text is measured roughly, half its size a character.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public virtual Material material { get; set; }

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string value = "";
		readonly TextGenerator generator = new TextGenerator();

		public virtual string text
		{
			get { return value; }
			set { this.value = value ?? ""; }
		}

		const int fontSize = 14;

		string[] Lines { get { return value.Split('\n'); } }

		public virtual float preferredWidth { get { return Lines.Max(l => l.Length) * fontSize / 2f; } }

		public virtual float preferredHeight { get { return Lines.Length * fontSize; } }

		public TextGenerator cachedTextGeneratorForLayout { get { generator.text = value; return generator; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		float fill = 1f;

		public Sprite sprite { get; set; }

		public Type type { get; set; }

		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		/// <summary>Sizes the rectangle to the texture's pixels.</summary>
		public override void SetNativeSize()
		{
			if (texture) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable() { return interactable; }
	}

	/// <summary>A button: a tap (OnPointerClick) on an active, interactable one calls onClick.</summary>
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	/// <summary>
	/// A toggle: a tap turns it over. In a group (a ToggleGroup on its parent, where a prefab's toggle points its group),
	/// one turned on turns the others off first, and the one on stays on.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return on; }
			set
			{
				var g = IsActive() && transform.parent ? transform.parent.GetComponent<ToggleGroup>() : null;
				if (on == value || (!value && g && !g.Toggles.Any(t => t != this && t.on))) return;
				on = value;
				if (on && g) foreach (var t in g.Toggles.Where(t => t != this)) t.isOn = false;
				onValueChanged.Invoke(on);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	/// <summary>A toggle group: the toggles under its object, one on at a time.</summary>
	public class ToggleGroup : UIBehaviour
	{
		internal IEnumerable<Toggle> Toggles { get { return transform.Children().Select(c => c.GetComponent<Toggle>()).Where(t => t); } }
	}

	/// <summary>
	/// A text field: setting text keeps it within characterLimit, shows it in its text component and tells
	/// onValueChanged. A host types into it with Enter, which ends the edit (onEndEdit).
	/// </summary>
	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		public class SubmitEvent : UnityEvent<string> { }

#pragma warning disable CS0649 // filled as a prefab's serialized fields are
		[SerializeField] Text m_TextComponent;
#pragma warning restore CS0649
		[SerializeField] Text m_Placeholder;
		string value = "";

		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value as Text; } }

		public int characterLimit { get; set; }

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		/// <summary>Asked for each character typed (not for text set by code); '\0' drops it.</summary>
		public OnValidateInput onValidateInput { get; set; }

		/// <summary>
		/// Host side: the player types these characters at the end of the field, each checked by onValidateInput and
		/// kept within characterLimit, and leaves the field, which tells onEndEdit the text.
		/// </summary>
		public void Enter(string typed)
		{
			foreach (var ch in typed)
			{
				if (characterLimit > 0 && value.Length >= characterLimit) break;
				var c = onValidateInput != null ? onValidateInput(value, value.Length, ch) : ch;
				if (c != '\0') text = value + c;
			}
			onEndEdit.Invoke(value);
		}

		public string text
		{
			get { return value; }
			set
			{
				var v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (v == this.value) return;
				this.value = v;
				if (m_TextComponent) m_TextComponent.text = v;
				if (m_Placeholder) m_Placeholder.enabled = v.Length == 0;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A scroll view: the vertical position moves content within the view (0 is the bottom end, 1 the top).</summary>
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public bool vertical { get; set; } = true;

		/// <summary>How far content can move: what it overhangs the view by.</summary>
		float Overhang { get { return m_Content ? Mathf.Max(0f, m_Content.rect.height - ((RectTransform)transform).rect.height) : 0f; } }

		public float verticalNormalizedPosition
		{
			get { return m_Content && Overhang > 0 ? Mathf.Clamp01(1f - m_Content.anchoredPosition.y / Overhang) : 1f; }
			set { if (m_Content) m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - value) * Overhang); }
		}
	}

	/// <summary>Sizes its rectangle to the preferred size of the text on its object.</summary>
	public class ContentSizeFitter : UIBehaviour
	{
		public void SetLayoutHorizontal() { Fit(0); }

		public void SetLayoutVertical() { Fit(1); }

		void Fit(int axis)
		{
			var t = GetComponent<Text>();
			if (!t) return;
			var r = (RectTransform)transform;
			var s = r.sizeDelta;
			r.sizeDelta = axis == 0 ? new Vector2(t.preferredWidth, s.y) : new Vector2(s.x, t.preferredHeight);
		}
	}
}
