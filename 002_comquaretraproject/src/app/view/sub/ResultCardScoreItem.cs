/*
 * Scroller row for one card's result. SetItem fills the fixed parts from StaticParams;
 * RefreshCellView then asks the ResultCardScoreView listener for this row's changing score and
 * gauge rate and applies them. The scroller's RefreshActiveCellViews also reaches RefreshCellView,
 * so the score can update without re-binding the static parts.
 */
using UnityEngine;
using UnityEngine.UI;

using Ext.String;

namespace com.quaretra.project.app.view.sub
{
    public class ResultCardScoreItem : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
    {
        /// <summary>
        /// Single Params instance reused by GetParam instead of allocating one per refresh.
        /// </summary>
        private Params paramBuffer;

        [SerializeField]
        private GameObject objLeaderIcon = null;

        [SerializeField]
        private CardSmallView card = null;

        [SerializeField]
        private Text textArtistName = null;
        [SerializeField]
        private Text textThemeName = null;
        [SerializeField]
        private Text textScore = null;

        [SerializeField]
        private Image imageGaugeBar = null;

        private ResultCardScoreView.OnEventListener onEventListener = null;

        public class StaticParams
        {
            public bool isLeader;
            public string artistName;
            public string themeName;

            public CardSmallView.Params cardParams;
        }

        public class Params : System.IDisposable
        {
            public int score;
            public float rate;

            public void Dispose()
            {
                score = 0;
                rate = 0;
            }
        }

        /// <summary>
        /// Always returns the same buffer, zeroed through Dispose, so a reference obtained earlier
        /// is reset too.
        /// </summary>
        public Params GetParam()
        {
            if( null == paramBuffer)
            {
                paramBuffer = new Params();
            }

            paramBuffer.Dispose();
            return paramBuffer;
        }

        public void SetItem( ResultCardScoreView.OnEventListener handler, StaticParams p)
        {
            this.onEventListener = handler;

            // The listener is stored even when p is null, but then nothing is shown and no refresh
            // runs.
            if( null == p)
            {
                return;

            }
            this.objLeaderIcon.SetActive( p.isLeader);
            this.card.Refresh( p.cardParams);
            this.textArtistName.text = p.artistName;
            this.textThemeName.text = p.themeName;

            RefreshCellView();
        }

        public override void RefreshCellView()
        {
            if( null != onEventListener)
            {    
                Refresh( onEventListener( this, this.dataIndex));
            }
        }

        /// <summary>
        /// The score is formatted with ToCommaSeparatedStringI, and rate fills the gauge directly,
        /// e.g. rate 0.25 fills a quarter of it.
        /// </summary>
        private void Refresh( Params p)
        {
            textScore.text = StringExtension.ToCommaSeparatedStringI( p.score, 3);
            imageGaugeBar.fillAmount = p.rate;
        }


    }
}
