/*
 * Shows one difficulty choice as a toggle plus a label image, and Refresh sets the toggle state
 * and the label's tint in the same call so the two match.
 */
namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 楽曲難易度ビュー
    /// </summary>
    public class SelectMusicDifficultView : View
    {
        #region UnityEngine.Inspector

        [UnityEngine.SerializeField]
        private UnityEngine.UI.Toggle toggle = default;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image text = default;

        [UnityEngine.SerializeField]
        private UnityEngine.Color32 onTextColor = default;
        [UnityEngine.SerializeField]
        private UnityEngine.Color32 offTextColor = default;

        #endregion // UnityEngine.Inspector

        #region Refresh

        public void Refresh(bool isOn)
        {
            toggle.isOn = isOn;
            // The label is an Image, so the on or off state is shown only through its tint.
            text.color = isOn ? onTextColor : offTextColor;
        }

        #endregion // Refresh
    }
}
