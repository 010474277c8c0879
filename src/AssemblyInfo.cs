using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("DRAVEVIO.FI.EventDispatcher_2_0")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("DRAVEVIO.FI.EventDispatcher_2_0")]
[assembly: AssemblyCopyright("Copyright ©  1999-2003")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]		
[assembly: AssemblyVersion("2.0.1.3")]
