/*
 * Integer code sets for tagging logged channels, series and quantities with PQDIF identifiers.
 * Every member has an explicit value, so the stored integer identifies it, not where it is
 * declared. Each enum uses int as its underlying type, so a value converts to and from int with a
 * plain cast. Several sets have gaps or list members out of numeric order. Casting an integer that
 * falls in a gap gives an unnamed value without error, so Enum.IsDefined is how to tell a known
 * code from an unknown one.
 */
namespace DorroVik.Log {
    using System;

    using DorroVik.Log.Quantities;

    /// <summary>
    /// Each harmonic member's value equals the number in its name, so ID_HARM_5 casts to 5 and 63
    /// is the highest order with a name. The all-harmonics member takes 0.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagchannelfrequency : int {
        ID_HARM_ALL = 0,
        ID_HARM_1 = 1,
        ID_HARM_2 = 2,
        ID_HARM_3 = 3,
        ID_HARM_4 = 4,
        ID_HARM_5 = 5,
        ID_HARM_6 = 6,
        ID_HARM_7 = 7,
        ID_HARM_8 = 8,
        ID_HARM_9 = 9,
        ID_HARM_10 = 10,
        ID_HARM_11 = 11,
        ID_HARM_12 = 12,
        ID_HARM_13 = 13,
        ID_HARM_14 = 14,
        ID_HARM_15 = 15,
        ID_HARM_16 = 16,
        ID_HARM_17 = 17,
        ID_HARM_18 = 18,
        ID_HARM_19 = 19,
        ID_HARM_20 = 20,
        ID_HARM_21 = 21,
        ID_HARM_22 = 22,
        ID_HARM_23 = 23,
        ID_HARM_24 = 24,
        ID_HARM_25 = 25,
        ID_HARM_26 = 26,
        ID_HARM_27 = 27,
        ID_HARM_28 = 28,
        ID_HARM_29 = 29,
        ID_HARM_30 = 30,
        ID_HARM_31 = 31,
        ID_HARM_32 = 32,
        ID_HARM_33 = 33,
        ID_HARM_34 = 34,
        ID_HARM_35 = 35,
        ID_HARM_36 = 36,
        ID_HARM_37 = 37,
        ID_HARM_38 = 38,
        ID_HARM_39 = 39,
        ID_HARM_40 = 40,
        ID_HARM_41 = 41,
        ID_HARM_42 = 42,
        ID_HARM_43 = 43,
        ID_HARM_44 = 44,
        ID_HARM_45 = 45,
        ID_HARM_46 = 46,
        ID_HARM_47 = 47,
        ID_HARM_48 = 48,
        ID_HARM_49 = 49,
        ID_HARM_50 = 50,
        ID_HARM_51 = 51,
        ID_HARM_52 = 52,
        ID_HARM_53 = 53,
        ID_HARM_54 = 54,
        ID_HARM_55 = 55,
        ID_HARM_56 = 56,
        ID_HARM_57 = 57,
        ID_HARM_58 = 58,
        ID_HARM_59 = 59,
        ID_HARM_60 = 60,
        ID_HARM_61 = 61,
        ID_HARM_62 = 62,
        ID_HARM_63 = 63,
    };

    /// <summary>
    /// No member is 0, so default(tagelementtype), which an unassigned field holds, matches none of
    /// the three names.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagelementtype : int {
        ID_ELEMENT_TYPE_COLLECTION = 1,
        ID_ELEMENT_TYPE_SCALAR = 2,
        ID_ELEMENT_TYPE_VECTOR = 3,
    };

    /// <summary>
    /// Values rise with the size of the prefix, from femto at 1 through none at 6 up to tera at 10,
    /// with don't-care at 0 below them all, so comparing two members orders them by magnitude. GIGA
    /// is declared after TERA but keeps 9, and Enum.GetValues returns members sorted by value, so
    /// it lists GIGA before TERA.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum taghintgreekprefix : int {
        ID_GREEK_DONTCARE = 0,
        ID_GREEK_FEMTO = 1,
        ID_GREEK_PICO = 2,
        ID_GREEK_NANO = 3,
        ID_GREEK_MICRO = 4,
        ID_GREEK_MILLI = 5,
        ID_GREEK_NONE = 6,
        ID_GREEK_KILO = 7,
        ID_GREEK_MEGA = 8,
        ID_GREEK_TERA = 10,
        ID_GREEK_GIGA = 9,
    };

    /// <summary>
    /// Values 10 to 12 have no member, so casting 11 gives an unnamed phase that prints as "11".
    /// The members from 13 upward continue after that gap.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagphase : int {
        ID_PHASE_NONE = 0,
        ID_PHASE_AN = 1,
        ID_PHASE_BN = 2,
        ID_PHASE_CN = 3,
        ID_PHASE_NG = 4,
        ID_PHASE_AB = 5,
        ID_PHASE_BC = 6,
        ID_PHASE_CA = 7,
        ID_PHASE_RES = 8,
        ID_PHASE_NET = 9,
        ID_PHASE_TOTAL = 13,
        ID_PHASE_LN_AVE = 14,
        ID_PHASE_LL_AVE = 15,
        ID_PHASE_WORST = 16,
    };

    /// <summary>
    /// Codes are grouped in tens by family: booleans at 1 to 3, characters in the 10s, signed
    /// integers in the 20s, unsigned integers in the 30s, real and complex in the 40s, then
    /// timestamp at 50 and GUID at 60. Dividing by ten therefore gives the family, e.g. INTEGER4 is
    /// 22 and 22 / 10 = 2. The digit in a name is not its value: BOOLEAN4 is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagphysicaltype : int {
        ID_PHYS_TYPE_NO_TYPE = 0,
        ID_PHYS_TYPE_BOOLEAN1 = 1,
        ID_PHYS_TYPE_BOOLEAN2 = 2,
        ID_PHYS_TYPE_BOOLEAN4 = 3,
        ID_PHYS_TYPE_CHAR1 = 10,
        ID_PHYS_TYPE_CHAR2 = 11,
        ID_PHYS_TYPE_INTEGER1 = 20,
        ID_PHYS_TYPE_INTEGER2 = 21,
        ID_PHYS_TYPE_INTEGER4 = 22,
        ID_PHYS_TYPE_UNS_INTEGER1 = 30,
        ID_PHYS_TYPE_UNS_INTEGER2 = 31,
        ID_PHYS_TYPE_UNS_INTEGER4 = 32,
        ID_PHYS_TYPE_UNS_INTEGER8 = 33,
        ID_PHYS_TYPE_REAL4 = 40,
        ID_PHYS_TYPE_REAL8 = 41,
        ID_PHYS_TYPE_COMPLEX8 = 42,
        ID_PHYS_TYPE_COMPLEX16 = 43,
        ID_PHYS_TYPE_TIMESTAMPPQDIF = 50,
        ID_PHYS_TYPE_GUID = 60,
    };

    /// <summary>
    /// This is the longest set, sparse between 0 and 467 and not declared in numeric order:
    /// PF_CO_P_DEMAND (218) follows S_CO_Q_DEMAND (234), and P (307) precedes ODD_THD (306).
    /// Because every value is explicit, moving lines changes nothing. A new member must take a
    /// number not already used here, otherwise it becomes an alias and ToString may report either
    /// name for that value.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagquantitycharacteristic : int {
        ID_QC_RMS_DEMAND = 0,
        ID_QC_P_DEMAND = 1,
        ID_QC_Q_DEMAND = 2,
        ID_QC_S_DEMAND = 3,
        ID_QC_DF_DEMAND = 4,
        ID_QC_PF_DEMAND = 5,
        ID_QC_P_INTG = 6,
        ID_QC_P_INTG_POS = 7,
        ID_QC_P_INTG_NEG = 8,
        ID_QC_Q_INTG = 9,
        ID_QC_Q_INTG_POS = 10,
        ID_QC_Q_INTG_NEG = 11,
        ID_QC_S_INTG = 12,
        ID_QC_DF_CO_S_DEMAND = 13,
        ID_QC_PF_CO_S_DEMAND = 14,
        ID_QC_FREQUENCY = 15,
        ID_QC_FLKR_PIMAX = 33,
        ID_QC_PF_ARITH = 50,
        ID_QC_DF_ARITH = 51,
        ID_QC_S_ARITH = 52,
        ID_QC_S_ARITH_FUND = 53,
        ID_QC_P_FUND = 75,
        ID_QC_FLKR_PLTSLIDE = 95,
        ID_QC_FLKR_PILPF = 113,
        ID_QC_FLKR_PST = 130,
        ID_QC_FLKR_PLT = 131,
        ID_QC_TRANSFERFUNC = 157,
        ID_QC_SPECTRA_HGROUP = 178,
        ID_QC_SPECTRA_IGROUP = 196,
        ID_QC_P_INTG_POS_FUND = 210,
        ID_QC_P_INTG_NEG_FUND = 211,
        ID_QC_Q_INTG_POS_FUND = 213,
        ID_QC_Q_INTG_NEG_FUND = 214,
        ID_QC_P_PRED_DEMAND = 215,
        ID_QC_Q_PRED_DEMAND = 216,
        ID_QC_S_PRED_DEMAND = 217,
        ID_QC_P_CO_Q_DEMAND = 220,
        ID_QC_P_CO_S_DEMAND = 221,
        ID_QC_Q_CO_P_DEMAND = 223,
        ID_QC_Q_CO_S_DEMAND = 224,
        ID_QC_PF_CO_P_DEMAND = 218,
        ID_QC_PF_CO_Q_DEMAND = 219,
        ID_QC_ANGLE_FUND = 225,
        ID_QC_Q_FUND = 226,
        ID_QC_PF_VECTOR = 227,
        ID_QC_DF_VECTOR = 228,
        ID_QC_S_INTG_FUND = 229,
        ID_QC_S_VECTOR = 230,
        ID_QC_S_VECTOR_FUND = 231,
        ID_QC_S_FUND = 232,
        ID_QC_S_CO_P_DEMAND = 233,
        ID_QC_S_CO_Q_DEMAND = 234,
        ID_QC_P_PEAK_DEMAND = 241,
        ID_QC_Q_PEAK_DEMAND = 242,
        ID_QC_S_PEAK_DEMAND = 243,
        ID_QC_RMS_PEAK_DEMAND = 244,
        ID_QC_FLKR_PIROOTLPF = 253,
        ID_QC_ANSI_TDF = 270,
        ID_QC_K_FACTOR = 271,
        ID_QC_ARITH_SUM = 290,
        ID_QC_AVG_IMBAL = 291,
        ID_QC_CREST_FACTOR = 292,
        ID_QC_DF = 293,
        ID_QC_EVEN_THD = 294,
        ID_QC_FLKR_FREQ_MAX = 295,
        ID_QC_FLKR_MAG_MAX = 297,
        ID_QC_FLKR_MAG_AVG = 296,
        ID_QC_FLKR_MAX_DVV = 298,
        ID_QC_FORM_FACTOR = 301,
        ID_QC_HRMS = 302,
        ID_QC_INSTANTANEOUS = 303,
        ID_QC_NONE = 305,
        ID_QC_P = 307,
        ID_QC_ODD_THD = 306,
        ID_QC_PEAK = 308,
        ID_QC_RMS = 311,
        ID_QC_S0S1 = 313,
        ID_QC_S2S1 = 314,
        ID_QC_SPECTRA = 315,
        ID_QC_SPOS = 316,
        ID_QC_TOTAL_THD = 318,
        ID_QC_PF = 309,
        ID_QC_Q = 310,
        ID_QC_S = 312,
        ID_QC_FLKR_SPECTRUM = 299,
        ID_QC_FLKR_WGT_AVG = 300,
        ID_QC_IT = 304,
        ID_QC_TIF = 317,
        ID_QC_P_HARMONIC = 330,
        ID_QC_P_HARMONIC_UNSIGNED = 331,
        ID_QC_STATUS = 333,
        ID_QC_LINEAR = 351,
        ID_QC_ROTATIONAL = 352,
        ID_QC_DAXIS = 353,
        ID_QC_QAXIS = 354,
        ID_QC_DAXISFIELD = 355,
        ID_QC_SNEG = 371,
        ID_QC_SZERO = 372,
        ID_QC_FLKR_PIROOT = 391,
        ID_QC_P_IVL_INTG = 410,
        ID_QC_P_IVL_INTG_POS = 411,
        ID_QC_P_IVL_INTG_POS_FUND = 412,
        ID_QC_P_IVL_INTG_NEG = 413,
        ID_QC_P_IVL_INTG_NEG_FUND = 414,
        ID_QC_Q_IVL_INTG = 415,
        ID_QC_Q_IVL_INTG_POS = 416,
        ID_QC_Q_IVL_INTG_POS_FUND = 417,
        ID_QC_Q_IVL_INTG_NEG_FUND = 418,
        ID_QC_Q_IVL_INTG_NEG = 419,
        ID_QC_S_IVL_INTG = 420,
        ID_QC_S_IVL_INTG_FUND = 421,
        ID_QC_TOTAL_THD_RMS = 450,
        ID_QC_ODD_THD_RMS = 451,
        ID_QC_EVEN_THD_RMS = 452,
        ID_QC_TID = 453,
        ID_QC_TID_RMS = 454,
        ID_QC_IHRMS = 455,
        ID_QC_TIF_RMS = 456,
        ID_QC_TDD = 457,
        ID_QC_Q_INTG_DIR_IND = 458,
        ID_QC_Q_INTG_DIR_CAP = 459,
        ID_QC_Q_INTG_REV_IND = 460,
        ID_QC_Q_INTG_REV_CAP = 461,
        ID_QC_Q_PEAK_DEMAND_IND = 462,
        ID_QC_Q_PEAK_DEMAND_CAP = 463,
        ID_QC_Q_DEMAND_CAP = 464,
        ID_QC_Q_DEMAND_IND = 465,
        ID_QC_P_INTG_NET = 466,
        ID_QC_Q_INTG_NET = 467
    };

    /// <summary>
    /// The values run without gaps from 0 to 18, so every integer in that range casts to a named
    /// quantity and 0 reads as none.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagquantitymeasured : int {
        ID_QM_NONE = 0,
        ID_QM_VOLTAGE = 1,
        ID_QM_CURRENT = 2,
        ID_QM_POWER = 3,
        ID_QM_ENERGY = 4,
        ID_QM_TEMPERATURE = 5,
        ID_QM_PRESSURE = 6,
        ID_QM_CHARGE = 7,
        ID_QM_EFIELD = 8,
        ID_QM_MFIELD = 9,
        ID_QM_VELOCITY = 10,
        ID_QM_BEARING = 11,
        ID_QM_FORCE = 12,
        ID_QM_TORQUE = 13,
        ID_QM_POSITION = 14,
        ID_QM_FLUXLINKAGE = 15,
        ID_QM_FLUXDENSITY = 16,
        ID_QM_STATUS = 17,
        ID_QM_FREQUENCY = 18,
    };

    /// <summary>
    /// Values 4 and 6 have no member, so the set is not contiguous even though it ends at 14.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagquantitytype : int {
        ID_QT_WAVEFORM = 0,
        ID_QT_PHASOR = 1,
        ID_QT_VALUELOG = 2,
        ID_QT_FLASH = 3,
        ID_QT_RESPONSE = 5,
        ID_QT_HISTOGRAM = 7,
        ID_QT_HISTOGRAM3D = 8,
        ID_QT_CPF = 9,
        ID_QT_XY = 10,
        ID_QT_MAGDUR = 11,
        ID_QT_XYZ = 12,
        ID_QT_MAGDURTIME = 13,
        ID_QT_MAGDURCOUNT = 14,
    };

    /// <summary>
    /// SECONDS is 2 and TIMESTAMP is 1 despite their declaration order, and 4 and 5 are unassigned.
    /// The plug-in qualifiers continue the numbering straight after AMPSPERVOLT at 39 and occupy 40
    /// to 49, so those numbers cannot go to other units without creating aliases.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagquantityunits : int {
        ID_QU_NONE = 0,
        ID_QU_SECONDS = 2,
        ID_QU_TIMESTAMP = 1,
        ID_QU_CYCLES = 3,
        ID_QU_VOLTS = 6,
        ID_QU_AMPS = 7,
        ID_QU_VA = 8,
        ID_QU_WATTS = 9,
        ID_QU_VARS = 10,
        ID_QU_OHMS = 11,
        ID_QU_SIEMENS = 12,
        ID_QU_VOLTSPERAMP = 13,
        ID_QU_JOULES = 14,
        ID_QU_HERTZ = 15,
        ID_QU_CELCIUS = 16,
        ID_QU_DEGREES = 17,
        ID_QU_DB = 18,
        ID_QU_PERCENT = 19,
        ID_QU_PERUNIT = 20,
        ID_QU_SAMPLES = 21,
        ID_QU_VARHOURS = 22,
        ID_QU_WATTHOURS = 23,
        ID_QU_VAHOURS = 24,
        ID_QU_MPS = 25,
        ID_QU_MPH = 26,
        ID_QU_BARS = 27,
        ID_QU_PASCALS = 28,
        ID_QU_NEWTONS = 29,
        ID_QU_NEWTONMETERS = 30,
        ID_QU_RPM = 31,
        ID_QU_RADPERSEC = 32,
        ID_QU_METERS = 33,
        ID_QU_WEBERTURNS = 34,
        ID_QU_TESLAS = 35,
        ID_QU_WEBERS = 36,
        ID_QU_VOLTSPERVOLT = 37,
        ID_QU_AMPSPERAMP = 38,
        ID_QU_AMPSPERVOLT = 39,
        // The unit qualifiers that the advanced monitoring plug-in lists among its units.
        piIQtyUNITOutPeriod = 40,
        piIQtyUnitInSeconds = 41,
        piIQtyUnitInQuarters = 42,
        piIQtyUNITPercentFund = 43,
        piIQtyUNITPercentL1N = 44,
        piIQtyUnitPercentPhase = 45,
        piIQtyUNITWeighted = 46,
        piIQtyUnituseFilterP = 47,
        piIQtyUNITO = 48,
        piIQtyUNIT2O = 49,
    };

    /// <summary>
    /// Because of [Flags], values combine bitwise, and ENUM (3) equals FLOAT | STRING, so
    /// ID_RTYPE_ENUM.HasFlag(ID_RTYPE_FLOAT) is true. HasFlag(ID_RTYPE_INT) is true for every value
    /// because INT is 0. Testing for one specific render type therefore needs ==, not HasFlag.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    [Flags]
    public enum tagrendertype : int {
        ID_RTYPE_INT = 0,
        ID_RTYPE_FLOAT = 1,
        ID_RTYPE_STRING = 2,
        ID_RTYPE_ENUM = 3,
    };

    /// <summary>
    /// Product scope is 0, so a default or unset tagscope reads as product scope rather than area
    /// scope.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagscope : int {
        ID_SCOPE_PRODUCT = 0,
        ID_SCOPE_AREA = 1,
    };

    /// <summary>
    /// VALUES (1), SCALED (2) and INCREMENT (4) act as single bits, and the combined members name
    /// their unions: 3 = VALUES | SCALED and 6 = SCALED | INCREMENT. The enum has no [Flags], so 5,
    /// which is VALUES | INCREMENT, has no name and ToString returns "5".
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagstoragemethod : int {
        ID_SERIES_METHOD_NO_METHOD = 0,
        ID_SERIES_METHOD_VALUES = 1,
        ID_SERIES_METHOD_SCALED = 2,
        ID_SERIES_METHOD_VALUES_OR_ID_SERIES_METHOD_SCALED = 3,
        ID_SERIES_METHOD_INCREMENT = 4,
        ID_SERIES_METHOD_SCALED_OR_ID_SERIES_METHOD_INCREMENT = 6,
    };

    /// <summary>
    /// The three subtypes run 0 to 2, so a default value reads as the measure-parameter subtype.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagsubtype : int {
        ID_STYPE_MEASURE_PAR = 0,
        ID_STYPE_LOG_PAR = 1,
        ID_STYPE_INFO = 2,
    };

    /// <summary>
    /// The codes are sparse. VAL is 7 rather than 1, TIME is 32, and NONE is 0, so an unset value
    /// reads as NONE. Declaration order does not follow value: DURATION (33) sits between LATITUDE
    /// (34) and LONGITUDE (35), and TRANSITION (5) and PROB (6) come after COUNT (46).
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum tagvaluetype : int {
        ID_SERIES_VALUE_TYPE_NONE = 0,
        ID_SERIES_VALUE_TYPE_VAL = 7,
        ID_SERIES_VALUE_TYPE_TIME = 32,
        ID_SERIES_VALUE_TYPE_MIN = 8,
        ID_SERIES_VALUE_TYPE_MAX = 9,
        ID_SERIES_VALUE_TYPE_AVG = 10,
        ID_SERIES_VALUE_TYPE_PHASEANGLE_MIN = 60,
        ID_SERIES_VALUE_TYPE_PHASEANGLE_MAX = 61,
        ID_SERIES_VALUE_TYPE_PHASEANGLE_AVG = 62,
        ID_SERIES_VALUE_TYPE_AREA = 50,
        ID_SERIES_VALUE_TYPE_LATITUDE = 34,
        ID_SERIES_VALUE_TYPE_DURATION = 33,
        ID_SERIES_VALUE_TYPE_LONGITUDE = 35,
        ID_SERIES_VALUE_TYPE_POLARITY = 36,
        ID_SERIES_VALUE_TYPE_ELLIPSE = 37,
        ID_SERIES_VALUE_TYPE_BINID = 39,
        ID_SERIES_VALUE_TYPE_BINHIGH = 40,
        ID_SERIES_VALUE_TYPE_BINLOW = 41,
        ID_SERIES_VALUE_TYPE_XBINHIGH = 42,
        ID_SERIES_VALUE_TYPE_XBINLOW = 43,
        ID_SERIES_VALUE_TYPE_YBINHIGH = 44,
        ID_SERIES_VALUE_TYPE_YBINLOW = 45,
        ID_SERIES_VALUE_TYPE_COUNT = 46,
        ID_SERIES_VALUE_TYPE_TRANSITION = 5,
        ID_SERIES_VALUE_TYPE_PROB = 6,
        ID_SERIES_VALUE_TYPE_INTERVAL = 20,
        ID_SERIES_VALUE_TYPE_STATUS = 22,
    };
}
