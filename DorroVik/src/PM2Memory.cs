/*
 * Decodes an integer bit field into twelve enabled or disabled quantity flags and counts the
 * fields that each enabled quantity adds, depending on the device target. Each quantity is tested
 * with its own mask, and most of them are also excluded for P300. Obs0 quantities add to
 * TotalFieldsObs0, Obs1 quantities add to TotalFieldsObs1, and every addition also goes to
 * TotalFields. Every Grandeza property is assigned in the constructor whether or not it is
 * enabled, so none is left null.
 */
namespace DorroVik
{
    class Memoria
    {
        /// <summary>
        /// Bits 256 through 32768 (bits 8 to 15) select the Obs0 quantities, and bits 1 and 2, plus
        /// 4 and 8 for targets other than P3x5x, select the Obs1 ones. Example for P600 with Bloco
        /// = 257 (256 + 1): Tensao and THDTensao are enabled, but THDCorrente is not because its
        /// mask is 4. That gives TotalFields = 1 + 6 + 3 = 10, TotalFieldsObs0 = 7 and
        /// TotalFieldsObs1 = 4.
        /// </summary>
        public Memoria(int Bloco, BlobFromIMS.Target target)
        {
            //Tensão
            int tensaoMask = 256;
            int tensaoMinMaxMask = 512;
            //Corrente
            int correnteMask = 1024;
            int correnteMinMaxMask = 2048;
            //Fator de Potência
            int pfMask = 4096;
            int pfMinMaxMask = 8192;
            //Potência
            int potenciaMask = 16384;
            //Energia
            int energiaMask = 32768;
            //Observacao = 1
            int thdTensaoMask = 1;
            int harmTensaoMask = 2;
            int thdCorrenteMask = 0;
            int harmCorrenteMask = 0;
            // For P3x5x, current THD and harmonics reuse the voltage bits 1 and 2, so they switch
            // on together with the voltage ones; other targets read them from bits 4 and 8. Both
            // branches overwrite the initial 0, and this matters because a zero mask would always
            // test as set.
            if (target == BlobFromIMS.Target.P3x5x)
            {
                thdCorrenteMask = thdTensaoMask;
                harmCorrenteMask = harmTensaoMask;
            }
            else
            {
                thdCorrenteMask = 4;
                harmCorrenteMask = 8;
            }

            //Operação AND
            int tensaoBits = Bloco & tensaoMask;
            int tensaoMinMaxBits = Bloco & tensaoMinMaxMask;
            int correnteBits = Bloco & correnteMask;
            int correnteMinMaxBits = Bloco & correnteMinMaxMask;
            int pfBits = Bloco & pfMask;
            int pfMinMaxBits = Bloco & pfMinMaxMask;
            int potenciaBits = Bloco & potenciaMask;
            int energiaBits = Bloco & energiaMask;
            int thdTensaoBits = Bloco & thdTensaoMask;
            int thdCorrenteBits = Bloco & thdCorrenteMask;
            int harmTensaoBits = Bloco & harmTensaoMask;
            int harmCorrenteBits = Bloco & harmCorrenteMask;

            // All three counts start at 1, and each enabled quantity adds the same amount to
            // TotalFields and to exactly one observation count, so TotalFields always equals
            // TotalFieldsObs0 + TotalFieldsObs1 - 1.
            TotalFields = 1;
            TotalFieldsObs0 = 1;
            TotalFieldsObs1 = 1;

            // A quantity is enabled when masking Bloco leaves the mask itself; other bits of Bloco
            // do not affect this test.
            if (tensaoMask == tensaoBits)
            {
                Tensao = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
                TotalFields += 6;
                TotalFieldsObs0 += 6;
            }
            else
            {
                Tensao = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }

            //Tensão Min/Max
            if (tensaoMinMaxMask == tensaoMinMaxBits)
            {
                TensaoMinMax = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
                TotalFields += 6;
                TotalFieldsObs0 += 6;
            }
            else
            {
                TensaoMinMax = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };

            }
            //Corrente
            if (correnteMask == correnteBits && target != BlobFromIMS.Target.P300)
            {
                // For P300, Corrente, CorrenteMinMax, PF, PFMinMax and Energia stay disabled
                // whatever their bits are; only Tensao, TensaoMinMax and Potencia can be enabled
                // in Obs0.
                Corrente = new Grandeza() { IsEnabled = true, Observacao = BlobFromIMS.Observacao.Obs0 };
                TotalFields += 5;
                TotalFieldsObs0 += 5;
            }
            else
            {
                Corrente = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }
            //Corrente Min/Max
            if (correnteMinMaxMask == correnteMinMaxBits && target != BlobFromIMS.Target.P300)
            {
                CorrenteMinMax = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
                TotalFields += 6;
                TotalFieldsObs0 += 6;
            }
            else
            {
                CorrenteMinMax = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }
            //Fator de Potência
            if (pfMask == pfBits && target != BlobFromIMS.Target.P300)
            {
                PF = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
                TotalFields += 4;
                TotalFieldsObs0 += 4;
            }
            else
            {
                PF = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }
            //Fator de Potência Min/Max
            if (pfMinMaxMask == pfMinMaxBits && target != BlobFromIMS.Target.P300)
            {
                PFMinMax = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
                TotalFields += 6;
                TotalFieldsObs0 += 6;
            }
            else
            {
                PFMinMax = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }
            //Potência
            if (potenciaMask == potenciaBits)
            {
                Potencia = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };

                // What Potencia adds depends on the target: 12 for P600 and P3x5x, 4 for P300, and
                // nothing for any other target, even though Potencia is still marked enabled.
                if (target == BlobFromIMS.Target.P600 || target == BlobFromIMS.Target.P3x5x)
                {
                    TotalFields += 12;
                    TotalFieldsObs0 += 12;
                }
                else if (target == BlobFromIMS.Target.P300)
                {
                    TotalFields += 4;
                    TotalFieldsObs0 += 4;
                }
            }
            else
            {
                Potencia = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }
            //Energia
            if (energiaMask == energiaBits && target != BlobFromIMS.Target.P300)
            {
                Energia = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
                TotalFields += 6;
                TotalFieldsObs0 += 6;
            }
            else
            {
                Energia = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs0
                };
            }
            //THD Tensão
            if (thdTensaoMask == thdTensaoBits)
            {
                // Voltage THD and voltage harmonics have no P300 exclusion, unlike their current
                // counterparts.
                THDTensao = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
                TotalFields += 3;
                TotalFieldsObs1 += 3;
            }
            else
            {
                THDTensao = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
            }
            //THD Corrente
            if (thdCorrenteMask == thdCorrenteBits && target != BlobFromIMS.Target.P300)
            {
                THDCorrente = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
                TotalFields += 3;
                TotalFieldsObs1 += 3;
            }
            else
            {
                THDCorrente = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
            }
            //Harmonicas Tensao
            if (harmTensaoMask == harmTensaoBits)
            {
                HarmTensao = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
                // Harmonics add 45 fields for P3x5x and 120 for every other target, which for
                // voltage harmonics includes P300.
                if (target == BlobFromIMS.Target.P3x5x)
                {
                    TotalFields += 45;
                    TotalFieldsObs1 += 45;
                }
                else
                {
                    TotalFields += 120;
                    TotalFieldsObs1 += 120;
                }
            }
            else
            {
                HarmTensao = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
            }
            //Harmonicas Corrente
            if (harmCorrenteMask == harmCorrenteBits && target != BlobFromIMS.Target.P300)
            {
                HarmCorrente = new Grandeza()
                {
                    IsEnabled = true,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
                // The sizes match the voltage harmonics. For P3x5x with bit 2 set, both harmonic
                // groups switch on together and add 90 to TotalFieldsObs1.
                if (target == BlobFromIMS.Target.P3x5x)
                {
                    TotalFields += 45;
                    TotalFieldsObs1 += 45;
                }
                else
                {
                    TotalFields += 120;
                    TotalFieldsObs1 += 120;
                }
            }
            else
            {
                HarmCorrente = new Grandeza()
                {
                    IsEnabled = false,
                    Observacao = BlobFromIMS.Observacao.Obs1
                };
            }
        }

        public Grandeza Tensao { get; set; }
        public Grandeza TensaoMinMax { get; set; }
        public Grandeza Corrente { get; set; }
        public Grandeza CorrenteMinMax { get; set; }
        public Grandeza PF { get; set; }
        public Grandeza PFMinMax { get; set; }
        public Grandeza Potencia { get; set; }
        public Grandeza Energia { get; set; }
        public Grandeza THDTensao { get; set; }
        public Grandeza THDCorrente { get; set; }
        public Grandeza HarmTensao { get; set; }
        public Grandeza HarmCorrente { get; set; }
        /// <summary>
        /// The counts are computed only in the constructor; replacing a Grandeza later does not
        /// update them.
        /// </summary>
        public int TotalFields { get; set; }
        public int TotalFieldsObs0 { get; set; }
        public int TotalFieldsObs1 { get; set; }

    }

    /// <summary>
    /// Holds one quantity's enabled flag and its observation group; Memoria fixes each quantity to
    /// Obs0 or Obs1 whether or not it is enabled.
    /// </summary>
    class Grandeza
    {
        public bool IsEnabled { get; set; }
        public BlobFromIMS.Observacao Observacao { get; set; } // Observação que a grandeza pertence
    }
}
