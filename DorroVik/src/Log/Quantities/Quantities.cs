/*
 * Declares fixed choice lists as enums nested in one class, and tags each member with a
 * StringValue string kept apart from the member name. Members take implicit integer values from 0
 * in declaration order, so inserting or reordering a member shifts every later value, and the
 * default value of each enum is its first member. Several strings repeat across enums: MAP_Manual
 * appears in StartMode, StopMode and Trigger, and MAP_Data_Hora in both StartMode and StopMode. A
 * string alone therefore does not tell which enum it came from.
 */
namespace DorroVik.Log.Quantities
{
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public class Quantities
	{
		/// <summary>
		/// Values run 0 to 5 from 170 down to 8. From MAP_128sps on, each step halves the number
		/// (128 at 1, 64 at 2, 8 at 5), but 170 at 0 does not fit that pattern.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaiming" , ApplyToMembers = true)]
		public enum SamplesRate
		{
			[StringValue("MAP_170sps")]
			MAP_170sps,
			[StringValue("MAP_128sps")]
			MAP_128sps,
			[StringValue("MAP_64sps")]
			MAP_64sps,
			[StringValue("MAP_32sps")]
			MAP_32sps,
			[StringValue("MAP_16sps")]
			MAP_16sps,
			[StringValue("MAP_8sps")]
			MAP_8sps
		}
		/// <summary>
		/// The first two members match StopMode in string and value (0 and 1), but the two enums
		/// stay distinct types and need an explicit cast between them.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaiming" , ApplyToMembers = true)]
		public enum StartMode
		{
			[StringValue("MAP_Manual")]
			MAP_Manual,
			[StringValue("MAP_Data_Hora")]
			MAP_Data_Hora
		}
		/// <summary>
		/// MAP_Temporizador (2) and MAP_Contador (3) have no StartMode counterpart, so casting
		/// these values to StartMode gives a value that names no member.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaiming" , ApplyToMembers = true)]
		public enum StopMode
		{
			[StringValue("MAP_Manual")]
			MAP_Manual,
			[StringValue("MAP_Data_Hora")]
			MAP_Data_Hora,
			[StringValue("MAP_Temporizador")]
			MAP_Temporizador,
			[StringValue("MAP_Contador")]
			MAP_Contador
		}

		/*Analysis Quantities*/

		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum Trigger
		{
			/// <summary>
			/// From here on, member names can differ from their strings: Manual carries MAP_Manual
			/// and Event carries MAP_Evento.
			/// </summary>
			[StringValue("MAP_Manual")]
			Manual,
			[StringValue("MAP_Evento")]
			Event,
		}

		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum THDCalcMode
		{
			[StringValue("MAP_HRM_Fundamental")]
			Fund,
			[StringValue("MAP_HRM_RSS")]
			RSS,
		}
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum PowerSumMode
		{
			[StringValue("MAP_Vetorial")]
			Vector,
			[StringValue("MAP_Aritmetico")]
			Arithmetic,
		}
		/// <summary>
		/// Member names start with an underscore because C# identifiers cannot begin with a digit;
		/// DemandInterval and NominalFrequency follow the same rule.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum FlickerSystem
		{
			[StringValue("MAP_120V")]
			_120V,
			[StringValue("MAP_230V")]
			_230V
		}
		/// <summary>
		/// The number after MAP in each string is the member's value plus one, so _10Min has value
		/// 6 and the string MAP7_10_Minutos. The list jumps from 6 to 10 minutes, so the value is
		/// not a minute count and no arithmetic on it gives the interval.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum DemandInterval
		{
			[StringValue("MAP1_01_Minuto")]
			_1Min,
			[StringValue("MAP2_02_Minutos")]
			_2Min,
			[StringValue("MAP3_03_Minutos")]
			_3Min,
			[StringValue("MAP4_04_Minutos")]
			_4Min,
			[StringValue("MAP5_05_Minutos")]
			_5Min,
			[StringValue("MAP6_06_Minutos")]
			_6Min,
			[StringValue("MAP7_10_Minutos")]
			_10Min,
			[StringValue("MAP8_12_Minutos")]
			_12Min,
			[StringValue("MAP9_15_Minutos")]
			_15Min,
			[StringValue("MAP10_20_Minutos")]
			_20Min,
			[StringValue("MAP11_30_Minutos")]
			_30Min,
			[StringValue("MAP12_60_Minutos")]
			_60Min,
		}
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum DisturbanceMode
		{
			[StringValue("MAP_Sistema")]
			System,
			[StringValue("MAP_Canal")]
			Channel,
		}
		/// <summary>
		/// None is last, at value 2, so this enum's default value 0 is Group, not None.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum HarmonicGroupMode
		{
			[StringValue("MAP_Grupo")]
			Group,
			[StringValue("MAP_Subgrupo")]
			Subgroup,
			[StringValue("MAP_HRM_Nenhum")]
			None,
		}
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum NeutralCurrent
		{
			[StringValue("MAP_Medida")]
			Measured,
			[StringValue("MAP_Calculada")]
			Calculated,
		}
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum InvertMode
		{
			[StringValue("MAP_Direto")]
			_Direct,
			[StringValue("MAP_Reverso")]
			_Reverse,
		}
		/// <summary>
		/// Values 0 to 7 follow a bit pattern even though the enum has no Flags attribute: M is 1,
		/// T is 2 and LD is 4. For example, MT is 3 (1+2) and MTLD is 7 (1+2+4). FlaggingAlways (8)
		/// and FlaggingConditional (9) sit outside that pattern, so bit tests on them give
		/// meaningless results.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum Marking
		{
			[StringValue("MAP_Never")]
			FlaggingNever,
			[StringValue("MAP_FlaggingM")]
			FlaggingM,
			[StringValue("MAP_FlaggingT")]
			FlaggingT,
			[StringValue("MAP_FlaggingMT")]
			FlaggingMT,
			[StringValue("MAP_FlaggingLD")]
			FlaggingLD,
			[StringValue("MAP_FlaggingMLD")]
			FlaggingMLD,
			[StringValue("MAP_FlaggingTLD")]
			FlaggingTLD,
			[StringValue("MAP_FlaggingMTLD")]
			FlaggingMTLD,
			[StringValue("MAP_Ever")]
			FlaggingAlways,
			[StringValue("MAP_Conditional")]
			FlaggingConditional
		}

		[System.Reflection.Obfuscation(Feature = "renaiming", ApplyToMembers = true)]
		public enum CountOnlyValid
		{
			[StringValue("MAP_Total")]
			MAP_Total,
			[StringValue("MAP_Validos")]
			MAP_Validos
		}

		/// <summary>
		/// Each member doubles the previous size, so the size in MB is 16 shifted left by the
		/// value: 0 gives 16, 3 gives 128 and 6 gives 1024.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaiming", ApplyToMembers = true)]
		public enum AreaMaxSize
		{
			[StringValue("MAP_16MB")]
			MAP_16MB,
			[StringValue("MAP_32MB")]
			MAP_32MB,
			[StringValue("MAP_64MB")]
			MAP_64MB,
			[StringValue("MAP_128MB")]
			MAP_128MB,
			[StringValue("MAP_256MB")]
			MAP_256MB,
			[StringValue("MAP_512MB")]
			MAP_512MB,
			[StringValue("MAP_1024MB")]
			MAP_1024MB
		}

		[System.Reflection.Obfuscation(Feature = "renaiming", ApplyToMembers = true)]
		public enum MemFullAct
		{
			[StringValue("MAP_Parar")]
			MAP_Parar,
			[StringValue("MAP_Sobrescrever")]
			MAP_Sobrescrever
		}

		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum NominalFrequency
		{
			[StringValue("MAP_50_Hz")]
			_50Hertz,
			[StringValue("MAP_60_Hz")]
			_60Hertz
		}

		/// <summary>
		/// The 39 members run from MAP_UTC_12_00 at value 0 to MAP_UTC_p_14_00 at 38, with MAP_UTC
		/// at 15. Names with a minutes part other than 00, such as MAP_UTC_p_05_45, make the
		/// spacing uneven, so a value cannot be turned into an offset by arithmetic.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum SupportedTimeZones
		{
			[StringValue("MAP_UTC_12_00")]
			MAP_UTC_12_00,
			[StringValue("MAP_UTC_11_00")]
			MAP_UTC_11_00,
			[StringValue("MAP_UTC_10_00")]
			MAP_UTC_10_00,
			[StringValue("MAP_UTC_09_30")]
			MAP_UTC_09_30,
			[StringValue("MAP_UTC_09_00")]
			MAP_UTC_09_00,
			[StringValue("MAP_UTC_08_00")]
			MAP_UTC_08_00,
			[StringValue("MAP_UTC_07_00")]
			MAP_UTC_07_00,
			[StringValue("MAP_UTC_06_00")]
			MAP_UTC_06_00,
			[StringValue("MAP_UTC_05_00")]
			MAP_UTC_05_00,
			[StringValue("MAP_UTC_04_30")]
			MAP_UTC_04_30,
			[StringValue("MAP_UTC_04_00")]
			MAP_UTC_04_00,
			[StringValue("MAP_UTC_03_30")]
			MAP_UTC_03_30,
			[StringValue("MAP_UTC_03_00")]
			MAP_UTC_03_00,
			[StringValue("MAP_UTC_02_00")]
			MAP_UTC_02_00,
			[StringValue("MAP_UTC_01_00")]
			MAP_UTC_01_00,
			[StringValue("MAP_UTC")]
			MAP_UTC,
			[StringValue("MAP_UTC_P_01_00")]
			MAP_UTC_P_01_00,
			[StringValue("MAP_UTC_p_02_00")]
			MAP_UTC_p_02_00,
			[StringValue("MAP_UTC_p_03_00")]
			MAP_UTC_p_03_00,
			[StringValue("MAP_UTC_p_03_30")]
			MAP_UTC_p_03_30,
			[StringValue("MAP_UTC_p_04_00")]
			MAP_UTC_p_04_00,
			[StringValue("MAP_UTC_p_04_30")]
			MAP_UTC_p_04_30,
			[StringValue("MAP_UTC_p_05_00")]
			MAP_UTC_p_05_00,
			[StringValue("MAP_UTC_p_05_30")]
			MAP_UTC_p_05_30,
			[StringValue("MAP_UTC_p_05_45")]
			MAP_UTC_p_05_45,
			[StringValue("MAP_UTC_p_06_00")]
			MAP_UTC_p_06_00,
			[StringValue("MAP_UTC_p_06_30")]
			MAP_UTC_p_06_30,
			[StringValue("MAP_UTC_p_07_00")]
			MAP_UTC_p_07_00,
			[StringValue("MAP_UTC_p_08_00")]
			MAP_UTC_p_08_00,
			[StringValue("MAP_UTC_p_09_00")]
			MAP_UTC_p_09_00,
			[StringValue("MAP_UTC_p_09_30")]
			MAP_UTC_p_09_30,
			[StringValue("MAP_UTC_p_10_00")]
			MAP_UTC_p_10_00,
			[StringValue("MAP_UTC_p_10_30")]
			MAP_UTC_p_10_30,
			[StringValue("MAP_UTC_p_11_00")]
			MAP_UTC_p_11_00,
			[StringValue("MAP_UTC_p_11_30")]
			MAP_UTC_p_11_30,
			[StringValue("MAP_UTC_p_12_00")]
			MAP_UTC_p_12_00,
			[StringValue("MAP_UTC_p_12_45")]
			MAP_UTC_p_12_45,
			[StringValue("MAP_UTC_p_13_00")]
			MAP_UTC_p_13_00,
			[StringValue("MAP_UTC_p_14_00")]
			MAP_UTC_p_14_00
		}

		/// <summary>
		/// The strings MAP_Delta_3W and MAP_Delta_4W belong to values 1 and 5, which are not
		/// adjacent. Code that treats related connections as a range of values would pick up the
		/// members in between.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum SysConn
		{
			[StringValue("MAP_Estrela")]
			Estrela,
			[StringValue("MAP_Delta_3W")]
			Delta,
			[StringValue("MAP_Monofasico")]
			Monofasico,
			[StringValue("MAP_Bifasico")]
			Bifasico,
			[StringValue("MAP_BifasicoN")]
			BifasicoN,
			[StringValue("MAP_Delta_4W")]
			Delta4W,
		}

		/// <summary>
		/// The number after MAP in each string equals the member's value, from MAP0 for
		/// MAP_1P2W_1V1C to MAP20 for MAP_3P3W_1V1C_B; in DemandInterval it is one more. Member
		/// names leave that number out, so the strings here never match the member names.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
		public enum SysConn6f
		{
			[StringValue("MAP0_1P2W_1V1C")]
			MAP_1P2W_1V1C,
			[StringValue("MAP1_2P2W_1V1C")]
			MAP_2P2W_1V1C,
			[StringValue("MAP2_2P3W_2V2C")]
			MAP_2P3W_2V2C,
			[StringValue("MAP3_3P4W_3V3C")]
			MAP_3P4W_3V3C,
			[StringValue("MAP4_3P4W_3V2C_B")]
			MAP_3P4W_3V2C_B,
			[StringValue("MAP5_3P4W_3V1C_B")]
			MAP_3P4W_3V1C_B,
			[StringValue("MAP6_3P4W_2V3C_B")]
			MAP_3P4W_2V3C_B,
			[StringValue("MAP7_3P4W_2V2C_B")]
			MAP_3P4W_2V2C_B,
			[StringValue("MAP8_3P4W_2V1C_B")]
			MAP_3P4W_2V1C_B,
			[StringValue("MAP9_3P4W_1V3C_B")]
			MAP_3P4W_1V3C_B,
			[StringValue("MAP10_3P4W_1V2C_B")]
			MAP_3P4W_1V2C_B,
			[StringValue("MAP11_3P4W_1V1C_B")]
			MAP_3P4W_1V1C_B,
			[StringValue("MAP12_3P3W_3V3C")]
			MAP_3P3W_3V3C,
			[StringValue("MAP13_3P3W_3V2C")]
			MAP_3P3W_3V2C,
			[StringValue("MAP14_3P3W_3V1C_B")]
			MAP_3P3W_3V1C_B,
			[StringValue("MAP15_3P3W_2V3C")]
			MAP_3P3W_2V3C,
			[StringValue("MAP16_3P3W_2V2C")]
			MAP_3P3W_2V2C,
			[StringValue("MAP17_3P3W_2V1C_B")]
			MAP_3P3W_2V1C_B,
			[StringValue("MAP18_3P3W_1V3C_B")]
			MAP_3P3W_1V3C_B,
			[StringValue("MAP19_3P3W_1V2C_B")]
			MAP_3P3W_1V2C_B,
			[StringValue("MAP20_3P3W_1V1C_B")]
			MAP_3P3W_1V1C_B,
		}
	}
}
