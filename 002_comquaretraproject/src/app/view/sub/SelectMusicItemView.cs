/*
 * Draws one song cell in the selection list and decides which of its overlays to show. Refresh
 * first asks isSelectedFunc whether this song is selected and starts or stops the selection
 * animation. It then hides the lock, mission and challenge overlays and turns on at most one of
 * them, making the album view active or inactive to match. The album is refreshed from itemParams
 * in every case except the locked one, which loads a lock image from albumPath instead.
 */
using Ext.Unity3D;
using Ext.Unity3D.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 楽曲選択アイテムビュー
    /// </summary>
    public class SelectMusicItemView : View
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private AnimationClips anim = default;
        [SerializeField]
        private RectTransform contentsBaseTransform = default;

        [SerializeField]
        private AlbumItemView album = default;

        [SerializeField]
        private GameObject lockBase = default;
        [SerializeField]
        private RawImage lockAlbum = default;

        [SerializeField]
        private GameObject missionBase = default;
        [SerializeField]
        private Text mission = default;

        [SerializeField]
        private GameObject challengeBase = default;
        [SerializeField]
        private Text challenge = default;
        [SerializeField]
        private SpritesComponent challengeCountSprites = default;
        [SerializeField]
        private Image challengeCount = default;

        [SerializeField]
        private RectTransform reflectionTransform = default;

        #endregion // UnityEngine.Inspector

        #region Refresh

        /// <summary>
        /// Refresh
        /// </summary>
        public void Refresh(Params p)
        {
            // isSelectedFunc is called without a null check, so every Params passed here needs it
            // set.
            var isSelected = p.isSelectedFunc(p.musicCode);
            if (isSelected)
            {
                // A scale x of exactly 1 is treated as the resting size. The animation is started
                // only from that size and is not restarted while the scale differs from 1.
                if (this.contentsBaseTransform.localScale.x == 1f)
                {
                    this.anim.Ani.ForcePlay(true);
                }
            }
            else
            {
                // An unselected cell is stopped only if it is off its resting scale or still
                // playing, so idle cells are not force-stopped on every refresh.
                if (this.contentsBaseTransform.localScale.x != 1f ||
                    this.anim.Ani.isPlaying)
                {
                    this.anim.Ani.ForceStop(true);
                }
            }

            // All overlays are cleared first so that a reused cell does not keep one from the song
            // it showed before.
            this.lockBase.SetActive(false);
            this.missionBase.SetActive(false);
            this.challengeBase.SetActive(false);

            // The order of priority is mission, then challenge, then lock, then plain. For
            // example, a song flagged as both mission and locked shows the mission overlay with a
            // full album.
            if (p.isMission)
            {
                this.album.Active();
                this.album.Refresh(p.itemParams, true);
                this.missionBase.SetActive(true);
            }
            else if (p.isChallenge && p.challengeCount > 0)
            {
                this.album.Active();
                this.album.Refresh(p.itemParams, true);
                this.challengeBase.SetActive(true);
                // Counts start at 1 while sprite indices start at 0, so a count of 1 selects
                // sprite 0. A count of 0 cannot reach this line because of the check above.
                this.challengeCount.sprite = this.challengeCountSprites.GetSprite(p.challengeCount - 1);
            }
            else if (p.isLocked)
            {
                this.album.Inactive();
                this.lockBase.SetActive(true);
                Ext.Unity3D.Cdn.WWWManaged.SetCdnTexture(this.lockAlbum, p.albumPath);
            }
            else
            {
                this.album.Active();
                this.album.Refresh(p.itemParams, false);
            }
        }

        /// <summary>
        /// 楽曲選択アイテムビューパラメータ
        /// </summary>
        public class Params
        {
            /// <summary>
            /// 楽曲コード
            /// </summary>
            public short musicCode;

            public Func<short, bool> isSelectedFunc;

            /// <summary>
            /// ミッション有効
            /// </summary>
            public bool isMission;
            /// <summary>
            /// チャレンジ有効
            /// </summary>
            public bool isChallenge;
            /// <summary>
            /// ロック時のアイテム有効
            /// </summary>
            public bool isLocked;
            /// <summary>
            /// ミッションテキスト
            /// </summary>
            public string missionText;
            /// <summary>
            /// チャレンジテキスト
            /// </summary>
            public string challengeText;
            /// <summary>
            /// チャレンジカウント
            /// </summary>
            public int challengeCount;
            /// <summary>
            /// ロック時のアルバムパス
            /// </summary>
            public Ext.Unity3D.Cdn.WWWFile.DownloadPath albumPath;
            /// <summary>
            /// アルバムのパラメータ
            /// </summary>
            public AlbumItemView.Params itemParams;
        }

        #endregion // Refresh
    }
}
