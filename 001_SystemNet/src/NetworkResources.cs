/*
 * A sorted set of resources ordered by NetworkResource.CompareTo, with filters that copy out the
 * entries of one type.
 */
using System.Collections.Generic;

namespace System.Net
{
    public class NetworkResources : SortedSet<NetworkResource>
    {
        public NetworkResources Files
        {
            get { return GetItemsByType(NetworkResource.ResourceType.File); }
        }

        public NetworkResources Folders
        {
            get { return GetItemsByType(NetworkResource.ResourceType.Folder); }
        }

        public NetworkResources Unknowns
        {
            get { return GetItemsByType(NetworkResource.ResourceType.Unknown); }
        }

        /// <summary>
        /// Builds a new set on each call, so Files, Folders and Unknowns are snapshots that later
        /// changes do not reach; entries whose Type is null match no filter.
        /// </summary>
        public NetworkResources GetItemsByType(NetworkResource.ResourceType type)
        {
            NetworkResources result = new NetworkResources();

            foreach (var item in this)
            {
                if (item.Type == type)
                    result.Add(item);
            }

            return result;
        }
    }
}
