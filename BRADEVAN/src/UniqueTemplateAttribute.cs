/*
 * Validation attribute that compares a value's text with the name of every report template in the
 * shared repository instance.
 */
using System.Linq;

using System.ComponentModel.DataAnnotations;

namespace BRADEVAN
{
    public class UniqueTemplateAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var matching = from t in Repository.Instance.ReportTemplates
                           where t.Name == value.ToString()
                           select t;
            // One stored template with this name is accepted; two or more are rejected.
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
