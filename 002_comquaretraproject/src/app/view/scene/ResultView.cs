/*
 * Result scene screen that exposes its music, score and card-score sub-views and the
 * inspector-tuned animation durations to its caller, and itself handles only a few UI toggles.
 * ShowCardList and ShowNoteCount swap between the card-score list and the note-count panel,
 * keeping visible only the button that leads to the other one. ShowTouchLock and HideTouchLock
 * raise or drop a local overlay together with TopView.TouchLockEnable. Four handlers turn button
 * presses into EVENT values.
 */
using UnityEngine;

using Ext.Async;
using Ext.String;
using Ext.Unity3D;
using Ext.Unity3D.UI;

using com.quaretra.project.app.view.scene;
using com.quaretra.project.app.view.sub;

namespace com.quaretra.project.app.view.scene
{
    public class ResultView : SceneView
    {
        public enum EVENT
        {
            Card,
            Note,
            Menu,
            Next,
        }

        [SerializeField]
        private ResultMusicView  musicView  = null;
        [SerializeField]
        private ResultScoreView  scoreView  = null;

        [SerializeField]
        private UICache noteBase    = null;
        /// <summary>
        /// Note count displays, exposed as a raw array whose length and order are set in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private NoteCount[]     noteCounts    =  null;

        [SerializeField]
        private ResultCardScoreView cardScoreView  = null;

        [SerializeField]
        private UICache btnCard    = null;
        [SerializeField]
        private UICache btnNote    = null;

        [SerializeField]
        private ButtonCache btnMenu  = null;
        [SerializeField]
        private ButtonCache btnNext  = null;


        [SerializeField]
        private UICache touchLock  = null;

        /// <summary>
        /// Timing values for the result animations, with defaults 2, 3 and 4; code can only read
        /// them, and the inspector sets them per scene.
        /// </summary>
        [SerializeField]
        private float scoreAnimTime = 2f;
        [SerializeField]
        private float totalAnimTime = 3f;
        [SerializeField]
        private float successAnimTime = 4f;
        
        public ResultMusicView MusicView { get { return musicView; } }
        public ResultScoreView ScoreView { get { return scoreView; } }

        public UICache NoteBase { get { return noteBase; } }
        public NoteCount[] NoteCounts { get { return noteCounts; } }
        
        public ResultCardScoreView CardScoreView{ get { return cardScoreView; } }

        public ButtonCache BtnMenu { get { return btnMenu; } }
        public ButtonCache BtnNext { get { return btnNext; } }

        /// <summary>
        /// Reads only the local overlay's own active flag, not TopView.TouchLockEnable.
        /// </summary>
        public bool IsTouchLockActive { get { return touchLock.gameObject.activeSelf; } }

        public float ScoreAnimTime { get { return scoreAnimTime; } }
        public float TotalAnimTime { get { return totalAnimTime; } }
        public float SuccessAnimTime { get { return successAnimTime; } }

        /// <summary>
        /// Card list mode hides the card button and the note panel and shows the note button;
        /// ShowNoteCount is its exact mirror.
        /// </summary>
        public void ShowCardList()
        {
            cardScoreView.Active();

            btnCard.gameObject.SetActive( false);
            btnNote.gameObject.SetActive( true);

            noteBase.gameObject.SetActive( false);
        }

        public void ShowNoteCount()
        {
            cardScoreView.Inactive();

            btnCard.gameObject.SetActive( true);
            btnNote.gameObject.SetActive( false);

            noteBase.gameObject.SetActive( true);
        }

        /// <summary>
        /// Sets both the local overlay and the TopView flag; HideTouchLock is the only method here
        /// that clears them again.
        /// </summary>
        public void ShowTouchLock()
        {
            touchLock.gameObject.SetActive( true);
            TopView.TouchLockEnable = true;
        }

        public void HideTouchLock()
        {
            touchLock.gameObject.SetActive( false);
            TopView.TouchLockEnable = false;
        }

        public void OnCard( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Card, go);
        }

        public void OnNote( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Note, go);
        }

        public void OnMenu( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Menu, go);
        }

        public void OnNext( GameObject go)
        {
            DoEvent< EVENT>( EVENT.Next, go);
        }
    }
}
