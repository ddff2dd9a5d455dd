// Stand-in for the Enterprise Library Logging block (not served by any registry).
[assembly: System.Reflection.AssemblyTitle("Enterprise Library Logging stand-in")]
