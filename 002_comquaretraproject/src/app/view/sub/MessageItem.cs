/*
 * Scroller cell for one message row. SetData copies a Params bundle into the row's texts, icon and
 * action buttons and stores the row's callback; while the message has not yet expired, it also
 * starts a per-frame countdown coroutine. The countdown and the direct path in SetData end the
 * same way: they disable the detail, receipt and delete controls and replace the remaining-time
 * text with the expired text. Because cells are reused, every SetData bumps dataVersion so that a
 * countdown started for earlier data cancels itself. Clicks report the stored ObjectId with a
 * BUTTON_TYPE through the callback.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Ext.Async;
using Ext.Unity3D;
using Ext.Unity3D.UI;

namespace com.quaretra.project.app.view.sub
{
    public class MessageItem : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
    {
        /// <summary>
        /// Everything a row needs, including the clock source timeFunc, which SetData reads once
        /// and the countdown reads every frame, and the unit suffixes appended after each number.
        /// </summary>
        public class Params
        {
            public long   objectId;
            public int    type;

            public string daysText;
            public string hoursText;
            public string minutesText;
            public string secondsText;

            public string expiredText;

            public string subject;
            public string sender;

            /// <summary>
            /// isReceipt selects the receipt button over the delete button; isOdd turns on the
            /// alternate background.
            /// </summary>
            public bool   isReceipt;
            public bool   isOdd;

            public DateTime expiredTime;
            public Func< DateTime> timeFunc;

            public Action< long, BUTTON_TYPE>  clickedCallback;
        }

        public enum BUTTON_TYPE
        {
            Detail,
            Receipt,
            Delete,
        }

        
        public long   ObjectId { get; private set; }

        [SerializeField]
        private Button   btnDetail   =  null;

        [SerializeField]
        private GameObject  objBg  =  null;

        [SerializeField]
        private Image imageType = null;

        [SerializeField]
        private Text     title       =  null;
        [SerializeField]
        private Text     sender       =  null;
        [SerializeField]
        private Text     remainingTime       =  null;
        [SerializeField]
        private Text     expiredTime       =  null;

        [SerializeField]
        private GameObject  objReceipt  =  null;
        [SerializeField]
        private GameObject  objDelete  =  null;
	    
        [SerializeField]
        private SpritesComponent typeSprites = null;

        /// <summary>
        /// Callback from the latest SetData; the click handlers do nothing while it is null.
        /// </summary>
        private Action< long, BUTTON_TYPE>  clickedCallback = null;

        /// <summary>
        /// Set in OnDestroy and read by the countdown's cancel condition.
        /// </summary>
        private bool isDestroy = false;

        /// <summary>
        /// Incremented on each SetData; the countdown captures the value current when it started
        /// and stops once the two differ.
        /// </summary>
        private int dataVersion = 0;

        public void SetData( Params p)
        {
            ObjectId = p.objectId;

            objBg.SetActive( p.isOdd);

            imageType.sprite = typeSprites.GetSprite( p.type);

            title.text = p.subject;
            sender.text = p.sender;

            expiredTime.text = p.expiredText;

            // Both buttons are cleared first so a reused cell never shows both, then exactly one
            // is turned on.
            objReceipt.SetActive( false);
            objDelete.SetActive( false);

            if( p.isReceipt == true)
            {
                objReceipt.SetActive( true);
            }
            else
            {
                objDelete.SetActive( true);
            }

            // Re-enabled here because DisabledMessage may have turned it off for the data this
            // cell held before.
            btnDetail.interactable = true;

            int version = ++dataVersion;
            // The expiry check uses the clock from timeFunc, so an expiredTime equal to or before
            // that reading skips the countdown entirely.
            DateTime now = p.timeFunc();
            if( now < p.expiredTime)
            {
                // The task ends itself once the cell is destroyed, rebound to new data or this object
                // compares equal to null, so a countdown never touches a dead or reused view.
                CoroutineTaskManager.AddTask( RemainingTimeTask( new CancellableSignal( () => null == this || this.isDestroy || version != this.dataVersion, null, 1), p));
            }
            else
            {
                DisabledMessage();
                this.remainingTime.gameObject.SetActive( false);
                this.expiredTime.gameObject.SetActive( true);
            }
            
            clickedCallback = p.clickedCallback;
        }

        private void DisabledMessage()
        {
            btnDetail.interactable = false;
            this.objReceipt.SetActive( false);
            this.objDelete.SetActive( false);
        }

        private void OnDestroy()
        {
            this.isDestroy = true;

        }

        /// <summary>
        /// Each frame it formats the time left from a fresh timeFunc reading and waits for the end
        /// of frame. It then stops silently if canceled, or finishes as expired if that reading had
        /// reached expiredTime. The text shows the largest nonzero unit: 2 days 5 hours left shows
        /// only the days, 0 days 3 h 20 min shows hours and minutes, and 45 min 10 s shows minutes
        /// and seconds.
        /// </summary>
        private IEnumerator RemainingTimeTask( CancellableSignal signal, Params p)
        {
            var wfef = new WaitForEndOfFrame();

            this.remainingTime.gameObject.SetActive( true);
            this.expiredTime.gameObject.SetActive( false);

            while(true)
            {
                var now = p.timeFunc();

                var remainingTime = p.expiredTime - now;
                if( 0 < remainingTime.Days)
                {
                    this.remainingTime.text = string.Format( "{0}{1}", remainingTime.Days, p.daysText);
                }
                else if( 0 < remainingTime.Hours)
                {
                    this.remainingTime.text = string.Format( "{0}{1} {2}{3}", remainingTime.Hours, p.hoursText, remainingTime.Minutes, p.minutesText);
                }
                else
                {
                    this.remainingTime.text = string.Format( "{0}{1} {2}{3}", remainingTime.Minutes, p.minutesText, remainingTime.Seconds, p.secondsText);
                }

                yield return wfef;

                // Cancellation leaves the display untouched; the next SetData sets it again.
                if( CancellableSignal.IsCanceled( signal))
                {
                    yield break;
                }

                // Compares the reading taken before the yield, so the expired state is applied one
                // frame after the last countdown text.
                if( now >= p.expiredTime)
                {
                    break;
                }
            }

            DisabledMessage();
            this.remainingTime.gameObject.SetActive( false);
            this.expiredTime.gameObject.SetActive( true);
        }

        /// <summary>
        /// Each click handler reports ObjectId, which holds the value from the last SetData.
        /// </summary>
        public void OnClickedDetail()
        {
            if( null != clickedCallback)
            {
                clickedCallback( ObjectId, BUTTON_TYPE.Detail);
            }
        }

        public void OnClickedReceipt()
        {
            if( null != clickedCallback)
            {
                clickedCallback( ObjectId, BUTTON_TYPE.Receipt);
            }
        }

        public void OnClickedDelete()
        {
            if( null != clickedCallback)
            {
                clickedCallback( ObjectId, BUTTON_TYPE.Delete);
            }
        }
    }
}
