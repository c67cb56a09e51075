/*
 * Validation attribute that compares a value's text with the name of every checklist in the shared
 * repository instance.
 */
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace BRADEVAN
{
    public class UniqueChecklistAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var matching = from item in Repository.Instance.Checklists
                           where item.Name == value.ToString()
                           select item;
            // No match or one match passes; two checklists with that name fail.
            if (matching.Count() <= 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
