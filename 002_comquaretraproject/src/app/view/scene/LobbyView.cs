/*
 * Lobby scene screen: Show and Hide turn the league and news panels, five menu buttons, the more
 * panel and the present button on or off together, and each button handler turns a press into one
 * EVENT value through DoEvent. The present button is the one exception to the bulk toggles, since
 * its visibility follows AdFlg, which the setter applies at once and Show applies again. The two
 * new-mark images are only exposed here, and neither Show nor Hide changes them.
 */
using UnityEngine;

using Ext.Unity3D;
using Ext.Unity3D.UI;

using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.scene
{
    public class LobbyView : SceneView
    {
        /// <summary>
        /// Backdrop container toggled with the rest of the scene in Show and Hide.
        /// </summary>
        [SerializeField]
        private UICache blank = null;
		
        [SerializeField]
        private LobbyLeagueView leagueView = null;
        [SerializeField]
        private LobbyNewsView   newsView   = null;
		
        [SerializeField]
        private ButtonCache btnReady     = null;
        [SerializeField]
        private ButtonCache btnInventory = null;
        [SerializeField]
        private ButtonCache btnCardBook  = null;
        [SerializeField]
        private ButtonCache btnStore     = null;
        [SerializeField]
        private ButtonCache btnMessage   = null;
		
        [SerializeField]
        private UnityEngine.UI.Image cardBookNewMark = null;
        [SerializeField]
        private UnityEngine.UI.Image messageNewMark  = null;

        /// <summary>
        /// Toggled through its GameObject rather than its own Show or Hide, unlike the league and
        /// news panels.
        /// </summary>
        [SerializeField]
        private LobbyMoreView moreView = null;

        [SerializeField]
        private ButtonCache  btnPresent = null;
        /// <summary>
        /// Backing value for AdFlg; Hide does not clear it, so if it was set the present button
        /// returns on the next Show.
        /// </summary>
        private bool adFlg = false;

        public LobbyLeagueView LeagueView { get { return leagueView; } }
        public LobbyNewsView   NewsView   { get { return newsView;   } }
        public ButtonCache     BtnReady   { get { return btnReady;   } }

        public UnityEngine.UI.Image CardBookNewMark { get { return cardBookNewMark; } }
        public UnityEngine.UI.Image MessageNewMark { get { return messageNewMark; } }

        public LobbyMoreView MoreView { get { return moreView; } }
        
        /// <summary>
        /// Setting the flag updates the present button right away, e.g. AdFlg = false while the
        /// lobby is shown hides it immediately; reading just returns the stored value.
        /// </summary>
        public bool AdFlg
        {
            get { return adFlg; }
            set
            {
                adFlg = value;
                if( adFlg == true)
                {
                    btnPresent.gameObject.SetActive( true);
                }
                else
                {
                    btnPresent.gameObject.SetActive( false);
                }
            }
        }

        public enum EVENT
        {
            Ready,
            Inventory,
            CardBook,
            Store,
            Message,

            Present,
        }

        public override void Hide()
        {
            base.Hide();

            blank.gameObject.SetActive( false);

            leagueView.Hide();
            newsView.Hide();

            btnReady.gameObject.SetActive( false);
            btnInventory.gameObject.SetActive( false);
            btnCardBook.gameObject.SetActive( false);
            btnStore.gameObject.SetActive( false);
            btnMessage.gameObject.SetActive( false);
            moreView.gameObject.SetActive( false);


            // Hidden on Hide whatever AdFlg holds, and the flag itself is left unchanged.
            btnPresent.gameObject.SetActive( false);
        }

        public override void Show()
        {
            base.Show();

            blank.gameObject.SetActive( true);

            leagueView.Show();
            newsView.Show();

            btnReady.gameObject.SetActive( true);
            btnInventory.gameObject.SetActive( true);
            btnCardBook.gameObject.SetActive( true);
            btnStore.gameObject.SetActive( true);
            btnMessage.gameObject.SetActive( true);
            moreView.gameObject.SetActive( true);

            // The present button follows the stored flag instead of being forced on like the other
            // buttons.
            if( AdFlg == true)
            {
                btnPresent.gameObject.SetActive( true);
            }
            else
            {
                btnPresent.gameObject.SetActive( false);
            }
        }

        /// <summary>
        /// Each On... handler forwards the pressed GameObject with its matching EVENT value; there
        /// is one handler per enum member.
        /// </summary>
        public void OnReady( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Ready, go);
        }
		
        public void OnInventory( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Inventory, go);
        }
		
        public void OnCardBook( GameObject go)
        {
            DoEvent< EVENT>( EVENT.CardBook, go);
        }
		
        public void OnStore( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Store, go);
        }

        public void OnMessage( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Message, go);
        }

        public void OnPresent( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Present, go);
        }
    }
}
