// Stand-in for NGUI, the UI package (as the maker modified it): the root, panels, buttons, camera and
// texture widget that the in-game view and the main views use. Nothing is drawn; the state is kept.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

/// <summary>A panel draws its widgets while it is enabled.</summary>
public class UIPanel : MonoBehaviour
{
}

public class UITexture : UIWidget
{
	public Texture mainTexture;

	/// <summary>Set when the texture changes so the panel builds its geometry again.</summary>
	public bool isChanged;
}

/// <summary>
/// A button colours its widget (on the same object) while pressed and while disabled, and its own colour
/// otherwise. The maker added CachedGameObject and PressColor, which shows the pressed colour without a touch.
/// </summary>
public class UIButton : MonoBehaviour
{
	static readonly Color PressedColor = new Color(0.72f, 0.72f, 0.72f, 1f);
	static readonly Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	bool mEnabled = true;
	UIWidget mWidget;
	Color mDefaultColor;

	public GameObject CachedGameObject { get { return gameObject; } }

	public bool isEnabled
	{
		get { return mEnabled; }
		set
		{
			mEnabled = value;
			if (Widget != null) mWidget.color = value ? mDefaultColor : DisabledColor;
		}
	}

	public void PressColor(bool isPressed)
	{
		if (mEnabled && Widget != null) mWidget.color = isPressed ? PressedColor : mDefaultColor;
	}

	UIWidget Widget
	{
		get
		{
			if (mWidget == null)
			{
				mWidget = GetComponent<UIWidget>();
				if (mWidget != null) mDefaultColor = mWidget.color;
			}
			return mWidget;
		}
	}
}

/// <summary>
/// The camera that sends NGUI's touch and other input events. The maker added the static switches
/// EnableProcessTouch and EnableProcessOthers, which the game turns off while the in-game view reads
/// the touches itself.
/// </summary>
public class UICamera : MonoBehaviour
{
	public static bool EnableProcessTouch = true;
	public static bool EnableProcessOthers = true;

	public bool allowMultiTouch = true;
}
