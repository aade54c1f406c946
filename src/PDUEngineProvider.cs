/*
 * Builds the list of PDU engines named in the installer configuration, resolving each entry's
 * class through the DI container and copying its name, type id and date code onto the engine. Any
 * exception yields an empty list, so callers never see a partial set.
 */
using System;
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;
using IXVEVO.DeviceCommunication.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.PDUObjects.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public class PDUEngineProvider : IPDUEngineProvider
    {
        private ILogger m_logger;
        private IDIContainer m_diContainer;
        private IInstallerConfig m_installerConfig;
        
        public PDUEngineProvider(ILogger logger, IDIContainer diContainer, IInstallerConfig installerConfig)
        {
            m_logger = logger;
            m_diContainer = diContainer;
            m_installerConfig = installerConfig;
        }

        public List<IPDUEngine> ResolveAll()
        {
            List<IPDUEngine> pdus = new List<IPDUEngine>();

            try
            {
                // A null PDUEngineItems yields an empty list without logging, and an empty one
                // does too.
                if (m_installerConfig.PDUEngineItems != null)
                {
                    foreach (PDUEngineItem pdustage in m_installerConfig.PDUEngineItems)
                    {
                        // The entry's ClassName is the key handed to Resolve; if Resolve throws,
                        // the catch below discards engines already built.
                        IPDUEngine pdu = m_diContainer.Resolve<IPDUEngine>(pdustage.ClassName);

                        //initialize the data items in the IPDUEngine based on the data in the config XML
                        pdu.PDUEngineName = pdustage.Name;
                        pdu.PDUTypeID = pdustage.PDUTypeID;
                        pdu.DateCode = pdustage.DateCode;

                        // Engines keep the order of the configuration entries.
                        pdus.Add(pdu);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.LogError(e, LogCat.Initialize);

                //return an empty list.  
                return new List<IPDUEngine>();
            }
            
            return pdus;
        }
    }
}
