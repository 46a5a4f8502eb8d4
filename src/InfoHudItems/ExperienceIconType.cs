/*
 * Names two experience display kinds: per hour and per-hour interval.
 */
namespace ACPlus.InfoHudItems
{
    enum ExperienceIconType
    {
        ExperiencePerHour,
        ExperiencePerHourInterval
    }
}
