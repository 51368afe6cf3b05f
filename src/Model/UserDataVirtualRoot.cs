/*
 * Groups UserData entries under one PropertyNodeItem root; Children starts as an empty list, while
 * RootNode stays null until assigned.
 */
using System.Collections.Generic;
using PCMigration.OldPCManager;

namespace PCMigration.Model
{
    public class UserDataVirtualRoot
    {
        public UserDataVirtualRoot() {
            // Initialize Children property by default
            Children = new List<UserData>();
        }

        public PropertyNodeItem RootNode { get;set; }
        
        public List<UserData> Children { get; set; }
    }
}
