using System;

namespace TORVALIX.Models.Primitives
{
    /// <summary>
    /// Marks a property as a model property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModelAttribute : Attribute
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ModelAttribute class.
        /// </summary>
        public ModelAttribute()
        {
        }

        #endregion Constructor

    }
}
