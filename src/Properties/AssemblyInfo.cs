using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Plotier001")]
[assembly: AssemblyProduct("Plotier")]
[assembly: ComVisible(false)]

// The Help button shows this version.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
