/*
 * Turns a state name into a visual state name by removing every occurrence of View, so ReadingView
 * becomes Reading.
 */
using System;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public class ViewVisualStateNameResolver : VisualStateNameResolver
    {
        public override string Resolve(string stateName)
        {
            return stateName.Replace("View", "");
        }
    }
}
