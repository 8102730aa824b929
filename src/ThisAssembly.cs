using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyConfiguration("Release")]

[assembly: AssemblyVersionAttribute("3.0.7.3914")]
[assembly: AssemblyFileVersionAttribute("3.0.7.3914")]

[assembly: AssemblyInformationalVersionAttribute("3.0.7+0f4a8b1628")]

[System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyFileVersion = "3.0.7.3914";
    internal const string AssemblyInformationalVersion = "3.0.7+0f4a8b1628";
    internal const string AssemblyName = "Brarovo.Front.Api.PrinterCustom";
    internal const string AssemblyTitle = "Brarovo.Front.Api.PrinterCustom";
    internal const string AssemblyVersion = "3.0.7.3914";
    internal const string GitCommitId = "0f4a8b1628506de34b8595cdbd6d610dbf0f55b4";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = true;
    internal const string RootNamespace = "Brarovo.Front.Api.PrinterCustom";
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639123656730000000L, System.DateTimeKind.Utc);
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639123656730000000L, System.DateTimeKind.Utc);
}
