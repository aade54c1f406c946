// Replacement for IXVEVO.CommonTools.CSI (not in this repository): a thin wrapper over the Unity
// dependency-injection container (NuGet package Unity). The start code registers each engine class
// under its class name, and the shared instances the engines take in their constructors.
using Unity;

namespace IXVEVO.CommonTools.CSI
{
    public class DIContainer : IDIContainer
    {
        private readonly IUnityContainer m_container = new UnityContainer();

        public void RegisterType<TFrom, TTo>(string name) where TTo : TFrom
        {
            m_container.RegisterType<TFrom, TTo>(name);
        }

        public void RegisterInstance<T>(T instance)
        {
            m_container.RegisterInstance<T>(instance);
        }

        public T Resolve<T>(string name)
        {
            return m_container.Resolve<T>(name);
        }
    }
}
