/*
 * Shows a tip made of an icon and a message. The tip starts hidden, appears after a delay, and
 * then rereads its text at a fixed interval. Setup fills the text once, hides the view and starts
 * a coroutine loop through CoroutineTaskManager; the loop ends when the view is destroyed or Stop
 * clears isSetup. SetText resizes the message and recentres the icon and text as one block.
 */
using Ext.Async;
using Ext.Unity3D;
using Ext.Unity3D.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace com.quaretra.project.app.view.sub
{
    public class TipView : View
    {
        #region UnityEngine.Inspector

        [SerializeField]
        protected UICache iconBase = default;
        [SerializeField]
        protected Image icon = default;
        [SerializeField]
        protected UICache messageBase = default;
        [SerializeField]
        protected Text message = default;

        #endregion // UnityEngine.Inspector

        #region UnityEngine.MonoBehaviour

        private void Awake()
        {
            isSetup = false;
        }

        #endregion // UnityEngine.MonoBehaviour

        #region Setup

        public delegate string OnMessageCallback();

        private bool isSetup;

        public void Setup(float delayTime, float displayTerm, OnMessageCallback callback)
        {
            if ( callback == null )
            {
                return;
            }

            this.isSetup = true;

            string message = callback();
            this.SetText( message );
            this.Inactive();

            // The cancel signal is checked only after each wait, so the loop exits up to one
            // displayTerm after Stop or destruction.
            CoroutineTaskManager.AddTask( this.OnLoop( new CancellableSignal( () => this == null || !isSetup ), delayTime, displayTerm, callback ) );
        }

        private IEnumerator OnLoop( CancellableSignal signal,  float delayTime, float displayTerm, OnMessageCallback callback )
        {
            if ( callback == null )
            {
                yield break;
            }
            
            if (delayTime > 0.0f)
            {
                yield return new WaitForSeconds( delayTime );
            }

            WaitForSeconds wfs = new WaitForSeconds( displayTerm );

            this.Active();
            // With a displayTerm of 0 or less the tip is shown after the delay, but its text is
            // not refreshed again.
            if ( displayTerm > 0 )
            {
                while ( true )
                {
                    string text = callback();
                    // An empty text from the callback keeps the previous message.
                    if (!string.IsNullOrEmpty( text ))
                    {
                        this.SetText( text );
                    }
                    yield return wfs;

                    if (CancellableSignal.IsCanceled( signal ))
                    {
                        yield break;
                    }
                }
            }
        }

        private string SetText( string text )
        {
            if(string.IsNullOrEmpty( text ))
            {
                return null;
            }

            this.message.text = text;

            var con = this.message.GetComponent<ContentSizeFitter>();
            if (con)
            {
                con.SetLayoutHorizontal();
                con.SetLayoutVertical();
            }

            // A message 60 high with 3 lines gives h = 30 and half = 30 × 0.5 × 2 = 30, which
            // raises the icon by 30; a single line gives 0.
            var h = this.message.rectTransform.GetHeight() * 0.5f;

            var lineCount = this.message.cachedTextGeneratorForLayout.lineCount;
            var half = h * 0.5f * ( lineCount - 1 );

            var w1 = this.icon.rectTransform.GetWidth();
            var w2 = this.message.preferredWidth;

            var total = w1 + w2;

            // The combined icon and text width is centred on 0. An icon 40 wide and text 200 wide
            // give a total of 240 and x = -120 + 40 = -80 for both bases.
            var xi = -total * 0.5f + w1;
            var xm = -total * 0.5f + w1;

            this.iconBase.transform.SetLocalPositionXY( xi, half );
            this.messageBase.transform.SetLocalPositionX( xm );

            return text;
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            this.isSetup = false;
            Inactive();
        }

        #endregion // Setup
    }
}
