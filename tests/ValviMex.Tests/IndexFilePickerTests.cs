/*
 * Reads Data/sounds.idx with Deserializer and builds a tree of folder and file view models from
 * it. The test checks parent links, the click callback and lookups on the parsed index.
 */
using System.IO;
using System.Linq;
using ValviMex.IndexFilePicker;
using ValviMex.IndexFilePicker.ViewModels;
using Xunit;

namespace ValviMex.Tests
{
    public class IndexFilePickerTests
    {
        [Fact]
        public void IndexFile_IsReadIntoViewModels()
        {
            using var stream = File.OpenRead(Path.Combine("Data", "sounds.idx"));
            var idxFile = new Deserializer().DeserializeXml(stream);
            FileViewModel clicked = null;

            // The callback stores the clicked file so that OnClicked can be checked.
            var root = new ViewModelBuilder().BuildViewModels(idxFile, file => clicked = file, null, null);

            var language = Assert.IsType<FolderViewModel>(root.Children[0]);
            var alarms = Assert.IsType<FolderViewModel>(language.Children.Single());
            var evacuate = Assert.IsType<FileViewModel>(alarms.Children[1]);
            Assert.Equal("Evacuate", evacuate.Name);
            Assert.Same(alarms, evacuate.Parent);
            Assert.Same(root, language.Parent);
            Assert.Equal("Chime", Assert.IsType<FileViewModel>(root.Children[1]).Name);
            evacuate.OnClicked(evacuate);
            Assert.Same(evacuate, clicked);

            // GetFile takes two folder keys and an index. An unknown index gives null, while an
            // unknown folder key "09" throws. FindFile searches by value and gives null when
            // nothing matches.
            Assert.Equal(0x1Bu, idxFile.GetFile("01", "02", 2).UIntValue);
            Assert.Null(idxFile.GetFile("01", "02", 99));
            Assert.Equal("Chime", idxFile.FindFile(0xFF).Name);
            Assert.Null(idxFile.FindFile(0x42));
            Assert.Throws<System.Exception>(() => idxFile.GetFile("01", "09", 1));
        }
    }
}
