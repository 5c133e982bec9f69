// Stand-in for the Anum.Miscellaneous library: the attribute that marks a class as a service.
namespace Anum.Miscellaneous.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute;
}
