using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Brarovo.Front.Api.PrinterCustom")]
[assembly: AssemblyDescription("Сustom plugin")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright ©  2016-2019 |")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("76179F58-7DE8-45FA-85F3-FA9B1C88A983")]

[assembly: InternalsVisibleTo("Brarovo.Front.Api.PrinterCustom.Tests")]
