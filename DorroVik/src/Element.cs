using System.Windows.Controls;
using DorroVik.Controls;
using System.Xml.Serialization;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.Instantanea;
using System.Windows;
