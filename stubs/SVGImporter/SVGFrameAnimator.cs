// Stand-in for the game's SVGFrameAnimator (SVGImporter) (real: plays its frames forward at framesPerSecond
// by scaled time and shows the current one on the sibling SVGRenderer or SVGImage).
// LOOP wraps to the first frame; DEFAULT and STOP_AT_LAST_FRAME stop on the last frame; STOP_AT_FIRST_FRAME
// goes back to the first frame and stops; a stop at the end raises PauseEvent. Like the game's
// ImageAnimation: Play continues from the current frame (it does not rewind), Stop and Pause only halt it.
using System;
using UnityEngine;

namespace SVGImporter
{
    public class SVGFrameAnimator : MonoBehaviour
    {
        public enum LoopType { DEFAULT, LOOP, STOP_AT_LAST_FRAME, STOP_AT_FIRST_FRAME }

        public SVGAsset[] frames;
        public int framesPerSecond = 30;
        public LoopType loopType = LoopType.DEFAULT;
        public int currentFrame;

        public event Action PauseEvent;

        bool isPlaying;
        float timer;

        public int FramesCount => frames != null ? frames.Length : 0;
        public bool IsPlaying => isPlaying;

        // Seconds that one play of the frames takes.
        public float Duration() => (float)FramesCount / framesPerSecond;

        public void Play()
        {
            if (!isPlaying) timer = 0;
            isPlaying = true;
            Show();
        }

        public void Pause() => isPlaying = false;

        public void Stop() => isPlaying = false;

        // Clamped to the frames there are.
        public void GoToFrame(int frame)
        {
            currentFrame = Math.Max(0, Math.Min(frame, FramesCount - 1));
            Show();
        }

        public void JumpToFirstFrame() => GoToFrame(0);

        void Update()
        {
            if (!isPlaying || framesPerSecond <= 0) return;
            float step = 1f / framesPerSecond;
            timer += Time.deltaTime;
            while (isPlaying && timer >= step - 1e-5f)
            {
                timer -= step;
                Advance();
            }
        }

        void Advance()
        {
            int n = FramesCount;
            if (++currentFrame < n) { Show(); return; }
            if (loopType == LoopType.LOOP && n > 0) { currentFrame = 0; Show(); return; }
            currentFrame = loopType == LoopType.STOP_AT_FIRST_FRAME ? 0 : Math.Max(n - 1, 0);
            Show();
            isPlaying = false;
            PauseEvent?.Invoke();
        }

        void Show()
        {
            if (currentFrame < 0 || currentFrame >= FramesCount) return;
            var r = GetComponent<SVGRenderer>();
            if (r != null) r.vectorGraphics = frames[currentFrame];
            var i = GetComponent<SVGImage>();
            if (i != null) i.vectorGraphics = frames[currentFrame];
        }
    }
}
