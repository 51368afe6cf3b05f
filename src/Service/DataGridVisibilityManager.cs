/*
 * Keeps one shared list of registered DataGrids and switches among them by name, so that a single
 * grid is shown while the rest are hidden.
 */
using PCMigration.Service;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PCMigration.Service
{
    public class DataGridVisibilityManager
    {
        List<DataGrid> datagrids;
        public static DataGridVisibilityManager Instance = new DataGridVisibilityManager();
        DataGridVisibilityManager()
        {
            datagrids = new List<DataGrid>();
        }
        public void Add(DataGrid dg)
        {
            datagrids.Add(dg);
        }
        /// <summary>
        /// Every grid whose Name equals dgName becomes Visible and every other one is Collapsed,
        /// which also frees its layout space. A name that matches no grid collapses them all.
        /// </summary>
        public void Show(string dgName)
        {
            for (int i = 0; i < datagrids.Count; i++)
            {
                var tmpDg = datagrids[i];
                if (tmpDg.Name == dgName)
                {
                    tmpDg.Visibility = Visibility.Visible;
                }
                else
                {
                    tmpDg.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
