/*
 * Gathers integer family codes for known equipment models as named constants, plus IsIMSLegacy,
 * which tells whether a given family code belongs to one fixed group. Callers pass a code like the
 * one the EquipInfoBase constructor stores in Equipamento.ID and get a yes or no answer.
 */
namespace EquipmentCore
{
    public class EquipmentUtils
    {
        /// <summary>
        /// Constants used as case labels in IsIMSLegacy must keep distinct values, or that switch
        /// no longer compiles.
        /// </summary>
        public const int SMPT = 73;
        public const int PCAP485 = 150;
        public const int STRA = 173;
        public const int SCA4_06 = 186;
        public const int SCA4_12 = 188;
        public const int SMIN500 = 203;
        public const int P100 = 230;
        public const int P300 = 240;
        public const int P600 = 250;
        public const int P700 = 450;
        public const int P300_2 = 340;
        public const int P600_2 = 350;
        public const int M200 = 266;
        public const int M300 = 267;
        public const int M500 = 273;
        public const int MQ700 = 470;
        public const int PQ600 = 390;
        public const int PQ300 = 440;
        public const int PQ700 = 490;
        public const int PQA700 = 500;
        public const int SMCM = 72;
        public const int SMCD = 300;
        public const int SMCPF = 310;
        public const int T500 = 174;
        public const int T500_2 = 175;
        public const int SCAP200 = 93;
        public const int M100 = 261;
        public const int M050 = 264;
        public const int M150 = 265;
        public const int L300 = 341;
        public const int L600 = 351;
        public const int T160 = 260;
        public const int T160p = 262;
        public const int T161p = 263;
        public const int C300 = 600;
        public const int OptisenseOSP = 5000;
        public const int Shark200 = 3200;
        public const int BravazoE13 = 10000;
        public const int PM210 = 15201;
        public const int ION7650 = 7650;
        public const int SEL751 = 107;

        /// <summary>
        /// Returns true for twelve families: SMPT, STRA, SCA4_06, SCA4_12, T500, SCAP200, P600,
        /// P300, SMCD, SMCM, SMIN500 and PCAP485. T500_2 and P600_2 have their own codes and fall
        /// to false, as does any unlisted value. Example: 174 (T500) gives true, 175 (T500_2) gives
        /// false.
        /// </summary>
        public static bool IsIMSLegacy(int equipFamily)
        {
            switch (equipFamily)
            {
                case SMPT:
                case STRA:
                case SCA4_06:
                case SCA4_12:
                case T500:
                case SCAP200:
                case P600:
                case P300:
                case SMCD:    
                case SMCM:
                case SMIN500:
                case PCAP485:
                    return true;
                default:
                    return false;
            }
        }
    }
}
