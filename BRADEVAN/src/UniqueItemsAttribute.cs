/*
 * Validation attributes that reject a name when more than one entry in the matching
 * Repository.Instance collection already has it, compared with the case-sensitive string equality
 * of ==.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BRADEVAN
{
    public class UniqueCategoryAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            // Valid while the count is at most 1, so the entry being validated may match itself,
            // while two categories named Dairy give 2 and fail. With a null value, ToString throws
            // on the first category checked, but with no categories the count is 0 and null
            // passes.
            int count = Repository.Instance.Categories.Where(category => category.Name == value.ToString()).Count();
            
            return count <= 1;
        } 
    }

    public class UniqueUserAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            int count = Repository.Instance.Users.Where(user => user.Name == value.ToString()).Count();

            return count <= 1;
        }
    }

    public class UniqueCorrOptionAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            int count = Repository.Instance.CorrectiveOptions.Where(opt => opt.Name == value.ToString()).Count();

            return count <= 1;
        }
    }

    public class UniqueZoneAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            int count = Repository.Instance.Zones.Where(zone => zone.Name == value.ToString()).Count();

            return count <= 1;
        }
    }

    public class UniqueEquipmentAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            int count = Repository.Instance.Equipment.Where(equip => equip.Name == value.ToString()).Count();

            return count <= 1;
        }
    }

    public class UniqueTiltAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            int count = Repository.Instance.TiltSets.Where(tilt => tilt.Name == value.ToString()).Count();

            return count <= 1;
        }
    }

    public class UniqueItemAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            // can have a fake blank to search with in add and edit
            if (value == null)
                return true;

            // Unlike the attributes above, a null name passes here without any lookup, as it does
            // in UniqueQuestionAttribute below.
            int count = Repository.Instance.Items.Where(item => item.Name == value.ToString()).Count();

            return count <= 1;
        }
    }

    public class UniqueQuestionAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
                return true;

            // Checks against ChecklistItems, so question names are held to the same count rule
            // among checklist items.
            int count = Repository.Instance.ChecklistItems.Where(item => item.Name == value.ToString()).Count();

            return count <= 1;
        }
    }
}
