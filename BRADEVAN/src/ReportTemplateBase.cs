/*
 * An abstract, serializable base type with no members of its own.
 */
using System;

namespace BRADEVAN
{
    [Serializable]
    public abstract class ReportTemplateBase
    {
    }
}
