using System.Collections.Generic;
using PnPAL.Register;

namespace PnPAL.Block
{
    /// <summary>
    /// Represents a Block with its Registers as a Dictionary.
    /// </summary>
    public abstract class BlockBase
    {
        /// <summary>
        /// Gets the Block's registers.
        /// </summary>
        public Dictionary<string, RegisterBase> Registers { get; private set; }

        /// <summary>
        /// Gets or sets the block's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Creates a new instance of the BlockBase class.
        /// </summary>
        public BlockBase()
        {
            // Created in the parameterless constructor, which the named constructor chains to, so
            // Registers is never null after construction.
            Registers = new Dictionary<string, RegisterBase>();
        }

        /// <summary>
        /// Creates a new instance of the BlockBase class with a name.
        /// </summary>
        public BlockBase(string name) : this()
        {
            Name = name;
        }
    }
}
