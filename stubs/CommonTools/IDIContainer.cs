// Replacement for IXVEVO.CommonTools.CSI (not in this repository): resolves a registered class by its name.
namespace IXVEVO.CommonTools.CSI
{
    public interface IDIContainer
    {
        T Resolve<T>(string name);
    }
}
