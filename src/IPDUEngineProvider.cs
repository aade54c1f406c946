/*
 * Supplies the full set of PDU engines as a list.
 */
using System.Collections.Generic;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public interface IPDUEngineProvider
    {
        List<IPDUEngine> ResolveAll();
    }
}
