using System;
using System.ComponentModel;
using DorroVik.Core;
using System.Reflection;

namespace DorroVik.Data
{
    /// <summary>
    /// Flags enum: each member is one bit, so types combine with |, e.g. Measures | Harmonics is
    /// 0x03; bit 0x1000000 is not assigned to any member.
    /// </summary>
    [Flags, TypeConverter(typeof(LocalizedObservationConverter))]
    [Obfuscation(Feature="renaming")]
    public enum ObservationType {
        // Placeholders for sub-group registers. Initially created due to M500's memory limit.
        Measures = 0x01,
        Harmonics = 0x02,
        Flicker = 0x04,
        Disturbances = 0x08,
        Reference = 0x10,
        Waveform = 0x20,
        Cycle = 0x40,
        Inrush = 0x80,
        Interharmonics = 0x100,
        Oscillography = 0x200,
        Demand = 0x400,
        Unbalance = 0x800,
        MainsSignalling3s = 0x1000,
        MainsSignalling200ms = 0x2000,
        /// <summary>
        /// Rvc is the last sub-group bit; the sub2-group bits start at 0x8000.
        /// </summary>
        Rvc = 0x4000,

        // Placeholders for sub2-group registers.
        Measures3s = 0x8000,
        Harmonics3s = 0x10000,
        Interharmonics3s = 0x20000,
        Unbalance3s = 0x40000,
        Measures200ms = 0x80000,
        Harmonics200ms = 0x100000,
        Interharmonics200ms = 0x200000,        
        Unbalance200ms = 0x400000,
        
        // IIP4
        Frequency = 0x800000,

        // X5 exclusive
        IO = 0x2000000,

        // The blob recovery's quantity selector picks single quantities of these
        ObservationSD = 0x8000000,
        ObservationSE = 0x4000000
    }
}
