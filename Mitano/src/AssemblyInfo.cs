using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

//
// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
//
[assembly: AssemblyTitle("RalraNia")]
[assembly: AssemblyDescription("DESCRIPTION HERE")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Mitano")]
[assembly: AssemblyProduct("RalraNia")]
[assembly: AssemblyCopyright("Copyright 2007-2016, Alex Sample, Mitano AG")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// This sets the default COM visibility of types in the assembly to invisible.
// If you need to expose a type to COM, use [ComVisible(true)] on that type.
[assembly: ComVisible(false)]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("2.6.3965.16058")]
[assembly: AssemblyFileVersion("2.6.3965.16058")]
