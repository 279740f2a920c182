/*
 * Drives a switch control built from a UICheckbox and an optional draggable knob (Button). Start
 * runs its setup only in play mode: it subscribes to the checkbox's state change, wires the knob's
 * drag callbacks and caches both widget sets. Until Start runs, the cached arrays are null and
 * UpdateColor recolours nothing. A tap or a far enough drag toggles the checkbox. Its state change
 * calls OnUpdateSwitch, which sets TargetPos, and LateUpdate slides the knob toward that target
 * each frame; a TargetPos of -1 means no slide is pending.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/Switch")]
public class UISwitch : MonoBehaviour
{
    public UIWidget[] ChkWidgets { get; protected set; }
    public UIWidget[] ButtonWidgets { get; protected set; }
 
    /// <summary>
    /// Setting this also enables or disables the checkbox and the knob, and recolours both the knob
    /// and the checkbox body. Reading it returns only this component's own enabled flag.
    /// </summary>
    public bool IsEnabled {
        set {
            enabled = Chk.enabled = value;
            if (Button) Button.IsEnabled = value;
            UpdateColor(value ? EnableColor : DisableColor, true);
        }
        get => enabled;
    }

#pragma warning disable CS0649
    // Inspector fields
    public UICheckbox Chk;
    public UIDragAndDrop Button;
	public bool Inverse;
	public UIWidget[] IgnoreColorUpdates;
#pragma warning restore CS0649

    // Public fields
    public float Speed = 0.2f;
    public float CheckDistance = 0.5f;
    public Color EnableColor = Color.white;
    public Color PressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
    public Color DisableColor = new Color(0.390625f, 0.390625f, 0.390625f, 1f);

    protected bool IsOnDragging = false;
    /// <summary>
    /// Knob target in normalized 0..1 space, either 0 or 1 while a slide is pending; -1 means none,
    /// and LateUpdate then skips its work.
    /// </summary>
    protected float TargetPos = -1f;

    // Start is called before the first frame update
    void Start() {
        if (Application.isPlaying == false) {
            return;
        }

        // Keeps the drag threshold that OnDragDrop uses within 0.1..0.9.
        CheckDistance = Mathf.Clamp(CheckDistance, 0.1f, 0.9f);
        Chk.onStateChange += OnCheck;
        Chk.time = 0;
        ChkWidgets = Chk.GetComponentsInChildren<UIWidget>(true);

        if (Button != null) {
            Button.OnEventDragStart = OnDragStart;
            Button.OnEventDragging = OnDragging;
            Button.OnEventDrop = OnDragDrop;
            ButtonWidgets = Button.GetComponentsInChildren<UIWidget>(true);
        }
    }

    protected void OnDragStart(UIDragAndDrop dad) {
        // Cleared here so that a press released without any drag movement counts as a tap in
        // OnDragDrop.
        IsOnDragging = false;
        UpdateColor(PressedColor, false);
    }

    protected void OnDragging(UIDragAndDrop dad) {
        IsOnDragging = true;
    }

    protected void OnDragDrop(UIDragAndDrop dad) {
        UpdateColor(IsEnabled ? EnableColor : DisableColor, false);
        if (IsOnDragging) {
            // The threshold is measured from the knob's resting side. With CheckDistance 0.5 and
            // the knob resting at 0, a drop at 0.6 toggles and a drop at 0.3 slides back; when
            // resting at 1, only a drop below 0.5 toggles.
            Vector2 value = dad.NormalizedPos;
            float p = dad.UseX ? value.x : value.y;
            float normalPos = CalcNormalPos(Chk.isChecked, Inverse);
            if (normalPos == 0) {
                if (p > CheckDistance) {
                    Chk.OnUserToggle();
                } else {
                    OnUpdateSwitch();
                }
            } else {
                if (p < 1 - CheckDistance) {
                    Chk.OnUserToggle();
                } else {
                    OnUpdateSwitch();
                }
            }
        } else {
            Chk.OnUserToggle();
        }
    }

    protected void OnCheck(UICheckbox.FLAG flag) {
        OnUpdateSwitch();
    }

    protected void OnUpdateSwitch() {
        if (Button) {
            // This is -1 when the knob moves on neither axis, which leaves the knob untouched.
            TargetPos = (Button.UseX || Button.UseY) ? CalcNormalPos(Chk.isChecked, Inverse) : -1f;
            if (TargetPos != -1f) {
                Vector2 startPos = Button.NormalizedPos;

                // Snaps and clears the target only when every used axis is already within 0.01 of
                // it; otherwise TargetPos stays set and LateUpdate animates the knob.
                if (!Button.UseX || Mathf.Abs(startPos.x - TargetPos) < 0.01f) {
                    if (!Button.UseY || Mathf.Abs(startPos.y - TargetPos) < 0.01f) {
                        Button.NormalizedPos = new Vector2(TargetPos, TargetPos);
                        TargetPos = -1f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the checkbox state to a knob end: on gives 1, off gives 0, and inverse flips them, so
    /// (true, true) gives 0.
    /// </summary>
    public static float CalcNormalPos(bool on, bool inverse) {
        float a = on ? 1f : 0f;
        return inverse ? 1f - a : a;
    }

    void LateUpdate() {
        if (TargetPos != -1) {
            // Per-frame step, so a full 0..1 travel takes about Speed seconds; for example, Speed
            // 0.2 at 60 fps gives a step of about 0.083.
            float value = Time.deltaTime / Speed;
            var normal = Button.NormalizedPos;
            if (Button.UseX) {
                normal.x += normal.x < TargetPos ? value : -value;
            }

            if (Button.UseY) {
                normal.y += normal.y < TargetPos ? value : -value;
            }

            normal.x = Mathf.Clamp01(normal.x);
            normal.y = Mathf.Clamp01(normal.y);

            // Finishes once any used axis is within 0.01 of the target, then writes the target
            // into both components and clears it.
            if ((Button.UseX && Mathf.Abs(normal.x - TargetPos) < 0.01f) || (Button.UseY && Mathf.Abs(normal.y - TargetPos) < 0.01f)) {
                Button.NormalizedPos = new Vector2(TargetPos, TargetPos);
                TargetPos = -1f;
            } else {
                Button.NormalizedPos = normal;
            }
        }
    }

    /// <summary>
    /// Compares each entry by reference; a null list ignores nothing.
    /// </summary>
    public bool CheckIfIgnoreColorUpdate(UIWidget wd) {
        if (IgnoreColorUpdates != null) {
            int i = 0, len = IgnoreColorUpdates.Length;
            for (; i < len;) {
                if (IgnoreColorUpdates[i] == wd) {
                    return true;
                }
                ++i;
            }
        }
        return false;
    }

    /// <summary>
    /// Knob widgets are recoloured on every call, but body widgets only when body is true; entries
    /// listed in IgnoreColorUpdates are skipped in both loops.
    /// </summary>
    protected void UpdateColor(Color c, bool body) {
        if (ButtonWidgets != null) {
            int i = 0, len = ButtonWidgets.Length;
            for (; i < len;) {
                var wd = ButtonWidgets[i];
                if (CheckIfIgnoreColorUpdate(wd)) {
                    ++i;
                    continue;
                }

                // On the knob, the check sprite takes the colour only while the checkbox is
                // checked.
                if (Chk.checkSprite == wd) {
                    if (Chk.isChecked) {
                        wd.color = c;
                    }
                }
                else {
                    wd.color = c;
                }
                ++i;
            }
        }

        if (body && ChkWidgets != null) {
            int i = 0, len = ChkWidgets.Length;
            for (; i < len;) {
                var wd = ChkWidgets[i];
                if (CheckIfIgnoreColorUpdate(wd)) {
                    ++i;
                    continue;
                }

                if (Chk.checkSprite == wd) {
                    if (Chk.isChecked) {
                        wd.color = c;
                    }
                    else {
                        // While unchecked, the body's check sprite takes only the RGB channels and
                        // keeps its current alpha.
                        Color newC = wd.color;
                        newC.r = c.r;
                        newC.g = c.g;
                        newC.b = c.b;
                        wd.color = newC;
                    }
                }
                else {
                    wd.color = c;
                }
                ++i;
            }
        }
        
    }

    /// <summary>
    /// Places the knob at the end that matches the checkbox state without animation, and cancels
    /// any pending slide.
    /// </summary>
    public void UpdateImmediate() {
        if (Button) {
            float normalPos = CalcNormalPos(Chk.isChecked, Inverse);
            Button.NormalizedPos = new Vector2(normalPos, normalPos);
            TargetPos = -1f;
        }
    }

    public void SetImmediate(bool on) {
        if (Chk) {
            // The state is set first so that UpdateImmediate reads the new value.
            Chk.isChecked = on;
            UpdateImmediate();
        }
    }
}
