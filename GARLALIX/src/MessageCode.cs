/*
 * Byte codes numbered upward from MinAlarm at 220, each member one more than the one before, so
 * ThermometerBelowMaxAlarmEnd is 239. Inserting a member shifts every later value.
 */
namespace GARLALIX
{
    /// <summary>Alarm and reminder outcomes of an event (TTEvent.OutcomeID).</summary>
    public enum MessageCode : byte
    {
        MinAlarm = 220,
        MinReminder,
        MaxAlarm,
        MaxReminder,
        MinMaxReminder,
        MinMaxAlarmStart,
        MinMaxAlarmEnd,
        MinMinReminder,
        MinMinAlarmStart,
        MinMinAlarmEnd,
        ThermometerMinAlarm,
        ThermometerMaxAlarm,
        ThermometerMinMaxAlarmStart,
        ThermometerMinMaxAlarmEnd,
        ThermometerMinMinAlarmStart,
        ThermometerMinMinAlarmEnd,
        ThermometerAboveMin,
        ThermometerBelowMax,
        ThermometerBelowMaxAlarmStart,
        ThermometerBelowMaxAlarmEnd
    }
}
