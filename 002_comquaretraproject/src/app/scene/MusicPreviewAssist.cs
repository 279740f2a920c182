/*
 * Plays one music preview at a time through BgmPlayer and can fade it out. PlayPreview stops any
 * current preview, then starts the installed preview file for the given music and tracks it by
 * music code and path. StopPreviewWithFadeOut only records the start time, length and volume. The
 * fade happens as UpdateStopPreviewVolume is called repeatedly, lowering the volume linearly until
 * StopPreview clears all state.
 */
using com.quaretra.project.app.control.contents;
using Ext.Unity3D.Cdn;
using UnityEngine;

namespace com.quaretra.project.app.scene
{
    public class MusicPreviewAssist
    {
        /// <summary>
        /// Null means no preview is playing; pause, resume, stop and fade all do nothing then.
        /// </summary>
        private MiniAudioCS previewHandle;

        private bool isStopPreviewWithFadeOut = false;
        private float stopPreviewWithFadeOutStartSec = 0;
        private float stopPreviewWithFadeOutLengthSec = 0;
        private float stopPreviewWithFadeOutStartVolume = 0;

        /// <summary>
        /// -1 marks no current preview, so any real code counts as a new one.
        /// </summary>
        private short previewMusicCode = -1;
        private string previewPath = string.Empty;

        public void PlayPreview(MusicControl.Data musicData)
        {
            if (!this.IsPlayingPreview(musicData))
            {
                this.StopPreview();
                this.previewMusicCode = musicData.Code;
                this.previewPath = WWWFile.DownloadPath.GetFileInstalledUri(musicData.SoundPreviewDownloadPath);
                this.previewHandle = BgmPlayer.Play(this.previewPath, true, 1f, true, false);
                this.isStopPreviewWithFadeOut = false;
            }
        }

        /// <summary>
        /// A null md counts as already playing, so PlayPreview does nothing for null music data.
        /// </summary>
        public bool IsPlayingPreview(MusicControl.Data md)
        {
            return md != null ? this.previewMusicCode == md.Code : true;
        }

        public void PausePreview()
        {
            if (this.previewHandle != null)
            {
                MiniAudioCS.Pause(this.previewHandle.Handle);
            }
        }

        public void ResumePreview()
        {
            if (this.previewHandle != null)
            {
                MiniAudioCS.Resume(this.previewHandle.Handle);
            }
        }

        public void StopPreview()
        {
            if (this.previewHandle != null)
            {
                bool result = BgmPlayer.Stop(this.previewPath);
                this.previewHandle = null;
                this.previewPath = string.Empty;
                this.previewMusicCode = -1;
                this.isStopPreviewWithFadeOut = false;
            }
        }

        /// <summary>
        /// A preview already at volume 0 or below is stopped at once instead of fading.
        /// </summary>
        public void StopPreviewWithFadeOut(float length)
        {
            if (this.previewHandle != null)
            {
                this.isStopPreviewWithFadeOut = true;
                this.stopPreviewWithFadeOutStartSec = Time.time;
                this.stopPreviewWithFadeOutLengthSec = length;
                this.stopPreviewWithFadeOutStartVolume = MiniAudioCS.GetVolume(this.previewHandle.Handle);
                if (0 >= this.stopPreviewWithFadeOutStartVolume)
                {
                    this.StopPreview();
                }
            }
        }

        public void UpdateStopPreviewVolume()
        {
            if (this.isStopPreviewWithFadeOut)
            {
                float diffSec = Time.time - this.stopPreviewWithFadeOutStartSec;
                // For example, start volume 0.8, length 2s and 0.5s elapsed give progress 0.25 and
                // volume 0.8 × 0.75 = 0.6. Once progress reaches 1, the preview stops and the fade
                // flag is cleared.
                float progress = diffSec / this.stopPreviewWithFadeOutLengthSec;
                if (1 <= progress)
                {
                    this.StopPreview();
                }
                else
                {
                    float progressTmp = 1f - progress;
                    float currentVolume = this.stopPreviewWithFadeOutStartVolume * progressTmp;
                    MiniAudioCS.SetVolume(this.previewHandle.Handle, currentVolume);
                }
            }
        }
    }
}
