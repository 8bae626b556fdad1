// Stand-in for SubjectNerd's Reorderable inspector attribute (a marker).
using System;

namespace SubjectNerd.Utilities
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute { }
}
