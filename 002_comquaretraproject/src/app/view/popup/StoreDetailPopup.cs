/*
 * Sizes a scrolling text popup from its message. OnBuild sums the preferred heights of the message
 * texts and adds fixed margins and the OK button height. It grows the contents and enables
 * vertical scrolling only when that sum exceeds the default height.
 */
using UnityEngine.UI;
using Ext.Unity3D;

namespace com.quaretra.project.app.view.popup
{
	public class StoreDetailPopup : Popup
	{
		// serialize
        [UnityEngine.SerializeField] private float defaultMessageY = 172.0f;
		[UnityEngine.SerializeField] private float defaultBtnY = -513.0f;
		[UnityEngine.SerializeField] private float messagePaddingHeight = 70.0f;
		[UnityEngine.SerializeField] private float bottomPaddingHeight = 53.0f;

        protected override void OnBuild()
        {
            base.OnBuild();

			Popup.Params p = paramBuffer;

			float totalHeight = 0.0f;
			for (int i = 0; i < messageText.Length; ++i)
			{
				totalHeight += messageText[i].preferredHeight;
			}

			// Example: text 400 and button 100 give 172 + 400 + 70 + 100 + 53 = 795. The button
			// then sits at -(795 - 100 - 53) = -642, which is used only when 795 exceeds
			// ContentsDefaultHeight.
			float calcContentHeight = defaultMessageY + totalHeight + messagePaddingHeight + btnOk.rectTransform.sizeDelta.y + bottomPaddingHeight;
			float calcBtnY = -(calcContentHeight - btnOk.rectTransform.sizeDelta.y - bottomPaddingHeight);
			bool isVertical = (calcContentHeight > ContentsDefaultHeight);

            ContentsHeight = isVertical ? calcContentHeight : ContentsDefaultHeight;
			btnOk.transform.SetLocalPositionY(isVertical ? calcBtnY : defaultBtnY);
			scroller.vertical = isVertical;
		}
	}
}
