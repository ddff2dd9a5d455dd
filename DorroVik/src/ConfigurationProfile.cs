using System;

namespace DorroVik
{
    /// <summary>
    /// A saved profile file (parameters or time-of-use rates) offered in the ribbon's profile menus: its name,
    /// its file, the type that the file holds and the equipment that it was saved for.
    /// </summary>
    public class ConfigurationProfile
    {
        public string ProfileName { get; private set; }
        public string FileName { get; private set; }
        public Type ProfileType { get; private set; }
        public DefEquipamentos.EquipInfoBase EquipBase { get; private set; }

        public ConfigurationProfile(string profileName, string fileName, Type profileType, DefEquipamentos.EquipInfoBase equipBase)
        {
            ProfileName = profileName;
            FileName = fileName;
            ProfileType = profileType;
            EquipBase = equipBase;
        }

        public override string ToString()
        {
            return ProfileName;
        }
    }
}
