/*
 * Byte codes 1 to 43, one per packet outcome, with no gaps. They do not overlap MessageCode's
 * range of 220 to 239. Being constants, their values are compiled into every caller, so changing
 * one requires rebuilding those callers.
 */
namespace GARLALIX
{
    /// <summary>Outcome codes a handheld sends in a temperature packet; GetTempPacket maps them to TTEvent.OutcomeID.</summary>
    public static class OutcomeCodes
    {
        /// <summary>
        /// Values are assigned by hand, so each new code needs a value that no other constant uses.
        /// </summary>
        public const byte Lit_Eq_Err = 1;
        public const byte Small_Eq_Err = 2;
        public const byte Big_Eq_Err = 3;
        public const byte Lit_Eq_Pass = 4;
        public const byte ReadyToTemp = 5;
        public const byte CheckIn = 6;
        public const byte CheckOut = 7;
        public const byte ManualInput = 8;
        public const byte LogOn = 9;
        public const byte ZonesCleared = 10;
        public const byte ZoneEnabled = 11;
        public const byte ZoneDisabled = 12;
        public const byte PausedForRespop = 13;
        public const byte ContinuedAfterRespop = 14;
        public const byte SvcRdTempOOT = 15;
        public const byte TempOOTRespop = 16;
        public const byte SvcRdTempTooHigh = 17;
        public const byte SvcRdTooLow = 18;
        public const byte SvcRdOK = 19;
        public const byte SvcRdFinalized = 20;
        public const byte SvcRdCancelled = 21;
        public const byte CheckInOtherOpen = 22;
        public const byte CheckOutWrongUser = 23;
        public const byte SPPlug = 24;
        public const byte SPROutOfSpecLinkUp = 25;
        public const byte SPRSIUpdatedLinkUp = 26;
        public const byte SPROutOfSpecLinkDown = 27;
        public const byte SPRShortOot = 28;
        public const byte SPRLongOot = 29;
        public const byte LostCommOutOfSpecLinkUp = 30;
        public const byte LostCommShortOot = 31;
        public const byte LostCommLongOot = 32;
        public const byte LostCommInSpecNowOot = 33;
        public const byte LostCommInSpecNowShortOot = 34;
        public const byte LostCommInSpecNowLongOot = 35;
        public const byte LostCommInSpecNowLinkUp = 36;
        public const byte LostCommResuscitateOot = 37;
        public const byte LostCommResuscitateShortOot = 38;
        public const byte LostCommResuscitateLongOot = 39;
        public const byte SprShockIncidentConfirmLinkUp = 40;
        public const byte SprUnitInspection = 41;
        public const byte SregSPWakeUpEvent = 42;
        /// <summary>
        /// The highest value in use.
        /// </summary>
        public const byte SregSPWakeUpResponseSent = 43;
    }
}
