/*
 * Stacks the popup's message texts vertically, each below the previous by its preferred height
 * plus itemPadding, then sizes the content to reach the bottom of the last text.
 */
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D;

namespace com.quaretra.project.app.view.popup
{
    public class DebugPopup : Popup
    {
        [SerializeField] private float itemPadding;

        protected override void OnBuild()
        {
            base.OnBuild();

            var yPos = 0f;

            for (var i = 0; i < this.MessageTextCount; ++i)
            {
                // The first text keeps its own position and anchors the stack.
                if (i == 0) { continue; }
                yPos = this.messageText[i - 1].rectTransform.anchoredPosition.y - (this.messageText[i - 1].preferredHeight + this.itemPadding);
                this.messageText[i].rectTransform.anchoredPosition = new Vector2(0, yPos);
            }

            var messageText = this.messageText[this.MessageTextCount - 1];
            // Negating the last text's negative anchored y gives its depth. For example, y of -300
            // and height 40 give 190 + 300 + 40 + 250 = 780.
            this.ContentsHeight = 190f + -messageText.rectTransform.anchoredPosition.y + messageText.preferredHeight + 250f;
        }
	}
}
