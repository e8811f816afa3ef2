/*
 * Holds the player index passed to a tracker through updatePlayerInfoForDevice.
 */
namespace ClassLibraryPlugin
{
    public class PlayerInfoForDevice
    {
        public int playerIndex;
    }
}
