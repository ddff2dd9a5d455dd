/*
 * An output kind with no element; asking for one throws NotSupportedException.
 */
using DorroVik.Core;
using System;

namespace DorroVik.Automation
{
    public class BeepOutput : Output
    {
        public override Element GetElement()
        {
            throw new NotSupportedException();
        }
    }
}
