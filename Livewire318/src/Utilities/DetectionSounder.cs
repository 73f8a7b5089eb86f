/*
 * Beeps while an output detects: Play starts the sound looping, unless it is already playing, and
 * Stop ends it. The sound is a wav resource, named by its pack URI; both calls may come from any
 * thread.
 */
using System;
using System.Media;
using System.Windows;

namespace Livewire318.Utilities
{
    public class DetectionSounder
    {
        private readonly SoundPlayer Player;
        private bool Playing;

        public DetectionSounder(Uri SoundUri)
        {
            Player = new SoundPlayer(Application.GetResourceStream(SoundUri).Stream);
            Player.Load();
        }

        public void Play()
        {
            lock (Player)
            {
                if (!Playing)
                {
                    Player.PlayLooping();
                    Playing = true;
                }
            }
        }

        public void Stop()
        {
            lock (Player)
            {
                Player.Stop();
                Playing = false;
            }
        }
    }
}
