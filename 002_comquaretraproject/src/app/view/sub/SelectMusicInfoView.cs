/*
 * Shows the chosen song's detail panel, made of a row of small member cards, a grade bonus bar and
 * a theme bar. Refresh with Params enables the button, card row and bar and fills them. Refresh
 * with null turns all three off and disables the button. Card slots are first positioned and shown
 * or hidden by member count, and then each card view is filled from the matching cardParams entry.
 */
using System.Collections.Generic;
using Ext.String;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 楽曲情報ビュー
    /// </summary>
    public class SelectMusicInfoView : View
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private Button button = default;

        [SerializeField]
        private GameObject cardListBase = default;
        [SerializeField]
        private List<GameObject> cardBaseList = default;
        [SerializeField]
        private List<CardSmallView> cardList = default;

        /// <summary>
        /// Step between card slots when there are six members or fewer.
        /// </summary>
        [SerializeField]
        private float cardInterval = 64.0f;

        /// <summary>
        /// Total width the slots are spread across when there are more than six members.
        /// </summary>
        [SerializeField]
        private float cardArea = 384.0f;

        [SerializeField]
        private GameObject barBase = default;

        [SerializeField]
        private Image gradeIcon = default;

        [SerializeField]
        private GameObject gradeLight = default;

        [SerializeField]
        private Text grade = default;

        [SerializeField]
        private Image themeIcon = default;

        [SerializeField]
        private GameObject themeLight = default;

        [SerializeField]
        private Text theme = default;

        [SerializeField]
        private Color32 enabledColor = default;

        [SerializeField]
        private Color32 disabledColor = default;

        #endregion // UnityEngine.Inspector

        #region Refresh

        public void Refresh(Params p)
        {
            if (p != null)
            {
                this.button.interactable = true;
                this.cardListBase.SetActive(true);
                this.barBase.SetActive(true);

                CardListAllocatePosition(p.memberCount);
                // memberCount drives the loop, so cardList and cardParams each need at least that
                // many entries.
                for (int n = 0; n < p.memberCount; n++)
                {
                    this.cardList[n].Refresh(p.cardParams[n]);
                }

                UpdateGrade(p);
                UpdateTheme(p);
            }
            else
            {
                this.button.interactable = false;
                this.cardListBase.SetActive(false);
                this.barBase.SetActive(false);
            }
        }

        private void UpdateGrade(Params p)
        {
            // The light is switched off first and turned back on only for an active grade, so a
            // refreshed row does not keep a light from its previous data.
            this.gradeLight.SetActive(false);
            if (p.isGrade)
            {
                this.gradeIcon.color = this.enabledColor;
                this.gradeLight.SetActive(true);
                // The text is the sign string written directly before the value formatted by
                // ToCommaSeparatedStringI(3).
                this.grade.text = string.Format("{0}{1}", p.gradeBonusSign, p.gradeBonusValue.ToCommaSeparatedStringI(3));
            }
            else
            {
                this.gradeIcon.color = this.disabledColor;
                this.grade.text = "-";
            }
        }

        private void UpdateTheme(Params p)
        {
            this.themeLight.SetActive(false);
            // A null or empty theme counts as no theme and shows "-" with the disabled tint.
            if (!string.IsNullOrEmpty(p.themeText))
            {
               this.themeIcon.color = this.enabledColor;
                this.theme.text = p.themeText;
            }
            else
            {
                this.themeIcon.color = this.disabledColor;
                this.theme.text = "-";
            }
        }

        private void CardListAllocatePosition(int memberCount)
        {
            // Above six members the cards are spread evenly over cardArea. With the default 384
            // and 7 members, pitch is 384 / 6 = 64, which places the slots at 0, 64, ... 384; with
            // 9 members pitch is 48. At six or fewer the fixed cardInterval is used and pitch is
            // not applied.
            var pitch = this.cardArea / (memberCount - 1);
            for (int n = 0; n < this.cardBaseList.Count; n++)
            {
                var posX = memberCount > 6 ? n * pitch : n * this.cardInterval;
                this.cardBaseList[n].transform.localPosition = new Vector3(posX, 0, 0);
                // Every slot in cardBaseList is positioned, but only the first memberCount slots
                // stay active.
                this.cardBaseList[n].SetActive(n < memberCount);
            }
        }

        /// <summary>
        /// 楽曲選択情報パラメータ
        /// </summary>
        public class Params
        {
            /// <summary>
            /// メンバーカウント
            /// </summary>
            public int memberCount;
            /// <summary>
            /// カードパラメータ
            /// </summary>
            public List<CardSmallView.Params> cardParams;
            /// <summary>
            /// グレード有効
            /// </summary>
            public bool isGrade;
            public string gradeBonusSign;
            public int gradeBonusValue;
            /// <summary>
            /// テーマテキスト
            /// </summary>
            public string themeText;
        }

        #endregion // Refresh
    }
}
