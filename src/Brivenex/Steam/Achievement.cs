/*
 * Steam achievement identifiers, sixteen in all, numbered 0 to 15 in listed order; ToString on a
 * member yields its exact name text, and reordering changes every later number.
 */
namespace Brivenex.Steam
{
    public enum Achievement
    {
        ACHIEVEMENT_PROFESSIONALDEVELOPER,
        ACHIEVEMENT_PAWNIT,
        ACHIEVEMENT_HAPPYCAMPERS,
        ACHIEVEMENT_CROSSROADS,
        ACHIEVEMENT_TREEHUGGER,
        ACHIEVEMENT_MARATHON,
        ACHIEVEMENT_ITSALONGROAD,
        ACHIEVEMENT_PATHOFLEAST,
        ACHIEVEMENT_TOWNDESIGNER,
        ACHIEVEMENT_MONEYBAGS,
        ACHIEVEMENT_THEYREMULTIPLYING,
        ACHIEVEMENT_RESTAURANT,
        ACHIEVEMENT_BIGSPENDER,
        ACHIEVEMENT_ABBEYROAD,
        ACHIEVEMENT_MICASA,
        ACHIEVEMENT_VARIETY,
    }
}
