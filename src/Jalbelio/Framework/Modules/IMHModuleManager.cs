/*
 * Contract that returns a module of type T, limited to MHModule subclasses, from the build.
 */
namespace Jalbelio.Framework.Modules
{
    public interface IMHModuleManager
    {
        T GetModuleFromBuild<T>() where T : MHModule;
    }
}
