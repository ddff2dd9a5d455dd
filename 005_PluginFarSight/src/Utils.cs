using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PluginFarSight
{
	public static class Utils
	{
		/// <summary>
		/// Swaps rows and columns, so 8 rows of 5 become 5 rows of 8. Width comes from the first
		/// row, so an empty array or a shorter later row throws.
		/// </summary>
		public static byte[][] Transpose(this byte[][] array)
		{
			int height = array.GetLength(0);
			int width = array[0].Length;
			List<byte[]> newArray = new List<byte[]>();

			for (int i = 0; i < width; i++)
			{
				byte[] temp = new byte[height];
				for (int j = 0; j < height; j++)
				{
					temp[j] = array[j][i];
				}
				newArray.Add(temp);
			}

			return newArray.ToArray();
		}

		/// <summary>
		/// Picks a display definition from the family, then the model. Returns null for a null
		/// meter or an unknown family.
		/// </summary>
		internal static FarSightEquipmentBase GetEquipmentDefinition(DorroVik.Core.Meter meter)
		{
			if (meter != null)
			{
				// Family 267 is split by Model; any model other than 3 or 2 gets M300Farsight.
				if (meter.EquipFamily == 267) 
				{
					if(meter.Model == 3)
						return new MMW04Farsight();
					if (meter.Model == 2)
						return new PH3500Farsight(); 

					return new M300Farsight();
				}
				else
				{
					switch (meter.EquipFamily)
					{
						case 0x1D6:
							return new MQ700Farsight();
						case 0x186:
						case 0x1B8:
						case 0x1EA:
							return new PQ600Farsight();
						case 0x1F4:
							return new PQA700Farsight();
						case 0x154:
						case 0x15E:
							return new P600Farsight();
						case 0x0AF:
							return new T500Farsight();
						case 0x010A:
							return new M200Farsight();

					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the screen registers of the model's display, and its cursor register when it has
		/// one, and makes the screen text of them: one line for every CharactersPerLine characters.
		/// A cursor position of -1 means no cursor.
		/// </summary>
		internal static FarsightScreenResult ReadScreen(DorroVik.Core.Meter virtualEquipment, FarSightEquipmentBase equipment)
		{
            int cursorPosition = -1;

            string screenString = string.Empty;
            string l2 = string.Empty;
            if (equipment != null)
            {
                List<PnPAL.Register.RegisterBase> registerList = virtualEquipment.Protocol.GetRegisters(equipment.ScreenStartingRegister, equipment.ScreenRegisterAmount).ToList();
                // The cursor register is added to the screen batch, so one
                // LoadRegisters call reads both.
                var cursorReg = equipment.CursorRegister != null ? virtualEquipment.Protocol.Registers[equipment.CursorRegister] : null;
                if (cursorReg != null)
                    registerList.Add(cursorReg);
                virtualEquipment.Protocol.LoadRegisters(registerList);

                // This fetches the screen registers again after the load, so the loop
                // reads the values just loaded.
                PnPAL.Register.RegisterBase[] screenRegisters = virtualEquipment.Protocol.GetRegisters(equipment.ScreenStartingRegister, equipment.ScreenRegisterAmount);

                for (int i = 0; i < equipment.ScreenRegisterAmount; i++)
                {
                    // Each register yields CharactersPerRegister characters in reverse
                    // order, and a line break is added whenever the running text
                    // reaches a multiple of CharactersPerLine. For example, 2
                    // characters per register and 16 per line make one line every 8
                    // registers. Characters left after the last full line are never
                    // added to screenString.
                    char[] rawChars = PnPAL.DataConversionHub.HexToString(screenRegisters[i].Value, equipment.CharactersPerRegister).ToCharArray();
                    Array.Reverse(rawChars);
                    l2 += new string(rawChars);
                    if (l2.Length % equipment.CharactersPerLine == 0)
                    {
                        screenString += l2 + "\n";
                        l2 = string.Empty;
                    }
                }
                if (cursorReg != null)
                    cursorPosition = cursorReg.Value.Value;
            }
            // This strips the trailing "\n". When screenString is empty (no equipment,
            // or not one full line), Remove(-1) throws, and the catch counts it as a
            // failed read.
            return new FarsightScreenResult(screenString.Remove(screenString.Length - 1), cursorPosition);
		}

        /// <summary>
        /// The code that a meter's owner gives to the remote user: the serial number and the
        /// meter's address, xored with a random key that goes along, as a number in groups of three
        /// digits.
        /// </summary>
        internal static string GenerateConnectionCode(string serialNo, object code)
        {
            var rnd = new Random();

            byte[] serialNoBytes = BitConverter.GetBytes(int.Parse(serialNo));

            byte xorKey = (byte)(rnd.Next(248) + 8);
            for (int i = 0; i < serialNoBytes.Length; i++)
                serialNoBytes[i] ^= xorKey;

            byte controlKey = (byte)(Convert.ToByte(code) ^ xorKey);

            List<byte> bytes = new List<byte>();
            bytes.AddRange(serialNoBytes);
            bytes.Add(controlKey);
            bytes.Add(xorKey);
            bytes.Add(0x00);
            bytes.Add(0x00);

            long resultNumber = BitConverter.ToInt64(bytes.ToArray(), 0);
            return Regex.Replace(resultNumber.ToString(), ".{3}", "$0 ");
        }

        /// <summary>
        /// The serial number and the address back from a connection code; buffer is the code as a
        /// number.
        /// </summary>
        internal static byte DecodeConnectionCode(string codeCombined, out long buffer, out int serialNo)
        {
            buffer = long.Parse(string.Join("", codeCombined.Split(' ')));
            byte[] bytes = BitConverter.GetBytes(buffer);

            byte xOrKey = bytes[5];
            for (int i = 0; i < 5; i++)
                bytes[i] = (byte)(bytes[i] ^ xOrKey);

            serialNo = BitConverter.ToInt32(bytes, 0);
            return bytes[4];
        }
	}
}
