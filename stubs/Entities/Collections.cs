// Stand-in for Unity.Collections (preview ECS package): the ReadOnly attribute on injected group fields.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }
}
