/*
 * Keeps the program's network definitions in an observable collection, finds one by ID, and hands
 * out new IDs as the largest existing ID plus one. The static Default property is null until
 * something assigns it.
 */
using DorroVik.Projects.Networks;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorroVik.Projects
{
    public class NetworkList
    {
        #region Construtores

        /// <summary>
        /// Construtor
        /// </summary>
        public NetworkList()
        {
            Networks = new ObservableCollection<NetworkData>();
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public ObservableCollection<NetworkData> Networks { get; set; }

        public NetworkData GetNetworkByID(int ID)
        {
            // Returns null when no network has the given ID. If several networks share an ID, the
            // first in collection order wins.
            return Networks.Where(o => o.ID == ID).FirstOrDefault();
        }

        #endregion

        #region "Métodos"

        internal int getNextFreeID()
        {
            if (this.Networks.Count == 0) return 0;
            // IDs below the maximum are never reused: with IDs 0, 3 and 7 the next ID is 8, even
            // though 1 is free.
            return Networks.Max(o => o.ID) + 1;

        }



        #endregion

        #region Singleton

        /// <summary>
        /// Listagem principal de redes de conexões
        /// </summary>
        public static NetworkList Default { get; set; }

        #endregion

        public IEnumerable<NetworkData> GetNetworks()
        {
            return Networks.AsEnumerable();
        }
    }
}
