using System;
using System.Collections.Generic;
using System.Linq;
using BRADEVAN;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    /// <summary>
    /// Backs TargetPaperWnd: the paper types to choose from and the assignment of the chosen one
    /// to every item that prints a label.
    /// </summary>
    public class TargetPaperViewModel : ViewModelBase
    {
        public IEnumerable<PaperType> PaperTypes { get; } = Enum.GetValues(typeof(PaperType)).Cast<PaperType>().Distinct().ToList();

        /// <summary>
        /// Sets the paper on every item with a label type and saves the whole item list (SaveItems
        /// deletes the rows of items it is not given); false when the selection is not a paper type.
        /// </summary>
        public bool AssignTargetPaper(object selectedItem)
        {
            if (!(selectedItem is PaperType paper))
                return false;
            foreach (FoodItem item in Repository.Instance.Items.Where(item => item.LabelType != LabelTemplateType.None))
                item.TargetPaper = paper;
            Repository.Instance.TTDatabase.SaveItems(Repository.Instance.Items.Select(item => new DBReadyFoodItem(item)).ToList());
            return true;
        }
    }
}
