using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using FluentDateTime;
using System.Timers;
using System.ServiceModel;
using System.Diagnostics;

namespace GARLALIX
{
	public partial class BLEManager
	{
		//These are the data structures of the TempTale data transfer protocol, referred to as RawNet.
		#region BLEManager Constants

		//Network delimiters and network pad value
		const byte RN_DELIM_1 = 0x3C;
		const byte RN_DELIM_2 = 0x7C;
		const byte RN_DELIM_3 = 0x7C;
		const byte RN_DELIM_4 = 0x3E;

		//Communications retry settings
		const long COMM_MS_TIMEOUT = 10000;
		/// <summary>
		/// The long read wait is 10 s. The short, unpair/start and end-session waits are each 500
		/// ms.
		/// </summary>
		const uint READ_TIMEOUT_LONG = 10000;    //10 seconds
		const uint READ_TIMEOUT_SHORT = 500;      //0.5 second / 500 ms
		const uint READ_TIMEOUT_UOR = 500;       //used for "unpair device" and "start comm sess"
		const uint READ_TIMEOUT_END = 500;       //used for "end comm sess ok" and "end comm sess - no upload"
		const int CONN_RETRY_THRESHOLD = 100;
		const int RADIO_RETRY_THRESHOLD = 36000;
		const Int64 KEEP_ALIVE_BLE_RADIO_THRESHHOLD = 1000; //128.5 is the minimum time it takes communications to occur

		//Commands-----------------------------------
		const byte FIRST_CMD = 128;
		/// <summary>
		/// Every command value is FIRST_CMD plus an offset, so all commands lie at 128 or above.
		/// The gaps in the offsets are unused here.
		/// </summary>
		const byte CMD_GET_PINS = FIRST_CMD + 1;
		const byte CMD_GET_DATA = FIRST_CMD + 2;
		const byte CMD_GET_SESS_STATUS = FIRST_CMD + 3;
		const byte CMD_SET_DATE_TIME = FIRST_CMD + 4;
		const byte CMD_LOAD_CONFIG = FIRST_CMD + 5;
		const byte CMD_END_CONFIG = FIRST_CMD + 6;
		const byte CMD_WAIT = FIRST_CMD + 7;
		const byte CMD_CONTINUE = FIRST_CMD + 8;
		const byte CMD_GET_PROGS_STATUS = FIRST_CMD + 9;
		const byte CMD_END_LINK = FIRST_CMD + 10;
		const byte CMD_GET_UNIT_PROPS = FIRST_CMD + 11;
		const byte CMD_GET_CONFIG_NUMS = FIRST_CMD + 12;
		const byte CMD_GET_CONST_PROPS = FIRST_CMD + 13;
		const byte CMD_SET_CONFIG_NUMS = FIRST_CMD + 14;
		const byte CMD_LOAD_SETTINGS = FIRST_CMD + 15;
		const byte CMD_UPDATE_FIRMWARE = FIRST_CMD + 16;
		const byte CMD_LOAD_USERS = FIRST_CMD + 17;
		const byte CMD_END_USERS = FIRST_CMD + 18;
		const byte CMD_SET_UNIT_SN = FIRST_CMD + 19;
		const byte CMD_GET_PAIRED_CENT_ADDR = FIRST_CMD + 22;
		const byte CMD_GET_SCREENSHOT = FIRST_CMD + 35;
		const byte CMD_GET_TOTAL_BYTES = FIRST_CMD + 36;
		const byte CMD_LOAD_AUTO_ALARM_TIMES = FIRST_CMD + 37;
		const byte CMD_UNPAIR_DEVICE = FIRST_CMD + 38;
		const byte CMD_NOTIFY_SESS_OK = FIRST_CMD + 39;
		const byte CMD_CANNOT_UPLOAD = FIRST_CMD + 40;
		const byte CMD_UPLOAD_ONE_EVENT = FIRST_CMD + 41;
		const byte CMD_START_COMM_SESS = FIRST_CMD + 42;
		const byte CMD_END_COMM_SESS_OK = FIRST_CMD + 43;
		const byte CMD_END_COMM_SESS_NO_UPLOAD = FIRST_CMD + 44;
		const byte CMD_RELEASE_DL_HOLDS = FIRST_CMD + 45;
		const byte CMD_NOP = FIRST_CMD + 46;
		const byte CMD_LOAD_STRINGS = FIRST_CMD + 47;
		const byte CMD_END_STRINGS = FIRST_CMD + 48;
		const byte CMD_INHOUSE_PAIR = FIRST_CMD + 49;
		const byte CMD_BLE_PAIR = FIRST_CMD + 50;
		const byte CMD_DUT_PAIR = FIRST_CMD + 51;
		const byte CMD_EN_AUTO_FACT_CAL = FIRST_CMD + 53;
		/// <summary>
		/// This is 128 + 71 = 199 (0xC7). The sub-commands that go with it start right after it, at
		/// 0xC8.
		/// </summary>
		const byte CMD_PREP = FIRST_CMD + 71;

		//Sub-Commands (for CMD_PREP)
		const byte SESS_PREP = 0xC8;
		const byte COMM_READY = 0xC9;
		const byte DATA_PREP = 0xCA;

		//Responses----------------------------------
		const byte ACK = 0xF5;
		const byte NACK = 0xFD;

		//Structure Types----------------------------
		const byte EE_TEMP_DATA = 1;
		const byte EE_CHKLST_DATA = 2;
		const byte EE_SECURITY_DATA = 3;

		//Temp(Corrective) Outcomes---------------------------------
		const byte OUTCOME_IN_RANGE = 1;
		const byte OUTCOME_BELOW_MIN_CUSTOM = 2;
		const byte OUTCOME_ABOVE_MAX_CUSTOM = 3;
		const byte OUTCOME_SUP_PIN_ENTERED = 4;
		const byte OUTCOME_START_CORR_SESS = 5;
		const byte OUTCOME_END_CORR_SESS = 6;
		const byte OUTCOME_CORR_SESS_EXP = 7;
		const byte OUTCOME_CORR_SESS_EXP_FINAL = 8;
		const byte OUTCOME_INSUF_TIME_LAPSE = 9;
		const byte OUTCOME_INSUF_CORR_TIME = 10;
		const byte OUTCOME_FALSE_MEAS = 11;
		const byte OUTCOME_SUP_PIN_OMITTED = 12;
		const byte OUTCOME_PROG_COMPLETE = 13;
		const byte OUTCOME_BELOW_MIN_REMEAS = 14;
		const byte OUTCOME_ABOVE_MAX_REMEAS = 15;
		const byte OUTCOME_BELOW_MIN_UNDO = 16;
		const byte OUTCOME_ABOVE_MAX_UNDO = 17;

		//Tilt Outcomes---------------------------------------------
		const byte OUTCOME_TILT_BELOW_MIN_FAIL = 18;
		const byte OUTCOME_TILT_ABOVE_MAX_FAIL = 19;
		const byte OUTCOME_TILT_START = 20;
		const byte OUTCOME_TILT_DISCARD = 21;
		const byte OUTCOME_TILT_CONSUMED = 22;
		const byte OUTCOME_TILT_END = 23;
		const byte OUTCOME_TILT_EXPIRED = 24;

		//Cook Outcomes---------------------------------------------
		const byte OUTCOME_COOK_ABOVE_MAX = 60;
		const byte OUTCOME_COOK_IN_RANGE = 61;
		const byte OUTCOME_COOK_BELOW_MIN = 62;
		const byte OUTCOME_COOK_END = 63;
		const byte OUTCOME_COOK_PURGE = 64;

		//Cool Outcomes---------------------------------------------
		const byte OUTCOME_COOL_START = 70;
		const byte OUTCOME_COOL_IN_1ST_STAGE = 71;
		const byte OUTCOME_COOL_1ST_COMPLETE = 72;
		const byte OUTCOME_COOL_IN_FINAL_STAGE = 73;
		const byte OUTCOME_COOL_FINAL_COMPLETE = 74;
		const byte OUTCOME_COOL_DISCARD = 75;
		const byte OUTCOME_COOL_REHEAT = 76;
		const byte OUTCOME_COOL_EXPIRED = 77;
		const byte OUTCOME_COOL_IN_SINGLE = 78;
		const byte OUTCOME_COOL_SINGLE_COMPLETE = 79;

		//Not Served Outcomes---------------------------------------
		const byte OUTCOME_NOT_SERVED_HOLD = 90;
		const byte OUTCOME_NOT_SERVED_TILT = 91;
		const byte OUTCOME_NOT_SERVED_COOK = 92;
		const byte OUTCOME_NOT_SERVED_COOL = 93;

		//Answers---------------------------------
		const byte ANSWER_DESIRED_YES = 50;
		const byte ANSWER_UNDESIRED_YES = 51;
		const byte ANSWER_DESIRED_NO = 52;
		const byte ANSWER_UNDESIRED_NO = 53;
		const byte ANSWER_DESIRED_CUSTOM = 54;
		const byte ANSWER_UNDESIRED_CUSTOM = 55;
		const byte ANSWER_MULTI = 57;

		//Record Properties-------------------------------------------------
		const byte EE_ITEM_T = 1;
		const byte EE_ITEM_T_BASE_SIZE = 8;
		const short EE_ITEM_T_MAX = 2000;
		const short EE_ITEM_T_FIRST_ADDR = 512;
		/// <summary>
		/// 65024 is 65536 - 512, the space left after the first item address of 512.
		/// </summary>
		const int EE_ITEM_T_TOTAL_SIZE = 65024;

		const byte EE_CAT_T = 2;
		const byte EE_CAT_T_BASE_SIZE = 5;

		const byte EE_EQUIP_T = 3;                   //Continuous (not guided)
		const byte EE_EQUIP_T_BASE_SIZE = 11;

		const byte EE_TILT_T = 4;                    //Dynamic
		const byte EE_TILT_T_BASE_SIZE = 14;

		const byte EE_PROG_T = 5;
		const byte EE_PROG_T_BASE_SIZE = 12;
		/// <summary>
		/// Each program element set takes 3 bytes, added on top of the 12-byte base record.
		/// </summary>
		const byte EE_PROG_T_ELEM_SET_SIZE = 3;

		const byte EE_CORR_OPT_T = 6;
		const byte EE_CORR_OPT_T_BASE_SIZE = 14;

		const byte EE_SAFE_ZONE_T = 7;
		const byte EE_ZONE_T_BASE_SIZE = 24;

		const byte EE_USER_T = 8;
		const byte EE_USER_T_BASE_SIZE = 15;

		const byte EE_CHKLST_T = 9;
		const byte EE_CHKLST_T_BASE_SIZE = 8;

		const byte EE_TILT_ZONE_T = 10;

		const byte EE_QUES_T = 11;
		const byte EE_QUES_T_BASE_SIZE = 31;
		/// <summary>
		/// This offset of 27 falls inside the 31-byte question record.
		/// </summary>
		const byte QUES_NSLM_OFFSET = 27;

		/// <summary>
		/// Type 16 follows the cook type (15) and not the question type (11). Record type values
		/// only need to stay distinct.
		/// </summary>
		const byte EE_QUESZONE_T = 16;

		const byte EE_PROG_GRP_T = 12;
		const byte EE_PROG_GRP_T_BASE_SIZE = 9;

		const byte EE_COOL_T = 13;
		const byte EE_COOL_T_BASE_SIZE = 19;

		const byte EE_COOL_CORR_OPT_T = 14;
		const byte EE_COOL_CORR_OPT_T_BASE_SIZE = 9;

		const byte COOL_CORR_OPT_NUM_DISCARD = 3;
		const byte COOL_CORR_OPT_NUM_REHEAT = 4;
		const byte COOL_CORR_OPT_NUM_CONTINUE = 5;

		const byte EE_COOK_T = 15;
		const byte EE_COOK_T_BASE_SIZE = 9;

		const byte EE_MULTI_LINE_STRS = 17;
		const byte EE_SINGLE_LINE_STRS = 18;

		const short EE_MLS_CNT = 1;
		/// <summary>
		/// Multi-line strings get 128 bytes each and single-line strings get 32, with one of each
		/// counted.
		/// </summary>
		const byte EE_MLS_ALLOC = 128;
		const short EE_SLS_CNT = 1;
		const byte EE_SLS_ALLOC = 32;

		/* Security Event Codes */
		const byte SEC_CODE_PIN_RESET = 1;
		const byte SEC_CODE_3CONSEC_LOGIN_FAIL = 2;
		const byte SEC_CODE_3CONSEC_SUP_PIN_FAIL = 3;

		const byte WT_FLASH = 0x02;
		const byte ER_FLASH = 0x03;
		const byte STX = 0x55;
		const byte ETX = 0x04;
		const byte DLE = 0x05;

		//Firmware Return Values
		const byte FW_FUTURE = 10;
		const byte FW_CURRENT = 11;
		const byte FW_OLD = 12;
		const byte FW_GOOD = 13;
		const byte FW_BAD = 14;

		//Scanner Constants-----------------------
		const byte ASCII_CODE_CHECKBOX = 23; //Could be 24 or 25
		const byte ASCII_CODE_PROG_GRP = 25; //Could be 26 or 27
		const byte ASCII_CODE_MULTI = 26;    //Could be 28 or 29
		const byte ASCII_CODE_QUES = 27;    //Could be 30 or 31
		const byte ASCII_CODE_COOK = 28;    //Could be 30 or 35
		const byte ASCII_CODE_COOL = 29;    //Could be either of the above, since "C" is used for nothing else, it is established
		const byte ASCII_CODE_TILT = 30;    //Could be 36 or 37
		const byte ASCII_CODE_HOLD = 31;    //Could be 38 or 39

		//Handheld Unit Messages------------------
		const string AMB_FIRMWARE_WARNING = "FirmwareWarning";
		const string AMB_DUP_ID_WARNING = "DuplicateData";
		const string AMB_DUP_ID_EXCEPTION = "DuplicateDataEx";
		const string AMB_STORE_ERROR = "DbStoreError";
		const string AMB_DL_ERROR = "DownloadError";
		const string AMB_CANNOT_UPLOAD = "CannotUpload";
		const string AMB_SEC_EVENTS = "SecurityNotice";
		const string AMB_BACKUP_ERROR = "DbBackupError";
		public const string AMB_CSV_ERROR = "GenerateCsvError";
		public const string AMB_CHECK_RADIO = "CheckBleRadio";
		private const string AMB_COMMPING_EXCEPTION = "CommPingException";
		private const string AMB_UNPAIRED_DEVICE = "UnpairedDevice";
		private const string AMB_DEVICE_UNREACHABLE = "DeviceUnreachable";
		public const string AMB_NO_CONN_DEVICES_DL = "NoConnectedDevicesToDownload";

		//Adjustable constants
		const Int64 UPLOAD_INTERVAL_THRESHHOLD = 1000;
		/// <summary>
		/// The reload interval is 4 × 1000 = 4000 ms.
		/// </summary>
		const Int64 RELOAD_INTERVAL_THRESHHOLD = 1000 * 4;
		/// <summary>
		/// The archive interval is 1000 × 60 × 15 = 900000 ms, which is 15 minutes.
		/// </summary>
		const Int64 ARCHIVE_INTERVAL_THRESHHOLD = 1000 * 60 * 15;
		#endregion

		#region BLEManager Fields
		
		/// <summary>
		/// This field is static, so every BLEManager instance shares the same error text.
		/// </summary>
		public static string errorDetail = "";
		private static System.Windows.Window parentWindow;
		private DownloadProgressWnd statusWindow;

		//Event variables
		private StringBuilder msgSummary;
		private BRADEVAN.HandheldUnit currentUnit;
		private string currentUnitSerialNum;
		private bool isKnownUnit;
		private bool loadingPrograms;
		private List<BRADEVAN.TTEvent> tempDataToStore;
		private List<BRADEVAN.SecurityEvent> secDataToStore;
		private short tempEventCount;
		private short chklstEventCount;

		private short equipmentCount;
		private short tiltCount;
		private short chklstCount;
		private short cookCount;
		private short coolCount;

		//--Program-Relevant Indexing of Steps---------------
		//---------Type: EquipId, TiltId, ChklstId, CookId, CoolId
		private short[][] programEquipCounts;
		private short[][] programTiltCounts;
		private short[][] programChklstCounts;
		private short[][] programCookCounts;
		private short[][] programCoolCounts;

		private Dictionary<short, short> translatedItemIds;
		private Dictionary<short, short> translatedCorrOptIds;
		private Dictionary<short, short> translatedQuestionIds;
		private bool duplicateEventNumFound;
		//do not look for any more duplicates after exception has been struck, 
		private bool twiceDuplicate;                        //since no records will store anyway!
		private bool duplicateDataException;        //flag to prevent the exception from showing more than once

		private HexStore hexStore;

		//Config variables

		private bool configIsDirty;
		private List<BRADEVAN.Zone> questionZones;
		private bool isReadOnlyStation;
		private bool isWriteOnlyStation;
		private bool wasCommSessStarted;
		public bool wasRadioWndLaunched;
		public static bool BluetoothEnabled { get; set; }
		public static bool Bluetooth_ReEnabled { get; set; }

		//Demo variables
		public int demoRecordCount;

		/// <summary>
		/// This is an index into the connected-device list, not a device id.
		/// </summary>
		int devNeedingDL;// int refers to the array index of the currently connected device in the control wrapper list

		//New field for holding the currently connected device
		private BLEConnectedDevice currentConnectedDevice;
		private int radioRetryCount;

		//For program edit -> ble mgr -> calib tab coordination
		private static bool pairedDevCollMissing;

		//Faster Download Implementation - The program gathering is done at the end of the process,
		//as soon as the device goes into correction before completion. However, this info 
		//has to be registered earlier, otherwise the current program structure 
		//will be overwritten for LastReport when you hit end or discard
		private List<BRADEVAN.ProgramGroup> loadedProgramGroups;
		private List<BRADEVAN.IProgram> calendarPrograms;
		private List<BRADEVAN.IProgram> generalPrograms;
		private List<BRADEVAN.IProgram> loadedPrograms;
		private List<BRADEVAN.Equipment> loadedEquipment;
		private List<BRADEVAN.TiltSet> loadedTiltSets;
		private List<BRADEVAN.Checklist> loadedChecklists;
		private List<BRADEVAN.ChecklistItem> loadedQuestions;
		private List<BRADEVAN.CookingGroup> loadedCookingGroups;
		private List<BRADEVAN.CoolingGroup> loadedCoolingGroups;
		private List<BRADEVAN.CookingItem> loadedCookingItems;
		private List<BRADEVAN.FoodItem> loadedItems;

		//Faster Download Implementation Accessors
		public List<BRADEVAN.ProgramGroup> LoadedProgramGroups
		{
			get
			{
				// Only CalendarPrograms is assigned here. The getter then returns
				// loadedProgramGroups as it stands after that call.
				if (loadedProgramGroups == null)
				{
					CalendarPrograms = RetrieveCalendarPrograms();
				}
				return loadedProgramGroups;
			}
			set
			{
				loadedProgramGroups = value;
			}
		}
		public List<BRADEVAN.IProgram> CalendarPrograms
		{
			get
			{
				// The lazy getters below build their list once, on first read. Setting one to null
				// makes the next read rebuild it from the repository.
				if (calendarPrograms == null)
				{
					calendarPrograms = RetrieveCalendarPrograms();
				}
				return calendarPrograms;
			}
			set
			{
				calendarPrograms = value;
			}
		}
		public List<BRADEVAN.IProgram> GeneralPrograms
		{
			get
			{
				if (generalPrograms == null)
				{
					generalPrograms = RetrieveGeneralPrograms();
				}
				return generalPrograms;
			}
			set
			{
				generalPrograms = value;
			}
		}
		public List<BRADEVAN.IProgram> LoadedPrograms
		{
			get
			{
				if (loadedPrograms == null)
				{
					loadedPrograms = RetrievePrograms();
				}
				return loadedPrograms;
			}
			set
			{
				loadedPrograms = value;
			}
		}
		public List<BRADEVAN.Equipment> LoadedEquipment
		{
			get
			{
				if (loadedEquipment == null)
				{
					// Only Item-type programs contribute stored equipment, matched by SmallID.
					// Guided programs add synthesized entries below.
					loadedEquipment = BRADEVAN.Repository.Instance.Equipment.Where(equip => LoadedPrograms.Any(prog => prog.ProgramMemberType == BRADEVAN.MemberType.Multi && Array.Exists(prog.ProgramElements, id => id == equip.SmallID))).ToList();
					//Check for any necessary one-item groups
					bool updateNeeded = false;
					// Ids for synthesized one-item-group equipment start at 10000, above the 9000
					// and 8000 bases used for tilt sets and checklists. Numbering restarts each
					// time this list is rebuilt, so the ids are only stable within one build. For
					// example, two guided programs with 2 and 1 groups get 10000, 10001 and 10002.
					short nextEquipNum = 10000;
					for (short i = 0; i < LoadedPrograms.Count; i++)
					{
						if (LoadedPrograms[i].ProgramMemberType == BRADEVAN.MemberType.Holding)
						{
							//Make sure the item groups and equipment needed are present, and have a corresponding equipment id
							byte groupCount = (byte)EnsureValidLength(LoadedPrograms[i].ProgramElements);
							var groups = BRADEVAN.Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == LoadedPrograms[i].SmallID).ToList();
							// Groups are purged only when the repository holds more groups than
							// the program has elements; fewer groups than elements is left as is.
							if (groups.Count > groupCount)
							{
								//Purge any extraneous item groups
								var missElements = groups.Where(grp => !Array.Exists(LoadedPrograms[i].ProgramElements, id => id == grp.ItemID)).ToList();
								if (missElements.Count > 0)
								{
									for (int j = 0; j < missElements.Count; j++)
									{
										BRADEVAN.Repository.Instance.OneItemGroups.Remove(missElements[j]);
									}
								}
								else
								{
									//Purge duplicates from bottom up
									for (int j = groups.Count - 1; j > 0; j--)
									{
										for (int k = 0; k < j; k++)
										{
											if (groups[k].ItemID == groups[j].ItemID && groups[k].TempZoneID == groups[j].TempZoneID)
											{
												BRADEVAN.Repository.Instance.OneItemGroups.Remove(groups[j]);
												// One match is enough to remove groups[j], so the
												// scan stops there.
												break;
											}
										}
									}
								}
								// Removals so far only touch the in-memory collection. They are
								// written once, after all programs are checked.
								App.Logger.Log(NLog.LogLevel.Trace, "Excess OneItemGroups found for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging groups...");
								updateNeeded = true;
								groups = BRADEVAN.Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID == LoadedPrograms[i].SmallID).ToList();
							}
							else if (groups.Count == 0 && groupCount > 0)
							{
								//Silently handle any programs w/o any group info (do not warn)
								App.Logger.Log(NLog.LogLevel.Trace, "Missing OneItemGroups for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging item references...");
								LoadedPrograms[i].ProgramElements = new short[0];
								//Instant write
								SaveProgramChangeToDB(LoadedPrograms[i]);
							}

							//Add Group to Equipment List
							for (byte j = 0; j < groupCount && j < groups.Count; j++)
							{
								// Each group becomes an equipment entry holding its single item
								// and the group's temperature zone.
								loadedEquipment.Add(new BRADEVAN.Equipment (nextEquipNum++, groups[j].Name, groups[j].TempZoneID, new short[] { groups[j].ItemID }, null));
							}
						}
					}
					//Write any necessary database updates for OneItemGroup removal
					if (updateNeeded)
					{
						BRADEVAN.Repository.Instance.TTDatabase.SaveOneItemGroups(BRADEVAN.Repository.Instance.OneItemGroups, false);
					}
				}
				return loadedEquipment;
			}
			set
			{
				loadedEquipment = value;
			}
		}
		public List<BRADEVAN.TiltSet> LoadedTiltSets
		{
			get
			{
				if (loadedTiltSets == null)
				{
					// Stored tilt sets are matched the same way as equipment: only through
					// Item-type programs, by SmallID.
					loadedTiltSets = BRADEVAN.Repository.Instance.TiltSets.Where(tilt => LoadedPrograms.Any(prog => prog.ProgramMemberType == BRADEVAN.MemberType.Multi && Array.Exists(prog.ProgramElements, id => id == tilt.SmallID))).ToList();
					//Check for any necessary dynamic tilt groups
					bool updateNeeded = false;
					// Synthesized dynamic tilt sets take ids from 9000 upward, one per guided tilt
					// program that still has a group.
					short nextTiltNum = 9000;
					for(short i = 0; i < LoadedPrograms.Count; i ++)
					{
						// Guided tilt programs with an empty element list are skipped, so they are
						// never purged or saved here.
						if(LoadedPrograms[i].ProgramMemberType == BRADEVAN.MemberType.TILT && EnsureValidLength(LoadedPrograms[i].ProgramElements) > 0)
						{
							var groups = BRADEVAN.Repository.Instance.DynamicTiltGroups.Where(grp => grp.ProgramID == LoadedPrograms[i].SmallID).ToList();
							// Only the first dynamic tilt group is kept for a program; every later
							// one is removed from the repository.
							if (groups.Count > 1)
							{
								//Multiple groups associated w/ a program, this is bad, multiple dynamic tilt sets require separate dynamic tilt programs
								for (int j = 1; j < groups.Count; j++)
								{
									BRADEVAN.Repository.Instance.DynamicTiltGroups.Remove(groups[j]);
								}
								App.Logger.Log(NLog.LogLevel.Trace, "Excess DynamicTiltGroups found for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging group...");
								updateNeeded = true;
							}
							else if (groups.Count == 0)
							{
								//Silently handle any programs w/o any group info (do not warn)
								App.Logger.Log(NLog.LogLevel.Trace, "Missing DynamicTiltGroup for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging item references...");
								// Clearing the elements means the next build skips this program,
								// because the length check above fails.
								LoadedPrograms[i].ProgramElements = new short[0];
								//Instant write
								SaveProgramChangeToDB(LoadedPrograms[i]);
							}

							//Add Group to TiltSet List
							if (groups.Count > 0)
							{
								// The synthesized tilt set takes the program's name, not the
								// group's. Its limits, duration and reminders come from the first
								// group.
								loadedTiltSets.Add(new BRADEVAN.TiltSet { SmallID = nextTiltNum++, Name = LoadedPrograms[i].Name, MinInitialTemp = groups[0].MinInitialTemp, MaxInitialTemp = groups[0].MaxInitialTemp, Hours = groups[0].Hours, Mins = groups[0].Mins, EnableTempReminders = groups[0].EnableTempReminders, TempReminderMins = groups[0].TempReminderMins, Items = groups[0].Items });
							}
						}
					}
					//Update database now if needed
					if (updateNeeded)
					{
						// The write happens once, after the loop, and only if something was
						// purged.
						SaveDynamicTiltGroupsToDB(false);
					}
				}
				return loadedTiltSets;
			}
			set
			{
				loadedTiltSets = value;
			}
		}
		public List<BRADEVAN.Checklist> LoadedChecklists
		{
			get
			{
				if (loadedChecklists == null)
				{
					loadedChecklists = BRADEVAN.Repository.Instance.Checklists.Where(cklst => LoadedPrograms.Any(prog => prog.ProgramMemberType == BRADEVAN.MemberType.Multi && Array.Exists(prog.ProgramElements, id => id == cklst.SmallID))).ToList();
					//Check for any necessary dynamic checklists
					bool updateNeeded = false;
					// Synthesized dynamic checklists take ids from 8000 upward, one per guided
					// checklist program with a group.
					short nextChecklistNum = 8000;
					for (short i = 0; i < LoadedPrograms.Count; i++)
					{
						if (LoadedPrograms[i].ProgramMemberType == BRADEVAN.MemberType.Question && EnsureValidLength(LoadedPrograms[i].ProgramElements) > 0)
						{
							var groups = BRADEVAN.Repository.Instance.DynamicChecklists.Where(cklst => cklst.ProgramID == LoadedPrograms[i].SmallID).ToList();
							// As with tilt groups, only the first dynamic checklist survives for a
							// program.
							if (groups.Count > 1)
							{
								//Multiple groups associated w/ a program, this is bad, multiple dynamic checklists require separate dynamic checklist programs
								for (int j = 1; j < groups.Count; j++)
								{
									BRADEVAN.Repository.Instance.DynamicChecklists.Remove(groups[j]);
								}
								App.Logger.Log(NLog.LogLevel.Trace, "Excess DynamicChecklists found for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging groups...");
								updateNeeded = true;
							}
							else if (groups.Count == 0)
							{
								//Silently handle any programs w/o any group info (do not warn)
								App.Logger.Log(NLog.LogLevel.Trace, "Missing DynamicChecklist for program " + LoadedPrograms[i].Name + " (ID# " + LoadedPrograms[i].SmallID + "). Purging item references...");
								LoadedPrograms[i].ProgramElements = new short[0];
								//Instant write
								SaveProgramChangeToDB(LoadedPrograms[i]);
							}

							//Add Group to Checklist List
							if (groups.Count > 0)
							{
								// The checklist is named after the program and holds the first
								// group's items.
								loadedChecklists.Add(new BRADEVAN.Checklist(nextChecklistNum++, LoadedPrograms[i].Name, groups[0].Items));
							}
						}
					}
					//Update database now if needed
					if (updateNeeded)
					{
						SaveDynamicChecklistsToDB(false);
					}
				}
				return loadedChecklists;
			}
			set
			{
				loadedChecklists = value;
			}
		}
		#endregion
	}
}
