/*
 * Holds a project with an equipment list and a network list, saved and loaded as XML, with static
 * helpers to open or create a project. Opening replaces equipment entries of other kinds with
 * Modbus entries, then raises the static Opened event with the loaded project. When the file is
 * missing or loading fails, the event carries the current project instead. Creating asks the user
 * for a path under the documents folder, saves the new project at once and records its path as the
 * current project.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DorroVik.Core;
using DorroVik.Projects;
using DorroVik.Projects.Equipments;
using PnPAL.Protocol.Modbus;

namespace DorroVik
{
    public class Project
    {
        /// <summary>
        /// This event is static, so subscribers are told about every project that AbrirProjeto
        /// returns, whether it was newly loaded or kept.
        /// </summary>
        [field: NonSerialized]
        public static event EventHandler Opened;

        /// <summary>
        /// This value is not written to the XML; AbrirProjeto sets it from the path it read, and
        /// SaveProject writes to it.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }
        public string Name { get; set; }

        // OBFUSCATION: Don't rename this element
        [System.Reflection.Obfuscation(Feature = "renaming")]
        [XmlElement("ListaEquipamentos")]
        public EquipmentList EquipmentList { get; set; }

        // OBFUSCATION: Don't rename this element
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public NetworkList NetworkList { get; set; }

        protected static void OnOpen(Project proj)
        {
            if (Opened != null)
                Opened(proj, new EventArgs());
        }

        /// <summary>
        /// Overwrites the file at FileName with the whole serialized project, so FileName must be
        /// set before this is called.
        /// </summary>
        public void SaveProject()
        {
            XmlSerializer xmlSerial = new XmlSerializer(typeof(Project)); ;
            StreamWriter s = new StreamWriter(this.FileName);
            xmlSerial.Serialize(s, this);
            s.Close();
        }

        /// <summary>
        /// Errors inside the try are not passed on: a missing file or a failed read raises Opened
        /// with currProj and returns it, so callers can always assign the result.
        /// </summary>
        public static Project AbrirProjeto(string FileName, Project currProj)
        {
            try
            {
                XmlSerializer xmlSerial = new XmlSerializer(typeof(Project)); ;
                if (File.Exists(FileName))
                {
                    StreamReader s = new StreamReader(FileName);
                    Project proj;
                    proj = (Project)xmlSerial.Deserialize(s);
                    s.Close();
                    proj.FileName = FileName;
                    Properties.Recent.Default.CurrentProject = proj.FileName;

                    // Backwards compatibility: Replace all equipment data elements with Modbus
                    for (var i = 0; i < proj.EquipmentList.Equipments.Count; i++)
                    {
                        // Entries that are neither Modbus nor Optisense are replaced in place by a
                        // Modbus entry that copies the shared fields and uses long addressing with
                        // no swap. This runs on every open and reaches the file only when the
                        // project is saved again.
                        var equip = proj.EquipmentList.Equipments[i];
                        if (!(equip is ModbusEquipmentData) && !(equip is OptisenseEquipmentData))
                            proj.EquipmentList.Equipments[i] = new ModbusEquipmentData()
                            {
                                DefID = equip.DefID,
                                Address = equip.Address,
                                equipDef = equip.equipDef,
                                EquipID = equip.EquipID,
                                Formato = AddressingMode.Long.ToString(),
                                Description = equip.Description,
                                NetworkID = equip.NetworkID,
                                SerialNumber = equip.SerialNumber,
                                Swap = SwapMode.None.ToString()
                            };
                    }

                    // Opened is raised before the file is added to the recent list.
                    OnOpen(proj);
                    Backstage.Recent.AddToRecent(FileName);
                    return proj;
                }
                else//Storno
                {
                    OnOpen(currProj);
                    return currProj;
                }
            }
            catch
            {
                OnOpen(currProj);
                return currProj; //Falha
            }
        }

        /// <summary>
        /// Returns currProj unchanged when the dialog is cancelled; otherwise the new empty project
        /// is written to disk before it is returned.
        /// </summary>
        public static Project NovoProjeto(Project currProj)
        {
            var initialDir = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProjectUtils.FolderDefault);
            var dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PMP, Utils.StringLocalizavel("PROJETOS_NovoProjeto"), GetNewProjectFilename(initialDir), initialDir);

            if (dlg.Execute == true)
            {
                var proj = new Project()
                {
                    FileName = dlg.FileName,
                    Name = Path.GetFileNameWithoutExtension(dlg.FileName),
                    EquipmentList = new EquipmentList(),
                    NetworkList = new NetworkList()
                };
                proj.SaveProject();
                Properties.Recent.Default.CurrentProject = proj.FileName;
                return proj;
            }
            else
                return currProj;
        }
        /// <summary>
        /// Finds the first free numbered name in folderPath; for example, if name1.pmp and
        /// name2.pmp exist, it returns name3 without the folder or the extension.
        /// </summary>
        private static string GetNewProjectFilename(string folderPath)
        {
            string defaultFileName = Utils.StringLocalizavel("PROJETOS_NovoProjeto1FileName");
            int index = 1;
            while (File.Exists(Path.Combine(folderPath, defaultFileName + index + ".pmp")))
                index++;
            return defaultFileName + index;
        }
    }
}
