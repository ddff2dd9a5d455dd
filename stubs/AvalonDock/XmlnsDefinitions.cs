// Stand-in for the AvalonDock docking library (not served by any registry).
[assembly: System.Reflection.AssemblyTitle("AvalonDock stand-in")]
