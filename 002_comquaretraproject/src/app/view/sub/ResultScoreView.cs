/*
 * Result score panel whose parts start hidden and are revealed step by step. Init clears the
 * mission texts, resets and hides the total score and hides the stage badge. SetMission then shows
 * one of three mission layouts, and SetTotalScore can be called repeatedly with a rising progress
 * to count the total up. SetTotalScoreActive reveals that total, and SetSuccess shows and plays
 * the cleared or failed badge.
 */
using UnityEngine;
using UnityEngine.UI;

using Ext.Unity3D;
using Ext.Unity3D.UI;
using Ext.String;

namespace com.quaretra.project.app.view.sub
{
    public class ResultScoreView : View
    {
        /// <summary>
        /// Member order matters: the int value is used as the sprite index, CLEARED 0 and FAILED 1.
        /// </summary>
        public enum StageType
        {
            CLEARED,
            FAILED,
        }

        [SerializeField]
        private Text   missionHeader      =  null;
        [SerializeField]
        private Text   missionText      =  null;
        [SerializeField]
        private Text   noMissionText      =  null;
        [SerializeField]
        private Text   missionScoreText =  null;
        [SerializeField]
        private Text   totalScoreHeader      =  null;
        [SerializeField]
        private Text   totalScoreText   =  null;

        [SerializeField]
        private UICache stageBase  = null;
        [SerializeField]
        private Image    imageStage = null;
        [SerializeField]
        private SpritesComponent  stageSprites  = null;

        public UICache StageBase { get { return stageBase; } }

        public void Init( string totalScoreHeaderText)
        {
            this.missionHeader.gameObject.SetActive( false);
            this.missionText.gameObject.SetActive( false);
            this.noMissionText.gameObject.SetActive( false);
            this.missionScoreText.gameObject.SetActive( false);

            this.totalScoreHeader.text = totalScoreHeaderText;
            this.totalScoreText.text = "0";
            this.totalScoreText.gameObject.SetActive( false);

            this.stageBase.gameObject.SetActive( false);
        }

        public void SetTotalScoreActive()
        {
            totalScoreText.gameObject.SetActive( true);
        }

        public void SetMission( string header, string text, int missionValue)
        {
            // missionValue only chooses the layout and is never displayed: -1 shows the text alone
            // in the no-mission field, -2 shows the header plus the mission text, and any other
            // value shows the header plus the text in the mission score field.
            switch( missionValue)
            {
                case -1:
                {
                    this.noMissionText.gameObject.SetActive( true);
                    this.noMissionText.text = text;

                }
                break;

                case -2:
                {
                    this.missionHeader.gameObject.SetActive( true);
                    this.missionHeader.text = header;
                    this.missionText.gameObject.SetActive( true);
                    this.missionText.text = text;

                }
                break;                

                default:
                {
                    this.missionHeader.gameObject.SetActive( true);
                    this.missionHeader.text = header;
                    this.missionScoreText.gameObject.SetActive( true);
                    this.missionScoreText.text = text;
                }
                break;
            }


        }

        /// <summary>
        /// Below 1, progress scales the total and truncates, e.g. 50000 at 0.25 shows 12500; at 1
        /// or more, including the default, the exact total is shown.
        /// </summary>
        public void SetTotalScore( int totalScore, float progress = 1f)
        {
            if( progress < 1f)
            {
                var view = ( int)( totalScore * progress);
                totalScoreText.text = StringExtension.ToCommaSeparatedStringI( view, 3);
            }
            else
            {
                totalScoreText.text = StringExtension.ToCommaSeparatedStringI( totalScore, 3);
            }
        }

        public void SetSuccess( StageType stageType)
        {
            imageStage.sprite = stageSprites.GetSprite( ( int)stageType);
            // Resizes the image to the chosen sprite so each badge keeps its own size.
            imageStage.SetNativeSize();

            stageBase.gameObject.SetActive( true);
            stageBase.animation.ForcePlay( true);
        }


    }
}
