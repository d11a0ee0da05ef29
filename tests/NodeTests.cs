using System.Linq;
using SafeCP.Core;
using Xunit;

namespace SafeCP.Tests
{
    public class NodeTests
    {
        /// <summary>
        /// What MainWindow does when a tick box is ticked or cleared.
        /// </summary>
        private static void Tick(Node node, bool isChecked)
        {
            node.SetIsChecked(isChecked);
            node.UpdateChildren(isChecked);
            node.UpdateAncestors();
        }

        private static Node Child(Node node, string name)
        {
            node.EnsureChildrenLoaded();
            return node.Children.Single(n => n.Name == name);
        }

        [Fact]
        public void TicksPropagateDownAndUpTheTree()
        {
            using (var image = DiskImage.WithFatAndNtfs(DiskReaderTests.Fill))
            {
                var root = new DiskReader(image.Path).Roots[0];

                // The contents of a ticked folder come in ticked when it loads.
                Tick(root, true);
                Assert.False(Node.PlaceholderNode.IsChecked);
                var adir = Child(root, "adir");
                var nested = Child(adir, "nested");
                var deep = Child(nested, "deep.txt");
                var bdir = Child(root, "bdir");
                Assert.All(new[] { adir, nested, deep, bdir }, n => Assert.True(n.IsChecked));

                Tick(deep, false);
                Assert.False(nested.IsChecked);
                Assert.Null(adir.IsChecked);
                Assert.Null(root.IsChecked);

                // A mixed folder keeps its ancestors mixed, whatever its siblings are.
                Tick(bdir, true);
                Assert.Null(root.IsChecked);

                Tick(adir, true);
                Assert.True(deep.IsChecked);
                Assert.True(root.IsChecked);

                Tick(root, false);
                Assert.All(new[] { root, adir, nested, deep, bdir }, n => Assert.False(n.IsChecked));
            }
        }
    }
}
