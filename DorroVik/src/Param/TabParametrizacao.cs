/*
 * Describes one parameterization tab read from configuration: its header, icon and list of
 * ParamControl entries, along with a required register, write-block and disconnect flags, and a
 * block message. RequiredCommunication holds a bit list, a target value and an optional error
 * value.
 */
using System;
using System.Collections.Generic;

namespace DorroVik.Param.Controls
{
    public class TabParametrizacao
    {
        public string IconPath { get; set; }

        public string LocalizedHeader { get; set; }

        public string RequiredReg { get; set; }

        public string RequiredReverseRegValue { get; set; }

        public RequiredCommunication RequiredBits { get; set; }

        public System.Collections.Generic.List<ParamControl> Controls { get; set; }
        public bool IsWriteBlock { get; set; }

        public bool NeedDisconnect { get; set; }

        public String BlockMessage { get; set; }

    }

    public class RequiredCommunication
    {

        public int[] Bits { get; set; }

        public int TargetValue { get; set; }

        /// <summary>
        /// Nullable, so this value can be left unset.
        /// </summary>
        public int? ErrorValue { get; set; }

    }
}
