[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DorroVik.Tests")]
