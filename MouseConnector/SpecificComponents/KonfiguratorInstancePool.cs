/*
 * Hands out one Konfigurator per player index from a single shared pool. Each one is created on
 * its first request, and every later request for that index returns the same object.
 */
using System.Collections.Generic;

namespace SpecificComponents
{
    class KonfiguratorInstancePool
    {
        private static KonfiguratorInstancePool instance;
        private static int instanceCreateCount = 0;

        private Dictionary<int,Konfigurator> konfiguratorPool = new Dictionary<int,Konfigurator>();
  
        public static KonfiguratorInstancePool getInstance()
        {       
            if (instance == null)
            {
                instance = new KonfiguratorInstancePool();
            }
            return instance;
        }

        public Konfigurator getKonfiguratorFor(int playerIndex)
        {
            // An unseen index gets a Konfigurator built with that index, and entries are never
            // removed.
            if(!konfiguratorPool.ContainsKey(playerIndex))
            {
                konfiguratorPool[playerIndex] = new Konfigurator(playerIndex);
            }
            return konfiguratorPool[playerIndex];
        }

    }
}
