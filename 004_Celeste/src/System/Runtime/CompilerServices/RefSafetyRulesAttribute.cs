/*
 * Module-level attribute that holds a single ref safety rules version number and can be applied
 * only once.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : System.Attribute
{
	public readonly int Version;

	public RefSafetyRulesAttribute(int version) => Version = version;
}
