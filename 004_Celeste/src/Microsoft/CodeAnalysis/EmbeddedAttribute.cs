/*
 * Marker attribute with no members, visible only inside this assembly.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : System.Attribute { }
