/*
 * Delegate that builds an instance of T from a given constructor.
 */
using System.Reflection;

namespace ALVITIA.Common.PluginManager
{
    public delegate T InitTypeInstanceDel<T>(ConstructorInfo ci);
}
