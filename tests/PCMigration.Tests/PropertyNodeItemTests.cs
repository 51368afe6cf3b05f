/*
 * Checks how a folder's check state and its children's stay in step in PropertyNodeItem.
 */
namespace PCMigration.Tests
{
    using PCMigration.Common;
    using PCMigration.OldPCManager;
    using Xunit;

    public class PropertyNodeItemTests
    {
        /// <summary>
        /// Links each file both ways, by Parent and by Children, as UserDataService does for its
        /// folder nodes.
        /// </summary>
        private static PropertyNodeItem FolderWithTwoFiles()
        {
            PropertyNodeItem folder = new PropertyNodeItem("C:\\A", "A", 0, true, false, NewPCPlat.NEW_PC_WIN);
            foreach (string name in new[] { "x.txt", "y.txt" })
            {
                PropertyNodeItem file = new PropertyNodeItem("C:\\A\\" + name, name, 1, false, false, NewPCPlat.NEW_PC_WIN);
                file.Parent = folder;
                folder.Children.Add(file);
            }
            return folder;
        }

        [Fact]
        public void CheckingAFolderChecksItsChildrenAndUncheckingOneLeavesItIndeterminate()
        {
            PropertyNodeItem folder = FolderWithTwoFiles();

            folder.IsChecked = true;
            Assert.True(folder.Children.TrueForAll(child => child.IsChecked == true));

            folder.Children[0].IsChecked = false;
            // One unchecked child of two leaves the folder neither checked nor unchecked, so
            // IsChecked reads null.
            Assert.Null(folder.IsChecked);
        }

        [Fact]
        public void ANodeWhoseCheckWasRefusedIsNotChangedByItsParent()
        {
            PropertyNodeItem folder = FolderWithTwoFiles();
            // canChangeIscheck false, as RootCheckChanged sets after a refused check, keeps this
            // child out of its parent's cascade.
            folder.Children[1].canChangeIscheck = false;

            folder.IsChecked = true;

            Assert.True(folder.Children[0].IsChecked);
            Assert.False(folder.Children[1].IsChecked);
        }
    }
}
