namespace DorroVik.DefEquipamentos
{
    using EquipmentCore;

    /// <summary>
    /// The equipment family numbers that Meter.EquipFamily holds (the ID of the equipment
    /// definition), by name, as the log, recording and remote-display code test for them; the
    /// numbers are EquipmentUtils' where it names the family. QEE and PerformanceMonitoring, whose
    /// numbers no code states, take those of the Modbus log families beside them that no other
    /// name covers (P300_2, P700); the other unstated ones follow the highest known number, so
    /// that no two names share one.
    /// </summary>
    public static class EquipmentFamily
    {
        public const int SMCM = EquipmentUtils.SMCM;
        public const int T500 = EquipmentUtils.T500_2;
        public const int P300 = EquipmentUtils.P300;
        public const int P600 = EquipmentUtils.P600;
        public const int M300 = EquipmentUtils.M300;
        public const int M500 = EquipmentUtils.M500;
        public const int QEE = EquipmentUtils.P300_2;
        public const int P600_2 = EquipmentUtils.P600_2;
        public const int PowerQuality = EquipmentUtils.PQ600;
        public const int PowerQualityEnergy = EquipmentUtils.PQ300;
        public const int PerformanceMonitoring = EquipmentUtils.P700;
        public const int PQ700 = EquipmentUtils.PQ700;
        public const int PowerQualityA700 = EquipmentUtils.PQA700;
        public const int L600 = EquipmentUtils.L600;
        public const int LandisQulitec = EquipmentUtils.C300;
        public const int Shark = EquipmentUtils.Shark200;
        public const int ION7650 = EquipmentUtils.ION7650;
        public const int Bravazo = EquipmentUtils.BravazoE13;
        public const int C600 = Bravazo + 1;
        public const int FDR = Bravazo + 2;
        public const int Q500 = Bravazo + 3;
        public const int M500LD = Bravazo + 4;
        public const int PLUG = Bravazo + 5;
    }
}
