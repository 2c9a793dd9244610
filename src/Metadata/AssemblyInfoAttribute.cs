/*
 * Sets the assembly's identity, version and COM visibility, and declares an internal attribute
 * that takes one string argument and keeps nothing of it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("sebimtftransfer")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("sebimtftransfer")]
[assembly: AssemblyCopyright("Copyright ©  2021")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: Guid("93aba0d2-683f-44a3-803e-fb8980e2f0b5")]
[assembly: AssemblyVersion("1.1.7.1")]
[assembly: AssemblyFileVersion("1.1.7.1")]
namespace Metadata
{
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The argument is accepted and discarded, so the attribute holds no state.
        /// </summary>
        public AssemblyInfoAttribute(String str) { }
    }
}
