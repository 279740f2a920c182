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

		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public class Text : MaskableGraphic
	{
		string value = "";
		readonly TextGenerator generator = new TextGenerator();

		public virtual string text
		{
			get { return value; }
			set { this.value = value ?? ""; }
		}

		public int fontSize { get; set; } = 14;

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

	/// <summary>A toggle: a tap turns it over; in a group, turning one on turns the others off.</summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;
		ToggleGroup toggleGroup;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public ToggleGroup group
		{
			get { return toggleGroup; }
			set
			{
				if (toggleGroup) toggleGroup.toggles.Remove(this);
				toggleGroup = value;
				if (toggleGroup)
				{
					toggleGroup.toggles.Add(this);
					if (on) toggleGroup.NotifyToggleOn(this);
				}
			}
		}

		/// <summary>In an active group that can't switch off, the last toggle on stays on.</summary>
		public bool isOn
		{
			get { return on; }
			set
			{
				bool keep = !value && toggleGroup && toggleGroup.isActiveAndEnabled && !toggleGroup.allowSwitchOff && !toggleGroup.toggles.Any(t => t != this && t.on);
				if (on == value || keep) return;
				on = value;
				if (on && toggleGroup) toggleGroup.NotifyToggleOn(this);
				onValueChanged.Invoke(on);
			}
		}

		internal void SwitchOff()
		{
			if (!on) return;
			on = false;
			onValueChanged.Invoke(false);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in toggles.ToArray()) if (t != toggle) t.SwitchOff();
		}

		public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
	}

	/// <summary>
	/// A text field: setting text keeps it within characterLimit, shows it in textComponent (masked for a password)
	/// and tells onValueChanged. A host types into it with Enter, which ends the edit (onEndEdit).
	/// </summary>
	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

		public class OnChangeEvent : UnityEvent<string> { }

		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] Text m_TextComponent;
		[SerializeField] Text m_Placeholder;
		string value = "";

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }

		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value as Text; } }

		public int characterLimit { get; set; }

		public ContentType contentType { get; set; }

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
				if (m_TextComponent) m_TextComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', v.Length) : v;
				if (m_Placeholder) m_Placeholder.enabled = v.Length == 0;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A scroll view: the normalized positions move content within the viewport (0 is the bottom or left end).</summary>
	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }

		public RectTransform viewport { get; set; }

		public bool horizontal { get; set; } = true;

		public bool vertical { get; set; } = true;

		public Vector2 velocity { get; set; }

		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

		RectTransform View { get { return viewport ? viewport : (RectTransform)transform; } }

		/// <summary>How far content can move along an axis: what it overhangs the viewport by.</summary>
		float Overhang(int axis) { return m_Content ? Mathf.Max(0f, axis == 0 ? m_Content.rect.width - View.rect.width : m_Content.rect.height - View.rect.height) : 0f; }

		public Vector2 normalizedPosition
		{
			get
			{
				if (!m_Content) return Vector2.zero;
				var p = m_Content.anchoredPosition;
				float hx = Overhang(0), hy = Overhang(1);
				return new Vector2(hx > 0 ? Mathf.Clamp01(-p.x / hx) : 0f, hy > 0 ? Mathf.Clamp01(1f - p.y / hy) : 1f);
			}
			set
			{
				if (!m_Content) return;
				m_Content.anchoredPosition = new Vector2(-value.x * Overhang(0), (1f - value.y) * Overhang(1));
				onValueChanged.Invoke(normalizedPosition);
			}
		}

		public float horizontalNormalizedPosition
		{
			get { return normalizedPosition.x; }
			set { normalizedPosition = new Vector2(value, normalizedPosition.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return normalizedPosition.y; }
			set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
		}

		public void StopMovement() { velocity = Vector2.zero; }
	}

	/// <summary>Sizes its rectangle to the preferred size of the text on its object, on the axes set to fit.</summary>
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		public FitMode horizontalFit { get; set; }

		public FitMode verticalFit { get; set; }

		public void SetLayoutHorizontal() { Fit(0); }

		public void SetLayoutVertical() { Fit(1); }

		void Fit(int axis)
		{
			var t = GetComponent<Text>();
			if (!t || (axis == 0 ? horizontalFit : verticalFit) == FitMode.Unconstrained) return;
			var r = (RectTransform)transform;
			var s = r.sizeDelta;
			r.sizeDelta = axis == 0 ? new Vector2(t.preferredWidth, s.y) : new Vector2(s.x, t.preferredHeight);
		}
	}
}
