using System.Windows.Controls;
using Fluent;
using System.Xml.Serialization;
using DorroVik.Controls;
using DorroVik.StatusServices;
using DorroVik.Core;
