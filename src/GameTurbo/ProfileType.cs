/*
 * Numeric profile codes, whose values are what the shared map stores.
 */
namespace GameTurbo
{
    public enum ProfileType
    {
        ADAPTIVE_INTELLIGENCE = 0,
        GAME_FIRST = 1,
        LIVESTREAM_FIRST = 2,
        STREAM_FIRST = 3
    }
}
