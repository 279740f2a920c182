// Stand-in for NGUI, the UI package (as the maker modified it): the widget colour and the checkbox
// that UISwitch drives. Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
}

public class UICheckbox : MonoBehaviour
{
	public enum FLAG { Unchecked, Checked }

	public delegate void OnStateChange(FLAG flag);

	public OnStateChange onStateChange;

	public UIWidget checkSprite;

	public float time;

	bool state;

	/// <summary>Setting it tells onStateChange of each change.</summary>
	public bool isChecked
	{
		get { return state; }
		set
		{
			if (state == value) return;
			state = value;
			if (onStateChange != null) onStateChange(value ? FLAG.Checked : FLAG.Unchecked);
		}
	}

	public void OnUserToggle() { isChecked = !isChecked; }
}
