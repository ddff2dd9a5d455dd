using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace DorroVik.Data
{

    /// <summary>
    /// Classe para tratar o desserializador do sicronizador dos drive do GCM3K5K
    /// justificativa: Para libear a passagem do equipamento no ImpTool.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public sealed class AllowAllVersionsDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type deserializeType = null;
            // The serialized assembly name is ignored: types resolve against this assembly's full
            // name, so data written by any version binds to the current types.
            assemblyName = Assembly.GetExecutingAssembly().FullName;
            deserializeType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

            // This falls back to EquipmentCore by simple name. The result is null if neither
            // assembly resolves the type.
            if (deserializeType == null)
                deserializeType = Type.GetType(String.Format("{0}, {1}", typeName, "EquipmentCore"));

            return deserializeType;
        }
    }
}
