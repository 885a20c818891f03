using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyCulture("")]
[assembly: AssemblyProduct("AlnoTra")]
[assembly: AssemblyVersion("4.8.1.0")]
[assembly: AssemblyFileVersion("4.8.1.0")]
[assembly: GuidAttribute("7ec5990c-c9fb-4ce6-9ae1-9b0cf775277a")]
[assembly: AssemblyTitle("AlnoTra")]
[assembly: AssemblyDescription("Graphical interface for DMS.")]
[assembly: AssemblyCompany("Weldador Inc.")]
[assembly: ComVisible(false)]
