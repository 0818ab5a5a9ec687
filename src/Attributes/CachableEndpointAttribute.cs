/*
 * Property-only marker attribute with no data; its presence alone carries meaning.
 */
namespace Client.Components.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class CachableEndpointAttribute : Attribute
{

}
