/*
 * Contract for an add-on that exposes its dynamic elements and a WPF button panel, gives ordering
 * and version data, and receives an untyped project object.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace A5Interfaces
{
    public interface IAddOn
    {
        string DisplayName { get; }
        int SortNum { get; }
        int Version { get; }
        IEnumerable<IDynamicElement> Elements { get; }
        FrameworkElement ElementButtons { get; }
        object Project { get; set; }
    }
}
