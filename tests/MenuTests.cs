/*
 * Drives menu edits through the item and category form view models and the category drag-drop
 * behaviour, then reads the results back from Repo.TTDatabase or the repository's own lists. Every
 * test writes to the one Repository.Instance, so each uses names starting with "Menu" and finds
 * its rows by name rather than by position or count. SavedItem is the common setup step, and its
 * returned SmallID feeds the category tests. CropImage is checked on files written to a fresh
 * folder under TestDb.Folder.
 */
using System;
using System.IO;
using System.Linq;
using BRADEVAN;
using GARLALIX;
using ImageMagick;
using Xunit;

namespace TT.Tests
{
    // Menu editing as the item and category forms' view models do it, read back from the database.
    public class MenuTests
    {
        /// <summary>
        /// Every test reads and writes this one instance, so anything a test adds stays for the
        /// tests that run after it.
        /// </summary>
        static Repository Repo => Repository.Instance;

        /// <summary>
        /// Adds an item with IsNewBlankItem false, saves all items through the item form, and
        /// returns the repository's matching entry. The header defaults to the name. Single throws
        /// if two items share the name, so each call needs a name no other test uses.
        /// </summary>
        static FoodItem SavedItem(string name, string header = null)
        {
            Repo.Items.Add(new FoodItem { Name = name, LabelHeader = header ?? name, IsNewBlankItem = false });
            new ItemDataFormViewModel().SaveProductsToDB();
            return Repo.Items.Single(i => i.Name == name);
        }

        [Fact]
        public void ItemSavedThroughTheFormReadsBack()
        {
            // IsNewBlankItem is left at its default here, unlike in SavedItem; the item must still
            // reach the database for the Single below to find it.
            Repo.Items.Add(new FoodItem { Name = "Menu soup", LabelHeader = "SOUP", Price = "3.25", LifeDays = 2, LifeHours = 6, EndOfDay = true, Ingredients = "leek, potato", LabelType = LabelTemplateType.Prep_Large });
            new ItemDataFormViewModel().SaveProductsToDB();

            // Reads from the database rather than Repo.Items, so the check covers the full round
            // trip. A nonzero SmallID shows the save gave an ID to an item created without one.
            FoodItem read = Repo.TTDatabase.GetItems().Single(i => i.Name == "Menu soup");
            Assert.NotEqual(0, read.SmallID);
            // LifeDays and LifeHours come back as byte?, hence the casts in the expected tuple.
            Assert.Equal(("SOUP", "3.25", (byte?)2, (byte?)6, true, "leek, potato", LabelTemplateType.Prep_Large),
                (read.LabelHeader, read.Price, read.LifeDays, read.LifeHours, read.EndOfDay, read.Ingredients, read.LabelType));
        }

        [Fact]
        public void NewItemAddedFromSearchResultsIsSaved()
        {
            // The form opened on search results adds its new item to the search list only.
            var added = new FoodItem { Name = "Menu from search", LabelHeader = "SEARCHED", Price = "1.10" };
            // The item is set only as CurrentItem and never added to Repo.Items, yet the test
            // expects SaveProductsToDB to store it.
            var vm = new ItemDataFormViewModel { IsFromSearchResult = true, CurrentItem = added };

            vm.SaveProductsToDB();

            FoodItem read = Repo.TTDatabase.GetItems().Single(i => i.Name == "Menu from search");
            Assert.Equal(("SEARCHED", "1.10"), (read.LabelHeader, read.Price));
        }

        [Fact]
        public void AssigningATargetPaperKeepsEveryItem()
        {
            // This item gets no LabelType, and it is expected to read back as
            // LabelTemplateType.None.
            SavedItem("Menu temperature only");
            Repo.Items.Add(new FoodItem { IsNewBlankItem = false, Name = "Menu labelled", LabelHeader = "LABELLED", LabelType = LabelTemplateType.Prep_Large });
            new ItemDataFormViewModel().SaveProductsToDB();

            // After the call the unlabelled item must still exist, because Single would throw if
            // it were gone, and the labelled item must carry the Perforated paper.
            Assert.True(new TargetPaperViewModel().AssignTargetPaper(PaperType.Perforated));

            var read = Repo.TTDatabase.GetItems();
            Assert.Equal(LabelTemplateType.None, read.Single(i => i.Name == "Menu temperature only").LabelType);
            Assert.Equal(PaperType.Perforated, read.Single(i => i.Name == "Menu labelled").TargetPaper);
        }

        [Fact]
        public void CategoryItemOrderIsSaved()
        {
            // Three saved items give three real SmallIDs, and the category's constructor receives
            // them in a, b, c order.
            short a = SavedItem("Menu order A").SmallID, b = SavedItem("Menu order B").SmallID, c = SavedItem("Menu order C").SmallID;
            Repo.Categories.Add(new Category(0, "Menu order", null, new[] { a, b, c }, false));
            // Built without its constructor, whose Window parameter can't load here.
            var vm = (CatDataFormViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(CatDataFormViewModel));
            // This first save stores the new category, after which the repository copy lists
            // AssignedProducts in the stored a, b, c order.
            vm.SaveCategoriesToDB();

            Category cat = Repo.Categories.Single(x => x.Name == "Menu order");
            Assert.Equal(new[] { a, b, c }, cat.AssignedProducts.Select(p => p.SmallID));
            // Move(2, 0) takes the last product to the front, giving c, a, b. CaptureItemOrder
            // runs before the second save so the category's Items follow AssignedProducts, and the
            // assertion reads Items from the database.
            cat.AssignedProducts.Move(2, 0);
            vm.CaptureItemOrder(cat);
            vm.SaveCategoriesToDB();

            Assert.Equal(new[] { c, a, b }, Repo.TTDatabase.GetCategories().Single(x => x.Name == "Menu order").Items);
        }

        [Fact]
        public void CancellingTheProductPickerUnticksTheDiscardedProducts()
        {
            short a = SavedItem("Menu pick A").SmallID, b = SavedItem("Menu pick B").SmallID;
            // An unsaved category where a is assigned and b is only ticked in AvailableProducts,
            // as the picker leaves it before a cancel.
            var cat = new Category(0, "Menu pick", null, new[] { a }, false);
            cat.AvailableProducts.Single(p => p.SmallID == b).IsChecked = true;

            // RestoreSelections is expected to untick b and leave the assigned list as it was.
            cat.RestoreSelections();

            Assert.False(cat.AvailableProducts.Single(p => p.SmallID == b).IsChecked);
            Assert.Equal(new[] { a }, cat.AssignedProducts.Select(p => p.SmallID));
            // Removing both items and saving takes them back out of the shared store.
            Repo.Items.Where(i => i.SmallID == a || i.SmallID == b).ToList().ForEach(i => Repo.Items.Remove(i));
            new ItemDataFormViewModel().SaveProductsToDB();
        }

        [Fact]
        public void CategoriesDraggedIntoANewOrderAreSavedInIt()
        {
            foreach (string name in new[] { "Menu R1", "Menu R2", "Menu R3" })
            {
                Repo.Categories.Add(new Category(0, name, null, new short[0], false));
            }
            // The new categories are saved through the item form's view model.
            new ItemDataFormViewModel().SaveCategoriesToDB();
            var cats = Repo.Categories;
            Category first = cats.Single(c => c.Name == "Menu R1");
            // Moves R1 to the end of the repository list before the drop handler runs, and
            // DragDropCompleted receives that same list as both source and destination.
            cats.Move(cats.IndexOf(first), cats.Count - 1);

            new CatListBoxDragDropBehavior().DragDropCompleted(new Telerik.Windows.DragDrop.Behaviors.DragDropState { DraggedItems = new[] { first }, SourceItemsSource = cats, DestinationItemsSource = cats });

            // The "Menu R" filter ignores categories added by other tests; R1 coming last shows
            // the new order was written.
            Assert.Equal(new[] { "Menu R2", "Menu R3", "Menu R1" }, Repo.TTDatabase.GetCategories().Select(c => c.Name).Where(n => n.StartsWith("Menu R")));
        }

        [Fact]
        public void SavingItemsDropsCategoryEntriesOfItemsNoLongerThere()
        {
            short keep = SavedItem("Menu keep").SmallID, gone = SavedItem("Menu gone").SmallID;
            Repo.Categories.Add(new Category(0, "Menu cleanup", null, new[] { keep, gone }, false));
            var vm = new ItemDataFormViewModel();
            vm.SaveCategoriesToDB();

            Repo.Items.Remove(Repo.Items.Single(i => i.SmallID == gone));
            // Saving the items after gone's removal is expected to strip its ID from the
            // category's Items, checked on the repository copy.
            vm.SaveProductsToDB();

            Assert.Equal(new[] { keep }, Repo.Categories.Single(x => x.Name == "Menu cleanup").Items);
        }

        [Theory]
        [InlineData(800, 500)]
        [InlineData(400, 1000)]
        [InlineData(300, 320)]
        public void CroppedImageIsWrittenAt300By300(int width, int height)
        {
            // A new folder for each case keeps the files of the three theory cases apart.
            string dir = Path.Combine(TestDb.Folder, "img-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string input = Path.Combine(dir, "dish.png");
            // A solid red source at the case's size; the three sizes give a wide, a tall and a
            // nearly square input.
            using (var source = new MagickImage(MagickColors.Red, (uint)width, (uint)height))
            {
                source.Write(input);
            }

            // CropImage gets the source's own width and height and returns only the file name: the
            // input's base name plus "_Crop" with a .jpg extension.
            string name = ItemDataFormViewModel.CropImage(input, dir, width, height);

            Assert.Equal("dish_Crop.jpg", name);
            var info = new MagickImageInfo(Path.Combine(dir, name));
            // Every case, whatever its proportions, comes out as a 300 by 300 JPEG.
            Assert.Equal((300u, 300u, MagickFormat.Jpeg), (info.Width, info.Height, info.Format));
        }

        [Fact]
        public void SearchFindsItemsByNameOrHeaderIgnoringCase()
        {
            SavedItem("Menu Grilled Chicken", "CHICKEN");
            SavedItem("Menu Caesar salad", "Salad bowl");
            var vm = new EditModeViewModel();

            // A partial name matches regardless of case, and the full header text also matches an
            // item whose name does not contain it.
            Assert.Equal(new[] { "Menu Grilled Chicken" }, vm.GetItemsBySearch("grilled chick").Select(i => i.Name));
            Assert.Equal(new[] { "Menu Caesar salad" }, vm.GetItemsBySearch("SALAD BOWL").Select(i => i.Name));
            Assert.Empty(vm.GetItemsBySearch("no such dish"));
            // Empty and whitespace-only text return no items at all, not every item.
            Assert.Empty(vm.GetItemsBySearch(""));
            Assert.Empty(vm.GetItemsBySearch("   "));
        }
    }
}
