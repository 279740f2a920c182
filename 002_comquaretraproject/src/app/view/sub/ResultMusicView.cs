/*
 * Fills the result screen's song panel. Refresh shows the album item without its own star base,
 * picks a star animation clip by earned star count and paints every star image with the sprite for
 * the difficulty. The star animation stays hidden until StartAnim turns it on and plays it.
 * GetStarTrans gives out star positions by index.
 */
using Ext.Unity3D;
using Ext.Unity3D.UI;

using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.sub
{
    public class ResultMusicView : View
    {
        public class Params
        {
            public AlbumItemView.Params musicParam;
            public int starCount;
            public int difficult;
        }

        [SerializeField]
        private AlbumItemView album   = null;

        [SerializeField]
        private UICache starAniBase  = null;
        [SerializeField]
        private AnimationClips  starAniClips = null;

        [SerializeField]
        private Image[]  stars        = null;

        [SerializeField]
        private SpritesComponent starSprites  = null;

        public UICache StarAniBase { get { return starAniBase; } }

        /// <summary>
        /// Reports 0 instead of failing when no star array is assigned.
        /// </summary>
        public int StarCount { get { return null != stars ? stars.Length : 0; } }

        public void Refresh( Params p)
        {
            album.Refresh( p.musicParam, false);
            album.StarBase.gameObject.SetActive( false);

            starAniBase.gameObject.SetActive( false);
            // starCount 1 to 3 maps to clip index 0 to 2, e.g. 2 stars selects AniClips[1]; any
            // other count leaves the current clip unchanged.
            switch( p.starCount)
            {
                case 1:
                {
                    starAniBase.ChangeAnimByClip( starAniClips.AniClips[ 0]);
                }
                break;
                case 2:
                {
                    starAniBase.ChangeAnimByClip( starAniClips.AniClips[ 1]);
                }
                break;
                case 3:
                {
                    starAniBase.ChangeAnimByClip( starAniClips.AniClips[ 2]);
                }
                break;
            }

            for( int i = 0; i < stars.Length; ++i)
            {
                stars[ i].sprite = starSprites.GetSprite( p.difficult);
            }
        }

        public void StartAnim( int starCount)
        {
            starAniBase.gameObject.SetActive( true);
            starAniBase.animation.ForcePlay( true);
            starAniBase.animation.Sample();
        }

        /// <summary>
        /// Returns null for an index outside the array, e.g. index 3 with three stars.
        /// </summary>
        public Transform GetStarTrans( int index)
        {
            if( 0 <= index && index < stars.Length)
            {
                return stars[ index].transform;
            }

            return null;
        }
    }
}
