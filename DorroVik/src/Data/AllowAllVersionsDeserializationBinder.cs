using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace DorroVik.Data
{

    /// <summary>
    /// Classe para tratar o desserializador do sicronizador dos drive do GCM3K5K
    /// justificativa: Para libear a passagem do equipamento no ImpTool.
    /// Admits only the types that a blob holds: those of DorroVik and EquipmentCore, and the plain
    /// framework types of their fields (primitives, string, DateTime, TimeSpan, decimal, a
    /// System.Type's holder, arrays and List of these). Any other type throws SerializationException.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public sealed class AllowAllVersionsDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type deserializeType = null;
            string savedAssemblyName = assemblyName;
            assemblyName = Assembly.GetExecutingAssembly().FullName;
            deserializeType = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

            if (deserializeType == null)
                deserializeType = Type.GetType(String.Format("{0}, {1}", typeName, "EquipmentCore"));

            if (deserializeType == null)
                deserializeType = Type.GetType(String.Format("{0}, {1}", typeName, savedAssemblyName));

            if (deserializeType == null || !IsBlobType(deserializeType))
                throw new SerializationException(String.Format("Type {0}, {1} is not allowed in a blob", typeName, savedAssemblyName));

            return deserializeType;
        }

        private static bool IsBlobType(Type type)
        {
            if (type.IsArray)
                return IsBlobType(type.GetElementType());

            bool ownType = type.Assembly == Assembly.GetExecutingAssembly() || type.Assembly.GetName().Name == "EquipmentCore";
            if (type.IsGenericType)
                return (ownType || type.GetGenericTypeDefinition() == typeof(List<>)) && type.GetGenericArguments().All(IsBlobType);

            return ownType || type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal)
                || type == typeof(object).Assembly.GetType("System.UnitySerializationHolder");
        }
    }
}
