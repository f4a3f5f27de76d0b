/*
 * Empty marker attribute for classes; it has no members, so only its presence carries meaning.
 */
using System;

namespace Microsoft.Extensions.Validation.Embedded
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class ValidatableTypeAttribute : Attribute
    {
        public ValidatableTypeAttribute()
        {
        }
    }
}
