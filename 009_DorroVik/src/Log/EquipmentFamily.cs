namespace DorroVik.DefEquipamentos
{
    /// <summary>
    /// The equipment family numbers that Meter.EquipFamily holds (the ID of the equipment
    /// definition), by name, as the family numbers that the meter classes and the log, recording
    /// and remote-display code test for. Families whose number no code states follow the highest
    /// known one, so that no two names share a number.
    /// </summary>
    public static class EquipmentFamily
    {
        public const int SMCM = 72;
        public const int T500 = 175;
        public const int P300 = 240;
        public const int P600 = 250;
        public const int M300 = 267;
        public const int M500 = 273;
        public const int QEE = 340;
        public const int P600_2 = 350;
        public const int PowerQuality = 390;
        public const int PowerQualityEnergy = 440;
        public const int PerformanceMonitoring = 450;
        public const int PQ700 = 470;
        public const int PowerQualityA700 = 500;
        public const int Shark = 3200;
        public const int ION7650 = 7650;
        public const int Bravazo = Core.EquipBravazo.BravazoE13;
        public const int L600 = Bravazo + 1;
        public const int C600 = Bravazo + 2;
        public const int FDR = Bravazo + 3;
        public const int Q500 = Bravazo + 4;
        public const int M500LD = Bravazo + 5;
        public const int LandisQulitec = Bravazo + 6;
        public const int PLUG = Bravazo + 7;
    }
}
