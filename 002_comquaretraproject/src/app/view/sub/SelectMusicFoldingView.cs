/*
 * Fills the header row of a music group with an emblem image, a star sprite picked by difficulty,
 * a star count text, and a play-list title with its count. The caller fills a Param and passes it
 * to Refresh, and Dispose resets the Param so one instance can be filled again for another row.
 */
using Ext.Unity3D.UI;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.sub
{
    /// <summary>
    /// 楽曲ヘッダビュー
    /// </summary>
    public class SelectMusicFoldingView : View
    {
        #region UnityEngine.Inspector

        [SerializeField]
        private Texture2D lockTexture = default;

        [SerializeField]
        private RawImage emblem = default;

        [SerializeField]
        private SpritesComponent starSprites = default;

        [SerializeField]
        private Image star = default;

        [SerializeField]
        private Text starCount = default;

        [SerializeField]
        private Text playListHeader = default;

        [SerializeField]
        private Text playListCount = default;

        #endregion // UnityEngine.Inspector

        #region Refresh

        public void Refresh(Param p)
        {
            // A null path skips the download and shows the lock texture at its own pixel size.
            // Otherwise the CDN helper loads the emblem and is also handed the lock texture.
            if (p.emblemPath != null)
            {
                Ext.Unity3D.Cdn.WWWManaged.SetCdnTexture(emblem, p.emblemPath, lockTexture);
            }
            else
            {
                emblem.texture = lockTexture;
                emblem.SetNativeSize();
            }

            star.sprite = starSprites.GetSprite(p.difficult);
            starCount.text = p.starCount;

            playListHeader.text = p.playListHeader;
            playListCount.text = p.playListCount.ToString();
        }

        public class Param : System.IDisposable
        {
            public Ext.Unity3D.Cdn.WWWFile.DownloadPath emblemPath;
            public int difficult;
            public string starCount;
            public string playListHeader;
            public int playListCount;

            /// <summary>
            /// Dispose only sets the fields back to null and zero so the object can be refilled; it
            /// releases nothing.
            /// </summary>
            public void Dispose()
            {
                this.emblemPath = null;
                this.difficult = 0;
                this.starCount = null;
                this.playListHeader = null;
                this.playListCount = 0;
            }
        }

        #endregion // Refresh
    }
}
