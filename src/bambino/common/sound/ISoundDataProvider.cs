using CSPlatform;

namespace bambino.common.sound
{
    /// <summary>
    /// Hands a sound clip's stream by id, or null when it has no such sound.
    /// </summary>
    public interface ISoundDataProvider
    {
        InputStream getSoundAsStream(int soundName);
    }
}
