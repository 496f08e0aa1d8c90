namespace bambino.common.sound
{
    /// <summary>
    /// Plays a sequence of sound clips.
    /// </summary>
    public interface ISoundPlayer
    {
        bool play(int[] soundNames, int numSounds, int timing);
        bool canPlay();
        void setActive(bool active);
        void terminate();
        void setVolumeLevel(int level);
        int getVolumeLevel();
    }
}
