/*
 * Names the outcome codes stored in TTEvent.OutcomeID so code can test an event's outcome by name
 * instead of by number. Each member carries an explicit value, and that value is the stored code
 * itself, not a position in the list. Members may therefore be reordered freely, but changing a
 * value changes which stored events the member matches.
 */
namespace GARLALIX.Common
{
    /// <summary>
    /// Outcome codes of the probe events (TTEvent.OutcomeID), named by what they record.
    /// </summary>
    public enum TTEvent
    {
        /// <summary>
        /// The values are not consecutive; a code missing from this list has no member to name it.
        /// </summary>
        CorrOptYesWasSignedOff = 10,
        ChecklistMissed = 12,
        CorrOptToBeCompleted = 13,
        DataAppendedChecklist = 14,
        ResultOfDataEntryOnPrior = 15,
        EnforcedChecklistCorrection = 16,
        CorrOptCompleted = 17,
        CorrOptYesWasntSignedOff = 20,
        CompletedSuccessfully = 30,
        CompletedUnsuccessfully = 40,
        ManualClockAdjustUsed = 45,
        FailedStep = 50,
        TimedOutUnknown = 60,
        EndSession = 65,
        InRangeChecklist = 70,
        UserRequestedForcedDevice = 75,
        ResolvedUnknownCheck = 80,
        ProgramComplete = 85,
        RemeasureUndo = 90,
        RegularNA = 100,
        StartSession = 105,
        DownloadStart = 106,
        BeginTilt = 110,
        GlobalStandardization = 140,
        TiltStopMissed = 170,
        U_Opportunity = 180,
        OtherUndoOpp = 190,
        CookApprovedFirstReading = 200,
        CookSessionUnapprovedAfterIncompleteStep = 204,
        RegularYes = 206,
        BeginCooling = 209,
        OtherOpportunity = 212,
        OtherInRange = 214,
        CorrOptNo = 215,
        AmbientTooHigh = 217,
        CorrOptPassed = 218,
        U_InRange = 219
    }
}
