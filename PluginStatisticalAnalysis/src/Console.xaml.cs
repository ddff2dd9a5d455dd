using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EquipmentCore;

namespace PluginStatisticalAnalysis
{
   public partial class Console
    {
    }
}
