// Stand-in for PropertyTools.DataAnnotations (not served here): the property-grid attributes, metadata only.
using System;

namespace PropertyTools.DataAnnotations
{
    /// <summary>
    /// Every constructor in this stub drops its argument and no attribute has a property, so
    /// reading a display name, category, sort index or flag back gives nothing; the library's
    /// attributes keep the value they are given.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class DisplayNameAttribute : Attribute { public DisplayNameAttribute(string name) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class CategoryAttribute : Attribute { public CategoryAttribute(string category) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class SortIndexAttribute : Attribute { public SortIndexAttribute(int index) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ReadOnlyAttribute : Attribute { public ReadOnlyAttribute(bool readOnly) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BrowsableAttribute : Attribute { public BrowsableAttribute(bool browsable) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class VisibleByAttribute : Attribute { public VisibleByAttribute(string property, bool value = true) { } }
}
