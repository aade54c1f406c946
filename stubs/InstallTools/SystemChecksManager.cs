// Replacement for IXVEVO.InstallTools.CSI (not in this repository): decides whether this system is blocked, supported or
// minimum-only. Each SystemConditionItem names an OS platform and a lowest version; a condition list holds
// item names, and it matches when any item it names matches this system.
using System;
using System.Collections.Generic;
using IXVEVO.CommonTypes.CSI;

namespace IXVEVO.InstallTools.CSI
{
    public interface ISystemChecksManager
    {
        List<string> BlockCondtions { get; set; }
        List<string> SupportedConditions { get; set; }
        List<string> MinimumOnlyCondtions { get; set; }
        bool IsCurrentSystemBlocked();
        bool IsCurrentSystemSupported();
        bool IsCurrentSystemMinimumOnly();
    }

    public class SystemChecksManager : ISystemChecksManager
    {
        private readonly List<SystemCheckClassificationType> m_systemConditionItems;

        public SystemChecksManager(List<SystemCheckClassificationType> systemConditionItems)
        {
            m_systemConditionItems = systemConditionItems ?? new List<SystemCheckClassificationType>();
        }

        public List<string> BlockCondtions { get; set; }
        public List<string> SupportedConditions { get; set; }
        public List<string> MinimumOnlyCondtions { get; set; }

        public bool IsCurrentSystemBlocked()
        {
            return MatchesCurrentSystem(BlockCondtions);
        }

        public bool IsCurrentSystemSupported()
        {
            return MatchesCurrentSystem(SupportedConditions);
        }

        public bool IsCurrentSystemMinimumOnly()
        {
            return MatchesCurrentSystem(MinimumOnlyCondtions);
        }

        private bool MatchesCurrentSystem(List<string> conditions)
        {
            if (conditions == null)
            {
                return false;
            }

            OperatingSystem system = Environment.OSVersion;

            return m_systemConditionItems.Exists(item => conditions.Contains(item.Name)
                && string.Equals(item.Platform, system.Platform.ToString(), StringComparison.OrdinalIgnoreCase)
                && system.Version >= new Version(item.MinimumVersion ?? "0.0"));
        }
    }
}
