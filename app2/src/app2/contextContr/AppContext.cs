/*
 * Holds application-wide configuration and session state for a meter-reading program, reached
 * through one lazily created instance via InstanceAC. Device code lists are kept as delimited
 * constant strings: entries are joined by ':' and fields by ';'. The dictionary properties that
 * hold the parsed code lists are filled from outside. Five warning thresholds are wrapped in
 * SettingsData objects built from min/max/step/default arrays, and several boolean settings.
 * Changing these thresholds or boolean settings writes the new value straight through
 * ControllContext.InstanceCC.Properties. The instance also tracks the current and previous screen,
 * the selected address and device, and hashes of the login password. It also holds three preset
 * STR_PARAM service commands, which are built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Globalization;

using static Redas.All.ClassLibrary.Comunication.RedasMeter;

using app2.dataManipulation;


using System.IO;
using Redas.All.ClassLibrary.Comunication;
using storageUtils;
using EmailUtilsMy;
using app2.gui;
using app2.security;

namespace app2.contextContr
{
    /// <summary>
    /// Mixes compile-time constants, static tables and per-instance state; the static members are
    /// shared even if a second instance is created with the public constructor.
    /// </summary>
    class AppContext
    {
        /// <summary>
        /// static implementation
        /// </summary>
        private static AppContext instance = null;

        /// <summary>
        /// Bounds for the adapter timeout; 254 is hex FE and 1 is hex 01, which lines up with
        /// TimeoutCommAdapter refusing "FF" and "00".
        /// </summary>
        public const uint TIMEOUT_MAX = 254;
        public const uint TIMEOUT_MIN = 1;

        public const string DOWN_BT = "goDown";
        public const string UP_BT = "goUp";
        public const string FILLED_BT = "filled";
        public const string NOT_FILLED_BT = "notFilled";
        public const string RECORD_BT = "record";
        public const string RECORD_STOP_BT = "recordStop";
        public const string EXPORT_BT = "export";

        /// <summary>
        /// Each ':'-separated entry starts with a device type name, followed by ';'-separated pairs
        /// of a value code and a display label, e.g. "VIP4RTN010; 0.2.1; výrobní číslo; 6.8.5;
        /// Aktuální náměr" gives two code/label pairs.
        /// </summary>
        public const string EXPORT_REDUCED_CODES = "RED4WM010; C.1; výrobní číslo; 1.8.0; spotřeba; C.44; datum odečtu; C.43; C.3.8; celk. čas oddálení snímací části vodoměru; celkový čas odečtu; C.3.9; Celkový čas ovlivnění magnetickým polem :" +
            "RED4WM050; C.1; výrobní číslo; 1.8.0; spotřeba; C.44; datum odečtu; C.43; C.3.8; celk. čas oddálení snímací části vodoměru; celkový čas odečtu; C.3.9; Celkový čas ovlivnění magnetickým polem :" +
            "VIP4RTN010; 0.2.1; výrobní číslo; 6.8.5; Aktuální náměr :" +
            "RED4RITN050.c10_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr teplý; C.44; datum odečtu; C.43; čas odečtu :" +
            "RED4RITN050.c11_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr teplý; C.44; datum odečtu; C.43; čas odečtu";

        /// <summary>
        /// Same entry layout with one code/label pair per device; the last entry's key equals
        /// DEVICE_TYPE_UNKNOWN, so devices of unknown type also have a manual entry. Spacing around
        /// separators is not uniform, so split tokens carry padding.
        /// </summary>
        public const string MANUAL_MEASURE_CODES = "RED4WM010;  1.8.0; spotřeba" +
            "  :RED4WM050;  1.8.0; spotřeba" +
            "  :VIP4RTN010; 6.8.5; spotřeba" +
            "  :RED4RITN050.c10_001; 6.8.5; Aktuální náměr" + 
            " :RED4RITN050.c11_001; 6.8.5; Aktuální náměr" +
            " :?????; X.Y.Z; spotřeba";
        
        /// <summary>
        /// Pairs every device type with CODE_ERR_ALL ("F.F") and the value "0", in the same entry
        /// layout as the other code lists.
        /// </summary>
        public const string ERR_MEASURE_CODES = "RED4WM010;  F.F; 0"
            + " :RED4WM050;  F.F; 0"
            + " :VIP4RTN010; F.F; 0"
            + " :RED4RITN050.c10_001; F.F; 0"
            + " :RED4RITN050.c11_001; F.F; 0";

        /// <summary>
        /// Lists the full set of codes per device type, with no labels. The RED4RITN050 entries use
        /// " ; " where the others use "; ", so splitting on ';' alone leaves padded tokens. The
        /// VIP4RTN010 entry starts with CODE_ID_RTN, while the rest start with C.1.
        /// </summary>
        public const string COMPLETE_MEASURE_CODES = "RED4WM010; C.1; F.F; 0.0; C.1; 1.8.1; 1.8.2; 1.8.0; 1.8.99.0; 1.8.99.1; 1.8.99.2; 1.8.99.3; 1.8.99.4; 1.8.99.5; 1.8.99.6; 1.8.99.7; 1.8.99.8; 1.8.99.9; 1.8.99.10; 1.8.99.11; 1.8.99.12; 1.8.99.13; 1.8.99.14; 1.8.99.15; 1.8.99.16; 1.8.99.17; 1.8.99.18; 0.9.2; 0.3.2; 0.C.1; 0.2.1; C.8.1; C.8.2; C.8.0; C.3.8; C.3.9; 1.6.5; 1.6.0; 0.6.0; C.42; C.43; C.44; C.47; C.49; C.50" +
      " :RED4WM050; C.1; F.F; 0.0; C.1; 1.8.1; 1.8.2; 1.8.0; 1.8.99.0; 1.8.99.1; 1.8.99.2; 1.8.99.3; 1.8.99.4; 1.8.99.5; 1.8.99.6; 1.8.99.7; 1.8.99.8; 1.8.99.9; 1.8.99.10; 1.8.99.11; 1.8.99.12; 1.8.99.13; 1.8.99.14; 1.8.99.15; 1.8.99.16; 1.8.99.17; 1.8.99.18; 0.9.2; 0.3.2; 0.C.1; 0.2.1; C.8.1; C.8.2; C.8.0; C.3.8; C.3.9; 1.6.5; 1.6.0; 0.6.0; C.42; C.43; C.44; C.47; C.49; C.50" +
      " :VIP4RTN010; 0.2.1; F.F; C.1; 0.2.1; 6.8.1; 6.8.2; 6.8.3; 6.8.4; 6.8.5; 6.8.99.0; 6.8.99.1; 6.8.99.2; 6.8.99.3; 6.8.99.4; 6.8.99.5; 6.8.99.6; 6.8.99.7; 6.8.99.8; 6.8.99.9; 6.8.99.10; 6.8.99.11; 6.8.99.12; 6.8.99.13; 6.8.99.14; 6.8.99.15; 6.8.99.16; 6.8.99.17; 6.8.99.18; C.45; C.45.1; C.45.2; C.45.3; C.46; C.46.1; C.46.2; C.51; C.43; C.44; C.52; C.47; C.49; C.42; C.50" +
      " :RED4RITN050.c10_001 ; C.1 ; F.F ; C.1 ; 0.2.1 ; 6.8.1 ; 6.8.4 ; 6.8.3 ; 6.8.5 ; 6.8.7 ; 6.8.99.0 ; 6.8.99.1 ; 6.8.99.2 ; 6.8.99.3 ; 6.8.99.4 ; 6.8.99.5 ; 6.8.99.6 ; 6.8.99.7 ; 6.8.99.8 ; 6.8.99.9 ; 6.8.99.10 ; 6.8.99.11 ; 6.8.99.12 ; 6.8.99.13 ; 6.8.99.14 ; 6.8.99.15 ; 6.8.99.16 ; 6.8.99.17 ; 6.8.99.18 ; C.8.1 ; C.8.3 ; C.8.5 ; C.8.7 ; C.45 ; C.45.1 ; C.46 ; C.51 ; C.43 ; C.44 ; C.47 ; C.49 ; C.42 ; C.50 ; C.59 ; C.77" +
      " :RED4RITN050.c11_001 ; C.1 ; F.F ; C.1 ; 0.2.1 ; 6.8.1 ; 6.8.2 ; 6.8.3 ; 6.8.5 ; 6.8.6 ; 6.8.99.0 ; 6.8.99.1 ; 6.8.99.2 ; 6.8.99.3 ; 6.8.99.4 ; 6.8.99.5 ; 6.8.99.6 ; 6.8.99.7 ; 6.8.99.8 ; 6.8.99.9 ; 6.8.99.10 ; 6.8.99.11 ; 6.8.99.12 ; 6.8.99.13 ; 6.8.99.14 ; 6.8.99.15 ; 6.8.99.16 ; 6.8.99.17 ; 6.8.99.18 ; C.8.1 ; C.8.2 ; C.8.3 ; C.8.5 ; C.8.6 ; C.8.7 ; C.45 ; C.45.1 ; C.46 ; C.51 ; C.43 ; C.44 ; C.47 ; C.49 ; C.42 ; C.50 ; C.59 ; C.77";

        /// <summary>
        /// Entries pair a device type, some with a version suffix, with the command names allowed
        /// for it; RED4WM010 appears both with the ".v20_001" suffix and bare. The RED4RITN050
        /// entries are built from separate pieces, so their first field ends with "; " and a
        /// leading space precedes "setim".
        /// </summary>
        public const string DEVICE_COMMANDS_LIST = "RED4WM010.v20_001; setim; clrmx" +
            ":VIP4RTN010.v20_004; setim" +
            ":RED4RITN050.c10_001; "
            + " setim; clrtam" 
            + ":RED4RITN050.c11_001; "
            + " setim; clrtam" +
            ":RED4WM050.v10_001; setim; clrmx" +
            ":RED4WM010; setim; clrmx";

        /// <summary>
        /// Property keys under which the SettingsData thresholds are persisted; each is passed to a
        /// SettingsData constructor in the AppContext constructor.
        /// </summary>
        public const string CODE_TIME_MAX_MINUTES = "timeMaxMinutesDifference_actual";
        public const string CODE_TIME_WARNING = "timeWarning_actual";
        public const string CODE_BACK_FLOW = "backFlow_actual";
        public const string CODE_CONSUMPTION_DIFF = "consumpDiffNum_actual";
        public const string CODE_WMREMOVED = "wmRemoved_actual";

        /// <summary>
        /// Property keys for the three shared boolean command settings in SettingsData; values are
        /// stored as "1" or "0".
        /// </summary>
        public const string CODE_CLRMX = "clrmx_cmd_actual";
        public const string CODE_CLRREMRITN = "clrRemRitn_cmd_actual";
        public const string CODE_TMOUT = "tmout_cmd_actual";

        /// <summary>
        /// Property keys for settings stored by AppContext's own setters, again as "1"/"0" or, for
        /// the export icon list, as the list's string form.
        /// </summary>
        public const string CODE_SHORT_CMD_ON = "shortCmdOn";
        public const string CODE_HIDE_UNITS_IN_EXPORT = "hideUnitsInExport";
        public const string CODE_RESTRICT_FAILED_READINGS = "restrictFailedReadings";
        public const string CODE_EXPORTS_FOR_ICON = "exportsForIcon";
        /// <summary>
        /// A seven-character string of '0'/'1' flags, the same alphabet that
        /// ExportSettingItem.ToString produces.
        /// </summary>
        public const string DEFULT_EXPORTS_FOR_ICON = "0010000";

        /// <summary>
        /// Separator text used in state strings; kept here so writer and reader use the same token.
        /// </summary>
        public const string STATE_APP_DEV_COUNT_SEPARATOR = "_all_";
        /// <summary>
        /// Fallback used by the TimeoutCommAdapter setter whenever a rejected value is given.
        /// </summary>
        public const string TIMEOUT_COMM_ADAPTER_DEFAULT = "1A";

        /// <summary>
        /// Base names for the different storage and export outputs; each names one output kind.
        /// </summary>
        public const string STORAGE_FILE_NEW_MEASURES = "noveOdecty";
        public const string STORAGE_FILE_ALL_MEASURES_COMPLETE = "vsechnyOdecty";
        public const string STORAGE_FILE_REDUCED_MEASURES = "redukovana";
        public const string STORAGE_FILE_BINARY_SERIALIZED = "spravcovska";
        public const string STORAGE_FILE_ALL_SERVICE = "servisni";

        public const string BAD_PASSWD_OR_FILE = "Špatné heslo nebo soubor";
        public const string MANUAL_MEASURE = "Manuální odečet";

        public const string SAY_SIMPLE_EXPORT_OK = "Uložení dat bylo úspěšně provedeno";
        public const string SAY_EXPORT_ALL_OK = "Uložení všech odečtů bylo úspěšně provedeno";
        public const string SAY_EXPORTOVEREMAIL_ALL_OK = "Odeslání všech odečtů po emailu se zdařilo";
        public const string SAY_EXPORT_SERVICE_OK = "Uložení servisních dat bylo úspěšně provedeno";
        public const string SAY_EXPORT_MANAGE_APP_OK = "Uložení dat pro správcovskou aplikaci bylo úspěšně provedeno";
        public const string SAY_COMPLEX_EXPORT_OK = "Komplexní uložení bylo úspěšně provedeno";
        public const string SAY_EXPORT_FAIL = "Uložení dat se nezdařilo";
        public const string SAY_EXPORTOVEREMAIL_ALL_FAIL = "Odeslání odečtů po emailu se nezdařilo";
        public const string SAY_NOT_IMPLEMENTED = "Funkce není zatím implementována";
        public const string SAY_DATARESTORE_FAIL_PASSWORD = "Nepodařilo se načíst data pro obnovu. Pro provedení obnovy je nutné, aby bylo heslo totožné jako pro obnovovaná data";

        public const string DEVICE_TYPE_UNKNOWN = "?????";
        public const string DEVICE_MEASURE_MANUAL = "Manual";

        public const string IMG_GO_UP = "go_up.png";
        public const string IMG_GO_DOWN = "go_down.png";
        public const string IMG_RECORD = "rec.png";
        public const string IMG_RECORD_STOP = "recStop.png";
        public const string IMG_FILLED = "filled.png";
        public const string IMG_NOT_FILLED = "notFilled.png";
        public const string IMG_EXPORT = "save-2-48.png";

        /// <summary>
        /// Composite format with escaped literal h, m and s after hour, minute and second, then two
        /// underscores and the day_month_four-digit-year part; 14:05:09 starts the text as
        /// "14h05m09s__". The result contains no ':' characters.
        /// </summary>
        public const string PARSE_DATE_TIME = "{0:HH\\hmm\\mss\\s__dd_MM_yyyy}";
        /// <summary>
        /// Space-separated day, month, two-digit year, hour, minute and second, e.g. 14:05:09 gives
        /// "... 14 05 09" at the end.
        /// </summary>
        public const string PARSE_DATE_TIME_DEVICE = "{0:dd MM yy HH mm ss}";

        public const string DEFAULT_PASS_STAR = "*";
        public const string DEFAULT_PASS_1 = "<DEVICE_PASSWORD_1>";
        public const string DEFAULT_PASS_2 = "<DEVICE_PASSWORD_2>";

        /// <summary>
        /// Each array is read by the SettingsData constructor as min, max, step, default; here
        /// 1..20 with step 1 and default 10. With four elements, the optional fifth value is
        /// absent, so the setting starts at the default.
        /// </summary>
        public readonly static float[] WARN_TIME_MAX_MINUTES_DIFFERENCE = new float[] { 1, 20, 1, 10 };
        public readonly static float[] WARN_TIME_WARNING_MINUTES_DIFFERENCE = new float[] { 100, 2400, 100, 1200 };
        public readonly static float[] WARN_BACK_FLOW = new float[] { 100, 10000, 100, 1000 };
        public readonly static float[] WARN_CONSUMPTION_DIFF = new float[] { 100, 10000, 100, 1000 };
        public readonly static float[] WARN_WM_REMOVED_TIME = new float[] { 1, 50, 1, 20 };

        /// <summary>
        /// Digits 1-9 only; a string that contains none of them has no non-zero digit.
        /// </summary>
        public readonly static char[] FILTER_NON_ZERO = { '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        /// <summary>
        /// Slot 0 must hold a Control and slot 1 a MenuItem. The DestinationEmailInfo setter casts
        /// them to these types and enables them, so both slots must be filled before an active,
        /// filled destination is assigned.
        /// </summary>
        public object[] EmailGuiElements = new object[2];

        /// <summary>
        /// Maps each eCommand that has user-facing text to its description; looking up a command
        /// without an entry throws KeyNotFoundException.
        /// </summary>
        public readonly static Dictionary<Redas.All.ClassLibrary.Comunication.RedasMeter.eCommand, string> RedasCmdDesc = new Dictionary<eCommand, string>()
        {
            { eCommand.CMD_NULOVANI_MAX_S1 , "Nulování maxim"},
            { eCommand.CMD_SETIM , "Nastavení času"},
            { eCommand.CMD_ODECET , "Odečet"},
            { eCommand.CMD_RYCHLODECET , "Rychloodečet"},
            { eCommand.CMD_GET_FAC_SET , "Zjištění verze RF adaptéru"},
            { eCommand.CMD_GET_FAC_SET_RF , "Zjištění nastavení RF adaptéru"},
            { eCommand.CMD_PING , "Uzavření kanálu"},
            { eCommand.CMD_SET_TIMEOUT , "Nastavení timeoutu"},
            { eCommand.CMD_CLRTAM , "Nulování sejmutí indikátoru"},
        };

        /// <summary>
        /// CODE_ID_WATER and CODE_ID_COMMON share the value "C.1", while RTN devices are identified
        /// by "0.2.1", matching the first code of their entries in COMPLETE_MEASURE_CODES.
        /// </summary>
        public static string CODE_ID_WATER = "C.1";
        public static string CODE_ID_RTN = "0.2.1";
        public static string CODE_ID_COMMON = "C.1";

        /// <summary>
        /// Read by later static initializers (ERR_USER_RTN_DOWN_LOG_AND, CODES_TO_EXPORT_RTN).
        /// Static fields initialize in textual order, so these fields must stay declared above
        /// their users or they would be read as null.
        /// </summary>
        public static string CODE_ERR_ALL = "F.F";

        /// <summary>
        /// Static, so the instance property RepeatMeasure reads and writes one value shared by
        /// every AppContext.
        /// </summary>
        public static int repeatMeasure = 2;

        /// <summary>
        /// Minimum count for the quick-measure path; a plain compile-time integer.
        /// </summary>
        public const int COUNT_MIN_FOR_QUICK_MEASURE = 5;

        public static string STORAGE_REDAS_FOLDER = "Redas";

        public static string STORAGE_MEASURE_LIST_FOLDER = "ml";
        public static string STORAGE_MEASURES_FOLDER = "odmery";
        public static string STORAGE_MEASURES_TRASH_FOLDER = "trash";
        public static string STORAGE_MEASURES_EXPORT_FOLDER = "exporty";
        public static string STORAGE_IMAGES_FOLDER = "img";
        public static string STORAGE_SERVIS_FOLDER = "servis";

        /// <summary>
        /// Divided by 10 with integer division in the constructor, so measureLinesCount starts at
        /// 4, not 4.3.
        /// </summary>
        public static int DEFAULT_LINES_COUNT = 43;
        public static string STRING_ALL = "Vše";
        public static string STRING_OK = "ok";
        public static string STRING_FAIL = "fail";

        public static string DATA_MEASURE_LIST1 = "measure_list2.xml";

        /// <summary>
        /// Row colours for measurement states; COLOR_MEASURE_EMPTY and COLOR_MEASURE_ATTEMPTED are
        /// close reds built from explicit RGB values, the rest use named colours.
        /// </summary>
        public static Color COLOR_MEASURE_EMPTY = Color.FromArgb(255, 100, 80);
        public static Color COLOR_MEASURE_DONE = Color.SpringGreen;
        public static Color COLOR_MEASURE_HALF = Color.Yellow;
        public static Color COLOR_MEASURE_MANUAL = Color.Chartreuse;
        public static Color COLOR_MEASURE_ERROK = Color.Orange;
        public static Color COLOR_MEASURE_ERR_MANIPULATION_OK = Color.Violet;
        public static Color COLOR_MEASURE_EXPORT = Color.LimeGreen;
        public static Color COLOR_MEASURE_ATTEMPTED = Color.FromArgb(255, 120, 100);

        public static string DEFAULT_USERNAME = "k";
        public static string DEFAULT_PASSWORD = "<DEFAULT_PASSWORD>";
        public static bool IS_MELBELIO = false;
        public static bool IS_READPLACE = false;

        /// <summary>
        /// Main values shown per device type in the entry layout of the other code lists. Heat-cost
        /// entries carry two code/label pairs after the ID (6.8.5 and 6.8.1); water meters carry
        /// one (1.8.0).
        /// </summary>
        public const string MAIN_VALUES_CODES =
            "RED4WM010; C.1; výrobní číslo; 1.8.0; Celk. množství" +
            " :RED4WM050; C.1; výrobní číslo; 1.8.0; Celk. množství" +
            " :VIP4RTN010; 0.2.1; výrobní číslo; 6.8.5; Aktuální náměr; 6.8.1; minulý náměr" +
            " :RED4RITN050.c10_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr; 6.8.1; minulý náměr" +
            " :RED4RITN050.c11_001; C.1; výrobní číslo; 6.8.5; Aktuální náměr; 6.8.1; minulý náměr";

        /// <summary>
        /// Static, but rebuilt from scratch by fillStatusHT on every AppContext construction,
        /// replacing any dictionary an earlier instance built.
        /// </summary>
        public static Dictionary<MeasureStatus, string> STATUS_D;

        /// <summary>
        /// Wraps one numeric setting with a valid range and a default. Writes through ActualVal are
        /// clamped to that range: a value outside it becomes the default, and the result is
        /// persisted under propertyKey.
        /// </summary>
        public class SettingsData
        {
            /// <summary>
            /// Static, so all SettingsData instances (five are created by AppContext) share these
            /// three flags; setting Clrmx through any one changes it for all.
            /// </summary>
            private static BoolObjectMy clrmx = new BoolObjectMy(false);
            private static BoolObjectMy tmout = new BoolObjectMy(false);
            private static BoolObjectMy clrRemRitn = new BoolObjectMy(false);

            /// <summary>
            /// min and max bound validateVal; step is only stored and returned, and nothing here
            /// rounds values to it.
            /// </summary>
            private float min, max, step, defVal, actualVal;

            private string propertyKey;

            /// <summary>
            /// vals needs at least four elements: min, max, step, default. A fifth element is taken
            /// as the starting value only if it lies within range. The constructor writes actualVal
            /// directly, so building a SettingsData never touches ControllContext.
            /// </summary>
            public SettingsData(float[] vals, string propertyKey) {
                this.propertyKey = propertyKey;
                this.min = vals[0];
                this.max = vals[1];
                this.step = vals[2];
                this.defVal = vals[3];
                // With {1, 20, 1, 10, 25} the fifth value 25 fails validateVal, so actualVal
                // starts at 10; with {1, 20, 1, 10, 5} it starts at 5.
                if (vals.Length == 5 && validateVal(vals[4]))
                {
                    actualVal = vals[4];
                }else
                {
                    actualVal = vals[3];
                }
                
            }

            /// <summary>
            /// Both ends are inclusive: for the 1..20 range, 1 and 20 are valid, 0.5 and 20.5 are
            /// not.
            /// </summary>
            public bool validateVal(float val) {
                if (val >= min && val <= max)
                {
                    return true;
                }
                return false;
            }

            public void restoreDefault() {
                this.actualVal = this.defVal;
            }

            public float ActualVal
            {
                get { return actualVal; }
                // Invalid values are replaced by the default, not the nearest bound: setting 25 on
                // the 1..20 setting with default 10 stores 10, not 20.
                set {
                    if (validateVal(value))
                    {
                        actualVal = value;
                    }
                    else {
                        actualVal = this.defVal;
                    }
                    // Persists whatever actualVal ended as, including a substituted default, so
                    // the stored property never holds an out-of-range value written through this
                    // setter.
                    ControllContext.InstanceCC.Properties.setProperty(this.propertyKey, actualVal.ToString());
                }
            }

            public float Min
            {
                get { return min; }
            }

            public float Max
            {
                get { return max; }
            }

            public float DefVal
            {
                get { return defVal; }
            }

            public float Step
            {
                get { return step; }
            }

            public BoolObjectMy getClrmxObject() {
                return clrmx;
            }

            /// <summary>
            /// Updates the shared flag first, then persists it as "1" or "0" under CODE_CLRMX;
            /// Tmout and ClrRemRitn below follow the same order with their own keys.
            /// </summary>
            public bool Clrmx
            {
                get {
                    return clrmx.getBool();
                    }
                set {
                    clrmx.setBool(value);
                    ControllContext.InstanceCC.Properties.setProperty(AppContext.CODE_CLRMX, value ? "1" : "0");
                }
            }

            public BoolObjectMy getTmoutObject() {
                return tmout;
            }

            public bool Tmout
            {
                get { return tmout.getBool(); }
                set {
                    tmout.setBool(value);
                    ControllContext.InstanceCC.Properties.setProperty(AppContext.CODE_TMOUT, value ? "1" : "0");
                }
            }

            public BoolObjectMy getClrRemRitnObject() {
                return clrRemRitn;
            }

            public bool ClrRemRitn
            {
                get { return clrRemRitn.getBool(); }
                set {
                    clrRemRitn.setBool(value);
                    ControllContext.InstanceCC.Properties.setProperty(AppContext.CODE_CLRREMRITN, value ? "1" : "0");
                }
            }
        }

        /// <summary>
        /// Each value array is {value code, threshold, message}, with the threshold boxed as float.
        /// Readers must unbox element 1 as float, since casting the boxed 2.5f to double or int
        /// throws InvalidCastException.
        /// </summary>
        public readonly static Dictionary<string, object[]> ERR_BATTERY_LOW = new Dictionary<string, object[]>() {
            {"RED4WM010", new object[]{"C.47", 2.5f, "Nízké napětí baterie"}},
            {"RED4WM050", new object[]{"C.47", 2.5f, "Nízké napětí baterie"}},
            {"VIP4RTN010", new object[]{"C.47", 2.5f, "Nízké napětí baterie"}},
            {"RED4RITN050.c10_001", new object[]{"C.47", 2.5f, "Nízké napětí baterie"}},
            {"RED4RITN050.c11_001", new object[]{"C.47", 2.5f, "Nízké napětí baterie"}}
        };

        /// <summary>
        /// Layout {code prefix, int, int, float threshold, message}. Elements 1 and 2 are boxed
        /// ints and element 3 is a boxed float, so each must be unboxed with its exact type. Only
        /// the two water meter types have entries.
        /// </summary>
        public readonly static Dictionary<string, object[]> ERR_USER_MAX_CONSUMPT_DIFF = new Dictionary<string, object[]>() {
            {"RED4WM010", new object[]{"1.8.99.", 1, 18, 10f, "Velká změna spotřeby"}},
            {"RED4WM050", new object[]{"1.8.99.", 1, 18, 10f, "Velká změna spotřeby"}}
        };

        /// <summary>
        /// Layout {value code, float threshold, message}, defined for the water meter types only.
        /// </summary>
        public readonly static Dictionary<string, object[]> ERR_USER_BACK_FLOW = new Dictionary<string, object[]>() {
            {"RED4WM010", new object[]{"1.8.2", 10f, "Zpětný průtok"}},
            {"RED4WM050", new object[]{"1.8.2", 10f, "Zpětný průtok"}}
        };

        /// <summary>
        /// Same three-element layout as ERR_USER_BACK_FLOW, keyed by the water meter types and
        /// pointing at code C.3.8.
        /// </summary>
        public readonly static Dictionary<string, object[]> ERR_USER_WM_REMOVED_TIME = new Dictionary<string, object[]>() {
            {"RED4WM010", new object[]{"C.3.8", 10f, "Porušení elektronické plomby"}},
            {"RED4WM050", new object[]{"C.3.8", 10f, "Porušení elektronické plomby"}}
        };

        /// <summary>
        /// Per device type, a map from a value code to its label; only the two water meter types
        /// are listed.
        /// </summary>
        public readonly static Dictionary<string, Dictionary<string, string>> ERR_USER_CHECK_NON_ZERO = new Dictionary<string, Dictionary<string, string>>() {
            {"RED4WM010", new Dictionary<string, string>{{"C.3.9", "čas ovlivnění magnetickým polem"}, }},
            {"RED4WM050", new Dictionary<string, string>{{"C.3.9", "čas ovlivnění magnetickým polem"}, }}
        };

        /// <summary>
        /// Layout {code, int, message}. The code is CODE_ERR_ALL read at static initialization, and
        /// element 1 is a boxed int; only the RTN-style device types are listed.
        /// </summary>
        public readonly static Dictionary<string, object[]> ERR_USER_RTN_DOWN_LOG_AND = new Dictionary<string, object[]>() {
            {"VIP4RTN010", new object[]{CODE_ERR_ALL, 8, "Sundání indikátoru"}},
            {"RED4RITN050.c10_001", new object[]{CODE_ERR_ALL, 8, "Sundání indikátoru"}},
            {"RED4RITN050.c11_001", new object[]{CODE_ERR_ALL, 8, "Sundání indikátoru"}},
        };

        /// <summary>
        /// Pairs an export delegate with a checkbox that the item creates itself, using message as
        /// the checkbox text. The checkbox's state is the single source for isOn and ToString.
        /// </summary>
        public class ExportSettingItem
        {
            private CheckBox checkbox;
            private ExporadDataDelegate exporadDataDelegate;
            private string message;
            public string Message
            {
                get { return message; }
                set { message = value; }
            }

            public ExportSettingItem(ExporadDataDelegate exporadDataDelegate, string message, bool checkboxChecked) {
                this.Message = message;
                this.exporadDataDelegate = exporadDataDelegate;
                this.checkbox = new CheckBox();
                this.checkbox.Checked = checkboxChecked;
                this.checkbox.Text = message;
            }

            public bool isOn() {
                return this.checkbox.Checked;
            }

            public CheckBox getCheckBox() {
                return this.checkbox;
            }

            public ExporadDataDelegate getExportDelegate() {
                return this.exporadDataDelegate;
            }

            /// <summary>
            /// Produces one character, "1" when checked and "0" otherwise; ExportIconSettingsList
            /// persists the list's string form built from these items.
            /// </summary>
            public override string ToString() {
                if (this.checkbox.Checked)
                {
                    return "1";
                }
                else {
                    return "0";
                }
            }
        }

        public delegate void ContMeasureDelegate(ArrayList al);
        /// <summary>
        /// Returns a success flag for one export run over the given state holder.
        /// </summary>
        public delegate bool ExporadDataDelegate(StateHolderMy stateHolderMy);
        /// <summary>
        /// Takes the device map, the target status, statuses that block export, an output name and
        /// the state holder, and reports success.
        /// </summary>
        public delegate bool ExportSpecificDelegate(Hashtable allDevicesDMO_HT, MeasureStatus measureStatus, List<MeasureStatus> statusNotReadToExportL, string fileTypeName, StateHolderMy stateHolderMy);
        public delegate bool ValidateDeviceStatusToExport(MeasureStatus deviceStatus, MeasureStatus statusExport, List<MeasureStatus> statusExportSingleStatusesMatchL);
        public delegate string ValidateStringValue(string val);

        /// <summary>
        /// Creates the instance on first read and returns the same object afterwards; the
        /// constructor is public, so objects made with new are separate from this one.
        /// </summary>
        public static AppContext InstanceAC
        {
            get {
                if (instance == null)
                {
                    instance = new AppContext();
                }
                return instance;
            }
        }

        public DisplayStateMyI DisplayStateMyI { get; set; }

        public string LastExportReport { get; set; }
        private Hashtable deviceIdHT;

        public string commPort;

        /// <summary>
        /// Each write is persisted at once as "1"/"0"; the getter returns only the in-memory field.
        /// </summary>
        public bool HideUnitsInExport
        {
            get { return hideUnitsInExport; }
            set {
                hideUnitsInExport = value;
                ControllContext.InstanceCC.Properties.setProperty(AppContext.CODE_HIDE_UNITS_IN_EXPORT, value ? "1" : "0");

            }
        }

        public bool RestrictFailedReadings
        {
            get { return restrictFailedReadings; }
            set {
                restrictFailedReadings = value;
                ControllContext.InstanceCC.Properties.setProperty(AppContext.CODE_RESTRICT_FAILED_READINGS, value ? "1" : "0");
            }
        }

        /// <summary>
        /// Stores any value, including null. Only when it is non-null, Active and Filled does it
        /// enable the two GUI elements from EmailGuiElements; it never disables them.
        /// </summary>
        public EmailUtilsMy.DestinationEmailInfo DestinationEmailInfo
        {
            get { return destinationEmailInfo; }
            set {
                this.destinationEmailInfo = value;
                if (value != null && destinationEmailInfo.Active && destinationEmailInfo.Filled) {
                    ((Control)EmailGuiElements[0]).Enabled = true;
                    ((MenuItem)EmailGuiElements[1]).Enabled = true;
                }
            }
        }

        /// <summary>
        /// The setter persists the string form read back through InstanceAC rather than through
        /// this instance, so the stored value comes from the singleton's list.
        /// </summary>
        public ListMyToString<ExportSettingItem> ExportIconSettingsList
        {
            get { return exportIconSettingsList; }
            set {
                exportIconSettingsList = value;
                ControllContext.InstanceCC.Properties.setProperty(AppContext.CODE_EXPORTS_FOR_ICON, InstanceAC.ExportIconSettingsList.ToString());
            }
        }

        private double timeMaxMinutesDifference;
        private double timeWarningMinutesDifference;
        private float backFlow;
        private float consumptionDiff;
        private List<FileInfo> savedStateL;
        private string timeoutCommAdapter;

        /// <summary>
        /// Parsed forms of the delimited code strings; this class only stores them through their
        /// properties, and they stay null until something assigns them.
        /// </summary>
        private Dictionary<string, string[]> deviceCodesD;
        private Dictionary<string, string[][]> deviceReducedCodesD;

        private Dictionary<string, string[][]> manualMeasureCodesD;
        private Dictionary<string, string[][]> errMeasureCodesD;
        private Dictionary<string, string[][]> mainValuesCodesD;
        private MenuItem shortCmdOnMI;
        private bool hideUnitsInExport;
        private bool restrictFailedReadings;
        private EmailUtilsMy.DestinationEmailInfo destinationEmailInfo;
        private ListMyToString<ExportSettingItem> exportIconSettingsList;
        private bool checkComPorts = true;

        private NumberFormatInfo nfi;

        /// <summary>
        /// Address and device selection for the current screen; setSelectedObjectNull clears the
        /// address fields but leaves deviceNumber and deviceNumberMeasuring as they are.
        /// </summary>
        private string streetName, streetNumber, flatNumber, lastName, floorNumber, deviceNumber,deviceNumberMeasuring;
        private string[] pastMeasureDone;
        private string pastDeviceNumberMeasured;
        private AddrMO addr_MO;
        private Dictionary<string, string> measureDevice;

        private FileInfo saveStateFI;
        private string saveStateBasePath;
        private int measureLinesCount;
        private string loginUsername;
        private string loginPassword;
        private byte[] defaultLoginUserHash;
        private byte[] defaultLoginPassHash;
        private byte[] passwdMD5Crypt;
        private byte[] passwdSHA1Hash;
        private byte[] defaultCryptPassHash;
        private string fileML;

        /// <summary>
        /// Preset command parameters built by initServiceCmds and exposed read-only through
        /// ParamTime, ParamClrmx and ParamClrTam.
        /// </summary>
        private STR_PARAM paramTime;
        private STR_PARAM paramClrmx;
        private STR_PARAM paramClrTam;

        private SettingsData settingTimeMaxSet;
        private SettingsData settingTimeWarning;
        private SettingsData settingBackFlow;
        private SettingsData settingConsumpDiff;
        private SettingsData settingWmRemoved;

        public bool TreeViewEnabled
        {
            get { return treeViewEnabled; }
            set { treeViewEnabled = value; }
        }

        public MenuItem TurnEncryptionOffByMeasure { get; set; }
        public bool AllowMaxResetCMD { get; set; }

        private bool treeViewEnabled;
        
        /// <summary>
        /// Every write moves the old value into statePrev, so assigning the same screen twice makes
        /// statePrev equal stateCurrent.
        /// </summary>
        public StateScreen StateCurrent
        {
            get { return stateCurrent; }
            set {
                statePrev = stateCurrent;
                stateCurrent = value;
            }
        }

        public StateScreen StatePrev
        {
            get { return statePrev; }
            set { statePrev = value; }
        }

        public ListViewItem LastSelectedItem { get; set; }

        /// <summary>
        /// Sets the current screen, but keeps statePrev unchanged while the current screen is one
        /// of the three InsideMeasure states. For example, from screen X, calling with
        /// InsideMeasure_dev gives prev=X; a following call with InsideMeasure_detail keeps prev=X
        /// because the current screen was InsideMeasure_dev.
        /// </summary>
        public void setStateCurrent_noUpdate(StateScreen ss) {
            switch (this.stateCurrent)
            {
                case StateScreen.InsideMeasure_dev:
                    break;
                case StateScreen.InsideMeasure_mainVal:
                    break;
                case StateScreen.InsideMeasure_detail:
                    break;
                default:
                    this.statePrev = this.stateCurrent;
                    break;
            }
            this.stateCurrent = ss;
        }

        StateScreen stateCurrent, statePrev;

        private Dictionary<string, Redas.All.ClassLibrary.Comunication.RedasMeter.eCommand[]> deviceCommandMappingD;

        /// <summary>
        /// The order below matters: thresholds are created first, then the screen state, port and
        /// line count are set. initServiceCmds and fillStatusHT run last, and the latter replaces
        /// the shared static STATUS_D.
        /// </summary>
        public AppContext() {
            // The WARN arrays have four elements, so each setting starts at its default. Because
            // these go through the SettingsData constructor, nothing is written to the properties
            // store here.
            settingTimeMaxSet = new SettingsData(WARN_TIME_MAX_MINUTES_DIFFERENCE, CODE_TIME_MAX_MINUTES);
            settingTimeWarning = new SettingsData(WARN_TIME_WARNING_MINUTES_DIFFERENCE, CODE_TIME_WARNING);
            settingBackFlow = new SettingsData(WARN_BACK_FLOW, CODE_BACK_FLOW);
            settingConsumpDiff = new SettingsData(WARN_CONSUMPTION_DIFF, CODE_CONSUMPTION_DIFF);
            settingWmRemoved = new SettingsData(WARN_WM_REMOVED_TIME, CODE_WMREMOVED);
            AllowMaxResetCMD = false;
            nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            // Assigned through the property, so statePrev receives the enum's default value.
            StateCurrent = StateScreen.NotDownloaded;
            streetName = null;
            streetNumber = null;
            flatNumber = null;
            lastName = null;
            addr_MO = null;
            measureDevice = null;
            // Starts with the static COMM_PORT value "com0".
            CommPort = COMM_PORT;
            // 43 / 10 in integer arithmetic gives 4.
            measureLinesCount = DEFAULT_LINES_COUNT / 10;
            initServiceCmds();
            fillStatusHT();
        }

        /// <summary>
        /// The three presets share the same str_device open/close flags and differ only in command
        /// and in the heslo value: the clear-indicator command uses DEFAULT_PASS_1, the other two
        /// use DEFAULT_PASS_STAR.
        /// </summary>
        private void initServiceCmds() {
            paramTime = new STR_PARAM();
            paramTime.command = eCommand.CMD_SETIM;
            paramTime.heslo = DEFAULT_PASS_STAR;
            paramTime.str_device.no_open = true;
            paramTime.str_device.no_close = false;

            paramClrmx = new STR_PARAM();
            paramClrmx.command = eCommand.CMD_NULOVANI_MAX_S1;
            paramClrmx.heslo = DEFAULT_PASS_STAR;
            paramClrmx.str_device.no_open = true;
            paramClrmx.str_device.no_close = false;

            paramClrTam = new STR_PARAM();
            paramClrTam.command = eCommand.CMD_CLRTAM;
            paramClrTam.heslo = DEFAULT_PASS_1;
            paramClrTam.str_device.no_open = true;
            paramClrTam.str_device.no_close = false;
        }

        /// <summary>
        /// Looks the status up in the shared STATUS_D; a status without an entry throws
        /// KeyNotFoundException, and calling this before any AppContext is built fails because
        /// STATUS_D is still null.
        /// </summary>
        public string getStatusText(MeasureStatus ms) {
            return STATUS_D[ms];
        }

        /// <summary>
        /// Uses Add, which throws on a duplicate key; it works here because STATUS_D is replaced
        /// with a new empty dictionary first.
        /// </summary>
        private void fillStatusHT() {
            STATUS_D = new Dictionary<MeasureStatus, string>();
            STATUS_D.Add(MeasureStatus.NotDefined, "Nezn.");
            STATUS_D.Add(MeasureStatus.NotMeasured, "Ne");
            STATUS_D.Add(MeasureStatus.Ok, "Ano");
            STATUS_D.Add(MeasureStatus.ChangedRF, "!=RF");
            STATUS_D.Add(MeasureStatus.ErrValueOK, "Ano(Err)");
            STATUS_D.Add(MeasureStatus.ErrUserManipValueOK, "Ano(Ovlivnění)");
            STATUS_D.Add(MeasureStatus.Manual, "Ručně");
            STATUS_D.Add(MeasureStatus.Error_conn, "Err(Conn)");
            STATUS_D.Add(MeasureStatus.Error_signal, "Err(Sign)");
            STATUS_D.Add(MeasureStatus.Error_usr, "Err(Usr)");
            STATUS_D.Add(MeasureStatus.Error_dev, "Err(Dev)");
            STATUS_D.Add(MeasureStatus.Error_AddrId, "Err(ID!=RF)");
            STATUS_D.Add(MeasureStatus.Error_RfAddr, "Err(RF Addresa)");
            STATUS_D.Add(MeasureStatus.Exported, "Uloženo");
            STATUS_D.Add(MeasureStatus.ServiceCmdOK, "Servisní(Ano)");
            STATUS_D.Add(MeasureStatus.NotCompleted, "Spoj. nedokončeno");
            STATUS_D.Add(MeasureStatus.Attempted, "Spoj. nenavázáno");
        }

        public string CommPort
        {
            get { return commPort; }
            set { commPort = value; }
        }

        public string StreetName
        {
            get { return streetName; }
            set { streetName = value; }
        }

        public string StreetNumber
        {
            get { return streetNumber; }
            set { streetNumber = value; }
        }

        public string FlatNumber
        {
            get { return flatNumber; }
            set { flatNumber = value; }
        }

        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        public string FloorNumber
        {
            get { return floorNumber; }
            set { floorNumber = value; }
        }

        public string DeviceNumber
        {
            get { return deviceNumber; }
            set { deviceNumber = value; }
        }

        public AddrMO Addr_MO
        {
            get { return addr_MO; }
            set { addr_MO = value; }
        }

        public Dictionary<string, string> MeasureDevice
        {
            get { return measureDevice; }
            set { measureDevice = value; }
        }

        public int RepeatMeasure
        {
            get { return repeatMeasure; }
            set { repeatMeasure = value; }
        }

        public int MeasureLinesCount
        {
            get { return measureLinesCount; }
            set { measureLinesCount = value; }
        }

        public string FileML
        {
            get { return fileML; }
            set { fileML = value; }
        }

        public Dictionary<string, string[]> DeviceCodesD
        {
            get { return deviceCodesD; }
            set { deviceCodesD = value; }
        }

        public Hashtable DeviceIdHT
        {
            get { return deviceIdHT; }
            set { deviceIdHT = value; }
        }

        public Dictionary<string, string[][]> DeviceReducedCodesD
        {
            get { return deviceReducedCodesD; }
            set { deviceReducedCodesD = value; }
        }

        public Dictionary<string, string[][]> ManualMeasureCodesD
        {
            get { return manualMeasureCodesD; }
            set { manualMeasureCodesD = value; }
        }

        public Dictionary<string, string[][]> ErrMeasureCodesD
        {
            get { return errMeasureCodesD; }
            set { errMeasureCodesD = value; }
        }

        public Dictionary<string, string[][]> MainValuesCodesD
        {
            get { return mainValuesCodesD; }
            set { mainValuesCodesD = value; }
        }

        public Dictionary<string, eCommand[]> DeviceCommandMappingD
        {
            get { return deviceCommandMappingD; }
            set { deviceCommandMappingD = value; }
        }

        public bool CheckComPorts
        {
            get { return checkComPorts; }
            set { checkComPorts = value; }
        }

        /// <summary>
        /// The getter reads Checked from the stored MenuItem, so a MenuItem must be assigned before
        /// the first read. The setter casts its argument to MenuItem and throws
        /// InvalidCastException for any other type.
        /// </summary>
        public object ShortCmdOn
        {
            get { return shortCmdOnMI.Checked; }
            set { shortCmdOnMI = (MenuItem)value; }
        }

        /// <summary>
        /// Accepts any two-character string other than "FF" or "00", compared case-insensitively.
        /// For example, "1a" is stored as given, while "ff" or "5" is logged and replaced with
        /// "1A".
        /// </summary>
        public string TimeoutCommAdapter
        {
            get { return timeoutCommAdapter; }
            set {
                if (value.Length != 2 || string.Compare(value, "FF", true) == 0 || string.Compare(value, "00", true) == 0 || string.Compare(value, "0", true) == 0)
                {
                    FileUtilsLib.logMeasureApp("forbidden timeout value setting:" + value + ", default used instead");
                    timeoutCommAdapter = TIMEOUT_COMM_ADAPTER_DEFAULT;
                    return;
                }
                timeoutCommAdapter = value;
            }
        }

        public List<FileInfo> SavedStateL
        {
            get { return savedStateL; }
            set { savedStateL = value; }
        }

        /// <summary>
        /// Returns the first list element, or null for a null or empty list, so whoever fills
        /// SavedStateL must put the newest file first.
        /// </summary>
        public FileInfo getNewestSavedState() {
            if (savedStateL != null && savedStateL.Count > 0)
            {
                return savedStateL[0];
            }
            return null;
        }

        /// <summary>
        /// Resets the address selection and turns the tree view off; device numbers and the
        /// measurement history fields are kept.
        /// </summary>
        public void setSelectedObjectNull() {
            streetName = null;
            streetNumber = null;
            flatNumber = null;
            lastName = null;
            floorNumber = null;
            addr_MO = null;
            measureDevice = null;
            treeViewEnabled = false;
        }

        /// <summary>
        /// Each write moves the previous value into pastDeviceNumberMeasured, so it always holds
        /// the device measured just before the current one.
        /// </summary>
        public string DeviceNumberMeasuring
        {
            get { return deviceNumberMeasuring; }
            set {
                pastDeviceNumberMeasured = deviceNumberMeasuring;
                deviceNumberMeasuring = value;
            }
        }

        public string[] PastMeasureDone
        {
            get { return pastMeasureDone; }
            set { pastMeasureDone = value; }
        }

        public string PastDeviceNumberMeasured
        {
            get { return pastDeviceNumberMeasured; }
            set { pastDeviceNumberMeasured = value; }
        }

        public string LOGIN_USERNAME
        {
            get { return loginUsername; }
            set { loginUsername = value; }
        }

        /// <summary>
        /// Recomputes both hashes on every write; until the first write both hash fields are null.
        /// </summary>
        public string LOGIN_PASSWORD
        {
            get { return loginPassword; }
            set {
                loginPassword = value;
                passwdSHA1Hash = CryptoUtils.getSHA1Hash(loginPassword);
                passwdMD5Crypt = CryptoUtils.getMD5Hash(loginPassword);
            }
        }

        public FileInfo SaveStateFI
        {
            get { return saveStateFI; }
            set { saveStateFI = value; }
        }

        public string SaveStateBasePath
        {
            get { return saveStateBasePath; }
            set { saveStateBasePath = value; }
        }

        /// <summary>
        /// Returns the same MD5 array as PASSWD_MD5_CRYPT, not a copy, so changing its bytes
        /// changes what both properties return.
        /// </summary>
        public byte[] PasswdCrypt
        {
            get { return passwdMD5Crypt; }
        }

        public byte[] PasswdSHA1Hash
        {
            get { return passwdSHA1Hash; }
        }

        public NumberFormatInfo NFI
        {
            get { return nfi; }
        }

        /// <summary>
        /// Builds a fresh NumberFormatInfo on every read with ':' as decimal separator, so 1.5
        /// formats as "1:5" here and as "1.5" with NFI.
        /// </summary>
        public NumberFormatInfo NFI2
        {
            get {
                NumberFormatInfo nfi2 = new NumberFormatInfo();
                nfi2.NumberDecimalSeparator = ":";
                return nfi2;
            }
        }

        public byte[] DEFAULT_LOGIN_USER_HASH
        {
            get { return defaultLoginUserHash; }
        }

        public byte[] DEFAULT_LOGIN_PASS_HASH
        {
            get { return defaultLoginPassHash; }
        }

        public byte[] PASSWD_MD5_CRYPT
        {
            get { return passwdMD5Crypt; }
        }

        public SettingsData SettingTimeMaxSet
        {
            get { return settingTimeMaxSet; }
            set { settingTimeMaxSet = value; }
        }

        public SettingsData SettingTimeWarning
        {
            get { return settingTimeWarning; }
            set { settingTimeWarning = value; }
        }

        public SettingsData SettingBackFlow
        {
            get { return settingBackFlow; }
            set { settingBackFlow = value; }
        }

        public SettingsData SettingConsumpDiff
        {
            get { return settingConsumpDiff; }
            set { settingConsumpDiff = value; }
        }

        public SettingsData SettingWmRemoved
        {
            get { return settingWmRemoved; }
            set { settingWmRemoved = value; }
        }

        public STR_PARAM ParamTime
        {
            get { return paramTime; }
        }

        public STR_PARAM ParamClrmx
        {
            get { return paramClrmx; }
        }

        public STR_PARAM ParamClrTam
        {
            get { return paramClrTam; }
        }

        /// <summary>
        /// Fill-state words, plus UI strings and labels used by the screens.
        /// </summary>
        public static string FILL_FLAST_EMPTY = "ne";
        public static string FILL_FLAST_HALF = "castecne";
        public static string FILL_FLAST_OK = "ano";

        public static bool MODE_IS_PDA = true;

        public static string MEASURE_STATE = "measured";

        public static string BOTTON_INFO_LIST_NOT = "Není nahrán seznam plánovaných odečtů";
        public static string BOTTON_INFO_LIST_DOWNLOADED = "Seznam plánovaných odečtů byl úspěšně nahrán";

        public static string BOTTON_INFO_REC_START = "Odečet začal";
        public static string BOTTON_INFO_REC_STOP = "Odečet dokončen";

        public static string BOTTON_INFO_STREET = "ulice: ";
        public static string BOTTON_INFO_ST_NUM = "cislu popisne: ";
        public static string BOTTON_INFO_FL_NUM = "cislo bytu: ";
        public static string BOTTON_INFO_DEVICE = "id zarizeni: ";
        public static string BOTTON_INFO_ERR_SELECT = "musite vybrat polozku";
        public static string BOTTON_INFO_MM_SAVED = "hodnoty byly ulozeny";
        public static string BOTTON_INFO_MM_CANCELED = "manuální odečet byl zrušen";

        public static string HAND_MEASURE_TARIF1 = "1. tarif";
        public static string HAND_MEASURE_TARIF2 = "2. tarif";
        public static string HAND_MEASURE_TARIF3 = "neco";

        public static string SAVE_BT = "Ulož hodnoty";
        public static string STR_CANCEL = "Zrušit";

        public static Font FONT1 = new Font("", 12, FontStyle.Regular);
        public static Font FONT2 = new Font("", 14, FontStyle.Regular);

        /// <summary>
        /// Initial value for CommPort, copied in the constructor; changing this static later does
        /// not affect instances already built.
        /// </summary>
        public static string COMM_PORT = "com0";

        public static string VALUE_CODE_VYROBNI_CISLO = "C.1";
        public static string VALUE_CODE_KAPALINA_TARIF1 = "1.8.0";
        public static string VALUE_CODE_KAPALINA_TARIF2 = "2.8.1";

        /// <summary>
        /// Export code list for water meters; "C.50" appears at both positions it occupies, so a
        /// consumer that builds a dictionary from this with Add would throw on the second one.
        /// </summary>
        public static string[] CODES_TO_EXPORT_WATER = {
                                                 "F.F",
                                                 "0.0",
                                                 "C.1",
                                                 "0.1",
                                                 "1.8.1",
                                                 "1.8.2",
                                                 "1.8.0",
                                                 "2.8.1",
                                                 "2.8.2",
                                                 "2.8.0",
                                                 "0.9.2",
                                                 "0.9.3",
                                                 "0.3.2",
                                                 "0.C.1",
                                                 "0.2.0",
                                                 "0.2.1",
                                                 "0.2.4",
                                                 "0.C.2",
                                                 "C.8.1",
                                                 "C.8.2",
                                                 "C.8.0",
                                                 "C.9.1",
                                                 "C.9.2",
                                                 "C.9.0",
                                                 "C.50",
                                                 "C.3.8",
                                                 "C.3.9",
                                                 "1.6.5",
                                                 "1.6.0",
                                                 "0.9.0",
                                                 "0.6.0",
                                                 "0.6.1",
                                                 "C.41",
                                                 "C.43",
                                                 "C.44",
                                                 "C.45",
                                                 "C.46",
                                                 "C.47",
                                                 "C.48",
                                                 "C.49",
                                                 "C.50"};

        /// <summary>
        /// Starts with static fields declared above it, which are already initialized in textual
        /// order; the list then continues with the RTN value codes.
        /// </summary>
        public static string[] CODES_TO_EXPORT_RTN = {
                                        CODE_ERR_ALL,
                                        VALUE_CODE_VYROBNI_CISLO,
                                        CODE_ID_RTN,

                                        "6.8.1",
                                        "6.8.2",
                                        "6.8.3",
                                        "6.8.4",
                                        "6.8.5",
                                        "6.8.99.0",

                                        "C.45",
                                        "C.45.1",
                                        "C.45.2",
                                        "C.45.3",
                                        "C.46",
                                        "C.46.1",
                                        "C.46.2",
                                        "C.51",

                                        "C.43",
                                        "C.44", 
                                        "C.52",
                                        "C.47",
                                        "C.49",
                                        "C.42",
        "C.50"};
    }
}
