/*
 * Plain list of behaviors; SupplementaryInteraction adds its items to an element.
 */
using System.Windows.Interactivity;
using System.Collections.Generic;

namespace GARLALIX
{
    public class Behaviors : List<Behavior>
    {
    }
}
