/*
 * Enumerates three position kinds: vocal, dance and rhythm.
 */
namespace com.quaretra.project.client.model.type
{
    public enum PositionType
    {
        VOCAL,
        DANCE,
        RHYTHM,
    }
}
