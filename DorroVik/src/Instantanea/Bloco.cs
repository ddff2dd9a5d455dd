/*
 * Describes the real-time screen layout read from XML: Instantaneas holds groups, each Grupo holds
 * blocks, and each Bloco maps a run of consecutive registers starting at StartBinding onto its
 * Grandeza array by position. Grupo.UpdateGroup walks its blocks, throttling those with MaxRate,
 * and each block loads its registers through the meter's protocol and pushes the values into its
 * Grandeza items. GrupoLegacy resets IsDelta on every pass and hands itself to its BlocoLegacy
 * blocks, so their items can share that wiring flag. The XmlInclude lists let the serializer
 * create the derived block and group types named in the file.
 */
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    [XmlInclude(typeof(BlocoPF))]
    [XmlInclude(typeof(BlocoDateTimeShark))]
    [XmlInclude(typeof(BlocoOptisense))]
    [XmlInclude(typeof(BlocoDateTimeBravazo))]
    [XmlInclude(typeof(BlocoDateTimeP600))]
    [XmlInclude(typeof(BlocoMult))]
    [XmlInclude(typeof(BlocoEnergiaShark))]
    [XmlInclude(typeof(BlocoLegacy))]
    [XmlInclude(typeof(BlocoDateTimeWithZone))]
    [XmlInclude(typeof(BlocoTriState))]
    [XmlInclude(typeof(BlocoM150))]
    [XmlInclude(typeof(BlocoT161pInformation))]
    public class Bloco
    {
        // parâmetros utilizados na hora de desenhar o bloco na tela
        [XmlIgnore]
        public const int BLOCK_WIDTH = 160;
        [XmlIgnore]
        public const int BLOCK_HEIGHT = 50;
        [XmlIgnore]
        public const int NUMBER_LINES = 2;

        [XmlAttribute("StartBinding")]
        public string StartBinding { get; set; }

        public int? MaxRate { get; set; }

        /// <summary>
        /// Per-block poll counter used by Grupo.UpdateGroup; it lives only in memory and is not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        internal int rate;

        [XmlElement("Grandeza")]
        public Grandeza[] Grandeza { get; set; }

        public virtual void UpdateTargets( Meter equip )
        {
            // Register i feeds Grandeza[i], so the array order must match the register order
            // counted from StartBinding.
            int numberElements = Grandeza.Count();

            var registers = equip.Protocol.GetRegisters(StartBinding, numberElements);

            // Registers are invalidated before LoadRegisters is called, and values are read
            // afterwards from the same objects that GetRegisters returned.
            foreach( var register in registers )
            {
                register.Invalidate();
            }
            equip.Protocol.LoadRegisters(StartBinding, null, numberElements);

            for( int i = 0; i < numberElements; i++ )
            {
                Grandeza[i].UpdateValue(registers[i].Value);
            }
        }

        /// <summary>
        /// Empty in the base class, so a block that does not override it ignores the stream.
        /// </summary>
        public virtual void UpdateTargets( Meter equip, string stream )
        {
        }
    }

    [XmlInclude(typeof(GrupoLegacy))]
    public class Grupo
    {
        [XmlAttribute("Name")]
        public string _name { get; set; }

        [XmlIgnore]
        public string Name
        {
            get
            {
                return Utils.StringLocalizavel(_name);
            }
        }

        [XmlAttribute("Icon")]
        public string Icon { get; set; }

        [XmlElement("Bloco")]
        public Bloco[] Bloco { get; set; }

        [XmlAttribute("UseInfoFromGroup")]
        public string UseInfoFromGroup { get; set; }

        public bool? IsMandatory { get; set; }

        [XmlIgnore]
        public Grandeza[] Filhos
        {
            get
            {
                // Aggregate has no seed, so Bloco needs at least one block; with none it throws
                // InvalidOperationException. Items whose IsHidden is null or false are kept.
                return Bloco.Select(x => x.Grandeza)
                            .Aggregate((x, y) => Enumerable.Concat(x, y).ToArray())
                            .Where(z => z.IsHidden == null || z.IsHidden == false)
                            .ToArray();
            }
        }

        public virtual void UpdateGroup( Meter eq )
        {
            foreach( var bloco in this.Bloco )
            {
                // A null or 1 MaxRate updates on every call. With MaxRate 3 the counter goes 1, 2,
                // 0, 1, so the block updates on the first call and then on every third call.
                if( bloco.MaxRate > 1 )
                {
                    bloco.rate = ( bloco.rate + 1 ) % bloco.MaxRate.Value;
                    if( bloco.rate != 1 )
                    {
                        continue;
                    }
                }

                bloco.UpdateTargets(eq);
            }
        }

        public virtual void UpdateGroup( Meter eq, string stream )
        {
            // A null stream skips every block.
            if( stream == null )
            {
                return;
            }

            foreach( var bloco in this.Bloco )
            {
                bloco.UpdateTargets(eq, stream);
            }
        }
    }

    public class GrupoLegacy : Grupo
    {
        [XmlIgnore]
        public bool IsDelta { get; set; }

        public override void UpdateGroup( Meter eq )
        {
            // Cleared at the start of each pass, so only the wiring read in this pass decides
            // IsDelta. Every block must be a BlocoLegacy because the cast result is used
            // unchecked, and MaxRate is not applied here.
            IsDelta = false;
            foreach( var bloco in this.Bloco )
            {
                (bloco as BlocoLegacy).Parent = this;
                bloco.UpdateTargets(eq);
            }
        }
    }

    public class Intervalo
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Time")]
        public int Time { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Instantaneas
    {
        public List<Intervalo> Intervalos { get; set; }

        [XmlElement("Grupo")]
        public Grupo[] Grupo { get; set; }

        public DorroVik.Oscillography.OscillographyBlocks OscillographyBlocks { get; set; }

        public List<Grupo> EnergyBillingList { get; set; }

        public List<Grupo> StatisticsList { get; set; }

        public DorroVik.Instantanea.Harmonics.HarmonicsPlotList HarmonicsPlotList { get; set; }

        public Phasors.Phasors Phasors { get; set; }

        public DorroVik.Instantanea.TrianglePower.TrianglePowers TrianglePower { get; set; }

        public DorroVik.Instantanea.Static.PartitionList PartitionList { get; set; }
        public DorroVik.Instantanea.Harmonics.InterharmonicsPlotList InterharmonicsPlotList { get; set; }
    }
}
